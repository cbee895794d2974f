// Stand-in for the analytics server that the SDK talks to (api/observability/analytics/...), which
// can't be had here. It computes every answer from a data file: datasets.json, or the one --data names.
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Dravonix.Sdk.Analytics.Models;

using Item = System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement>;

var app = WebApplication.CreateBuilder(args).Build();
var file = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "datasets.json");
var datasets = JsonSerializer.Deserialize<List<Dataset>>(File.ReadAllText(file), JsonSerializerOptions.Web)!;

const string Root = "api/observability/analytics/";
app.MapGet(Root + "datasets", () => datasets.Select(d => d.Description));
app.MapGet(Root + "datasets/{name}", (string name) => Find(name) is { } d ? Results.Ok(d.Description) : NotFound(name));
app.MapPost(Root + "query", (AnalyticsQuery query) => Find(query.Dataset) is { } d ? Results.Ok(Run(d, query)) : NotFound(query.Dataset));
app.Run();

Dataset? Find(string name) => datasets.Find(d => d.Description.Name == name);

static IResult NotFound(string name) =>
    Results.NotFound(new { code = "NOT_FOUND", message = $"Dataset '{name}' does not exist." });

static AnalyticsReport Run(Dataset dataset, AnalyticsQuery query)
{
    var watch = Stopwatch.StartNew();
    var timeField = query.TimeField ?? dataset.Description.TimeField;
    var matched = dataset.Records
        .Where(r => InTime(r, timeField, query.From, query.To) && query.Filters.All(f => Holds(r, f)))
        .ToList();

    IEnumerable<Item> grouped = matched;
    foreach (var grouping in query.GroupBy.Where(g => g.Limit is not null))
    {
        // Only the most frequent values of this field keep their groups.
        var kept = matched.GroupBy(r => Text(r, grouping.Field)).OrderByDescending(g => g.Count())
            .Take(grouping.Limit!.Value).Select(g => g.Key).ToHashSet();
        grouped = grouped.Where(r => kept.Contains(Text(r, grouping.Field)));
    }

    var rows = grouped
        .GroupBy(r => string.Join('\n', query.GroupBy.Select(g => Text(r, g.Field))))
        .Select(g => new ReportRow(
            query.GroupBy.ToDictionary(q => q.Field, q => g.First().TryGetValue(q.Field, out var v) ? (object?)v : null),
            query.Measures.ToDictionary(m => m.Name, m => Aggregate(g, m))))
        .Take(query.Limit ?? int.MaxValue)
        .ToList();
    return new AnalyticsReport(dataset.Description.Name, query.GroupBy.Select(g => g.Field).ToList(),
        query.Measures.Select(m => m.Name).ToList(), rows, matched.Count, watch.Elapsed);
}

static bool InTime(Item record, string? field, DateTimeOffset? from, DateTimeOffset? to) =>
    from is null && to is null
    || DateTimeOffset.TryParse(field is null ? null : Text(record, field), CultureInfo.InvariantCulture, out var time)
        && !(time < from) && !(time > to);

static bool Holds(Item record, QueryFilter filter)
{
    var text = Text(record, filter.Field);
    var values = filter.Values ?? [];
    return filter.Operator switch
    {
        QueryOperator.Equals => Compare(text, values[0]) == 0,
        QueryOperator.NotEquals => Compare(text, values[0]) != 0,
        QueryOperator.In => values.Any(v => Compare(text, v) == 0),
        QueryOperator.Range => Compare(text, values[0]) >= 0 && Compare(text, values[1]) <= 0,
        _ => text is not null,
    };
}

// Numbers compare as numbers, other values as text; a missing value sorts first.
static int Compare(string? value, string other) =>
    double.TryParse(value, CultureInfo.InvariantCulture, out var x) && double.TryParse(other, CultureInfo.InvariantCulture, out var y)
        ? x.CompareTo(y)
        : string.CompareOrdinal(value, other);

static string? Text(Item record, string field) =>
    !record.TryGetValue(field, out var value) ? null
        : value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();

static double Aggregate(IEnumerable<Item> records, Measure measure)
{
    if (measure.Aggregate == AggregateFunction.Count)
    {
        return records.Count();
    }

    var values = records
        .Select(r => measure.Field is not null && r.TryGetValue(measure.Field, out var v) && v.ValueKind == JsonValueKind.Number
            ? v.GetDouble() : (double?)null)
        .OfType<double>()
        .ToList();
    // No values gives 0: NaN can't be written as JSON.
    return values.Count == 0 ? 0 : measure.Aggregate switch
    {
        AggregateFunction.Sum => values.Sum(),
        AggregateFunction.Average => values.Average(),
        AggregateFunction.Minimum => values.Min(),
        _ => values.Max(),
    };
}

internal sealed record Dataset(DatasetDescription Description, List<Item> Records);
