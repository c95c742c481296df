// Stand-in for the Xbim toolkit (see Common.cs): a plain geometry context in place of its geometry
// engine. It triangulates extruded area solids (rectangle or polyline profiles), faceted breps,
// swept disk solids along polylines (a tube of eight sides) and mapped items; every other item, an
// IfcBooleanResult among them, gives no shape, and openings are not subtracted. Shape data is laid
// out as Xbim's: a version byte, the vertex and triangle counts, the vertices as floats, then each
// face's triangle count, its packed normal and its vertex indices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.TopologyResource;

namespace Xbim.ModelGeometry.Scene {
    public class Xbim3DModelContext {
        readonly IModel model;
        readonly List<XbimShapeInstance> instances = new List<XbimShapeInstance>();
        readonly Dictionary<int, byte[]> shapes = new Dictionary<int, byte[]>();

        /// <summary>
        /// contextType is ignored here: CreateContext meshes the items of every representation of a
        /// product, whatever its context, unlike Xbim, which keeps only the representations whose
        /// geometric context has the named type.
        /// </summary>
        public Xbim3DModelContext(IModel model, string contextType = "model") {
            this.model = model;
        }

        /// <summary>One shape instance for each solid item of each product's representations.</summary>
        public bool CreateContext(ReportProgressDelegate progDelegate = null, bool adjustWcs = true) {
            // adjustWcs is ignored here, so shapes keep their placed coordinates, unlike Xbim,
            // which can shift the world coordinate system near the origin for models that lie far
            // from it.
            var products = model.Instances.OfType<IfcProduct>().Where(p => p.Representation != null).ToList();
            var styles = model.Instances.OfType<IfcStyledItem>().Where(s => s.Item != null)
                .GroupBy(s => s.Item).ToDictionary(g => g.Key, g => g.SelectMany(s => s.Styles).OfType<PersistEntity>().FirstOrDefault()?.EntityLabel ?? 0);
            for (int i = 0; i < products.Count; i++) {
                IfcProduct product = products[i];
                var type = product is IfcFeatureElementSubtraction ? XbimGeometryRepresentationType.OpeningsAndAdditionsExcludedNoBoundingBox : XbimGeometryRepresentationType.OpeningsAndAdditionsExcluded;
                Frame placement = Frame.Of(product.ObjectPlacement);
                foreach (var item in product.Representation.Representations.SelectMany(r => r.Items))
                    Add(product, item, placement, type, styles);
                progDelegate?.Invoke((i + 1) * 100 / products.Count, "Creating geometry");
            }
            return true;
        }

        void Add(IfcProduct product, IfcRepresentationItem item, Frame placement, XbimGeometryRepresentationType type, Dictionary<IfcRepresentationItem, int> styles) {
            if (item is IfcMappedItem mapped) {
                // The mapped items are placed by the map's origin and the item's target.
                Frame map = Frame.Of(mapped.MappingSource?.MappingOrigin as IfcAxis2Placement3D).Then(Frame.Of(mapped.MappingTarget)).Then(placement);
                foreach (var inner in mapped.MappingSource?.MappedRepresentation?.Items ?? Enumerable.Empty<IfcRepresentationItem>())
                    Add(product, inner, map, type, styles);
                return;
            }
            var mesh = new Mesh();
            switch (item) {
                case IfcExtrudedAreaSolid extrusion: mesh.Extrude(extrusion); break;
                case IfcFacetedBrep brep: mesh.Brep(brep); break;
                case IfcSweptDiskSolid disk: mesh.Tube(disk); break;
                default: return;
            }
            if (mesh.Faces.Count == 0) return;
            int label = shapes.Count + 1;
            shapes[label] = mesh.ToShapeData();
            styles.TryGetValue(item, out int style);
            instances.Add(new XbimShapeInstance {
                IfcProductLabel = product.EntityLabel, ShapeGeometryLabel = label, StyleLabel = style,
                RepresentationType = type, Transformation = placement.ToMatrix(),
            });
        }

        /// <summary>
        /// Here the instances live only in this object, unlike Xbim, which writes them to the
        /// model's geometry store, so another context on the same model finds none until its own
        /// CreateContext runs.
        /// </summary>
        public IEnumerable<XbimShapeInstance> ShapeInstances() => instances;

        public XbimShapeGeometry ShapeGeometry(XbimShapeInstance shapeInstance) =>
            new XbimShapeGeometry { ShapeData = shapes.TryGetValue(shapeInstance.ShapeGeometryLabel, out byte[] data) ? data : Array.Empty<byte>() };
    }

