/*
 * Builds lookup tables, once per model, that turn IFC presentation styles into
 * ObraNexMaterialColor values, then answers color queries for style labels and products from those
 * tables. SetModel must be called first: it clears the four static caches and, for a non-null
 * model, fills them through BuildCaches, so queries made before that or after SetModel(null) find
 * no color. A color always comes from the first IfcSurfaceStyleRendering of a surface style,
 * reached directly, through a presentation style assignment, or through a styled item. Product
 * queries try, in order, the per-product cache, material associations matched by name to surface
 * styles, style representations, and styled representation items including those inside mapped
 * items. All state is static and shared, so one model is served at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BIMModule.Types;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Helpers
{
    /// <summary>
    /// Resolves display colors from native IFC style definitions (IfcStyledItem, IfcStyledRepresentation, etc.)
    /// without relying on export-tool property sets.
    /// </summary>
    internal static class IfcStyleColorResolver
    {
        /// <summary>
        /// Queried by entity label when a product label is not yet in the product cache.
        /// </summary>
        private static IModel _model;
        /// <summary>
        /// Keyed by the label of a surface style or presentation style assignment; while it is
        /// null, TryGetColorFromProduct treats the caches as unbuilt.
        /// </summary>
        private static Dictionary<int, ObraNexMaterialColor> _styleLabelColors;
        /// <summary>
        /// Points a representation item's label at the style key of the styled item that targets
        /// it, so an item's color takes two lookups: item to style key, then style key to color.
        /// </summary>
        private static Dictionary<int, int> _representationItemStyleLabels;
        /// <summary>
        /// Product label to color, filled from material associations and rebar name matches and
        /// extended as later lookups find association colors.
        /// </summary>
        private static Dictionary<int, ObraNexMaterialColor> _productColorsByEntityLabel;
        /// <summary>
        /// Surface style name to color, compared ordinally and so case-sensitively; if two styles
        /// share a name, the one enumerated last wins.
        /// </summary>
        private static Dictionary<string, ObraNexMaterialColor> _surfaceStyleColorsByName;

        /// <summary>
        /// Clearing every cache before anything is rebuilt keeps colors from an earlier model out
        /// of the new one.
        /// </summary>
        public static void SetModel(IModel model)
        {
            _model = model;
            _styleLabelColors = null;
            _representationItemStyleLabels = null;
            _productColorsByEntityLabel = null;
            _surfaceStyleColorsByName = null;
            if (model == null)
                return;

            BuildCaches(model);
        }

        public static bool TryGetColorFromStyleLabel(int styleLabel, out ObraNexMaterialColor color)
        {
            color = null;
            // Labels at or below zero are rejected without a lookup, and a null table means no
            // model has been loaded.
            if (styleLabel <= 0 || _styleLabelColors == null)
                return false;

            return _styleLabelColors.TryGetValue(styleLabel, out color);
        }

        public static bool TryGetColorFromProductLabel(int productEntityLabel, out ObraNexMaterialColor color)
        {
            color = null;
            if (_productColorsByEntityLabel != null &&
                _productColorsByEntityLabel.TryGetValue(productEntityLabel, out color))
                return true;

            // With no model, the null-conditional makes the whole expression null, the pattern
            // fails and the method returns false.
            if (_model?.Instances[productEntityLabel] is IIfcObject ifcObject)
                return TryGetColorFromProduct(ifcObject, out color);

            return false;
        }

        /// <summary>
        /// The first match ends the search, so a cached or material-derived color wins over any
        /// geometry style, and explicit style representations win over per-item styles.
        /// </summary>
        public static bool TryGetColorFromProduct(IIfcObject ifcObject, out ObraNexMaterialColor color)
        {
            color = null;
            if (_styleLabelColors == null)
                return false;

            if (_productColorsByEntityLabel != null &&
                _productColorsByEntityLabel.TryGetValue(ifcObject.EntityLabel, out color))
                return true;

            // Objects that are not products have no representation, so only the cache above can
            // answer for them.
            if (ifcObject is not IIfcProduct product)
                return false;

            if (TryGetColorFromProductAssociations(product, out color))
                return true;

            if (TryGetColorFromStyledRepresentations(product, out color))
                return true;

            // Last step: each representation's items are checked in order, and for a mapped item
            // with no style of its own the items of its mapping source are checked too, one level
            // deep only.
            if (product.Representation?.Representations != null)
            {
                foreach (var representation in product.Representation.Representations)
                {
                    foreach (var item in representation.Items)
                    {
                        if (TryGetColorFromRepresentationItem(item, out color))
                            return true;

                        if (item is IIfcMappedItem mappedItem &&
                            mappedItem.MappingSource?.MappedRepresentation != null)
                        {
                            foreach (var mapped in mappedItem.MappingSource.MappedRepresentation.Items)
                            {
                                if (TryGetColorFromRepresentationItem(mapped, out color))
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the color of the first material association whose material name equals a surface
        /// style name and stores it under the product's label, so the next call is a cache hit.
        /// Because it writes to the product cache, it reports false until BuildCaches has created
        /// that cache.
        /// </summary>
        private static bool TryGetColorFromProductAssociations(IIfcProduct product, out ObraNexMaterialColor color)
        {
            color = null;
            if (product.HasAssociations == null || _surfaceStyleColorsByName == null || _productColorsByEntityLabel == null)
                return false;

            foreach (var association in product.HasAssociations.OfType<IIfcRelAssociatesMaterial>())
            {
                if (!TryGetColorFromMaterialSelect(association.RelatingMaterial, out var associationColor))
                    continue;

                _productColorsByEntityLabel[product.EntityLabel] = associationColor;
                color = associationColor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only representations that count as style representations are searched; in them, the
        /// first styled item whose own styles resolve to a color is used and other item types are
        /// passed over.
        /// </summary>
        private static bool TryGetColorFromStyledRepresentations(IIfcProduct product, out ObraNexMaterialColor color)
        {
            color = null;
            if (product.Representation?.Representations == null)
                return false;

            foreach (var representation in product.Representation.Representations)
            {
                if (!IsStyleRepresentation(representation))
                    continue;

                foreach (var item in representation.Items)
                {
                    if (item is IIfcStyledItem styledItem &&
                        TryGetColorFromStyledItem(styledItem, out color))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing identifier is compared as null and so never equals "Style"; a present one
        /// matches in any letter case.
        /// </summary>
        private static bool IsStyleRepresentation(IIfcRepresentation representation)
        {
            return representation is IIfcStyledRepresentation ||
                   string.Equals(
                       representation.RepresentationIdentifier.HasValue
                           ? (string)representation.RepresentationIdentifier.Value
                           : null,
                       "Style",
                       StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both tables are filled by BuildCaches; an item that no styled item targets gives false
        /// at the first lookup.
        /// </summary>
        private static bool TryGetColorFromRepresentationItem(IIfcRepresentationItem item, out ObraNexMaterialColor color)
        {
            color = null;
            if (_representationItemStyleLabels == null || _styleLabelColors == null)
                return false;

            if (!_representationItemStyleLabels.TryGetValue(item.EntityLabel, out var styleLabel))
                return false;

            return _styleLabelColors.TryGetValue(styleLabel, out color);
        }

        private static bool TryGetColorFromStyledItem(IIfcStyledItem styledItem, out ObraNexMaterialColor color)
        {
            color = null;
            // The styles are resolved afresh here rather than read from the cache, so a styled
            // item that BuildCaches skipped can still yield a color.
            var resolved = ResolveStyledItemColor(styledItem);
            if (resolved == null)
                return false;

            color = resolved;
            return true;
        }

        /// <summary>
        /// Surface styles are indexed first so the name table is complete before material
        /// associations and rebar names are matched against it; presentation assignments and styled
        /// items then add their labels. Every pass skips entries that give no color.
        /// </summary>
        private static void BuildCaches(IModel model)
        {
            _styleLabelColors = new Dictionary<int, ObraNexMaterialColor>();
            _representationItemStyleLabels = new Dictionary<int, int>();
            _productColorsByEntityLabel = new Dictionary<int, ObraNexMaterialColor>();
            _surfaceStyleColorsByName = new Dictionary<string, ObraNexMaterialColor>(StringComparer.Ordinal);

            foreach (var surfaceStyle in model.Instances.OfType<IIfcSurfaceStyle>())
            {
                var color = MaterialColorFromSurfaceStyle(surfaceStyle);
                if (color == null)
                    continue;

                _styleLabelColors[surfaceStyle.EntityLabel] = color;

                // Unnamed styles stay reachable by label but can never be matched by a material or
                // rebar name.
                var name = surfaceStyle.Name.ToString();
                if (!string.IsNullOrEmpty(name))
                    _surfaceStyleColorsByName[name] = color;
            }

            foreach (var presentationAssignment in model.Instances.OfType<IIfcPresentationStyleAssignment>())
            {
                var color = MaterialColorFromPresentationStyleAssignment(presentationAssignment);
                if (color != null)
                    _styleLabelColors[presentationAssignment.EntityLabel] = color;
            }

            // A styled item is stored under the label of its first surface style or presentation
            // style assignment, so items sharing that style share one color entry, and the item it
            // styles is then pointed at the same key.
            foreach (var styledItem in model.Instances.OfType<IIfcStyledItem>())
            {
                if (!TryResolveStyledItemStyleKey(styledItem, out var styleKey))
                    continue;

                var styledItemColor = ResolveStyledItemColor(styledItem);
                if (styledItemColor == null)
                    continue;

                _styleLabelColors[styleKey] = styledItemColor;

                if (styledItem.Item != null)
                    _representationItemStyleLabels[styledItem.Item.EntityLabel] = styleKey;
            }

            IndexMaterialAssociations(model);
            IndexReinforcingBarColorsFromNames(model);
        }

        /// <summary>
        /// The first pass gives each related object the color of the association enumerated last
        /// for it; the second pass then overwrites each product's entry with the color of its first
        /// matching association, so the product's own association order decides.
        /// </summary>
        private static void IndexMaterialAssociations(IModel model)
        {
            if (_surfaceStyleColorsByName == null || _productColorsByEntityLabel == null)
                return;

            foreach (var association in model.Instances.OfType<IIfcRelAssociatesMaterial>())
            {
                if (!TryGetColorFromMaterialSelect(association.RelatingMaterial, out var color))
                    continue;

                foreach (var related in association.RelatedObjects)
                {
                    var entityLabel = GetRelatedObjectEntityLabel(related);
                    if (entityLabel.HasValue)
                        _productColorsByEntityLabel[entityLabel.Value] = color;
                }
            }

            foreach (var product in model.Instances.OfType<IIfcProduct>())
                TryGetColorFromProductAssociations(product, out _);
        }

        private static void IndexReinforcingBarColorsFromNames(IModel model)
        {
            if (_surfaceStyleColorsByName == null || _productColorsByEntityLabel == null)
                return;

            // Longest names first so "מוטות 16 חישוק" is preferred over generic "חישוק".
            var orderedStyleNames = _surfaceStyleColorsByName.Keys
                .OrderByDescending(name => name.Length)
                .ToList();

            foreach (var bar in model.Instances.OfType<IIfcReinforcingBar>())
            {
                // Colors already set by material associations are kept; name matching never
                // replaces them.
                if (_productColorsByEntityLabel.ContainsKey(bar.EntityLabel))
                    continue;

                var searchText = bar.Name.ToString();
                var objectType = bar.ObjectType.ToString();
                // For example a name "Bar 12" and object type "Stirrup" give the search text "Bar
                // 12 Stirrup".
                if (!string.IsNullOrEmpty(objectType))
                    searchText = searchText + " " + objectType;

                foreach (var styleName in orderedStyleNames)
                {
                    // Ordinal substring search, so letter case must agree exactly; as the list is
                    // sorted by length, the first hit is the longest style name contained in the
                    // text.
                    if (searchText.Contains(styleName, StringComparison.Ordinal))
                    {
                        _productColorsByEntityLabel[bar.EntityLabel] = _surfaceStyleColorsByName[styleName];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The match is by exact, case-sensitive name only: a null select, an unnamed material or a
        /// name with no style of that name gives false.
        /// </summary>
        private static bool TryGetColorFromMaterialSelect(IIfcMaterialSelect materialSelect, out ObraNexMaterialColor color)
        {
            color = null;
            if (_surfaceStyleColorsByName == null)
                return false;

            var materialName = GetMaterialName(materialSelect);
            if (string.IsNullOrEmpty(materialName))
                return false;

            return _surfaceStyleColorsByName.TryGetValue(materialName, out color);
        }

        /// <summary>
        /// Any related object that is a persisted entity yields its label; objects of other kinds
        /// yield null and are skipped by the caller.
        /// </summary>
        private static int? GetRelatedObjectEntityLabel(object related)
        {
            if (related is IIfcProduct product)
                return product.EntityLabel;
            if (related is IIfcElement element)
                return element.EntityLabel;
            if (related is IPersistEntity entity)
                return entity.EntityLabel;
            return null;
        }

        /// <summary>
        /// For layer sets, layer set usages and constituent sets only the first layer's or
        /// constituent's material name is used, so a multi-material element takes the color of its
        /// first entry.
        /// </summary>
        private static string GetMaterialName(IIfcMaterialSelect materialSelect)
        {
            if (materialSelect == null)
                return null;

            if (materialSelect is IIfcMaterial material)
                return material.Name.ToString();

            if (materialSelect is IIfcMaterialLayerSetUsage usage)
            {
                var layerSet = usage.ForLayerSet;
                var layer = layerSet?.MaterialLayers.FirstOrDefault();
                return layer?.Material?.Name.ToString();
            }

            if (materialSelect is IIfcMaterialLayerSet layerSet2)
            {
                var layer = layerSet2.MaterialLayers.FirstOrDefault();
                return layer?.Material?.Name.ToString();
            }

            if (materialSelect is IIfcMaterialLayer layer3)
                return layer3.Material?.Name.ToString();

            if (materialSelect is IIfcMaterialConstituent constituent)
                return constituent.Material?.Name.ToString();

            if (materialSelect is IIfcMaterialConstituentSet constituentSet)
            {
                var firstConstituent = constituentSet.MaterialConstituents.FirstOrDefault();
                return firstConstituent?.Material?.Name.ToString();
            }

            return null;
        }

        /// <summary>
        /// The key is the label of the first style that is a surface style or a presentation style
        /// assignment; with neither, the styled item stays out of the caches.
        /// </summary>
        private static bool TryResolveStyledItemStyleKey(IIfcStyledItem styledItem, out int styleKey)
        {
            styleKey = default;
            return TryResolveStyleKeyFromAssignments(styledItem.Styles, out styleKey);
        }

        private static ObraNexMaterialColor ResolveStyledItemColor(IIfcStyledItem styledItem)
        {
            return ResolveColorFromStyleAssignments(styledItem.Styles);
        }

        /// <summary>
        /// Only the first surface style in the assignment is read; other style kinds in it are
        /// ignored.
        /// </summary>
        private static ObraNexMaterialColor MaterialColorFromPresentationStyleAssignment(
            IIfcPresentationStyleAssignment presentationAssignment)
        {
            var surfaceStyle = FirstSurfaceStyle(presentationAssignment.Styles);
            return surfaceStyle == null ? null : MaterialColorFromSurfaceStyle(surfaceStyle);
        }

        private static bool TryResolveStyleKeyFromAssignments(
            IEnumerable<IIfcStyleAssignmentSelect> styles, out int styleKey)
        {
            styleKey = default;

            foreach (var style in styles)
            {
                switch (style)
                {
                    case IIfcSurfaceStyle surfaceStyle:
                        styleKey = surfaceStyle.EntityLabel;
                        return true;
                    case IIfcPresentationStyleAssignment presentationStyleAssignment:
                        styleKey = presentationStyleAssignment.EntityLabel;
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops at the first surface style or presentation style assignment even when it gives
        /// null, so later styles are not tried; this is the same entry whose label
        /// TryResolveStyleKeyFromAssignments picks.
        /// </summary>
        private static ObraNexMaterialColor ResolveColorFromStyleAssignments(
            IEnumerable<IIfcStyleAssignmentSelect> styles)
        {
            foreach (var style in styles)
            {
                switch (style)
                {
                    case IIfcSurfaceStyle surfaceStyle:
                        return MaterialColorFromSurfaceStyle(surfaceStyle);
                    case IIfcPresentationStyleAssignment presentationStyleAssignment:
                        return MaterialColorFromPresentationStyleAssignment(presentationStyleAssignment);
                }
            }

            return null;
        }

        private static IIfcSurfaceStyle FirstSurfaceStyle(IEnumerable<IIfcPresentationStyleSelect> styles)
        {
            foreach (var style in styles)
            {
                if (style is IIfcSurfaceStyle surfaceStyle)
                    return surfaceStyle;
            }

            return null;
        }

        /// <summary>
        /// Only the first rendering is read; a style whose elements hold no rendering gives null.
        /// </summary>
        private static ObraNexMaterialColor MaterialColorFromSurfaceStyle(IIfcSurfaceStyle surfaceStyle)
        {
            var rendering = surfaceStyle.Styles
                .OfType<IIfcSurfaceStyleRendering>()
                .FirstOrDefault();
            return rendering == null ? null : MaterialColorFromRendering(rendering);
        }

        /// <summary>
        /// SurfaceColour is tried first and DiffuseColour only when that fails; a diffuse value
        /// given as a factor rather than an RGB colour does not count. Alpha is one minus
        /// transparency: 0.25 transparency gives alpha 0.75, and no transparency gives 1.
        /// </summary>
        private static ObraNexMaterialColor MaterialColorFromRendering(IIfcSurfaceStyleRendering rendering)
        {
            if (!TryGetRgbComponents(rendering.SurfaceColour, out var red, out var green, out var blue) &&
                !TryGetRgbComponents(rendering.DiffuseColour, out red, out green, out blue))
                return null;

            float alpha = 1f;
            if (rendering.Transparency.HasValue)
                alpha = 1f - (float)rendering.Transparency.Value;

            return new ObraNexMaterialColor("ifc-style", red, green, blue, alpha);
        }

        private static bool TryGetRgbComponents(
            IIfcColourRgb colour,
            out float red,
            out float green,
            out float blue)
        {
            red = green = blue = 0f;
            if (colour == null)
                return false;

            // Components are carried over as stored, narrowed to float, without clamping.
            red = (float)colour.Red;
            green = (float)colour.Green;
            blue = (float)colour.Blue;
            return true;
        }

        private static bool TryGetRgbComponents(
            IIfcColourOrFactor colour,
            out float red,
            out float green,
            out float blue)
        {
            // A factor, a plain number with no channels, gives false with all components zero, so
            // the caller falls back or returns null.
            if (colour is IIfcColourRgb rgb)
                return TryGetRgbComponents(rgb, out red, out green, out blue);

            red = green = blue = 0f;
            return false;
        }
    }
}
