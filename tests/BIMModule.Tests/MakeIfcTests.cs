/*
 * Checks the MAKEIFC export end to end. MakeDrawing writes a DXF whose entities carry XDATA naming
 * storeys, a wall with a hole, a beam and extrusions. IfcExporter.Execute turns it into an IFC
 * file, and each test reopens that file with IfcStore and asserts on its instances. The drawing
 * takes its unit and the way the window outline is closed as parameters, so the same scene can be
 * compared across those variants. Entities refer to one another by handle in their XDATA, which
 * fixes the order in which MakeDrawing adds them.
 */
using System;
using System.IO;
using System.Linq;
using BIMModule.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.SharedBldgElements;
using Xunit;
using G = Geometry;

namespace BIMModule.Tests
{
    /// <summary>The command line MAKEIFC: a DXF drawing to an IFC file (IfcExporter.Execute).</summary>
    public class MakeIfcTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own folder
        /// under the temp path; MakeDrawing creates it before writing.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "makeifc-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Builds one application's XDATA from alternating names and values. Strings get the String
        /// code and every other value, doubles included, gets the Real code, so numbers that must
        /// be read as text (unit, stage, bottom) are passed as strings.
        /// </summary>
        static XData X(string app, params object[] values)
        {
            var x = new XData(new ApplicationRegistry(app));
            foreach (var v in values)
                x.XDataRecord.Add(new XDataRecord(v is string ? XDataCode.String : XDataCode.Real, v));
            return x;
        }

        /// <summary>
        /// A closed rectangle traced counterclockwise from (x0, y0); with repeatFirst a fifth
        /// vertex repeats the first corner, so the outline is closed both by IsClosed and by a
        /// duplicate point.
        /// </summary>
        static Polyline2D Rect(string layer, double x0, double y0, double x1, double y1, bool repeatFirst = false)
        {
            var p = new Polyline2D { IsClosed = true, Layer = new Layer(layer) };
            foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
                p.Vertexes.Add(new Polyline2DVertex(new Vector2(x, y)));
            if (repeatFirst) p.Vertexes.Add(new Polyline2DVertex(new Vector2(x0, y0)));
            return p;
        }

        /// <summary>
        /// Name/value pairs for a horizontal plane through (0, 0, z) with normal (0, 0, 1); the
        /// wall's PLANES XDATA joins two of them, at 0 and 3 m.
        /// </summary>
        static object[] Plane(double z) => new object[] { "D_PtX", 0.0, "D_PtY", 0.0, "D_PtZ", z, "D_NX", 0.0, "D_NY", 0.0, "D_NZ", 1.0 };

        /// <summary>
        /// Converts IFC points and directions to the Geometry library's vector so the test can take
        /// cross and dot products of them.
        /// </summary>
        static G.Vector3 V(IIfcCartesianPoint p) => new G.Vector3(p.X, p.Y, p.Z);
        static G.Vector3 V(IIfcDirection d) => new G.Vector3(d.X, d.Y, d.Z);