    struct V {
        public readonly double X, Y, Z;
        public V(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static V operator +(V a, V b) => new V(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V operator -(V a, V b) => new V(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V operator *(V a, double k) => new V(a.X * k, a.Y * k, a.Z * k);
        public static double Dot(V a, V b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static V Cross(V a, V b) => new V(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public double Length => Math.Sqrt(Dot(this, this));
        public V Unit => Length > 1e-12 ? this * (1 / Length) : this;
        public static V Of(IfcCartesianPoint p) => p == null ? new V(0, 0, 0) : new V(p.X, p.Y, p.Z);
        public static V Of(IfcDirection d, V otherwise) => d == null ? otherwise : new V(d.X, d.Y, d.Z).Unit;
    }

    /// <summary>A placement: an origin and three axes (row vectors, as XbimMatrix3D).</summary>
    sealed class Frame {
        V o = new V(0, 0, 0), x = new V(1, 0, 0), y = new V(0, 1, 0), z = new V(0, 0, 1);

        public V Apply(V p) => o + Rotate(p);
        public V Rotate(V v) => x * v.X + y * v.Y + z * v.Z;

        /// <summary>This placement, then the outer one.</summary>
        public Frame Then(Frame outer) => new Frame { o = outer.Apply(o), x = outer.Rotate(x), y = outer.Rotate(y), z = outer.Rotate(z) };

        static Frame Axes(V origin, V axis, V refDirection) {
            V xd = (refDirection - axis * V.Dot(refDirection, axis)).Unit;
            return new Frame { o = origin, x = xd, y = V.Cross(axis, xd), z = axis };
        }

        public static Frame Of(IfcAxis2Placement3D p) => p == null ? new Frame()
            : Axes(V.Of(p.Location), V.Of(p.Axis, new V(0, 0, 1)), V.Of(p.RefDirection, new V(1, 0, 0)));

        public static Frame Of(IfcAxis2Placement2D p) => p == null ? new Frame()
            : Axes(V.Of(p.Location), new V(0, 0, 1), V.Of(p.RefDirection, new V(1, 0, 0)));

        public static Frame Of(IfcObjectPlacement placement) {
            if (!(placement is IfcLocalPlacement local)) return new Frame();
            Frame relative = local.RelativePlacement is IfcAxis2Placement2D p2 ? Of(p2) : Of(local.RelativePlacement as IfcAxis2Placement3D);
            return relative.Then(Of(local.PlacementRelTo));
        }

        public static Frame Of(IfcCartesianTransformationOperator t) {
            if (t == null) return new Frame();
            V axis = V.Of((t as IfcCartesianTransformationOperator3D)?.Axis3, new V(0, 0, 1));
            Frame f = Axes(V.Of(t.LocalOrigin), axis, V.Of(t.Axis1, Math.Abs(axis.X) > 0.9 ? new V(0, 1, 0) : new V(1, 0, 0)));
            double k = t.Scale ?? 1;
            return new Frame { o = f.o, x = f.x * k, y = f.y * k, z = f.z * k };
        }

        public XbimMatrix3D ToMatrix() => new XbimMatrix3D {
            M11 = x.X, M12 = x.Y, M13 = x.Z, M21 = y.X, M22 = y.Y, M23 = y.Z, M31 = z.X, M32 = z.Y, M33 = z.Z,
            OffsetX = o.X, OffsetY = o.Y, OffsetZ = o.Z, M44 = 1,
        };
    }

    /// <summary>Planar faces, each a normal and its triangles.</summary>
    sealed class Mesh {
        public readonly List<(V Normal, List<V[]> Triangles)> Faces = new List<(V, List<V[]>)>();

        /// <summary>Adds a planar polygon as a face whose normal points to outward.</summary>
        void Face(IList<V> polygon, V outward) {
            if (polygon.Count < 3 || outward.Length < 1e-12) return;
            var triangles = Triangulate(polygon).Select(t => V.Dot(V.Cross(t[1] - t[0], t[2] - t[0]), outward) < 0 ? new[] { t[0], t[2], t[1] } : t).ToList();
            Faces.Add((outward.Unit, triangles));
        }

        static IEnumerable<V[]> Triangulate(IList<V> polygon) {
            if (polygon.Count == 3) return new[] { polygon.ToArray() };
            try {
                var contour = polygon.Select((p, i) => new global::Geometry.Point3(p.X, p.Y, p.Z) { vertIdx = i }).ToList();
                return global::Geometry.Triangulation.TriangulateContour(contour).Select(t => t.Indices.Select(i => polygon[i]).ToArray()).ToList();
            } catch (Exception) {
                // A contour the ear clipper refuses is fanned from its first point.
                return Enumerable.Range(1, polygon.Count - 2).Select(i => new[] { polygon[0], polygon[i], polygon[i + 1] }).ToList();
            }
        }

        /// <summary>Newell's normal of a polygon, along its winding.</summary>
        static V Normal(IList<V> polygon) {
            V n = new V(0, 0, 0);
            for (int i = 0; i < polygon.Count; i++) n = n + V.Cross(polygon[i], polygon[(i + 1) % polygon.Count]);
            return n;
        }

        static List<V> Points(IfcCurve curve) {
            var points = new List<V>();
            if (curve is IfcPolyline line) points.AddRange(line.Points.Select(V.Of));
            if (curve is IfcCompositeCurve composite)
                foreach (var segment in composite.Segments) {
                    var part = Points(segment.ParentCurve);
                    if (!segment.SameSense) part.Reverse();
                    points.AddRange(part.Where((p, i) => i > 0 || points.Count == 0 || (p - points[points.Count - 1]).Length > 1e-9));
                }
            return points;
        }

        static List<V> Profile(IfcProfileDef profile) {
            if (profile is IfcRectangleProfileDef r) {
                double dx = r.XDim / 2, dy = r.YDim / 2;
                Frame at = Frame.Of(r.Position);
                return new[] { new V(-dx, -dy, 0), new V(dx, -dy, 0), new V(dx, dy, 0), new V(-dx, dy, 0) }.Select(at.Apply).ToList();
            }
            var points = profile is IfcArbitraryClosedProfileDef a ? Points(a.OuterCurve) : new List<V>();
            if (points.Count > 1 && (points[0] - points[points.Count - 1]).Length < 1e-9) points.RemoveAt(points.Count - 1);
            return points.Select(p => new V(p.X, p.Y, 0)).ToList();
        }

        public void Extrude(IfcExtrudedAreaSolid solid) {
            List<V> bottom = Profile(solid.SweptArea);
            V direction = V.Of(solid.ExtrudedDirection, new V(0, 0, 1)) * solid.Depth;
            if (bottom.Count < 3 || direction.Length < 1e-12) return;
            // The profile runs counter-clockwise seen from the extrusion's side.
            if (V.Dot(Normal(bottom), direction) < 0) bottom.Reverse();
            Frame at = Frame.Of(solid.Position);
            var top = bottom.Select(p => p + direction).ToList();
            V up = at.Rotate(Normal(bottom));
            Face(bottom.Select(at.Apply).ToList(), up * -1);
            Face(top.Select(at.Apply).ToList(), up);
            for (int i = 0; i < bottom.Count; i++) {
                int j = (i + 1) % bottom.Count;
                Face(new[] { bottom[i], bottom[j], top[j], top[i] }.Select(at.Apply).ToList(), at.Rotate(V.Cross(bottom[j] - bottom[i], direction)));
            }
        }

        public void Brep(IfcFacetedBrep brep) {
            foreach (var face in brep.Outer?.CfsFaces ?? Enumerable.Empty<IfcFace>()) {
                var bound = face.Bounds.FirstOrDefault();
                if (!(bound?.Bound is IfcPolyLoop loop)) continue;
                var polygon = loop.Polygon.Select(V.Of).ToList();
                if (!bound.Orientation) polygon.Reverse();
                Face(polygon, Normal(polygon));
            }
        }

        public void Tube(IfcSweptDiskSolid disk) {
            const int sides = 8;
            var path = Points(disk.Directrix);
            double radius = disk.Radius;
            for (int i = 0; i + 1 < path.Count; i++) {
                V along = (path[i + 1] - path[i]).Unit;
                V u = V.Cross(along, Math.Abs(along.Z) < 0.9 ? new V(0, 0, 1) : new V(1, 0, 0)).Unit, w = V.Cross(along, u);
                V Round(int k) => u * Math.Cos(2 * Math.PI * k / sides) + w * Math.Sin(2 * Math.PI * k / sides);
                for (int k = 0; k < sides; k++) {
                    V a = Round(k) * radius, b = Round(k + 1) * radius;
                    Face(new[] { path[i] + a, path[i] + b, path[i + 1] + b, path[i + 1] + a }, a + b);
                }
            }
        }

        public byte[] ToShapeData() {
            var vertices = Faces.SelectMany(f => f.Triangles.SelectMany(t => t)).ToList();
            using var stream = new MemoryStream();
            using var w = new BinaryWriter(stream);
            w.Write((byte)1);
            w.Write(vertices.Count);
            w.Write(vertices.Count / 3);
            foreach (V v in vertices) { w.Write((float)v.X); w.Write((float)v.Y); w.Write((float)v.Z); }
            w.Write(Faces.Count);
            int index = 0;
            foreach (var (normal, triangles) in Faces) {
                w.Write(triangles.Count);
                WriteNormal(w, normal);
                for (int i = 0; i < triangles.Count * 3; i++, index++) {
                    if (vertices.Count <= byte.MaxValue) w.Write((byte)index);
                    else if (vertices.Count <= ushort.MaxValue) w.Write((ushort)index);
                    else w.Write(index);
                }
            }
            w.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// A unit normal as two bytes, Y being the pole: the angle around Y from +Z towards +X,
        /// then the angle from +Y, each in steps of 1/252 of its range.
        /// </summary>
        static void WriteNormal(BinaryWriter w, V n) {
            double around = Math.Atan2(n.X, n.Z);
            if (around < 0) around += 2 * Math.PI;
            double fromY = Math.Acos(Math.Max(-1, Math.Min(1, n.Y)));
            w.Write((byte)(Math.Round(around / (2 * Math.PI) * 252) % 252));
            w.Write((byte)Math.Round(fromY / Math.PI * 252));
        }
    }
}
