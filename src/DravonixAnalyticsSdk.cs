using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dravonix.Sdk.Analytics.Models;
using Dravonix.Sdk.Core;
using Dravonix.Sdk.Core.Errors;
using Dravonix.Sdk.Core.Transport;

namespace Dravonix.Sdk.Analytics;

/// <summary>
/// Sub-client exposing read-only analytics: a dataset catalog and an aggregate query client, both sending
/// their requests through the shared IDravonixTransport.
/// </summary>
public sealed class DravonixAnalyticsSdk : IDravonixAnalyticsSdk
{
    public DravonixAnalyticsSdk(IDravonixTransport transport)
    {
        // Both sub-clients share this single transport instance.
        ArgumentNullException.ThrowIfNull(transport);
        Datasets = new DravonixDatasetsClient(transport);
        Queries = new DravonixAnalyticsQueriesClient(transport);
    }

    public IDravonixDatasetsClient Datasets { get; }
    public IDravonixAnalyticsQueriesClient Queries { get; }
}

/// <summary>Dataset catalog client: enumerate the registered analytics datasets and their schemas.</summary>
public sealed class DravonixDatasetsClient : IDravonixDatasetsClient
{
    private readonly IDravonixTransport _transport;

    public DravonixDatasetsClient(IDravonixTransport transport)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
    }

    public Task<IReadOnlyList<DatasetDescription>> ListAsync(CancellationToken cancellationToken = default)
        => _transport.SendAsync<IReadOnlyList<DatasetDescription>>(new DravonixSdkRequest
        {
            Method = "GET",
            Path = "api/observability/analytics/datasets",
        }, cancellationToken);

    public Task<DatasetDescription> DescribeAsync(string dataset, CancellationToken cancellationToken = default)
    {
        // Blank names are rejected here, so the path below never ends in an empty segment.
        ArgumentException.ThrowIfNullOrWhiteSpace(dataset);
        return _transport.SendAsync<DatasetDescription>(new DravonixSdkRequest
        {
            Method = "GET",
            Path = "api/observability/analytics/datasets/" + Uri.EscapeDataString(dataset),
        }, cancellationToken);
    }
}

/// <summary>Analytics query client against the analytics query endpoint.</summary>
public sealed class DravonixAnalyticsQueriesClient : IDravonixAnalyticsQueriesClient
{
    private readonly IDravonixTransport _transport;
    private readonly JsonSerializerOptions _json = DravonixSdkJson.Options;

    public DravonixAnalyticsQueriesClient(IDravonixTransport transport)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
    }

    public Task<AnalyticsReport> QueryAsync(AnalyticsQuery query, CancellationToken cancellationToken = default)
    {
        Validate(query);
        return _transport.SendAsync<AnalyticsReport>(new DravonixSdkRequest
        {
            Method = "POST",
            Path = "api/observability/analytics/query",
            Body = query,
        }, cancellationToken);
    }

    public async Task<long> CountAsync(AnalyticsQuery query, CancellationToken cancellationToken = default)
    {
        // The same aggregate query with grouping/limit dropped, returning only the total count.
        var countQuery = query with { GroupBy = Array.Empty<QueryGrouping>(), Limit = null };
        // CountAsync reaches Validate through QueryAsync, so the same dataset and time-range
        // checks apply. A null query already fails in the with-expression above, before Validate
        // runs.
        var report = await QueryAsync(countQuery, cancellationToken).ConfigureAwait(false);
        return report.TotalCount;
    }

    public async Task<string> ExportReportAsync(AnalyticsQuery query, CancellationToken cancellationToken = default)
    {
        var report = await QueryAsync(query, cancellationToken).ConfigureAwait(false);
        // The report is serialized again with the SDK's shared options (_json), not returned as
        // the raw response text.
        return JsonSerializer.Serialize(report, _json);
    }

    private static void Validate(AnalyticsQuery query)
    {
        // Client-side request validation: a missing dataset or inverted time range is rejected
        // before the request is sent.
        ArgumentNullException.ThrowIfNull(query);
        ArgumentException.ThrowIfNullOrWhiteSpace(query.Dataset);
        // The range is checked only when both bounds are set, so an open-ended range passes. Equal
        // From and To is allowed.
        if (query.From is { } from && query.To is { } to && from > to)
        {
            // This is thrown as a DravonixSdkException with a code, unlike the argument checks
            // above.
            throw new DravonixSdkException(
                "INVALID_REQUEST",
                "The query time range is inverted: 'from' must not be after 'to'.");
        }
    }
}