        /// <summary>
        /// Storeys EG (stage 0) and OG1 (stage 1): on EG a wall 5 m long with a window and a beam
        /// lying in it; on OG1 an extrusion and the common volume of two extrusions. unitMM is the
        /// drawing unit in millimetres; the lengths are drawn in it.
        /// </summary>
        string MakeDrawing(int unitMM = 1000, bool windowRepeatsFirst = true)
        {
            Directory.CreateDirectory(dir);
            // Drawing units per metre: unitMM 1000 gives k = 1 and a wall 5 units long, while
            // unitMM 1 gives k = 1000 and a wall 5000 units long.
            double k = 1000.0 / unitMM;
            var doc = new DxfDocument();
            var settings = new Circle { Radius = 1 };
            // XDATA needs an entity, so the SETTINGS list rides on a unit circle; it gives the
            // unit, a bottom of 0 and the storey names in stage order, EG then OG1.
            settings.XData.Add(X("SETTINGS", "UNIT", unitMM.ToString(), "BOTTOM", "0", "NAME", "EG", "NAME", "OG1"));
            doc.Entities.Add(settings);

            // The window spans x 1..2 m over the wall's full thickness, y -0.1..0.1, so it falls
            // inside the wall; HOLE sets its level to 1 m and its height to 1.2 m.
            var window = Rect("HOLES", 1 * k, -0.1 * k, 2 * k, 0.1 * k, windowRepeatsFirst);
            window.XData.Add(X("HOLE", "LEVEL", 1.0 * k, "HEIGHT", 1.2 * k));
            doc.Entities.Add(window);
            var wall = Rect("WALL_BOTTOM", 0, -0.1 * k, 5 * k, 0.1 * k);
            wall.XData.Add(X("PLANES", Plane(0).Concat(Plane(3 * k)).ToArray()));
            // The window's handle is read only after the window was added, since
            // DrawingEntities.Add is what gives an entity without one its handle; otherwise O_HOLE
            // would carry no handle.
            wall.XData.Add(X("WALL", "STAGE", "0", "-", "-", "O_HOLE", window.Handle));
            doc.Entities.Add(wall);

            // The beam runs along the wall's axis at 2.7 m, between the planes at 0 and 3 m, so it
            // lies in the wall where the second test expects a second opening.
            var beam = new netDxf.Entities.Line(new Vector3(0.5 * k, 0, 2.7 * k), new Vector3(4.5 * k, 0, 2.7 * k));
            beam.XData.Add(X("BEAM", "STAGE", "0", "WIDTH", 0.3 * k, "HEIGHT", 0.4 * k));
            doc.Entities.Add(beam);

            var extrusion = Rect("EXTRUDE", 0, 0, 2 * k, 1 * k);
            extrusion.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 3.0 * k));
            doc.Entities.Add(extrusion);
            // Added before the composite for the same reason as the window, since O_cutter stores
            // its handle. Cutter x 5..6, y 5..8 and composite x 5..7, y 5..6 overlap in x 5..6, y
            // 5..6.
            var cutter = Rect("CUTTERS", 5 * k, 5 * k, 6 * k, 8 * k);
            cutter.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 2.0 * k));
            doc.Entities.Add(cutter);
            var composite = Rect("EXTRUDE", 5 * k, 5 * k, 7 * k, 6 * k);
            composite.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 3.0 * k, "O_cutter", cutter.Handle));
            doc.Entities.Add(composite);

            // The file name carries both parameters, so drawings made within one test with
            // different settings don't overwrite each other.
            string path = Path.Combine(dir, "in" + unitMM + windowRepeatsFirst + ".dxf");
            Assert.True(doc.Save(path));
            return path;
        }

        [Fact]
        public void Execute_TurnsTheDrawingIntoIfcElementsOnTheirStoreys()
        {
            string output = Path.Combine(dir, "out.ifc");
            Assert.True(IfcExporter.Execute(MakeDrawing(), output));

            using var model = IfcStore.Open(output);
            // Name of the spatial element that contains the product, or null when it is in none.
            string StoreyOf(IIfcProduct p) => p.IsContainedIn?.Name?.ToString();
            var wall = Assert.Single(model.Instances.OfType<IfcWallStandardCase>());
            Assert.Equal("EG", StoreyOf(wall));
            Assert.Equal("EG", StoreyOf(Assert.Single(model.Instances.OfType<IfcBeamStandardCase>())));
            var slab = Assert.Single(model.Instances.OfType<IfcSlab>());
            // The plain extrusion on stage 1 comes out as a slab named Extrudeable.
            Assert.Equal(("Extrudeable", "OG1"), (slab.Name?.ToString(), StoreyOf(slab)));
            // The extrusion with an O_cutter reference becomes an IfcBeam that is not a
            // standard-case beam.
            var composite = model.Instances.OfType<IfcBeam>().Single(b => b is not IfcBeamStandardCase);
            Assert.Equal("OG1", StoreyOf(composite));
            var booleanResult = Assert.Single(model.Instances.OfType<IfcBooleanResult>());
            Assert.Equal(IfcBooleanOperator.INTERSECTION, booleanResult.Operator);
            Assert.IsType<IfcExtrudedAreaSolid>(booleanResult.FirstOperand);
        }

        [Fact]
        public void Execute_CutsAnOpeningWhereABeamLiesInAWall()
        {
            // The window's outline closed by repeating its first corner, and closed without it.
            foreach (bool repeatsFirst in new[] { true, false })
            {
                string output = Path.Combine(dir, "out" + repeatsFirst + ".ifc");
                Assert.True(IfcExporter.Execute(MakeDrawing(windowRepeatsFirst: repeatsFirst), output));

                using var model = IfcStore.Open(output);
                var wall = Assert.Single(model.Instances.OfType<IfcWallStandardCase>());
                // The window and the room the beam takes, each a box: six faces of two triangles.
                var voids = model.Instances.OfType<IIfcRelVoidsElement>().Where(r => r.RelatingBuildingElement == wall).ToList();
                Assert.Equal(2, voids.Count);
                Assert.All(voids, v => Assert.IsType<IfcOpeningElement>(v.RelatedOpeningElement));
                // The first representation item of each opening is a faceted brep, and 12 faces
                // hold for both ways of closing the window, so the repeated corner adds no face.
                Assert.All(voids, v => Assert.Equal(12, ((IfcFacetedBrep)((IfcOpeningElement)v.RelatedOpeningElement).Representation.Representations[0].Items[0]).Outer.CfsFaces.Count));
            }
        }
    
        [Fact]
        public void Execute_ScalesTheDrawingUnit_PlacesExtrusionsAsDrawn_ClosesBrepsOutward()
        {
            // Exports the drawing made in the given unit and opens the result; the caller disposes
            // it through using.
            IfcStore Make(int unitMM)
            {
                string output = Path.Combine(dir, "out" + unitMM + ".ifc");
                Assert.True(IfcExporter.Execute(MakeDrawing(unitMM), output));
                return IfcStore.Open(output);
            }
            using var metres = Make(1000);
            using var millimetres = Make(1);
            // Every point coordinate and extrusion depth, in instance order; equal lists within
            // 1e-9 show that the written lengths don't depend on the drawing unit and that both
            // files are built in the same order.
            double[] Lengths(IfcStore m) => m.Instances.OfType<IfcCartesianPoint>().SelectMany(p => new[] { p.X, p.Y, p.Z })
                .Concat(m.Instances.OfType<IfcExtrudedAreaSolid>().Select(e => (double)e.Depth)).ToArray();
            Assert.Equal(Lengths(metres), Lengths(millimetres), (a, b) => Math.Abs(a - b) < 1e-9);

            // The extrusion drawn at x 0..2, y 0..1.
            var solid = (IfcExtrudedAreaSolid)metres.Instances.OfType<IfcSlab>().Single().Representation.Representations[0].Items[0];
            var profile = (IfcPolyline)((IfcCompositeCurve)((IfcArbitraryClosedProfileDef)solid.SweptArea).OuterCurve).Segments[0].ParentCurve;
            // Local x is RefDirection and local y is Axis × RefDirection, a right-handed frame
            // with the extrusion axis; profile point p lands at Location + x·p.X + y·p.Y.
            G.Vector3 x = V(solid.Position.RefDirection), y = G.Vector3.Cross(V(solid.Position.Axis), x);
            var placed = profile.Points.Select(p => V(solid.Position.Location) + x * p.X + y * p.Y).ToList();
            // Rounded to 9 digits so that floating error in the placement doesn't spoil the match
            // with the drawn corners.
            Assert.Equal((0.0, 2.0, 0.0, 1.0), (Math.Round(placed.Min(p => p.X), 9), Math.Round(placed.Max(p => p.X), 9), Math.Round(placed.Min(p => p.Y), 9), Math.Round(placed.Max(p => p.Y), 9)));

            // Each edge of a faceted brep is used once in each direction, and the faces enclose a
            // positive volume (they point outwards).
            var breps = metres.Instances.OfType<IfcFacetedBrep>().ToList();
            Assert.NotEmpty(breps);
            foreach (var brep in breps)
            {
                // Vertices are compared by EntityLabel, so shared corners must be the same
                // IfcCartesianPoint instance, not only equal coordinates.
                var loops = brep.Outer.CfsFaces.Select(f => ((IfcPolyLoop)f.Bounds[0].Bound).Polygon).ToList();
                var edges = loops.SelectMany(l => l.Select((p, i) => (p.EntityLabel, l[(i + 1) % l.Count].EntityLabel))).ToList();
                // No directed edge may occur twice.
                Assert.Equal(edges.Count, edges.Distinct().Count());
                Assert.All(edges, e => Assert.Contains((e.Item2, e.Item1), edges));
                // Signed volume from the tetrahedra joining the origin to each loop's first three
                // points. This measures a whole face only when faces are triangles, and it is
                // positive when they wind counterclockwise seen from outside.
                double volume = loops.Sum(l => G.Vector3.Dot(V(l[0]), G.Vector3.Cross(V(l[1]), V(l[2])))) / 6;
                Assert.True(volume > 0);
            }
        }
    }
}
