using BIMModule.Models.IfcProductModels;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Helpers
{
    internal static partial class ReBarFactory
    {
        /// <summary>
        /// Dispatches on the program that wrote the file. Unknown and any value not listed here
        /// fall back to one ReBar per entity, with no grouping or offsets.
        /// </summary>
        public static List<ReBar> GetRebars(List<IIfcReinforcingBar> ifcReBars, IfcCreatorApp creatorApp)
        {
            switch (creatorApp)
            {
                case IfcCreatorApp.Tekla:
                    return CreateReBarsTekla(ifcReBars);
                case IfcCreatorApp.ArchiCAD:
                    return CreateReBarsArchicad(ifcReBars);
                case IfcCreatorApp.Revit:
                    return CreateReBarsRevit(ifcReBars);
                case IfcCreatorApp.Exporter:
                    return CreateReBarsExporter(ifcReBars);
                default:
                    return TryCreateFromUnknown(ifcReBars);
            }
        }

        /// <summary>
        /// Output count always equals input count, and the order is kept.
        /// </summary>
        private static List<ReBar> TryCreateFromUnknown(List<IIfcReinforcingBar> reBarLst)
        {
            List<ReBar> returnValue = new List<ReBar>();
            foreach (IIfcReinforcingBar ifcReBar in reBarLst)
                returnValue.Add(new ReBar(ifcReBar));
            return returnValue;
        }

        private static List<ReBar> CreateReBarsTekla(List<IIfcReinforcingBar> reBarLst)
        {
            List<ReBar> returnValue = new List<ReBar>();
            // since, for each rebar, a new IfcReinforcingBar entity is created, we can create a two dimensional rebar directly from the IIfcReinforcingBar
            foreach (IIfcReinforcingBar ifcReBar in reBarLst)
                returnValue.Add(new ReBar(ifcReBar));

            return returnValue;
        }

        /// <summary>
        /// Creates one rebar per IfcReBar entity. If its shape representation holds several swept disk solids,
        /// the offsets of their directrixes are stored as offset vectors of the rebar.
        /// </summary>
        /// <param name="reBarLst">List of IfcReBars</param>
        private static List<ReBar> CreateReBarsRevit(List<IIfcReinforcingBar> reBarLst)
        {
            // Every input entity gives exactly one ReBar. Offsets replace the constructor's only
            // when at least two swept solids give usable anchors.
            List<ReBar> returnValue = new List<ReBar>(reBarLst.Count);

            foreach (var ifcReBar in reBarLst)
            {
                var reBar = new ReBar(ifcReBar);

                var sweptSolids = CollectSweptDiskSolidsInShapeRepresentation(ifcReBar);
                // A single solid has nothing to be offset against, so the bar is left as the
                // constructor built it.
                if (sweptSolids.Count > 1
                    && TryBuildTranslationOffsetsFromSweptSolids(sweptSolids, reBar, out var offsetsFromStrip)
                    && offsetsFromStrip.Count > 0)
                {
                    // Revit: one IfcRebar per bar, but Body items are Swept solids with translated directrixes.
                    // Offsets are expressed in the plane of the 1D strip replica (same segments), not always perpendicular to the bar.
                    reBar.OffsetVectors = offsetsFromStrip;
                }

                returnValue.Add(reBar);
            }

            return returnValue;
        }

        /// <summary>
        /// All swept disk solids among the items of the first IfcShapeRepresentation (typically one swept disk per bar for Revit).
        /// </summary>
        private static List<IIfcSweptDiskSolid> CollectSweptDiskSolidsInShapeRepresentation(IIfcReinforcingBar reBar)
        {
            // Only the first representation is searched. The result is an empty list rather than
            // null, so callers can test Count.
            var list = new List<IIfcSweptDiskSolid>();
            if (reBar.Representation?.Representations == null || reBar.Representation.Representations.Count == 0)
                return list;

            if (reBar.Representation.Representations[0] is not IIfcShapeRepresentation shapeRep)
                return list;

            foreach (var item in shapeRep.Items)
            {
                if (item is IIfcSweptDiskSolid disk)
                    list.Add(disk);
            }

            return list;
        }

        /// <summary>
        /// Fills <paramref name="offsets"/> with offsets[j-1] = origin[j] - start of the first segment for j = 1..n-1.
        /// Each vector is projected into the plane of the replica 1D strip.
        /// </summary>
        private static bool TryBuildTranslationOffsetsFromSweptSolids(
            List<IIfcSweptDiskSolid> solids,
            ReBar reBar,
            out List<Vector3> offsets)
        {
            // Any failure returns false with offsets null. One solid without a readable anchor
            // discards the whole set rather than giving a partial list.
            offsets = null;
            if (reBar.Segments == null || reBar.Segments.Count == 0)
                return false;

            var origins = new List<Vector3>(solids.Count);
            foreach (var solid in solids)
            {
                var anchor = TryGetFirstDirectrixAnchorFromSwept(solid);
                if (anchor == null)
                    return false;
                origins.Add(anchor);
            }

            if (origins.Count < 2)
                return false;

            if (!TryGetRebarStripPlaneNormal(reBar, origins, out var planeNormal))
                return false;

            // Offsets are measured from the start of the first 1D segment, and origins[0] is
            // skipped. Example: p0 (0,0,0), normal (0,0,1), origin[1] (0,150,3) gives delta
            // (0,150,3), dot 3, offset (0,150,0).
            var p0 = new Vector3(reBar.Segments[0].P1);

            offsets = new List<Vector3>(origins.Count - 1);
            for (int j = 1; j < origins.Count; j++)
            {
                var delta = origins[j] - p0;
                // Strip geometry is planar; drop any numerical component along the plane normal.
                var dotN = Vector3.Dot(delta, planeNormal);
                var planar = delta - planeNormal * dotN;
                offsets.Add(planar);
            }

            return true;
        }

        /// <summary>
        /// Normal of the plane containing the 1D-replica strip (not necessarily a world axis-aligned wall plane).
        /// </summary>
        private static bool TryGetRebarStripPlaneNormal(ReBar reBar, List<Vector3> origins, out Vector3 planeNormal)
        {
            // Candidate normals are tried in order. Each later one runs only if the previous cross
            // product was near zero because its two directions were parallel.
            planeNormal = Vector3.NullVec;
            var s0 = reBar.Segments[0];
            Vector3 d1 = new Vector3(s0.P1, s0.P2);
            double l1 = d1.GetLength();
            // A zero-length first segment has no direction, so no plane can be derived.
            if (l1 < 1e-12)
                return false;
            d1 /= l1;

            Vector3 n = Vector3.NullVec;

            // Prefer the second 1D segment: it spans the strip plane (together with d1) when the replica is not colinear.
            if (reBar.Segments.Count >= 2)
            {
                var s1 = reBar.Segments[1];
                Vector3 d2 = new Vector3(s1.P1, s1.P2);
                double l2 = d2.GetLength();
                if (l2 >= 1e-12)
                {
                    d2 /= l2;
                    n = Vector3.Cross(d1, d2);
                }
            }
            // If the next origin is offset from the bar axis, it also defines a direction within the strip plane.
            if (n.GetLength() < Utils.Epsilon && origins.Count >= 2)
            {
                Vector3 t = origins[1] - origins[0];
                if (t.GetLength() >= 1e-9)
                {
                    t = t.Normalized();
                    n = Vector3.Cross(d1, t);
                }
            }

            // Fallback: plane often contains global +Z (vertical strip in section).
            if (n.GetLength() < Utils.Epsilon)
                n = Vector3.Cross(d1, Vector3.UnitZ);
            // A bar along Z gives a zero cross product with Z, so Y is used instead.
            if (n.GetLength() < Utils.Epsilon)
                n = Vector3.Cross(d1, Vector3.UnitY);

            if (n.GetLength() < 1e-12)
                return false;

            planeNormal = n.Normalized();
            return true;
        }

        private static Vector3 TryGetFirstDirectrixAnchorFromSwept(IIfcSweptDiskSolid sweptSolid)
        {
            // Returns null instead of throwing; callers treat null as no anchor.
            if (sweptSolid?.Directrix == null)
                return null;

            var directrix = sweptSolid.Directrix;

            // Common but not guaranteed encoding for 1D bars: directrix as polyline with two points.
            if (directrix is IIfcPolyline polyline && polyline.Points.Count > 0)
            {
                return new Vector3(polyline.Points[0].X, polyline.Points[0].Y, polyline.Points[0].Z);
            }

            // The line's reference point Pnt is used; the trim parameters are not read.
            if (directrix is IIfcTrimmedCurve trimmed && trimmed.BasisCurve is IIfcLine line)
            {
                return new Vector3(line.Pnt.X, line.Pnt.Y, line.Pnt.Z);
            }

            // Only the first segment of a composite curve is inspected. Other curve types return
            // null.
            if (directrix is IIfcCompositeCurve composite && composite.Segments.Count > 0)
            {
                var firstSeg = composite.Segments[0];
                if (firstSeg.ParentCurve is IIfcPolyline polyline2 && polyline2.Points.Count > 0)
                {
                    return new Vector3(polyline2.Points[0].X, polyline2.Points[0].Y, polyline2.Points[0].Z);
                }
                if (firstSeg.ParentCurve is IIfcTrimmedCurve trimmed2 && trimmed2.BasisCurve is IIfcLine line2)
                {
                    return new Vector3(line2.Pnt.X, line2.Pnt.Y, line2.Pnt.Z);
                }
            }

            return null;
        }

        private static List<ReBar> CreateReBarsExporter(List<IIfcReinforcingBar> reBarLst)
        {
            List<ReBar> returnValue = new List<ReBar>();

            var listshapeIdRebarPair = new List<ShapeIdRebarPair>();
            foreach (var reBar in reBarLst)
            {
                // The second-to-last colon-separated part is parsed as the shape id. Example:
                // "A:12:3" gives 12, while "A:12" gives "A", which fails to parse.
                var nameSplit = reBar.Name.ToString().Split(':');
                ShapeIdRebarPair pair = new ShapeIdRebarPair();
                // TryParse writes 0 on failure, so the sentinel is restored explicitly. Bars left
                // at int.MaxValue are dropped and appear in no result.
                if (nameSplit.Length < 2 || !int.TryParse(nameSplit[nameSplit.Length - 2], out pair.ShapedID))
                    pair.ShapedID = int.MaxValue;
                if (pair.ShapedID != int.MaxValue)
                {
                    pair.IfcReBar = reBar;
                    listshapeIdRebarPair.Add(pair);
                }  
            }

            // Distinct keeps first-seen order, so groups come out in the order their ids first
            // appear.
            var shapeIds = listshapeIdRebarPair.Select(x => x.ShapedID).Distinct().ToList();
            foreach (var id in shapeIds)
            {
                var singleShapeIdRebarPair = listshapeIdRebarPair.Where(x=>x.ShapedID == id).ToList();
                var reBarLstMapping = new List<IIfcReinforcingBar>();
                if (singleShapeIdRebarPair != null && singleShapeIdRebarPair.Any())
                {
                    foreach (var pair in singleShapeIdRebarPair)
                    {
                        reBarLstMapping.Add(pair.IfcReBar);
                    }
                    // The first bar of a group supplies the geometry. Every other bar adds its
                    // entity label to MappingIds and its anchor offset from the first. Bars with a
                    // readable anchor go first, so that the first has one where any has.
                    reBarLstMapping = reBarLstMapping.OrderBy(b => getFirstDirectrixVertex(b) == null).ToList();
                    var newReBar = new ReBar(reBarLstMapping[0]);
                    // 2) OffsetVektoren berechnen
                    var originVecs = new List<Vector3>();
                    // Example: anchors (0,0,0), (200,0,0), (400,0,0) give offsets (200,0,0) and
                    // (400,0,0).
                    for (int i = 0; i < reBarLstMapping.Count; i++)
                    {
                        var vec = getFirstDirectrixVertex(reBarLstMapping[i]);
                        // A bar without a readable anchor, other than the first, has no offset and
                        // is left out of MappingIds, so the offsets stay in step with the ids.
                        if (vec != null)
                            originVecs.Add(vec);
                        else if (i > 0)
                            continue;
                        if (i == 0)
                            continue;
                        newReBar.MappingIds.Add(reBarLstMapping[i].EntityLabel);
                    }

                    // Replaces any offsets from the constructor. A group of one gets an empty
                    // list.
                    newReBar.OffsetVectors = new List<Vector3>();
                    for (int i = 1; i < originVecs.Count; i++)
                    {
                        newReBar.OffsetVectors.Add(originVecs[i] - originVecs[0]);
                    }
                    returnValue.Add(newReBar);
                }
            }


            return returnValue;
        }

        private struct ShapeIdRebarPair
        {
            public int ShapedID;
            public IIfcReinforcingBar IfcReBar;

            /// <summary>
            /// A parameterless struct constructor needs C# 10. new ShapeIdRebarPair() sets
            /// int.MaxValue, but default(ShapeIdRebarPair) gives 0.
            /// </summary>
            public ShapeIdRebarPair()
            {
                ShapedID = int.MaxValue;
                IfcReBar = null;
            }
        }

        private static Vector3 getFirstDirectrixVertex(IIfcReinforcingBar reBar)
        {
            if (reBar.Representation?.Representations == null || reBar.Representation.Representations.Count == 0)
                return null;

            var shapeRepresentation = (IIfcShapeRepresentation)reBar.Representation.Representations[0];
            if (shapeRepresentation.Items.Count == 0)
                return null;

            // Only the first item of the first representation is read.
            if (shapeRepresentation.Items[0] is IIfcSweptDiskSolid sweptSolid)
                return TryGetFirstDirectrixAnchorFromSwept(sweptSolid);

            return null;

        }
    }
}
