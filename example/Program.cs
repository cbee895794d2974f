/*
 * Resolves the SDK from a service collection aimed at the first command-line argument, or a local
 * default address, then prints every dataset, the fields of "requests", and the count and exported
 * report of a query. The query keeps records whose status lies between 200 and 299, groups them by
 * service, and measures each group's record count and average latency.
 */
using Microsoft.Extensions.DependencyInjection;

using Dravonix.Sdk.Analytics;
using Dravonix.Sdk.Analytics.DependencyInjection;
using Dravonix.Sdk.Analytics.Models;

var address = new Uri(args.FirstOrDefault() ?? "http://127.0.0.1:5080/");
var sdk = new ServiceCollection()
    .AddDravonixAnalyticsSdk(o => o.BaseAddress = address)
    .BuildServiceProvider()
    .GetRequiredService<IDravonixAnalyticsSdk>();

foreach (var dataset in await sdk.Datasets.ListAsync())
{
    Console.WriteLine($"{dataset.Name}: {dataset.Description}");
}

var requests = await sdk.Datasets.DescribeAsync("requests");
Console.WriteLine($"{requests.Name}: {string.Join(", ", requests.Fields)}");

var query = new AnalyticsQuery
{
    Dataset = "requests",
    Filters = [new("status", QueryOperator.Range, ["200", "299"])],
    GroupBy = [new("service")],
    Measures = [new("count", AggregateFunction.Count), new("averageLatencyMs", AggregateFunction.Average, "latencyMs")],
};
Console.WriteLine($"count: {await sdk.Queries.CountAsync(query)}");
Console.WriteLine(await sdk.Queries.ExportReportAsync(query));
