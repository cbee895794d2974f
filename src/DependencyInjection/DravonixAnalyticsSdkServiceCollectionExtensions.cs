/*
 * Registers the analytics SDK in a service collection through three overloads. Each overload
 * throws on null arguments before touching the collection and returns the same collection so calls
 * can be chained. Two overloads hand options setup to AddDravonixSdkCore, and one of them also
 * passes a token provider. The third only installs a caller-supplied transport.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Dravonix.Sdk.Core;
using Dravonix.Sdk.Core.Authentication;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Transport;

namespace Dravonix.Sdk.Analytics.DependencyInjection;

public static class DravonixAnalyticsSdkServiceCollectionExtensions
{
    public static IServiceCollection AddDravonixAnalyticsSdk(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        services.AddDravonixSdkCore(configure);
        // TryAdd keeps any IDravonixAnalyticsSdk registered earlier, so repeated calls leave a
        // single SDK registration.
        services.TryAddSingleton<IDravonixAnalyticsSdk, DravonixAnalyticsSdk>();
        return services;
    }

    /// <summary>
    /// This overload does not call AddDravonixSdkCore; it relies only on the transport instance
    /// passed in.
    /// </summary>
    public static IServiceCollection AddDravonixAnalyticsSdk(
        this IServiceCollection services,
        IDravonixTransport transport)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(transport);

        // Removing earlier transport registrations first makes the passed instance the one that
        // gets resolved. The generic type is inferred from the parameter, so the instance is
        // registered as IDravonixTransport.
        services.RemoveAll<IDravonixTransport>();
        services.AddSingleton(transport);
        services.TryAddSingleton<IDravonixAnalyticsSdk, DravonixAnalyticsSdk>();
        return services;
    }

    public static IServiceCollection AddDravonixAnalyticsSdk(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure,
        IDravonixAccessTokenProvider tokenProvider)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);
        ArgumentNullException.ThrowIfNull(tokenProvider);

        // Same as the first overload, except the token provider is also handed to the core
        // registration.
        services.AddDravonixSdkCore(configure, tokenProvider);
        services.TryAddSingleton<IDravonixAnalyticsSdk, DravonixAnalyticsSdk>();
        return services;
    }
}
