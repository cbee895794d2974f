/*
 * Enumerations naming dataset field types, query filter operators and aggregate functions.
 */
namespace Dravonix.Sdk.Analytics.Models;

public enum DatasetFieldType
{
    Keyword,
    Text,
    Long,
    Decimal,
    Boolean,
    Timestamp
}

public enum QueryOperator
{
    Equals,
    NotEquals,
    In,
    Range,
    Exists
}

public enum AggregateFunction
{
    Count,
    Sum,
    Average,
    Minimum,
    Maximum
}
