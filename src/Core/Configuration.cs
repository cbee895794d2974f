namespace Dravonix.Sdk.Core.Configuration;

public sealed class DravonixSdkOptions
{
    /// <summary>The server's address; request paths are relative to it.</summary>
    public Uri? BaseAddress { get; set; }
}
