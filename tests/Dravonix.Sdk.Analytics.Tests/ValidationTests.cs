/*
 * Registers a recording transport in place of HTTP, so requests are captured rather than sent.
 * Tests then check what a count query sends. They also check that blank dataset names and an
 * inverted time range fail before anything reaches the transport.
 */
using Microsoft.Extensions.DependencyInjection;

using Dravonix.Sdk.Analytics.DependencyInjection;
using Dravonix.Sdk.Analytics.Models;
using Dravonix.Sdk.Core.Errors;
using Dravonix.Sdk.Core.Transport;

namespace Dravonix.Sdk.Analytics.Tests;

public sealed class ValidationTests
{
    private readonly RecordingTransport _transport = new();
    private readonly IDravonixAnalyticsSdk _sdk;

    public ValidationTests()
    {
        _sdk = new ServiceCollection().AddDravonixAnalyticsSdk(_transport)
            .BuildServiceProvider().GetRequiredService<IDravonixAnalyticsSdk>();
    }

    [Fact]
    public async Task CountSendsTheQueryWithoutGroupingsOrLimitAndReturnsTheTotal()
    {
        var query = new AnalyticsQuery { Dataset = "requests", GroupBy = [new("service", 2)], Limit = 1 };

        // 7 is the TotalCount of the transport's canned report, so this shows the count comes from
        // TotalCount.
        Assert.Equal(7, await _sdk.Queries.CountAsync(query));

        var request = Assert.Single(_transport.Requests);
        Assert.Equal(("POST", "api/observability/analytics/query"), (request.Method, request.Path));
        var sent = Assert.IsType<AnalyticsQuery>(request.Body);
        // The dataset is kept, but the row limit and groupings are cleared before sending; the
        // caller's query still has them.
        Assert.Equal(("requests", null), (sent.Dataset, sent.Limit));
        Assert.Empty(sent.GroupBy);
    }

    [Fact]
    public async Task BlankDatasetNamesAreRejectedBeforeSending()
    {
        // A name of only whitespace is rejected just as an empty one is.
        await Assert.ThrowsAnyAsync<ArgumentException>(() => _sdk.Datasets.DescribeAsync(" "));
        await Assert.ThrowsAnyAsync<ArgumentException>(() => _sdk.Queries.QueryAsync(new AnalyticsQuery { Dataset = "" }));
        Assert.Empty(_transport.Requests);
    }

    [Fact]
    public async Task InvertedTimeRangeIsAnInvalidRequest()
    {
        var query = new AnalyticsQuery { Dataset = "requests", From = DateTimeOffset.UtcNow, To = DateTimeOffset.UtcNow.AddDays(-1) };

        var error = await Assert.ThrowsAsync<DravonixSdkException>(() => _sdk.Queries.CountAsync(query));

        // Unlike blank names, an inverted range is reported as DravonixSdkException with code
        // INVALID_REQUEST, not as ArgumentException.
        Assert.Equal("INVALID_REQUEST", error.Code);
        Assert.Empty(_transport.Requests);
    }

    private sealed class RecordingTransport : IDravonixTransport
    {
        public List<DravonixSdkRequest> Requests { get; } = [];

        public Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken = default)
        {
            Requests.Add(request);
            // The cast succeeds only when T is AnalyticsReport, so this transport serves only
            // calls that read a report.
            object report = new AnalyticsReport("requests", [], [], [], 7, TimeSpan.Zero);
            return Task.FromResult((T)report);
        }
    }
}
