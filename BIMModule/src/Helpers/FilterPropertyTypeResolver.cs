using System.Globalization;
using BIMModule.Types;

namespace BIMModule.Helpers;

/// <summary>
/// Infers a <see cref="FilterPropertyValueType"/> from an <see cref="IfcProperty"/>
/// and merges observations across multiple elements to produce a single type per
/// (propertySet, propertyName) pair.
/// </summary>
public static class FilterPropertyTypeResolver
{
    // Well-known root (non-IFC-set) parameters that always have a fixed type.
    private static readonly Dictionary<string, FilterPropertyValueType> KnownRootPropertyTypes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Name"]         = FilterPropertyValueType.String,
            ["Global ID"]    = FilterPropertyValueType.String,
            ["IfcProductLabel"] = FilterPropertyValueType.Integer,
            ["Element class"] = FilterPropertyValueType.String,
            ["IFC type"]     = FilterPropertyValueType.String,
        };

    /// <summary>Resolves the type for a well-known root property by name.</summary>
    public static FilterPropertyValueType ResolveRootProperty(string propertyName) =>
        KnownRootPropertyTypes.TryGetValue(propertyName, out var t) ? t : FilterPropertyValueType.String;

    /// <summary>
    /// Infers the value type from a single <see cref="IfcProperty"/> instance.
    /// </summary>
    public static FilterPropertyValueType Resolve(IfcProperty property)
    {
        // Quantities are inherently numeric regardless of the value string.
        if (property.DefinitionKind == IfcProperty.PropertyDefinitionKind.Quantity)
            return FilterPropertyValueType.Number;

        // Try the IFC type hint first (e.g. "IfcBoolean", "IfcReal", "IfcLabel").
        if (!string.IsNullOrEmpty(property.ValueTypeHint))
        {
            // Hint matching can fail (Unknown), and only then does the raw value decide; a
            // recognised hint always wins over what the value looks like.
            var fromHint = FromIfcTypeHint(property.ValueTypeHint);
            if (fromHint != FilterPropertyValueType.Unknown)
                return fromHint;
        }

        // Fall back to value-based inference.
        return InferFromValue(property.PropertyValue);
    }

    /// <summary>
    /// Merges two type observations for the same property across multiple elements.
    /// Numeric types are promoted to <see cref="FilterPropertyValueType.Number"/> when
    /// mixed. Any other mismatch becomes <see cref="FilterPropertyValueType.String"/>.
    /// </summary>
    public static FilterPropertyValueType Merge(FilterPropertyValueType existing,
                                                FilterPropertyValueType next)
    {
        // Unknown acts as the identity, so folding observations from an Unknown start yields the
        // first real type seen.
        if (existing == FilterPropertyValueType.Unknown)
            return next;
        if (next == FilterPropertyValueType.Unknown)
            return existing;
        if (existing == next)
            return existing;

        // Integer and Number can coexist — treat as Number.
        if (IsNumeric(existing) && IsNumeric(next))
            return FilterPropertyValueType.Number;

        // Any other mismatch falls back to String.
        return FilterPropertyValueType.String;
    }

    // ------------------------------------------------------------------ //
    // Private helpers
    // ------------------------------------------------------------------ //

    private static bool IsNumeric(FilterPropertyValueType type) =>
        type is FilterPropertyValueType.Integer or FilterPropertyValueType.Number;

    /// <summary>
    /// Order matters because a hint can contain more than one keyword: Boolean is tested before
    /// Integer, Integer and Count before the real-number keywords, and the string keywords come
    /// last.
    /// </summary>
    private static FilterPropertyValueType FromIfcTypeHint(string hint)
    {
        // Match known keywords case-insensitively.
        if (hint.Contains("Boolean", StringComparison.OrdinalIgnoreCase))
            return FilterPropertyValueType.Boolean;

        // Anything mentioning Count counts as Integer even if it also contains Measure or Real,
        // since this check runs first.
        if (hint.Contains("Integer", StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Count",   StringComparison.OrdinalIgnoreCase))
            return FilterPropertyValueType.Integer;

        if (hint.Contains("Real",    StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Measure", StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Ratio",   StringComparison.OrdinalIgnoreCase))
            return FilterPropertyValueType.Number;

        if (hint.Contains("String",     StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Label",      StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Text",       StringComparison.OrdinalIgnoreCase) ||
            hint.Contains("Identifier", StringComparison.OrdinalIgnoreCase))
            return FilterPropertyValueType.String;

        return FilterPropertyValueType.Unknown;
    }

    /// <summary>
    /// Tests run from narrowest to widest: "true" is Boolean, "42" is Integer, "4.2" or "1e3" is
    /// Number, and anything else is String.
    /// </summary>
    private static FilterPropertyValueType InferFromValue(string? value)
    {
        // Blank text and the literal "null" give Unknown instead of String, so empty cells do not
        // push a merged type to String.
        if (string.IsNullOrWhiteSpace(value) || value == "null")
            return FilterPropertyValueType.Unknown;

        if (bool.TryParse(value, out _))
            return FilterPropertyValueType.Boolean;

        // Values outside the int range fail here and fall through to the double parse, so a very
        // large whole number is classed as Number.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            return FilterPropertyValueType.Integer;

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            return FilterPropertyValueType.Number;

        return FilterPropertyValueType.String;
    }
}
