/*
 * Builds a wall from a closed DXF polyline and its XData as a solid between bottom and top planes,
 * with openings and a main axis. FromDxf reads PLANES, WALL, COLOR and PROPS entries, takes the
 * contour with non-counterclockwise winding and creates a wall opening for each O_HOLE handle. The
 * constructor picks the longest contour edge as axis, then scales contours and plane offsets.
 * CreateGeometry and GetOpeningRepresentations build IFC solids later; Includes tests whether a
 * beam lies inside the wall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using BIMModule.Helpers;
using BIMModule.Types;

using Line = Geometry.Line;
using Vector3 = Geometry.Vector3;

namespace BIMModule.Models.CADModels
{
    public class CADWall : CADObject
    {
        public override ObraNexMaterialColor Color { get; set; }
        public Plane TopPlane { get; private set; }
        public Plane BottomPlane { get; private set; }
        public Line Axis { get; private set; }
        public List<Point3> TopContour2D { get; private set; }
        public List<CADOpening> Openings { get; private set; }
        public override IfcSolidModel Geometry { get; set; }
        public override List<Point3> BaseContour2D { get; protected set; }
        public override string Stage { get; set; }

        public CADWall(string stage, List<Point3> topContour2D, List<Point3> bottomContour2D, Plane topPlane, Plane bottomPlane, List<CADOpening> openings, ObraNexMaterialColor color, List<Dictionary<string, dynamic>> properties)
        {
            // A missing plane becomes a zero-normal plane at 0, so scaling needs no null checks.
            if (topPlane == null) topPlane = new Plane(Vector3.NullVec, 0);
            if (bottomPlane == null) bottomPlane = new Plane(Vector3.NullVec, 0);

            Stage = stage;
            TopContour2D = topContour2D;
            BaseContour2D = bottomContour2D;
            // Computed before ScaleToDistanceUnit, so the axis keeps the contour's incoming units;
            // a contour with fewer than two points throws here.
            Axis = CalculateAxis();
            Color = color;
            Properties = properties;

            TopPlane = topPlane;
            BottomPlane = bottomPlane;

            if (openings != null) Openings = openings;

            ScaleToDistanceUnit();
        }

        public List<Line> GetAxisParallelLines()
        {
            // Keeps the contour edges, closing edge included, that IsParallelTo reports as
            // parallel to the axis; as a side effect the base contour's Z values become 0.
            return GenerateWallLines().Where(line => line.IsParallelTo(Axis)).ToList();
        }

        /// <summary>
        /// One line per edge of the closed contour: n points give n lines, the last joining the
        /// final point to the first. An empty contour throws at the closing edge.
        /// </summary>
        private List<Line> GenerateWallLines()
        {
            var lines = new List<Line>();

            // ensure all z = 0
            foreach (var point in this.BaseContour2D)
            {
                // Sets Z on the contour's own points, so the base contour stays flat after this
                // call.
                point.Z = 0;
            }

            for (int i = 0; i < this.BaseContour2D.Count - 1; i++)
            {
                var p1 = this.BaseContour2D[i];
                var p2 = this.BaseContour2D[i + 1];
                lines.Add(new Segment(p1, p2).GetLine());
            }
            lines.Add(new Segment(this.BaseContour2D[this.BaseContour2D.Count - 1], this.BaseContour2D[0]).GetLine());

            return lines;
        }

        /// <summary>
        /// Starts with the edge from point 0 to 1 and keeps only strictly longer edges between
        /// consecutive points, so ties keep the earlier edge and the closing edge is never tested.
        /// Edge lengths 5, 0.3, 5, 0.3 select the first edge.
        /// </summary>
        private Line CalculateAxis()
        {
            Segment axisSegment = new Segment(BaseContour2D[0], BaseContour2D[1]);
            Line axis = Line.From2Points(BaseContour2D[0], BaseContour2D[1]);
            double axisSegmentLength = axisSegment.Length;

            for (int i = 1; i < this.BaseContour2D.Count - 1; i++)
            {
                var p1 = this.BaseContour2D[i];
                var p2 = this.BaseContour2D[i + 1];

                var segment = new Segment(p1, p2);

                if (segment.Length > axisSegmentLength)
                {
                    axisSegmentLength = segment.Length;
                    axis = Line.From2Points(p1, p2);
                }
            }

            return axis;
        }

        /// <summary>
        /// The polyline must carry a WALL entry, whose record 1 is the local id and whose records
        /// are read without a null check.
        /// </summary>
        public static CADWall FromDxf(Polyline2D line, int entityID, DxfDocument dxf)
        {
            List<CADOpening> openings = null;
            var contour = new List<Point3>();  // wall cross-section

            Plane topPlane = null;
            Plane bottomPlane = null;

            //get additional xdata
            var xdata = CADWall.ReadDXFXData(line);

            //planes XData
            var btmAndTopXdata = xdata.Where(p => p.ApplicationRegistry.Name.Equals("PLANES")).FirstOrDefault(); // Find entry by name

            //wall XData
            var wallXdata = xdata.Where(p => p.ApplicationRegistry.Name.Equals("WALL")).FirstOrDefault(); // Find entry by name            

            // COLOR
            ObraNexMaterialColor materialColor = null;
            var materialColorXData = line.XData.Values.Where(p => p.ApplicationRegistry.Name.Equals("COLOR")).FirstOrDefault(); // Find entry by name
            if (materialColorXData != null)
                materialColor = GetMatColor(materialColorXData);

            // PROPERTIES
            var properties = CADObject.GetProperties(line);

            // The local id becomes the stage of the wall and of each opening.
            var localId = wallXdata.XDataRecord[1].Value.ToString();

            //get height and depth from Xdata
            bottomPlane = DxfBIMToolsProxy.getPlaneFromXdata(btmAndTopXdata, 0);
            // The bottom plane is read from PLANES starting at record 0, the top plane from record
            // 12.
            topPlane = DxfBIMToolsProxy.getPlaneFromXdata(btmAndTopXdata, 12);

            // EXTRUSION -------------------
            contour = CADObject.Polyline2DToContour(line);

            if (IsCounterclockwise(contour))
                contour = ReverseContourDir(contour);

            //to be used for top projection
            var topContour2D = new List<Point3>(contour);

            //OPENINGS - get XData of Wall ---------------
            for (int i = 4; i < wallXdata.XDataRecord.Count; i += 2)
            {
                // From index 4, WALL records come in pairs of tag and handle; each O_HOLE handle
                // must resolve to a Polyline2D, since FromDxfObject casts it.
                if ((string)wallXdata.XDataRecord[i].Value == "O_HOLE")
                {
                    if (openings == null) openings = new List<CADOpening>();
                    var handle = (string)wallXdata.XDataRecord[i + 1].Value;
                    var obj = dxf.GetObjectByHandle(handle);

                    // WALL_OPENING type, whose level FromDxfObject scales before construction.
                    openings.Add(CADOpening.FromDxfObject(obj, localId, CADOpening.EOpeningType.WALL_OPENING));
                }
            }

            return new CADWall(localId, topContour2D, contour, topPlane, bottomPlane, openings, materialColor, properties);
        }

        public override void CreateGeometry(IfcStore model)
        {
            // The top contour is passed for both the bottom and the top face.
            Geometry = IfcExporter.CreateFacetedBrep(model, BottomPlane, TopPlane, TopContour2D, TopContour2D, Color);
        }

        internal List<IfcSolidModel> GetOpeningRepresentations(IfcStore model)
        {
            // Returns null rather than an empty list when the wall has no openings, and skips
            // openings whose geometry stays null.
            if (Openings == null) return null;

            var openings = new List<IfcSolidModel>();

            foreach (var item in Openings)
            {
                item.CreateGeometry(model);
                if (item.Geometry != null)
                    openings.Add(item.Geometry);
            }

            return openings;
        }

        /// <summary>
        /// Both beam ends must pass all checks. The end's projection onto the top plane must lie
        /// inside the top contour projected onto that plane, and likewise for the bottom. Its Z
        /// must lie between the two projected Zs. Bounds are inclusive, so an end exactly on a face
        /// counts.
        /// </summary>
        public bool Includes(CADBeam beam)
        {
            //check beam start point----------------------
            bool isWithin1 = false;
            bool isWithin2 = false;

            var bottomFaceProjPoint = Utils.ProjectPointToPlane(beam.StartPoint, BottomPlane);
            var topFaceProjPoint = Utils.ProjectPointToPlane(beam.StartPoint, TopPlane);
            
            var bottomFaceProjPoint2 = Utils.ProjectPointToPlane(beam.EndPoint, BottomPlane);
            var topFaceProjPoint2 = Utils.ProjectPointToPlane(beam.EndPoint, TopPlane);

            var contoursProjected = Utils.ProjectContourToPlane(BottomPlane, BaseContour2D);
            var contoursProjected2 = Utils.ProjectContourToPlane(TopPlane, TopContour2D);
            
            if (Utils.IsPointInContour(topFaceProjPoint, contoursProjected2) && Utils.IsPointInContour(bottomFaceProjPoint, contoursProjected) 
                && bottomFaceProjPoint.Z <= beam.StartPoint.Z && topFaceProjPoint.Z >= beam.StartPoint.Z)
            {
                isWithin1 = true;
            }


            if (Utils.IsPointInContour(topFaceProjPoint2, contoursProjected2) && Utils.IsPointInContour(bottomFaceProjPoint2, contoursProjected) 
                && bottomFaceProjPoint2.Z <= beam.EndPoint.Z && topFaceProjPoint2.Z >= beam.EndPoint.Z)
            {
                isWithin2 = true;
            }

            return isWithin1 && isWithin2;
        }

        protected override void ScaleToDistanceUnit()
        {
            double scaleFactor = IfcExporter.Settings.DistanceUnitMM / 1000.0;
            // Both lists are scaled index by index over the top contour's length; FromDxf builds
            // them with equal length. The axis is not recomputed.
            for (int i = 0; i < TopContour2D.Count; i++)
            {
                TopContour2D[i] = TopContour2D[i] * scaleFactor;
                BaseContour2D[i] = BaseContour2D[i] * scaleFactor;
            }
            TopPlane.D *= scaleFactor;
            BottomPlane.D *= scaleFactor;
        }
    }
}
