/*
 * Models an analytics query and the report it yields. A query names a dataset plus an optional
 * time window, filters, groupings, measures and row limit. A report's rows key grouping values and
 * numeric measures by name.
 */
namespace Dravonix.Sdk.Analytics.Models;

public sealed record AnalyticsQuery
{
    public AnalyticsQuery()
    {
    }

    /// <summary>
    /// Used by with-expressions; it copies the list references, so a copy shares Filters, GroupBy
    /// and Measures with its original.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private AnalyticsQuery(AnalyticsQuery original)
    {
        Dataset = original.Dataset;
        From = original.From;
        To = original.To;
        TimeField = original.TimeField;
        Filters = original.Filters;
        GroupBy = original.GroupBy;
        Measures = original.Measures;
        Limit = original.Limit;
    }

    public required string Dataset { get; init; }

    public DateTimeOffset? From { get; init; }

    public DateTimeOffset? To { get; init; }

    public string? TimeField { get; init; }

    /// <summary>
    /// Empty unless set, so an omitted list is not null.
    /// </summary>
    public IReadOnlyList<QueryFilter> Filters { get; init; } = [];

    public IReadOnlyList<QueryGrouping> GroupBy { get; init; } = [];

    public IReadOnlyList<Measure> Measures { get; init; } = [];

    public int? Limit { get; init; }
}

public sealed record ReportRow(
    IReadOnlyDictionary<string, object?> Groupings,
    IReadOnlyDictionary<string, double> Measures);

public sealed record AnalyticsReport(
    string Dataset,
    IReadOnlyList<string> Groupings,
    IReadOnlyList<string> Measures,
    IReadOnlyList<ReportRow> Rows,
    long TotalCount,
    TimeSpan Duration);
