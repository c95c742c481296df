/*
 * Converts text, or a boxed int, double or bool, into IFC measure values for the IFC4 or the
 * IFC2x3 schema. The string converters first let an optional type hint pick the value type. They
 * then try boolean, integer and real parsing in that order, and keep the text as a label when
 * nothing parses. Numbers are parsed with the invariant culture, so only a dot counts as a decimal
 * separator.
 */
using System;
using System.Globalization;
using Xbim.Ifc4.MeasureResource;

namespace BIMModule.Helpers;

public static class IfcPropertyValueConverter
{
    /// <summary>
    /// With no hint, 42 gives IfcInteger and 42.5 gives IfcReal. The text 3000000000 overflows int
    /// and becomes IfcReal, and 1,5 parses as no number and stays an IfcLabel. With hint
    /// IfcLengthMeasure, 42 becomes IfcReal, because the hint is checked before the integer step.
    /// </summary>
    public static IfcValue ToIfc4Value(string value, string typeHint = null)
    {
        if (TryCreateIfc4FromHint(value, typeHint, out var result))
            return result;

        if (bool.TryParse(value, out bool boolVal))
            return new IfcBoolean(boolVal);

        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intVal))
            return new IfcInteger(intVal);

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dblVal))
            return new IfcReal(dblVal);

        return new IfcLabel(value);
    }
    
    /// <summary>
    /// Follows the same order as ToIfc4Value but yields IFC2x3 types. Its hint step knows fewer
    /// words, so a hint mentioning only Area or Volume has no effect and 42 still comes back as
    /// IfcInteger.
    /// </summary>
    public static Xbim.Ifc2x3.MeasureResource.IfcValue ToIfc2x3Value(string value, string typeHint = null)
    {
        if (TryCreateIfc2x3FromHint(value, typeHint, out var result))
            return result;

        if (bool.TryParse(value, out bool boolVal))
            return new Xbim.Ifc2x3.MeasureResource.IfcBoolean(boolVal);

        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intVal))
            return new Xbim.Ifc2x3.MeasureResource.IfcInteger(intVal);

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dblVal))
            return new Xbim.Ifc2x3.MeasureResource.IfcReal(dblVal);

        return new Xbim.Ifc2x3.MeasureResource.IfcLabel(value);
    }

    /// <summary>
    /// Maps only int, double and bool to typed values; any other object, such as a long or a float,
    /// becomes a label holding its ToString text.
    /// </summary>
    public static IfcValue ToIfc4Value(object value)
    {
        return value switch
        {
            int intVal => new IfcInteger(intVal),
            double dblVal => new IfcReal(dblVal),
            bool boolVal => new IfcBoolean(boolVal),
            _ => new IfcLabel(value.ToString() ?? string.Empty)
        };
    }

    /// <summary>
    /// Matches hint words as case-insensitive substrings, so names like IfcPositiveLengthMeasure or
    /// IfcAreaMeasure select a real. If the hinted word is present but the text does not parse, it
    /// returns false and the generic order decides, so hint Boolean with text 1 ends up as
    /// IfcInteger(1).
    /// </summary>
    private static bool TryCreateIfc4FromHint(string value, string typeHint, out IfcValue result)
    {
        result = null;
        if (string.IsNullOrEmpty(typeHint))
            return false;

        var hint = typeHint;

        if (hint.Contains("Boolean", StringComparison.OrdinalIgnoreCase)
            && bool.TryParse(value, out bool boolVal))
        {
            result = new IfcBoolean(boolVal);
            return true;
        }

        if (hint.Contains("Integer", StringComparison.OrdinalIgnoreCase)
            && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intVal))
        {
            result = new IfcInteger(intVal);
            return true;
        }

        if ((hint.Contains("Real", StringComparison.OrdinalIgnoreCase)
            || hint.Contains("Length", StringComparison.OrdinalIgnoreCase)
            || hint.Contains("Area", StringComparison.OrdinalIgnoreCase)
            || hint.Contains("Volume", StringComparison.OrdinalIgnoreCase))
            && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dblVal))
        {
            result = new IfcReal(dblVal);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirrors TryCreateIfc4FromHint, except that only Real and Length select a real value.
    /// </summary>
    private static bool TryCreateIfc2x3FromHint(string value, string typeHint, out Xbim.Ifc2x3.MeasureResource.IfcValue result)
    {
        result = null;
        if (string.IsNullOrEmpty(typeHint))
            return false;

        var hint = typeHint;

        if (hint.Contains("Boolean", StringComparison.OrdinalIgnoreCase)
            && bool.TryParse(value, out bool boolVal))
        {
            result = new Xbim.Ifc2x3.MeasureResource.IfcBoolean(boolVal);
            return true;
        }

        if (hint.Contains("Integer", StringComparison.OrdinalIgnoreCase)
            && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intVal))
        {
            result = new Xbim.Ifc2x3.MeasureResource.IfcInteger(intVal);
            return true;
        }

        if ((hint.Contains("Real", StringComparison.OrdinalIgnoreCase)
            || hint.Contains("Length", StringComparison.OrdinalIgnoreCase))
            && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dblVal))
        {
            result = new Xbim.Ifc2x3.MeasureResource.IfcReal(dblVal);
            return true;
        }

        return false;
    }
}
