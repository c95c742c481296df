/*
 * Maps a filter property's value type to the comparison operators offered for it. GetOperators is
 * a single switch that returns one of four static lists, each built once when the class is first
 * used. String, the two numeric types and Boolean each have their own list, and any other value,
 * including Unknown, gets the default list. The same array instance comes back on every call, so a
 * caller that casts it back to an array and changes it would change what every later caller sees.
 */
using BIMModule.Types;

namespace BIMModule.Helpers;

/// <summary>
/// Returns the comparison operators that are applicable to a given
/// <see cref="FilterPropertyValueType"/>.
/// </summary>
public static class FilterOperatorCatalog
{
    // Shared operator lists — reused across many properties, so allocated once.
    private static readonly IReadOnlyList<FilterOperatorOption> StringOperators = new[]
    {
        new FilterOperatorOption(FilterComparisonOperator.Equals),
        new FilterOperatorOption(FilterComparisonOperator.NotEquals),
        new FilterOperatorOption(FilterComparisonOperator.Contains),
        new FilterOperatorOption(FilterComparisonOperator.NotContains),
        new FilterOperatorOption(FilterComparisonOperator.StartsWith),
        new FilterOperatorOption(FilterComparisonOperator.EndsWith),
    };

    /// <summary>
    /// Integer and Number both map to this list, so a property keeps the same operators when its
    /// observed type widens from Integer to Number.
    /// </summary>
    private static readonly IReadOnlyList<FilterOperatorOption> NumericOperators = new[]
    {
        new FilterOperatorOption(FilterComparisonOperator.Equals),
        new FilterOperatorOption(FilterComparisonOperator.NotEquals),
        new FilterOperatorOption(FilterComparisonOperator.GreaterThan),
        new FilterOperatorOption(FilterComparisonOperator.LessThan),
        new FilterOperatorOption(FilterComparisonOperator.GreaterOrEqual),
        new FilterOperatorOption(FilterComparisonOperator.LessOrEqual),
    };

    /// <summary>
    /// True/false values get only equality checks, because ordering and substring operators have no
    /// meaning for them.
    /// </summary>
    private static readonly IReadOnlyList<FilterOperatorOption> BooleanOperators = new[]
    {
        new FilterOperatorOption(FilterComparisonOperator.Equals),
        new FilterOperatorOption(FilterComparisonOperator.NotEquals),
    };

    /// <summary>
    /// Fallback for Unknown or any unlisted value type: equality plus Contains, which is the string
    /// list without NotContains, StartsWith and EndsWith.
    /// </summary>
    private static readonly IReadOnlyList<FilterOperatorOption> DefaultOperators = new[]
    {
        new FilterOperatorOption(FilterComparisonOperator.Equals),
        new FilterOperatorOption(FilterComparisonOperator.NotEquals),
        new FilterOperatorOption(FilterComparisonOperator.Contains),
    };

    /// <summary>Returns the operator list appropriate for the supplied value type.</summary>
    public static IReadOnlyList<FilterOperatorOption> GetOperators(FilterPropertyValueType valueType) =>
        valueType switch
        {
            FilterPropertyValueType.String   => StringOperators,
            FilterPropertyValueType.Integer  => NumericOperators,
            FilterPropertyValueType.Number   => NumericOperators,
            FilterPropertyValueType.Boolean  => BooleanOperators,
            _                                => DefaultOperators,
        };
}
