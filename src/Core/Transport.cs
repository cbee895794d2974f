/*
 * Sends SDK requests over HTTP. Each request names a method, a path relative to the configured
 * base address, and an optional body written as JSON. When a token provider is registered, a
 * bearer token is fetched for every call. A non-success response is read as a JSON code and
 * message and thrown as DravonixSdkException; a success is read as JSON into the caller's type.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;

using Dravonix.Sdk.Core.Authentication;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Errors;

namespace Dravonix.Sdk.Core.Transport;

public interface IDravonixTransport
{
    Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken = default);
}

public sealed class DravonixSdkRequest
{
    public required string Method { get; init; }

    public required string Path { get; init; }

    public object? Body { get; init; }
}

public sealed class DravonixHttpTransport : IDravonixTransport
{
    private readonly HttpClient _http;
    private readonly IDravonixAccessTokenProvider? _tokenProvider;

    public DravonixHttpTransport(DravonixSdkOptions options, IDravonixAccessTokenProvider? tokenProvider = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        _http = new HttpClient { BaseAddress = options.BaseAddress };
        _tokenProvider = tokenProvider;
    }

    public async Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        using var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Path);
        if (request.Body is not null)
        {
            // The body is serialized by its runtime type rather than as object, so every property
            // of the actual request type is written.
            message.Content = JsonContent.Create(request.Body, request.Body.GetType(), options: DravonixSdkJson.Options);
        }

        if (_tokenProvider is not null)
        {
            // The token is requested anew for every send; nothing is cached here.
            var token = await _tokenProvider.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        using var response = await _http.SendAsync(message, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The error body is expected to be a JSON object with code and message. A body that is
            // not JSON makes this read throw a JSON error instead of DravonixSdkException.
            var error = await response.Content.ReadFromJsonAsync<ErrorBody>(DravonixSdkJson.Options, cancellationToken).ConfigureAwait(false);
            throw new DravonixSdkException(error!.Code, error.Message);
        }

        return (await response.Content.ReadFromJsonAsync<T>(DravonixSdkJson.Options, cancellationToken).ConfigureAwait(false))!;
    }

    /// <summary>
    /// Matches the server's {code, message} error body; under the Web defaults the names bind
    /// regardless of case.
    /// </summary>
    private sealed record ErrorBody(string Code, string Message);
}
