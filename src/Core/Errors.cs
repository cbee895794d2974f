/*
 * An SDK failure that carries a code as well as a message.
 */
namespace Dravonix.Sdk.Core.Errors;

public sealed class DravonixSdkException : Exception
{
    public DravonixSdkException(string code, string message)
        : base(message)
    {
        Code = code;
    }

    public string Code { get; }
}
