/*
 * Supplies the bearer token that DravonixHttpTransport puts on each request.
 */
namespace Dravonix.Sdk.Core.Authentication;

public interface IDravonixAccessTokenProvider
{
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
