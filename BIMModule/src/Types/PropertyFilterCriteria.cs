/*
 * Immutable description of one property filter: property set, property name, value type, operator
 * and comparison text.
 */
using System;

namespace BIMModule.Types;

public sealed class PropertyFilterCriteria
{
    public string PropertySetName { get; init; } = string.Empty;

    public string PropertyName { get; init; } = string.Empty;

    public FilterPropertyValueType ValueType { get; init; }

    public FilterComparisonOperator Operator { get; init; }

    public string ComparisonValue { get; init; } = string.Empty;

    /// <summary>
    /// Active only when property name and comparison value both have non-whitespace text; an empty
    /// property set name is allowed.
    /// </summary>
    public bool IsActive => !string.IsNullOrWhiteSpace(PropertyName) && !string.IsNullOrWhiteSpace(ComparisonValue);
}
