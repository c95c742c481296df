using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using BIMModule.Types;

namespace BIMModule.Models.CADModels
{
    /// <summary>
    /// The common volume of two extrusions: the EXTRUDE polyline itself (Body1) and the cutter
    /// polyline whose handle follows the record "O_cutter" in its first XData (Body2).
    /// </summary>
    public class CADCompositeIntersection : CADObject
    {
        public override ObraNexMaterialColor Color { get; set; }
        public override IfcSolidModel Geometry { get; set; }
        public override List<Point3> BaseContour2D { get; protected set; }
        public override string Stage { get; set; }
        public CADExtrudeable Body1 { get; private set; }
        public CADExtrudeable Body2 { get; private set; }

        public static CADCompositeIntersection FromDxf(Polyline2D line, DxfDocument dxf)
        {
            var records = line.XData.Values.First().XDataRecord;
            int cutterIdx = records.FindIndex(r => r.Value.ToString() == "O_cutter");
            var cutter = (Polyline2D)dxf.GetObjectByHandle(records[cutterIdx + 1].Value.ToString());

            var body1 = CADExtrudeable.FromDxf(line, dxf);
            return new CADCompositeIntersection
            {
                Body1 = body1,
                Body2 = CADExtrudeable.FromDxf(cutter, dxf),
                BaseContour2D = body1.BaseContour2D,
                Stage = body1.Stage
            };
        }

        /// <summary>Makes the two bodies; IfcExporter intersects them.</summary>
        public override void CreateGeometry(IfcStore model)
        {
            Body1.CreateGeometry(model);
            Body2.CreateGeometry(model);
            Geometry = Body1.Geometry;
        }

        /// <summary>The bodies are scaled when they are read.</summary>
        protected override void ScaleToDistanceUnit()
        {
        }
    }
}
