/*
 * Gives each filter property value type a short display label.
 */
using System;

namespace BIMModule.Types;

public static class FilterPropertyValueTypeExtensions
{
    /// <summary>
    /// Unlike the operator labels, unmatched values map to the fixed text "Unknown" rather than the
    /// enum name.
    /// </summary>
    public static string ToDisplayName(this FilterPropertyValueType type)
        => type switch
        {
            FilterPropertyValueType.String => "String",
            FilterPropertyValueType.Integer => "Integer",
            FilterPropertyValueType.Number => "Number",
            FilterPropertyValueType.Boolean => "Boolean",
            _ => "Unknown"
        };
}
