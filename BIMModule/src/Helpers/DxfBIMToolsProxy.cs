/*
 * Reads a netDxf document into the module's CAD objects and IFC settings. Lines become beams. 2D
 * polylines are dispatched by layer name, and extrusions that carry a cutter marker in their XData
 * become composite intersections. XData records are read positionally, label/value style, so the
 * helpers depend on a fixed record layout.
 */
using BIMModule.Models.CADModels;
using Geometry;
using static BIMModule.Helpers.IfcExporter;
using netDxf;
using netDxf.Entities;
using System.Collections.Generic;
using System.Linq;

namespace BIMModule.Helpers
{
    public static class DxfBIMToolsProxy
    {
        /// <summary>
        /// Number of XData records one plane occupies; getPlaneFromXdata reads offsets 0 through 11
        /// from startIdx.
        /// </summary>
        public const int PLANE_XDATA_ENTRIES_CNT = 12;
        /// <summary>
        /// Builds a plane from the six values at the odd offsets startIdx+1, +3 and +5 (point x, y,
        /// z) and +7, +9 and +11 (normal). The record at startIdx must be the text D_PtX, otherwise
        /// null is returned. Out-of-range indices or records of another type throw.
        /// </summary>
        public static Plane getPlaneFromXdata(XData xData, int startIdx)
        {
            string value = (string)xData.XDataRecord[startIdx].Value;
            if (value != "D_PtX") return null;
            double x = (double)xData.XDataRecord[startIdx + 1].Value;
            double y = (double)xData.XDataRecord[startIdx + 3].Value;
            double z = (double)xData.XDataRecord[startIdx + 5].Value;
            double a = (double)xData.XDataRecord[startIdx + 7].Value;
            double b = (double)xData.XDataRecord[startIdx + 9].Value;
            double c = (double)xData.XDataRecord[startIdx + 11].Value;
            Point3 point = new Point3(x, y, z);
            Geometry.Vector3 nor = new Geometry.Vector3(a, b, c);
            return Plane.FromPointAndNormal(point, nor);
        }

        /// <summary>
        /// True when any record of the polyline's first XData entry has the value O_cutter. A
        /// polyline without XData makes First throw.
        /// </summary>
        private static bool CutterObjectPresent(Polyline2D line)
        {
            bool ret = false;
            XData xData = line.XData.Values.First();
            for (int j = 0; j < xData.XDataRecord.Count; j++)
            {
                if (xData.XDataRecord[j].Value.ToString() == "O_cutter")
                {
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Each polyline passes its position among all 2D polylines as index, counting those on
        /// layers this switch ignores.
        /// </summary>
        public static List<CADObject> GetCADObjects(DxfDocument dxf)
        {
            var cadObjects = new List<BIMModule.Models.CADModels.CADObject>();
            //all line objects are treated as beams
            foreach (netDxf.Entities.Line line in dxf.Entities.Lines)
            {
                cadObjects.Add(CADBeam.FromDxf(line));
            }
            foreach ((Polyline2D line, int index) in dxf.Entities.Polylines2D.Select((line, index) => (line, index)))
            {
                switch (line.Layer.Name)
                {
                    case "WALL_BOTTOM":
                        cadObjects.Add(CADWall.FromDxf(line,index,dxf));
                        break;
                    case "SLAB_BOTTOM":
                        cadObjects.Add(CADSlab.FromDxf(line, index, dxf));
                        break;
                    case "EXTRUDE":
                        if (CutterObjectPresent(line))
                        {
                            cadObjects.Add(CADCompositeIntersection.FromDxf(line,dxf));
                        }
                        else
                        {
                            cadObjects.Add(CADExtrudeable.FromDxf(line, dxf));
                        }
                        break;
                }
            }
            return cadObjects;
        }

        /// <summary>
        /// Reads settings from the first circle's first XData entry: record 1 is the distance unit
        /// and record 3 the bottom storey, both parsed as integers.
        /// </summary>
        internal static IfcSettings GetIfcSettings(DxfDocument dxf)
        {
            var settings = new IfcSettings();
            Circle ifcSettingsCircle = dxf.Entities.Circles.First();
            XData xData = ifcSettingsCircle.XData.Values.First();
            settings.DistanceUnitMM = int.Parse(xData.XDataRecord[1].Value.ToString());
            settings.BottomBuildingStorey = int.Parse(xData.XDataRecord[3].Value.ToString());
            // Storey names come from every second record starting at 5, up to 20 names. Example:
            // 11 records give j = 5, 7 and 9, so names 0 to 2 are set.
            for (int i = 0, j = 5; j < xData.XDataRecord.Count; i++, j += 2)
            {
                if (i == 20) break;
                settings.BuildingStoreyNames[i] = xData.XDataRecord[j].Value.ToString();
            }
            
            return settings;
        }
    }
}
