/*
 * Decides whether an IFC node passes a single property filter. Matches looks up the property's
 * text value, either among the node's root properties when no set name is given or by a dotted
 * path under a named property set. It then hands that value to Compare, which picks numeric,
 * boolean or string comparison from the criteria's value type. Numeric and boolean comparisons
 * fall back to the string rules whenever either side fails to parse, so every comparison ends in a
 * boolean rather than an error. All members are static and hold no state.
 */
using System.Linq;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;

namespace BIMModule.Helpers
{
    public static class PropertyFilterEvaluator
    {
        /// <summary>
        /// A null or inactive criteria lets every node through. A property that can't be found
        /// rejects the node under every operator, including NotEquals and NotContains.
        /// </summary>
        public static bool Matches(IfcNode node, PropertyFilterCriteria criteria)
        {
            if (criteria == null || !criteria.IsActive) return true;
            if (!TryGetPropertyValue(node, criteria.PropertySetName, criteria.PropertyName, out string actual))
                return false;
            return Compare(actual, criteria.ComparisonValue, criteria.ValueType, criteria.Operator);
        }

        /// <summary>
        /// A blank property name always fails, and a blank set name searches the root properties
        /// instead. Otherwise only the first set whose PropertyName equals the set name, ignoring
        /// case, is searched, even if a later set with the same name holds the property.
        /// </summary>
        public static bool TryGetPropertyValue(IfcNode node, string propertySetName, string propertyName, out string value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(propertyName)) return false;

            if (string.IsNullOrWhiteSpace(propertySetName))
                return TryGetRootPropertyValue(node, propertyName, out value);

            if (node.PropertySets == null) return false;
            var set = node.PropertySets.FirstOrDefault(pset => string.Equals(pset.PropertyName, propertySetName, System.StringComparison.OrdinalIgnoreCase));
            if (set == null) return false;

            return TryGetPropertyValueInSet(set, propertyName, out value);
        }

