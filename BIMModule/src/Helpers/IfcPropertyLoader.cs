/*
 * Turns the property sets and quantity sets attached to an IFC object into IfcProperty entries
 * under the given node. It draws on two sources: sets held by the object's type objects, and sets
 * related to the object itself. LoadPropertySets gathers type definitions first and then the
 * object's own IsDefinedBy relations, and passes each through TryAddDefinition into one dictionary
 * keyed by set identity. Each set is built by LoadPropertySet or LoadElementQuantity. Their
 * members become child entries, most of them flattened to display text by the Format helpers.
 * Type-derived sets get a "(from type)" suffix and are not editable, and quantity sets are never
 * editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Helpers;

public static class IfcPropertyLoader
{
    /// <summary>
    /// Type sets are added before the object's own sets, so an own set with the same key replaces
    /// the type one, while among type sets the first one seen is kept. Returns null rather than an
    /// empty list when the object has no property or quantity sets at all.
    /// </summary>
    public static List<IfcProperty> LoadPropertySets(IIfcObject ifcObject, IfcNode node)
    {
        // Keys come from GetPropertySetKey or GetQuantitySetKey and compare case-insensitively.
        // The bool records whether the stored entry came from a type object.
        var merged = new Dictionary<string, (IfcProperty Prop, bool FromType)>(StringComparer.OrdinalIgnoreCase);

        foreach (var definition in CollectTypePropertyDefinitions(ifcObject))
        {
            TryAddDefinition(merged, definition, node, inheritedFromType: true);
        }

        foreach (var propDef in CollectDefinesByProperties(ifcObject))
        {
            TryAddDefinition(merged, propDef.RelatingPropertyDefinition, node, inheritedFromType: false);
        }

        return merged.Count == 0 ? null : merged.Values.Select(v => v.Prop).ToList();
    }

    public static IEnumerable<IIfcRelDefinesByProperties> CollectDefinesByProperties(IIfcObject definition)
    {
        // Keeps only relations whose definition is a property set or a quantity set, so other
        // kinds of property definition never reach TryAddDefinition.
        return definition.IsDefinedBy
            .OfType<IIfcRelDefinesByProperties>()
            .Where(r => r.RelatingPropertyDefinition is IIfcPropertySet or IIfcElementQuantity);
    }

    /// <summary>
    /// A type object holds its sets itself (HasPropertySets), not through relations.
    /// </summary>
    public static IEnumerable<IIfcPropertySetDefinitionSelect> CollectTypePropertyDefinitions(IIfcObject ifcObject)
    {
        // An object may have several typing relations; the sets of every relating type are yielded
        // in relation order, and relations without a relating type are skipped.
        foreach (var typeRel in ifcObject.IsTypedBy)
        {
            var typeObject = typeRel.RelatingType;
            if (typeObject == null) continue;

            foreach (var definition in typeObject.HasPropertySets)
            {
                yield return definition;
            }
        }
    }

    /// <summary>
    /// Adds one set to the merge dictionary and silently ignores definitions that are neither a
    /// property set nor a quantity set. Example: if a type stored key gid:X and the object's own
    /// relation also yields gid:X, the own call removes the type entry and stores a fresh editable
    /// copy without the suffix. A second type set with gid:X would instead return early and leave
    /// the first one in place.
    /// </summary>
    private static void TryAddDefinition(
        Dictionary<string, (IfcProperty Prop, bool FromType)> merged,
        IIfcPropertySetDefinitionSelect definition,
        IfcNode node,
        bool inheritedFromType)
    {
        if (definition is IIfcPropertySet propertySet)
        {
            string key = GetPropertySetKey(propertySet);
            // Own definitions always win: any earlier entry under this key, whether from a type or
            // from an earlier own relation, is dropped, so the last own one is kept.
            if (!inheritedFromType && merged.ContainsKey(key))
                merged.Remove(key);
            if (merged.ContainsKey(key)) return;

            var p = LoadPropertySet(propertySet, node, inheritedFromType);
            // LoadPropertySet always returns an object, so property sets with no members are still
            // stored.
            if (p != null)
                merged[key] = (p, inheritedFromType);
            return;
        }

        if (definition is IIfcElementQuantity quantitySet)
        {
            string key = GetQuantitySetKey(quantitySet);
            if (!inheritedFromType && merged.ContainsKey(key))
                merged.Remove(key);
            if (merged.ContainsKey(key)) return;

            var q = LoadElementQuantity(quantitySet, node, inheritedFromType);
            // LoadElementQuantity returns null for a quantity set without children, so such sets
            // are left out.
            if (q != null)
                merged[key] = (q, inheritedFromType);
        }
    }

    /// <summary>
    /// Uses the GlobalId when it renders as a non-empty string, and otherwise the set's name, with
    /// a missing name written as null. Quantity keys use the qgid:/qname: prefixes so they cannot
    /// collide with a property set key built from the same id or name.
    /// </summary>
    private static string GetPropertySetKey(IIfcPropertySet propertySet)
    {
        var gid = propertySet.GlobalId.ToString();
        return !string.IsNullOrEmpty(gid) ? $"gid:{gid}" : $"name:{propertySet.Name ?? "null"}";
    }

    private static string GetQuantitySetKey(IIfcElementQuantity quantitySet)
    {
        var gid = quantitySet.GlobalId.ToString();
        return !string.IsNullOrEmpty(gid) ? $"qgid:{gid}" : $"qname:{quantitySet.Name ?? "null"}";
    }

    /// <summary>
    /// Builds the parent entry for one property set, tagged with the set's EntityLabel, and appends
    /// one child per member through AddPropertyDefinitionChild. A set named Common that comes from
    /// a type is shown as Common (from type) and is not editable.
    /// </summary>
    private static IfcProperty LoadPropertySet(
        IIfcPropertySet ifcPropertySet,
        IfcNode node,
        bool inheritedFromType)
    {
        string name = ifcPropertySet.Name ?? "null";
        if (inheritedFromType) name += " (from type)";
        string description = ifcPropertySet.Description ?? "";

        var property = new IfcProperty(
            node,
            name,
            description,
            IfcProperty.PropertySource.IFCFile,
            editable: !inheritedFromType)
        {
            IfcProductLabel = ifcPropertySet.EntityLabel,
            InheritedFromType = inheritedFromType
        };

        foreach (var prop in ifcPropertySet.HasProperties)
        {
            AddPropertyDefinitionChild(property, node, prop, inheritedFromType);
        }

        return property;
    }

    /// <summary>
    /// Builds a read-only parent for a quantity set, with Quantities as the fallback name, and adds
    /// one string child per quantity from its name and formatted measure.
    /// </summary>
    private static IfcProperty LoadElementQuantity(
        IIfcElementQuantity quantitySet,
        IfcNode node,
        bool inheritedFromType)
    {
        string qtoName = quantitySet.Name ?? "Quantities";
        if (inheritedFromType) qtoName += " (from type)";

        var property = new IfcProperty(
            node,
            qtoName,
            quantitySet.Description ?? "",
            IfcProperty.PropertySource.IFCFile,
            editable: false)
        {
            IfcProductLabel = quantitySet.EntityLabel,
            InheritedFromType = inheritedFromType,
            DefinitionKind = IfcProperty.PropertyDefinitionKind.Quantity
        };

        foreach (var qty in quantitySet.Quantities)
        {
            string qtyName = GetQuantityName(qty);
            string qtyValue = FormatQuantityValue(qty);
            property.AddChildFromStrings(
                node,
                qtyName,
                qtyValue,
                IfcProperty.PropertySource.IFCFile,
                qty.EntityLabel,
                editable: false,
                kind: IfcProperty.PropertyDefinitionKind.Quantity);
        }

        return property.Children is { Count: > 0 } ? property : null;
    }

    /// <summary>
    /// Converts one member property into a child of propertySet; a property kind not listed in the
    /// switch adds nothing.
    /// </summary>
    private static void AddPropertyDefinitionChild(
        IfcProperty propertySet,
        IfcNode node,
        IIfcProperty prop,
        bool inheritedFromType)
    {
        // This flag is passed in the editable position, so only properties defined on the object
        // itself, and never complex ones, come out editable.
        bool isIfcProperty = !inheritedFromType && prop is not IIfcComplexProperty;
        switch (prop)
        {
            // Single values hand the raw NominalValue to AddChild, while each other kind below is
            // first flattened to text by a Format helper.
            case IIfcPropertySingleValue single:
                propertySet.AddChild(
                    node,
                    single.Name,
                    single.NominalValue,
                    IfcProperty.PropertySource.IFCFile,
                    single.EntityLabel,
                    isIfcProperty,
                    IfcProperty.PropertyDefinitionKind.SingleValue);
                return;

            case IIfcPropertyEnumeratedValue enumerated:
                propertySet.AddChildFromStrings(
                    node,
                    enumerated.Name,
                    FormatEnumerationValues(enumerated),
                    IfcProperty.PropertySource.IFCFile,
                    enumerated.EntityLabel,
                    isIfcProperty,
                    IfcProperty.PropertyDefinitionKind.Enumerated);
                return;

            case IIfcPropertyListValue list:
                propertySet.AddChildFromStrings(
                    node,
                    list.Name,
                    FormatListValues(list),
                    IfcProperty.PropertySource.IFCFile,
                    list.EntityLabel,
                    isIfcProperty,
                    IfcProperty.PropertyDefinitionKind.List);
                return;

            case IIfcPropertyBoundedValue bounded:
                propertySet.AddChildFromStrings(
                    node,
                    bounded.Name,
                    FormatBoundedValue(bounded),
                    IfcProperty.PropertySource.IFCFile,
                    bounded.EntityLabel,
                    isIfcProperty,
                    IfcProperty.PropertyDefinitionKind.Bounded);
                return;

            case IIfcPropertyTableValue table:
                propertySet.AddChildFromStrings(
                    node,
                    table.Name,
                    FormatTableValue(table),
                    IfcProperty.PropertySource.IFCFile,
                    table.EntityLabel,
                    isIfcProperty,
                    IfcProperty.PropertyDefinitionKind.Table);
                return;

            // A complex property becomes its own read-only parent, with UsageName placed in the
            // description slot, and its members are added beneath it recursively.
            case IIfcComplexProperty complexProperty:
                var childProperty = new IfcProperty(
                    node,
                    complexProperty.Name.ToString(),
                    complexProperty.UsageName.ToString(),
                    IfcProperty.PropertySource.IFCFile,
                    editable: false)
                {
                    IfcProductLabel = complexProperty.EntityLabel,
                    DefinitionKind = IfcProperty.PropertyDefinitionKind.Complex,
                    InheritedFromType = inheritedFromType
                };

                foreach (var nestedProp in complexProperty.HasProperties)
                {
                    // Passing true keeps every nested member non-editable whatever the origin of
                    // the outer set, and nested complex properties get InheritedFromType set.
                    AddPropertyDefinitionChild(childProperty, node, nestedProp, inheritedFromType: true);
                }

                propertySet.AddChild(childProperty);
                return;
        }
    }

    /// <summary>
    /// Joins values with semicolons and writes null for a null item, so values A and B give A; B.
    /// An absent or empty list gives null.
    /// </summary>
    private static string FormatEnumerationValues(IIfcPropertyEnumeratedValue enumerated)
    {
        if (enumerated.EnumerationValues == null || !enumerated.EnumerationValues.Any())
            return "null";
        return string.Join("; ", enumerated.EnumerationValues.Select(v => v?.ToString() ?? "null"));
    }

    /// <summary>
    /// Same format as FormatEnumerationValues, applied to ListValues.
    /// </summary>
    private static string FormatListValues(IIfcPropertyListValue list)
    {
        if (list.ListValues == null || !list.ListValues.Any())
            return "null";
        return string.Join("; ", list.ListValues.Select(v => v?.ToString() ?? "null"));
    }

    /// <summary>
    /// Renders the range as [lower..upper], using ? for a missing bound, and appends the set point
    /// when present. Lower 10, upper 20 and set point 15 give [10..20] = 15, while only an upper
    /// bound of 20 gives [?..20].
    /// </summary>
    private static string FormatBoundedValue(IIfcPropertyBoundedValue bounded)
    {
        var parts = new StringBuilder();
        if (bounded.LowerBoundValue != null)
            parts.Append('[').Append(bounded.LowerBoundValue).Append("..");
        else
            parts.Append("[?..");
        if (bounded.UpperBoundValue != null)
            parts.Append(bounded.UpperBoundValue).Append(']');
        else
            parts.Append("?]");
        if (bounded.SetPointValue != null)
            parts.Append(" = ").Append(bounded.SetPointValue);
        return parts.ToString();
    }

    /// <summary>
    /// Lists defining and defined values with commas and ? for null items, and joins the two halves
    /// with a bar: defining 1,2 and defined 3,4 give Defining: 1, 2 | Defined: 3, 4. With neither
    /// list present it returns null.
    /// </summary>
    private static string FormatTableValue(IIfcPropertyTableValue table)
    {
        var parts = new StringBuilder();
        if (table.DefiningValues != null && table.DefiningValues.Any())
            parts.Append("Defining: ").Append(string.Join(", ", table.DefiningValues.Select(v => v?.ToString() ?? "?")));
        if (table.DefinedValues != null && table.DefinedValues.Any())
        {
            if (parts.Length > 0) parts.Append(" | ");
            parts.Append("Defined: ").Append(string.Join(", ", table.DefinedValues.Select(v => v?.ToString() ?? "?")));
        }
        return parts.Length > 0 ? parts.ToString() : "null";
    }

    /// <summary>
    /// Falls back to the runtime type name of the quantity when it has no Name.
    /// </summary>
    private static string GetQuantityName(IIfcPhysicalQuantity quantity)
    {
        if (quantity.Name != null)
            return quantity.Name.ToString();
        return quantity.GetType().Name;
    }

    /// <summary>
    /// Reads the measure property that matches the quantity's kind and uses its ToString text. Any
    /// other quantity type falls back to the entity's own ToString.
    /// </summary>
    private static string FormatQuantityValue(IIfcPhysicalQuantity quantity)
    {
        return quantity switch
        {
            IIfcQuantityLength q => q.LengthValue.ToString(),
            IIfcQuantityArea q => q.AreaValue.ToString(),
            IIfcQuantityVolume q => q.VolumeValue.ToString(),
            IIfcQuantityCount q => q.CountValue.ToString(),
            IIfcQuantityWeight q => q.WeightValue.ToString(),
            IIfcQuantityTime q => q.TimeValue.ToString(),
            _ => quantity.ToString() ?? "null"
        };
    }
}
