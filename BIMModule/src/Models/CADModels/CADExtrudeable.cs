using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using BIMModule.Helpers;
using BIMModule.Types;

using Vector3 = Geometry.Vector3;

namespace BIMModule.Models.CADModels
{
    /// <summary>
    /// A 2D contour extruded by Depth along ExtDir. From the DXF (layer EXTRUDE): the polyline is
    /// the contour in the profile plane, the PLANES XData holds that plane (point and normal, the
    /// normal being the extrusion direction) and the EXTRUDE XData the stage (record 1) and the
    /// depth (record 3), in drawing units.
    /// </summary>
    public class CADExtrudeable : CADObject
    {
        public override ObraNexMaterialColor Color { get; set; }
        public override IfcSolidModel Geometry { get; set; }
        public override List<Point3> BaseContour2D { get; protected set; }
        public override string Stage { get; set; }
        public Vector3 ExtDir { get; set; }
        public double Depth { get; set; }
        /// <summary>Distance of the profile plane from the origin along ExtDir.</summary>
        public double Elevation { get; set; }

        public CADExtrudeable()
        {
        }

        public static CADExtrudeable FromDxf(Polyline2D line, DxfDocument dxf)
        {
            var xdata = ReadDXFXData(line);
            var extrudeXdata = xdata.First(p => p.ApplicationRegistry.Name.Equals("EXTRUDE"));
            var planesXdata = xdata.FirstOrDefault(p => p.ApplicationRegistry.Name.Equals("PLANES"));
            var colorXdata = line.XData.Values.FirstOrDefault(p => p.ApplicationRegistry.Name.Equals("COLOR"));
            Plane plane = planesXdata == null ? Plane.XY : DxfBIMToolsProxy.getPlaneFromXdata(planesXdata, 0) ?? Plane.XY;

            var contour = Polyline2DToContour(line);
            if (IsCounterclockwise(contour))
                contour = ReverseContourDir(contour);

            var extrudeable = new CADExtrudeable
            {
                BaseContour2D = contour,
                Stage = extrudeXdata.XDataRecord[1].Value.ToString(),
                Depth = (double)extrudeXdata.XDataRecord[3].Value,
                ExtDir = plane.Normal,
                Elevation = plane.D,
                Color = colorXdata == null ? null : GetMatColor(colorXdata)
            };
            extrudeable.ScaleToDistanceUnit();
            return extrudeable;
        }

        public override void CreateGeometry(IfcStore model)
        {
            Geometry = IfcExporter.CreateExtrudedAreaSolid(model, BaseContour2D, Depth, ExtDir, Vector3.Cross(ExtDir.GetPerpendicularVector(), ExtDir).Normalized(), Elevation, 0, Color);
        }

        protected override void ScaleToDistanceUnit()
        {
            double scaleFactor = IfcExporter.Settings.DistanceUnitMM / 1000.0;
            for (int i = 0; i < BaseContour2D.Count; i++)
                BaseContour2D[i] = BaseContour2D[i] * scaleFactor;
            Depth *= scaleFactor;
            Elevation *= scaleFactor;
        }
    }
}
