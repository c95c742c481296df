namespace BIMModule.Types
{
    /// <summary>
    /// Logical comparison between filter expression and IFC property value.
    /// </summary>
    public enum FilterComparisonOperator
    {
        /// <summary>
        /// Value 0, so an unset operator reads as Equals.
        /// </summary>
        Equals,
        NotEquals,
        Contains,
        NotContains,
        StartsWith,
        EndsWith,
        GreaterThan,
        LessThan,
        GreaterOrEqual,
        LessOrEqual
    }

    /// <summary>
    /// IFC value kind used for filter normalization and validation.
    /// </summary>
    public enum FilterPropertyValueType
    {
        /// <summary>
        /// Value 0, so an unset value type reads as Unknown.
        /// </summary>
        Unknown,
        String,
        Integer,
        Number,
        Boolean
    }
}
