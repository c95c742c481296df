/*
 * Builds the volume of an opening in a slab or wall as a solid between two horizontal planes
 * sharing one contour. The constructor stores the contour with non-counterclockwise winding,
 * places an upward plane whose offset is the level, and converts units unless told they are
 * already converted. CreateGeometry picks the two planes from the opening type and depth.
 * FromDxfObject reads a wall opening's contour and level from a DXF polyline.
 */
using Geometry;
using BIMModule.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System.Collections.Generic;
using System;
using System.Linq;
using Xbim.Ifc;

using Vector3 = Geometry.Vector3;
using BIMModule.Types;

namespace BIMModule.Models.CADModels
{
    public class CADOpening : CADExtrudeable
    {
        public enum EOpeningType
        {
            TOP_EXCLUSION = 0,      //where the plane is moved down by depth
            BOTTOM_EXCLUSION,       //where the plane is moved up by depth
            SLAB_BREAKTHRUOGH,      //where the planes are "streched" by 0.1 in normal direction (to the interior)
                                    //towards the top and bottom respectively. Depth is removed
            WALL_OPENING,           //windows and doors. (planes are switched when it comes for creating a geometry)
            UNDEFINED
        }

        /// <summary>
        /// Assigned to the inherited ExtDir in the constructor.
        /// </summary>
        private readonly Vector3 OPENING_EXT_DIR = new Vector3(0, 0, 1);
        public EOpeningType OpeningType { get; set; }
        public Plane Plane { get; set; }

        public CADOpening(List<Point3> contour, double depth, double level, string stage, EOpeningType openingType, bool convertedToM = false)
        {
            Plane = new Plane(Vector3.Up(), 0);
            ExtDir = OPENING_EXT_DIR;

            if (IsCounterclockwise(contour))
            {
                BaseContour2D = ReverseContourDir(contour);
            }
            else
            {
                BaseContour2D = contour;
            }

            Depth = depth;
            Stage = stage;
            OpeningType = openingType;
            Plane.D = level;

            // ScaleToDistanceUnit leaves Plane.D alone for WALL_OPENING, whose level FromDxfObject
            // has already multiplied.
            if (!convertedToM)
                ScaleToDistanceUnit();
        }

        // Extend the base contour by 0.1 in the Y direction
        private void extendOnXY()
        {
            // Points lying exactly at the lowest or highest Y are moved outward by 0.1 in place: Y
            // values 0 and 2 become -0.1 and 2.1, while points between keep their Y.
            double minX = BaseContour2D.Min(p => p.Y);
            double maxX = BaseContour2D.Max(p => p.Y);
            foreach (var point in BaseContour2D)
            {
                if (point.Y == minX) point.Y -= 0.1;
                else if (point.Y == maxX) point.Y += 0.1;
            }
        }

        protected override void ScaleToDistanceUnit()
        {
            // Example: a DistanceUnitMM of 1 gives a factor of 0.001.
            double scaleFactor = IfcExporter.Settings.DistanceUnitMM / 1000.0;

            base.ScaleToDistanceUnit();

            // Rounded to four decimals.
            if (OpeningType != EOpeningType.WALL_OPENING)
                Plane.D = Math.Round(Plane.D * scaleFactor, 4);

        }

        public static CADOpening FromDxfObject(DxfObject openingObj, string stage, EOpeningType openingType)
        {
            var contour = new List<Point3>();  // wall cross-section
            // A polyline that repeats its first point at the end stops one vertex short, so it is
            // not closed twice.
            var vertexes = ((Polyline2D)openingObj).Vertexes;
            // The object must be a Polyline2D, or the cast throws.
            int count = vertexes.Count > 1 && vertexes[vertexes.Count - 1].Position.Equals(vertexes[0].Position) ? vertexes.Count - 1 : vertexes.Count;
            for (int i = 0; i < count; i++)
            {
                contour.Add(new Point3(((Polyline2D)openingObj).Vertexes[i].Position.X, ((Polyline2D)openingObj).Vertexes[i].Position.Y, 0));
            }

            // POINTS
            var openingPointsXdata = openingObj.XData.Values.First();
            // The first XData entry is used whatever its registry name; record 1 gives the level
            // and record 3 the depth, both as boxed doubles.
            double x = (double)openingPointsXdata.XDataRecord[1].Value;
            double z = (double)openingPointsXdata.XDataRecord[3].Value;

            // Only the level is scaled here; the constructor's ScaleToDistanceUnit handles contour
            // and depth.
            return new CADOpening(contour, z, x * (IfcExporter.Settings.DistanceUnitMM / 1000.0), stage, openingType);
        }

        public override void CreateGeometry(IfcStore model)
        {
            Plane topPlane = null;
            Plane bottomPlane = null;

            // Offset by which planes are moved; the second argument of ShiftAlongNormal gives the
            // direction.
            var MM_TO_M = 0.1;

            switch (OpeningType)
            {
                // Example with D = 3 and Depth = 0.2: bottom plane at 3 shifted by 0.1 in
                // direction 1, top plane at 2.8.
                case EOpeningType.TOP_EXCLUSION: // 2 new Planes, create new one in distance to Opening (input)
                    bottomPlane = new Plane(Plane.Normal, Plane.D);
                    bottomPlane.ShiftAlongNormal(MM_TO_M, 1);
                    topPlane = new Plane(Plane.Normal, Plane.D - Depth);
                    break;

                // Mirror of the case above: top plane at D shifted in direction -1, bottom plane
                // at D + Depth.
                case EOpeningType.BOTTOM_EXCLUSION:
                    topPlane = new Plane(Plane.Normal, Plane.D);
                    topPlane.ShiftAlongNormal(MM_TO_M, -1);
                    bottomPlane = new Plane(Plane.Normal, Plane.D + Depth);
                    break;

                // Both planes are shifted by 0.1, top in direction -1 and bottom in direction 1,
                // matching the stretch described on the enum.
                case EOpeningType.SLAB_BREAKTHRUOGH:
                    topPlane = new Plane(Plane.Normal, Plane.D);
                    topPlane.ShiftAlongNormal(MM_TO_M, -1);
                    bottomPlane = new Plane(Plane.Normal, Plane.D + Depth);
                    bottomPlane.ShiftAlongNormal(MM_TO_M, 1);
                    break;

                // Planes at exactly D and D + Depth, with no shift.
                case EOpeningType.WALL_OPENING:
                    topPlane = new Plane(Plane.Normal, Plane.D);
                    bottomPlane = new Plane(Plane.Normal, Plane.D + Depth);
                    break;

                // Leaves both planes null, which reaches the exception below.
                case EOpeningType.UNDEFINED:
                    break;
            }

            if (topPlane != null && bottomPlane != null)
            {
                // The one contour serves as both faces, the second as its own list; no color is
                // passed.
                Geometry = IfcExporter.CreateFacetedBrep(model, topPlane, bottomPlane, BaseContour2D, new List<Point3>(BaseContour2D), null);
            }
            else
            {
                throw new Exception("one of the planes wasn't initialized");
            }

        }

    }
}
