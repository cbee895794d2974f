using System;
using System.Collections.Generic;

namespace Dravonix.Sdk.Analytics.Models;

/// <summary>One field schema entry exposed in a dataset's catalog.</summary>
public sealed record DatasetField(string Name, DatasetFieldType Type);

/// <summary>Schema and retention metadata for a registered dataset.</summary>
public sealed record DatasetDescription(string Name, string Description, IReadOnlyList<DatasetField> Fields, TimeSpan Retention, string? TimeField);
