using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

using Dravonix.Sdk.Analytics.DependencyInjection;
using Dravonix.Sdk.Analytics.Models;
using Dravonix.Sdk.Core;
using Dravonix.Sdk.Core.Authentication;
using Dravonix.Sdk.Core.Errors;

namespace Dravonix.Sdk.Analytics.Tests;

public sealed class StandInServer : WebApplicationFactory<Program>
{
    public StandInServer()
    {
        // Port 0 lets Kestrel pick a free port. A real socket is needed because the transport
        // creates its own HttpClient rather than using the factory's in-memory client. Starting
        // here means ClientOptions.BaseAddress holds the bound address before any test reads it.
        UseKestrel(0);
        StartServer();
    }
}

public sealed class StandInServerTests(StandInServer server) : IClassFixture<StandInServer>
{
    // Records of "requests" from 2026-01-01 to 2026-01-02 with a 2xx status: auth, api x2, web x2.
    private static readonly AnalyticsQuery Query = new()
    {
        Dataset = "requests",
        From = DateTimeOffset.Parse("2026-01-01T00:00:00Z"),
        To = DateTimeOffset.Parse("2026-01-02T23:59:59Z"),
        Filters = [new("status", QueryOperator.Range, ["200", "299"])],
        GroupBy = [new("service", 2)],
        Measures = [new("count", AggregateFunction.Count), new("averageLatencyMs", AggregateFunction.Average, "latencyMs")],
        Limit = 1,
    };

    /// <summary>
    /// The primary constructor parameter is in scope for field initializers, so each test instance
    /// points its SDK at the shared server.
    /// </summary>
    private readonly IDravonixAnalyticsSdk _sdk = Resolve(new ServiceCollection()
        .AddDravonixAnalyticsSdk(o => o.BaseAddress = server.ClientOptions.BaseAddress));

    [Fact]
    public async Task ListsTheDatasets()
    {
        var datasets = await _sdk.Datasets.ListAsync();

        Assert.Equal(["requests", "deployments"], datasets.Select(d => d.Name));
    }

    [Fact]
    public async Task DescribesADataset()
    {
        var requests = await _sdk.Datasets.DescribeAsync("requests");

        Assert.Equal(("time", TimeSpan.FromDays(30)), (requests.TimeField, requests.Retention));
        // Index 3 is the fourth declared field. DatasetField compares by value, so the name and
        // the type must both match.
        Assert.Equal(new DatasetField("cached", DatasetFieldType.Boolean), requests.Fields[3]);
    }

    [Fact]
    public async Task UnknownDatasetIsNotFound()
    {
        var error = await Assert.ThrowsAsync<DravonixSdkException>(() => _sdk.Datasets.DescribeAsync("missing"));

        Assert.Equal("NOT_FOUND", error.Code);
    }

    [Fact]
    public async Task QueryAppliesTimeRangeFilterGroupingAndLimits()
    {
        var report = await _sdk.Queries.QueryAsync(Query);

        // The grouping limit drops auth, the least frequent service; the row limit keeps api.
        AssertApiOnly(report);
    }

    [Fact]
    public async Task CountsMatchingRecords()
    {
        var query = new AnalyticsQuery { Dataset = "requests", Filters = [new("cached", QueryOperator.Equals, ["true"])] };

        // With no time range or grouping, every record whose cached value reads as the text "true"
        // counts.
        Assert.Equal(3, await _sdk.Queries.CountAsync(query));
    }

    [Fact]
    public async Task ExportedJsonReadsBackAsTheReport()
    {
        var json = await _sdk.Queries.ExportReportAsync(Query);

        // Reading the export back with the shared options checks that the export uses the same
        // JSON names as the report type.
        AssertApiOnly(JsonSerializer.Deserialize<AnalyticsReport>(json, DravonixSdkJson.Options)!);
    }

    [Fact]
    public async Task TokenProviderIsAskedForEachCall()
    {
        var provider = new CountingTokenProvider();
        var sdk = Resolve(new ServiceCollection()
            .AddDravonixAnalyticsSdk(o => o.BaseAddress = server.ClientOptions.BaseAddress, provider));

        Assert.Equal(2, (await sdk.Datasets.ListAsync()).Count);
        // A single list call must ask for exactly one token, which shows the token is fetched per
        // request.
        Assert.Equal(1, provider.Calls);
    }

    private static IDravonixAnalyticsSdk Resolve(IServiceCollection services)
        => services.BuildServiceProvider().GetRequiredService<IDravonixAnalyticsSdk>();

    private static void AssertApiOnly(AnalyticsReport report)
    {
        // TotalCount counts every record matched by time and filter, before the grouping limit or
        // row limit removes any.
        Assert.Equal(5, report.TotalCount);
        Assert.Equal(["service"], report.Groupings);
        var row = Assert.Single(report.Rows);
        // The value is compared through ToString, so the test holds whatever object type the
        // grouping value is read back as.
        Assert.Equal("api", row.Groupings["service"]?.ToString());
        Assert.Equal(new Dictionary<string, double> { ["count"] = 2, ["averageLatencyMs"] = 110 }, row.Measures);
    }

    private sealed class CountingTokenProvider : IDravonixAccessTokenProvider
    {
        public int Calls { get; private set; }

        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            Calls++;
            return Task.FromResult("token");
        }
    }
}
