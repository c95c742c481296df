/*
 * Pairs a comparison operator with its display label, computed once at construction via
 * ToDisplayName.
 */
namespace BIMModule.Types;

public sealed class FilterOperatorOption
{
    public FilterOperatorOption(FilterComparisonOperator operatorKind)
    {
        Operator = operatorKind;
        DisplayName = operatorKind.ToDisplayName();
    }

    public FilterComparisonOperator Operator { get; }

    public string DisplayName { get; }
}
