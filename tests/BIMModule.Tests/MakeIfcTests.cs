using System;
using System.IO;
using System.Linq;
using BIMModule.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.SharedBldgElements;
using Xunit;

namespace BIMModule.Tests
{
    /// <summary>The command line MAKEIFC: a DXF drawing to an IFC file (IfcExporter.Execute).</summary>
    public class MakeIfcTests
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "makeifc-" + Guid.NewGuid().ToString("N"));

        static XData X(string app, params object[] values)
        {
            var x = new XData(new ApplicationRegistry(app));
            foreach (var v in values)
                x.XDataRecord.Add(new XDataRecord(v is string ? XDataCode.String : XDataCode.Real, v));
            return x;
        }

        static Polyline2D Rect(string layer, double x0, double y0, double x1, double y1, bool repeatFirst = false)
        {
            var p = new Polyline2D { IsClosed = true, Layer = new Layer(layer) };
            foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
                p.Vertexes.Add(new Polyline2DVertex(new Vector2(x, y)));
            if (repeatFirst) p.Vertexes.Add(new Polyline2DVertex(new Vector2(x0, y0)));
            return p;
        }

        static object[] Plane(double z) => new object[] { "D_PtX", 0.0, "D_PtY", 0.0, "D_PtZ", z, "D_NX", 0.0, "D_NY", 0.0, "D_NZ", 1.0 };

        /// <summary>
        /// Storeys EG (stage 0) and OG1 (stage 1): on EG a wall 5 m long with a window and a beam
        /// lying in it; on OG1 an extrusion and the common volume of two extrusions.
        /// </summary>
        string MakeDrawing()
        {
            Directory.CreateDirectory(dir);
            var doc = new DxfDocument();
            var settings = new Circle { Radius = 1 };
            settings.XData.Add(X("SETTINGS", "UNIT", "1000", "BOTTOM", "0", "NAME", "EG", "NAME", "OG1"));
            doc.Entities.Add(settings);

            var window = Rect("HOLES", 1, -0.1, 2, 0.1, true);
            window.XData.Add(X("HOLE", "LEVEL", 1.0, "HEIGHT", 1.2));
            doc.Entities.Add(window);
            var wall = Rect("WALL_BOTTOM", 0, -0.1, 5, 0.1);
            wall.XData.Add(X("PLANES", Plane(0).Concat(Plane(3)).ToArray()));
            wall.XData.Add(X("WALL", "STAGE", "0", "-", "-", "O_HOLE", window.Handle));
            doc.Entities.Add(wall);

            var beam = new netDxf.Entities.Line(new Vector3(0.5, 0, 2.7), new Vector3(4.5, 0, 2.7));
            beam.XData.Add(X("BEAM", "STAGE", "0", "WIDTH", 0.3, "HEIGHT", 0.4));
            doc.Entities.Add(beam);

            var extrusion = Rect("EXTRUDE", 0, 0, 2, 1);
            extrusion.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 3.0));
            doc.Entities.Add(extrusion);
            var cutter = Rect("CUTTERS", 5, 5, 6, 8);
            cutter.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 2.0));
            doc.Entities.Add(cutter);
            var composite = Rect("EXTRUDE", 5, 5, 7, 6);
            composite.XData.Add(X("EXTRUDE", "STAGE", "1", "DEPTH", 3.0, "O_cutter", cutter.Handle));
            doc.Entities.Add(composite);

            string path = Path.Combine(dir, "in.dxf");
            Assert.True(doc.Save(path));
            return path;
        }

        [Fact]
        public void Execute_TurnsTheDrawingIntoIfcElementsOnTheirStoreys()
        {
            string output = Path.Combine(dir, "out.ifc");
            Assert.True(IfcExporter.Execute(MakeDrawing(), output));

            using var model = IfcStore.Open(output);
            string StoreyOf(IIfcProduct p) => p.IsContainedIn?.Name?.ToString();
            var wall = Assert.Single(model.Instances.OfType<IfcWallStandardCase>());
            Assert.Equal("EG", StoreyOf(wall));
            Assert.Equal("EG", StoreyOf(Assert.Single(model.Instances.OfType<IfcBeamStandardCase>())));
            var slab = Assert.Single(model.Instances.OfType<IfcSlab>());
            Assert.Equal(("Extrudeable", "OG1"), (slab.Name?.ToString(), StoreyOf(slab)));
            var composite = model.Instances.OfType<IfcBeam>().Single(b => b is not IfcBeamStandardCase);
            Assert.Equal("OG1", StoreyOf(composite));
            var booleanResult = Assert.Single(model.Instances.OfType<IfcBooleanResult>());
            Assert.Equal(IfcBooleanOperator.INTERSECTION, booleanResult.Operator);
            Assert.IsType<IfcExtrudedAreaSolid>(booleanResult.FirstOperand);
        }

        [Fact]
        public void Execute_CutsAnOpeningWhereABeamLiesInAWall()
        {
            string output = Path.Combine(dir, "out.ifc");
            Assert.True(IfcExporter.Execute(MakeDrawing(), output));

            using var model = IfcStore.Open(output);
            var wall = Assert.Single(model.Instances.OfType<IfcWallStandardCase>());
            // The window and the room the beam takes.
            var voids = model.Instances.OfType<IIfcRelVoidsElement>().Where(r => r.RelatingBuildingElement == wall).ToList();
            Assert.Equal(2, voids.Count);
            Assert.All(voids, v => Assert.IsType<IfcOpeningElement>(v.RelatedOpeningElement));
        }
    }
}
