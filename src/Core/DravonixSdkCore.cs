/*
 * Holds the shared JSON settings and the service registrations the SDK builds on. The configure
 * callback runs once, at registration, and the options object it fills is registered as a
 * singleton. The HTTP transport is then added only if no other transport is registered.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Dravonix.Sdk.Core.Authentication;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Transport;

namespace Dravonix.Sdk.Core;

/// <summary>Web defaults: camelCase names, enums as numbers.</summary>
public static class DravonixSdkJson
{
    /// <summary>
    /// The transport serializes request bodies and reads responses and error bodies with this one
    /// instance, so both directions use the same property naming.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web);
}

public static class DravonixSdkCoreServiceCollectionExtensions
{
    public static IServiceCollection AddDravonixSdkCore(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        var options = new DravonixSdkOptions();
        configure(options);
        services.AddSingleton(options);
        // TryAdd leaves a transport registered earlier in place.
        services.TryAddSingleton<IDravonixTransport, DravonixHttpTransport>();
        return services;
    }

    public static IServiceCollection AddDravonixSdkCore(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure,
        IDravonixAccessTokenProvider tokenProvider)
    {
        // The token provider is checked before anything is registered, so a null provider leaves
        // the collection unchanged; null services and configure are checked by the inner call.
        ArgumentNullException.ThrowIfNull(tokenProvider);

        services.AddDravonixSdkCore(configure);
        // When the container builds DravonixHttpTransport, it passes this provider to the
        // transport's optional constructor parameter. Without this registration the transport
        // sends no Authorization header.
        services.AddSingleton(tokenProvider);
        return services;
    }
}
