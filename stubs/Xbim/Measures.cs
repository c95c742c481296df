// Stand-in for the Xbim toolkit (see Common.cs): the measure and value types, each one value.
using System;
using Xbim.Common;

namespace Xbim.Ifc4.MeasureResource {
    public interface IfcValue : Xbim.Ifc4.Interfaces.IIfcValue { }

    public struct IfcLabel : IfcValue {
        readonly string value;
        public IfcLabel(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcLabel(string v) => new IfcLabel(v);
        public static implicit operator string(IfcLabel v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcText : IfcValue {
        readonly string value;
        public IfcText(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcText(string v) => new IfcText(v);
        public static implicit operator string(IfcText v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcIdentifier : IfcValue {
        readonly string value;
        public IfcIdentifier(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcIdentifier(string v) => new IfcIdentifier(v);
        public static implicit operator string(IfcIdentifier v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcBoolean : IfcValue {
        readonly bool value;
        public IfcBoolean(bool v) { value = v; }
        public object Value => value;
        public static implicit operator IfcBoolean(bool v) => new IfcBoolean(v);
        public static implicit operator bool(IfcBoolean v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcInteger : IfcValue {
        readonly long value;
        public IfcInteger(long v) { value = v; }
        public object Value => value;
        public static implicit operator IfcInteger(long v) => new IfcInteger(v);
        public static implicit operator long(IfcInteger v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcReal : IfcValue {
        readonly double value;
        public IfcReal(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcReal(double v) => new IfcReal(v);
        public static implicit operator double(IfcReal v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcLengthMeasure : IfcValue {
        readonly double value;
        public IfcLengthMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcLengthMeasure(double v) => new IfcLengthMeasure(v);
        public static implicit operator double(IfcLengthMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcPositiveLengthMeasure : IfcValue {
        readonly double value;
        public IfcPositiveLengthMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcPositiveLengthMeasure(double v) => new IfcPositiveLengthMeasure(v);
        public static implicit operator double(IfcPositiveLengthMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcNonNegativeLengthMeasure : IfcValue {
        readonly double value;
        public IfcNonNegativeLengthMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcNonNegativeLengthMeasure(double v) => new IfcNonNegativeLengthMeasure(v);
        public static implicit operator double(IfcNonNegativeLengthMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcNormalisedRatioMeasure : IfcValue {
        readonly double value;
        public IfcNormalisedRatioMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcNormalisedRatioMeasure(double v) => new IfcNormalisedRatioMeasure(v);
        public static implicit operator double(IfcNormalisedRatioMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcAreaMeasure : IfcValue {
        readonly double value;
        public IfcAreaMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcAreaMeasure(double v) => new IfcAreaMeasure(v);
        public static implicit operator double(IfcAreaMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcVolumeMeasure : IfcValue {
        readonly double value;
        public IfcVolumeMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcVolumeMeasure(double v) => new IfcVolumeMeasure(v);
        public static implicit operator double(IfcVolumeMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcMassMeasure : IfcValue {
        readonly double value;
        public IfcMassMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcMassMeasure(double v) => new IfcMassMeasure(v);
        public static implicit operator double(IfcMassMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcTimeMeasure : IfcValue {
        readonly double value;
        public IfcTimeMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcTimeMeasure(double v) => new IfcTimeMeasure(v);
        public static implicit operator double(IfcTimeMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcCountMeasure : IfcValue {
        readonly double value;
        public IfcCountMeasure(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcCountMeasure(double v) => new IfcCountMeasure(v);
        public static implicit operator double(IfcCountMeasure v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcParameterValue : IfcValue, Xbim.Ifc4.Interfaces.IIfcTrimmingSelect {
        readonly double value;
        public IfcParameterValue(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcParameterValue(double v) => new IfcParameterValue(v);
        public static implicit operator double(IfcParameterValue v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcTimeStamp : IfcValue {
        readonly long value;
        public IfcTimeStamp(long v) { value = v; }
        public object Value => value;
        public static implicit operator IfcTimeStamp(long v) => new IfcTimeStamp(v);
        public static implicit operator long(IfcTimeStamp v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcDimensionCount : IfcValue {
        readonly long value;
        public IfcDimensionCount(long v) { value = v; }
        public object Value => value;
        public static implicit operator IfcDimensionCount(long v) => new IfcDimensionCount(v);
        public static implicit operator long(IfcDimensionCount v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Xbim.Ifc2x3.MeasureResource {
    public interface IfcValue : IExpressValueType { }

    public struct IfcLabel : IfcValue {
        readonly string value;
        public IfcLabel(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcLabel(string v) => new IfcLabel(v);
        public static implicit operator string(IfcLabel v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcText : IfcValue {
        readonly string value;
        public IfcText(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcText(string v) => new IfcText(v);
        public static implicit operator string(IfcText v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcIdentifier : IfcValue {
        readonly string value;
        public IfcIdentifier(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcIdentifier(string v) => new IfcIdentifier(v);
        public static implicit operator string(IfcIdentifier v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcBoolean : IfcValue {
        readonly bool value;
        public IfcBoolean(bool v) { value = v; }
        public object Value => value;
        public static implicit operator IfcBoolean(bool v) => new IfcBoolean(v);
        public static implicit operator bool(IfcBoolean v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcInteger : IfcValue {
        readonly long value;
        public IfcInteger(long v) { value = v; }
        public object Value => value;
        public static implicit operator IfcInteger(long v) => new IfcInteger(v);
        public static implicit operator long(IfcInteger v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
    public struct IfcReal : IfcValue {
        readonly double value;
        public IfcReal(double v) { value = v; }
        public object Value => value;
        public static implicit operator IfcReal(double v) => new IfcReal(v);
        public static implicit operator double(IfcReal v) => v.value;
        public override string ToString() => System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Xbim.Ifc4.UtilityResource {
    public struct IfcGloballyUniqueId : IExpressValueType {
        readonly string value;
        public IfcGloballyUniqueId(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcGloballyUniqueId(string v) => new IfcGloballyUniqueId(v);
        public static implicit operator string(IfcGloballyUniqueId v) => v.value;
        public static implicit operator IfcGloballyUniqueId(Guid g) => FromGuid(g);
        public static IfcGloballyUniqueId FromGuid(Guid g) => new IfcGloballyUniqueId(Compress(g));

        /// <summary>The 128 bits of the GUID (its hex digits in order) as 22 IFC base-64 characters, the first holding 2 bits.</summary>
        internal static string Compress(Guid g) {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
            var n = System.Numerics.BigInteger.Parse("0" + g.ToString("N"), System.Globalization.NumberStyles.HexNumber);
            var chars = new char[22];
            for (int i = 21; i >= 0; i--, n >>= 6) chars[i] = digits[(int)(n & 63)];
            return new string(chars);
        }
        public override string ToString() => value;
    }
}

namespace Xbim.Ifc2x3.UtilityResource {
    public struct IfcGloballyUniqueId : IExpressValueType {
        readonly string value;
        public IfcGloballyUniqueId(string v) { value = v; }
        public object Value => value;
        public static implicit operator IfcGloballyUniqueId(string v) => new IfcGloballyUniqueId(v);
        public static implicit operator string(IfcGloballyUniqueId v) => v.value;
        public static implicit operator IfcGloballyUniqueId(Guid g) => FromGuid(g);
        public static IfcGloballyUniqueId FromGuid(Guid g) => new IfcGloballyUniqueId(Xbim.Ifc4.UtilityResource.IfcGloballyUniqueId.Compress(g));
        public override string ToString() => value;
    }
}
