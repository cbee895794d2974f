/*
 * Declares the SDK's public surface: a root object exposing a datasets client, which lists
 * datasets or describes one by name, and a queries client, which turns an AnalyticsQuery into a
 * report, a row count or an exported string.
 */
using Dravonix.Sdk.Analytics.Models;

namespace Dravonix.Sdk.Analytics;

public interface IDravonixAnalyticsSdk
{
    IDravonixDatasetsClient Datasets { get; }

    IDravonixAnalyticsQueriesClient Queries { get; }
}

public interface IDravonixDatasetsClient
{
    Task<IReadOnlyList<DatasetDescription>> ListAsync(CancellationToken cancellationToken = default);

    Task<DatasetDescription> DescribeAsync(string dataset, CancellationToken cancellationToken = default);
}

public interface IDravonixAnalyticsQueriesClient
{
    Task<AnalyticsReport> QueryAsync(AnalyticsQuery query, CancellationToken cancellationToken = default);

    Task<long> CountAsync(AnalyticsQuery query, CancellationToken cancellationToken = default);

    Task<string> ExportReportAsync(AnalyticsQuery query, CancellationToken cancellationToken = default);
}
