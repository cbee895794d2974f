namespace Dravonix.Sdk.Core.Authentication;

/// <summary>Supplies the bearer token sent with each request; the caller hands in its own.</summary>
public interface IDravonixAccessTokenProvider
{
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
