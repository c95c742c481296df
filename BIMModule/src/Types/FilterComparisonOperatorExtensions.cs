/*
 * Maps each filter comparison operator to a readable label for display, such as NotContains to
 * "Does not contain".
 */
namespace BIMModule.Types;

public static class FilterComparisonOperatorExtensions
{
    /// <summary>
    /// Any value without its own arm, such as an integer cast to the enum, falls back to ToString,
    /// which gives the member name or the bare number.
    /// </summary>
    public static string ToDisplayName(this FilterComparisonOperator op)
        => op switch
        {
            FilterComparisonOperator.Equals => "Equals",
            FilterComparisonOperator.NotEquals => "Not equals",
            FilterComparisonOperator.Contains => "Contains",
            FilterComparisonOperator.NotContains => "Does not contain",
            FilterComparisonOperator.StartsWith => "Starts with",
            FilterComparisonOperator.EndsWith => "Ends with",
            FilterComparisonOperator.GreaterThan => "Greater than",
            FilterComparisonOperator.LessThan => "Less than",
            FilterComparisonOperator.GreaterOrEqual => "Greater or equal",
            FilterComparisonOperator.LessOrEqual => "Less or equal",
            _ => op.ToString()
        };
}
