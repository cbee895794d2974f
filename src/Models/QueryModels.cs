using System.Collections.Generic;

namespace Dravonix.Sdk.Analytics.Models;

/// <summary>One atomic filter: field AND the operator-specific values.</summary>
public sealed record QueryFilter(string Field, QueryOperator Operator = QueryOperator.Equals, IReadOnlyList<string>? Values = null);

/// <summary>One grouping dimension, optionally capping the number of distinct groups.</summary>
public sealed record QueryGrouping(string Field, int? Limit = null);

/// <summary>One aggregate measure: the function to run and an optional field.</summary>
public sealed record Measure(string Name, AggregateFunction Aggregate, string? Field = null);
