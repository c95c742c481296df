using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using BIMModule.Helpers;
using BIMModule.Types;

using Vector3 = Geometry.Vector3;

namespace BIMModule.Models.CADModels
{
    /// <summary>
    /// A beam along a DXF line: its axis runs from StartPoint to EndPoint, its cross-section is a
    /// rectangle centred on the axis. The BEAM XData holds the stage (record 1), the width (3) and
    /// the height (5) in drawing units.
    /// IfcExporter extrudes BaseContour2D by Depth along Normal from Position.
    /// </summary>
    public class CADBeam : CADObject
    {
        public override ObraNexMaterialColor Color { get; set; }
        public override IfcSolidModel Geometry { get; set; }
        public override List<Point3> BaseContour2D { get; protected set; }
        public override string Stage { get; set; }
        public Point3 StartPoint { get; private set; }
        public Point3 EndPoint { get; private set; }
        public Point3 Position => StartPoint;
        public Vector3 Normal => new Vector3(StartPoint, EndPoint).Normalized();
        public double Depth => StartPoint.GetDistance(EndPoint);
        public double Width { get; private set; }
        public double Height { get; private set; }

        public CADBeam(Point3 startPoint, Point3 endPoint, double width, double height, string stage)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Width = width;
            Height = height;
            Stage = stage;
            ScaleToDistanceUnit();
            // The profile lies in the plane across the beam: local X across, local Y up.
            BaseContour2D = new List<Point3>
            {
                new Point3(-Width / 2, -Height / 2, 0),
                new Point3(-Width / 2, Height / 2, 0),
                new Point3(Width / 2, Height / 2, 0),
                new Point3(Width / 2, -Height / 2, 0),
            };
        }

        public static CADBeam FromDxf(netDxf.Entities.Line line)
        {
            var beamXdata = line.XData.Values.First(p => p.ApplicationRegistry.Name.Equals("BEAM"));
            return new CADBeam(
                new Point3(line.StartPoint.X, line.StartPoint.Y, line.StartPoint.Z),
                new Point3(line.EndPoint.X, line.EndPoint.Y, line.EndPoint.Z),
                (double)beamXdata.XDataRecord[3].Value,
                (double)beamXdata.XDataRecord[5].Value,
                beamXdata.XDataRecord[1].Value.ToString());
        }

        /// <summary>IfcExporter.CreateBeam builds the beam's solid from its data.</summary>
        public override void CreateGeometry(IfcStore model)
        {
        }

        protected override void ScaleToDistanceUnit()
        {
            double scaleFactor = IfcExporter.Settings.DistanceUnitMM / 1000.0;
            StartPoint = StartPoint * scaleFactor;
            EndPoint = EndPoint * scaleFactor;
            Width *= scaleFactor;
            Height *= scaleFactor;
        }
    }
}