        /// <summary>
        /// Walks node.GetProperties() and returns the first property whose name matches, ignoring
        /// case. The property sets are gathered into a hash set first so each membership check in
        /// the loop is constant time.
        /// </summary>
        private static bool TryGetRootPropertyValue(IfcNode node, string propertyName, out string value)
        {
            var setPropertyRefs = node.PropertySets != null
                ? new System.Collections.Generic.HashSet<BIMModule.Types.IfcProperty>(node.PropertySets)
                : new System.Collections.Generic.HashSet<BIMModule.Types.IfcProperty>();

            foreach (var property in node.GetProperties())
            {
                if (setPropertyRefs.Contains(property)) continue; // top-level pset itself, not a scalar
                if (string.Equals(property.PropertyName, propertyName, System.StringComparison.OrdinalIgnoreCase))
                {
                    value = property.PropertyValue;
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool TryGetPropertyValueInSet(IfcProperty propertySet, string fullPropertyName, out string value)
        {
            if (propertySet.Children == null)
            {
                value = null;
                return false;
            }

            foreach (var child in propertySet.Children)
            {
                if (TryGetPropertyValueByPath(child, child.PropertyName, fullPropertyName, out value))
                    return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Recurses depth-first, building a dotted name from the set's direct child downward; the
        /// set's own name is not part of the path. Only leaves are compared, so a branch whose name
        /// matches is never returned. Example: a set child Dimensions with a leaf Width gives
        /// Dimensions.Width, which matches a requested name of dimensions.width. The first match in
        /// child order wins.
        /// </summary>
        private static bool TryGetPropertyValueByPath(IfcProperty property, string namePrefix, string fullPropertyName, out string value)
        {
            if (property.Children != null && property.Children.Count > 0)
            {
                foreach (var child in property.Children)
                {
                    // If a level's name is null or empty, no leading dot is added and the child's
                    // name stands alone.
                    string childPrefix = string.IsNullOrEmpty(namePrefix) ? child.PropertyName : namePrefix + "." + child.PropertyName;
                    if (TryGetPropertyValueByPath(child, childPrefix, fullPropertyName, out value))
                        return true;
                }
                value = null;
                return false;
            }

            if (string.Equals(namePrefix, fullPropertyName, System.StringComparison.OrdinalIgnoreCase))
            {
                value = property.PropertyValue;
                return true;
            }

            value = null;
            return false;
        }

        private static bool Compare(string actual, string expected, FilterPropertyValueType valueType, FilterComparisonOperator op)
        {
            // Null sides become empty strings so the string operators below never see null. An
            // empty expected string is then contained in any actual value, and any actual value
            // starts and ends with it.
            actual ??= string.Empty;
            expected ??= string.Empty;

            // Any value type other than Integer, Number or Boolean is compared as text.
            return valueType switch
            {
                FilterPropertyValueType.Integer => CompareNumeric(actual, expected, op, integer: true),
                FilterPropertyValueType.Number => CompareNumeric(actual, expected, op, integer: false),
                FilterPropertyValueType.Boolean => CompareBoolean(actual, expected, op),
                _ => CompareString(actual, expected, op),
            };
        }

        /// <summary>
        /// All text comparisons ignore case. Operators without a case here, such as the ordering
        /// ones reached through the numeric fallback, are treated as equality.
        /// </summary>
        private static bool CompareString(string actual, string expected, FilterComparisonOperator op) => op switch
        {
            FilterComparisonOperator.Equals => string.Equals(actual, expected, System.StringComparison.OrdinalIgnoreCase),
            FilterComparisonOperator.NotEquals => !string.Equals(actual, expected, System.StringComparison.OrdinalIgnoreCase),
            FilterComparisonOperator.Contains => actual.IndexOf(expected, System.StringComparison.OrdinalIgnoreCase) >= 0,
            FilterComparisonOperator.NotContains => actual.IndexOf(expected, System.StringComparison.OrdinalIgnoreCase) < 0,
            FilterComparisonOperator.StartsWith => actual.StartsWith(expected, System.StringComparison.OrdinalIgnoreCase),
            FilterComparisonOperator.EndsWith => actual.EndsWith(expected, System.StringComparison.OrdinalIgnoreCase),
            _ => string.Equals(actual, expected, System.StringComparison.OrdinalIgnoreCase),
        };

        /// <summary>
        /// Only NotEquals is treated as inequality, and every other operator compares the parsed
        /// values for equality. Example: actual yes and expected true under Contains both parse to
        /// true and match.
        /// </summary>
        private static bool CompareBoolean(string actual, string expected, FilterComparisonOperator op)
        {
            if (!TryParseBoolean(actual, out var actualBool) || !TryParseBoolean(expected, out var expectedBool))
                return CompareString(actual, expected, op);

            return op switch
            {
                FilterComparisonOperator.NotEquals => actualBool != expectedBool,
                _ => actualBool == expectedBool,
            };
        }

        private static bool CompareNumeric(string actual, string expected, FilterComparisonOperator op, bool integer)
        {
            if (!TryParseNumber(actual, integer, out var actualNum) || !TryParseNumber(expected, integer, out var expectedNum))
            {
                // Fall back to string comparison if either side isn't a valid number.
                return CompareString(actual, expected, op);
            }

            return op switch
            {
                FilterComparisonOperator.Equals => actualNum == expectedNum,
                FilterComparisonOperator.NotEquals => actualNum != expectedNum,
                FilterComparisonOperator.GreaterThan => actualNum > expectedNum,
                FilterComparisonOperator.LessThan => actualNum < expectedNum,
                FilterComparisonOperator.GreaterOrEqual => actualNum >= expectedNum,
                FilterComparisonOperator.LessOrEqual => actualNum <= expectedNum,
                _ => actualNum == expectedNum,
            };
        }

        /// <summary>
        /// With integer set, int parsing is tried first, and a failure still falls through to
        /// double parsing, so 3.7 is accepted as 3.7 under the Integer type. Both parsers use the
        /// invariant culture, so 3,7 fails and sends the comparison to the string fallback.
        /// </summary>
        private static bool TryParseNumber(string text, bool integer, out double value)
        {
            if (integer && int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var intValue))
            {
                value = intValue;
                return true;
            }
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        private static bool TryParseBoolean(string text)
        {
            if (bool.TryParse(text, out _)) return true;
            return text.Equals("yes", System.StringComparison.OrdinalIgnoreCase)
                || text.Equals("no", System.StringComparison.OrdinalIgnoreCase)
                || text == "1" || text == "0";
        }

        /// <summary>
        /// Accepts whatever bool.TryParse accepts, such as true or false in any case, plus yes or
        /// no ignoring case and exactly 1 or 0. Anything else fails and leaves value false.
        /// </summary>
        private static bool TryParseBoolean(string text, out bool value)
        {
            if (bool.TryParse(text, out value)) return true;
            if (text.Equals("yes", System.StringComparison.OrdinalIgnoreCase) || text == "1") { value = true; return true; }
            if (text.Equals("no", System.StringComparison.OrdinalIgnoreCase) || text == "0") { value = false; return true; }
            value = false;
            return false;
        }
    }
}
