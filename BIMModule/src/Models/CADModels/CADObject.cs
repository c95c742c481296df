/*
 * Base type for building elements read from DXF polylines, holding color, IFC solid, base contour,
 * stage and parsed property dictionaries. Its static helpers are shared by the derived readers.
 * They pick XData entries by registry name, turn PROPS entries into dictionaries, decode a packed
 * color, convert polylines to point lists and flip counterclockwise contours. Derived constructors
 * set the abstract members and then call ScaleToDistanceUnit. CreateGeometry is called later with
 * an IFC model to build the solid.
 */
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using BIMModule.Types;
using BIMModule.Helpers;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using System.Diagnostics;

namespace BIMModule.Models.CADModels
{
    public abstract class CADObject
    {
        public abstract ObraNexMaterialColor Color { get; set; }
        public abstract IfcSolidModel Geometry { get; set; }
        public abstract List<Point3> BaseContour2D { get; protected set; }
        public abstract string Stage { get; set; }
        public List<Dictionary<string, dynamic>> Properties { get; set; }

        /// <summary>
        /// Creates a representation of the object using the Xbim model.
        /// </summary>
        public abstract void CreateGeometry(IfcStore model);
        /// <summary>
        /// Derived constructors call this once after contours and planes are set; each call
        /// multiplies the values again.
        /// </summary>
        abstract protected void ScaleToDistanceUnit();

        /// <summary>
        /// Returns at most one entry per known registry name, the first match, ordered by the name
        /// array rather than the entity's own order. Absent names are skipped, and an object
        /// without XData gives an empty list.
        /// </summary>
        protected static List<XData> ReadDXFXData(DxfObject obj)
        {

            var xDatas = new List<XData>();
            if (obj.XData?.Values == null) return xDatas;

            string[] RegistryNames = { "COLOR", "PLANES", "WALL", "SLAB", "HOLE", "EXTRUDE", "POINTS", "PROPS0", "PROPS1", "PROPS2", "PROPS3", "PROPS4", "PROPS5", "PROPS6", "PROPS7", "PROPS8", "PROPS9" };
            foreach (var registryName in RegistryNames)
            {
                // Exact, case-sensitive name match.
                var xDataItem = obj.XData.Values.FirstOrDefault(p => p.ApplicationRegistry.Name.Equals(registryName)); // Find entry by name
                if (xDataItem != null)
                {
                    xDatas.Add(xDataItem); // Add if found
                }
            }

            return xDatas;
        }

        /// <summary>
        /// reads Xdata entries of the objects and returns as list of <param name="Dictionary"/> 
        /// where keys are the Xdata names and the data values in simple dict
        /// </summary>
        public static List<Dictionary<string, dynamic>> GetProperties(DxfObject line)
        {
            List<Dictionary<string, dynamic>> properties = null;
            var propsXDataList = line.XData.Values.Where(p => p.ApplicationRegistry.Name.StartsWith("PROPS")).ToList();
            
            if (propsXDataList != null && propsXDataList.Count > 0)
            {
                properties = new List<Dictionary<string, dynamic>>();
                foreach (var propXData in propsXDataList)
                {
                    var prop = ParsePropsXData(propXData.XDataRecord);
                    properties.Add(prop);
                }               
            }
            return properties;
        }   


        //  prefix based parser from DXF Xdata into dictionary
        public static Dictionary<string, dynamic> ParsePropsXData(List<XDataRecord> xDataRecords)
        {
            var dxfData = new Dictionary<string, dynamic>();

            for (int i = 0; i < xDataRecords.Count - 1; i += 2)
            {
                string key = xDataRecords[i].Value.ToString();
                dynamic value = xDataRecords[i + 1].Value;

                string cleanKey = key.StartsWith("D_") || key.StartsWith("L_") || key.StartsWith("S_")
                    ? key.Substring(2)
                    : key;

                // A prefix whose value has another type still loses its prefix and lands in the
                // fallback with the raw value.
                if (key.StartsWith("D_") && value is double)
                {
                    dxfData[cleanKey] = (double)value;
                }
                else if (key.StartsWith("L_") && value is int)
                {
                    dxfData[cleanKey] = (int)value;
                }
                else if (key.StartsWith("S_") && value is string)
                {
                    dxfData[cleanKey] = value.ToString();
                }
                else
                {
                    dxfData[cleanKey] = value; // fallback
                }
            }

            return dxfData;
        }

        /// <summary>
        /// In DXF, group code 1040 is a real and 1000 a string. A real first record selects the
        /// positional layout of up to four records. Otherwise pairs are read until a key record is
        /// not a string, and every pair after that is dropped.
        /// </summary>
        public static Dictionary<string, dynamic> ParseStdPropsXData(List<XDataRecord> xDataRecords)
        {
            var dictionary = new Dictionary<string, dynamic>(StringComparer.Ordinal);

            if (xDataRecords == null || xDataRecords.Count == 0)
                return dictionary;

            // Support a positional layout used by some DXF files (NominalDiameter, BarLength, Name, ObjectType)
            if (xDataRecords[0].Code == 1040)
            {
                if (xDataRecords.Count > 0) dictionary["NominalDiameter"] = xDataRecords[0].Value;
                if (xDataRecords.Count > 1) dictionary["BarLength"] = xDataRecords[1].Value;
                if (xDataRecords.Count > 2) dictionary["Name"] = xDataRecords[2].Value;
                if (xDataRecords.Count > 3) dictionary["ObjectType"] = xDataRecords[3].Value;
                return dictionary;
            }

            // Default key/value pair layout (Code 1000 key, Code 1040 value)
            for (int i = 0; i < xDataRecords.Count - 1; i += 2)
            {
                if (xDataRecords[i].Code != 1000) break;

                // A null key value becomes an empty-string key.
                string key = xDataRecords[i].Value?.ToString() ?? string.Empty;
                dynamic value = xDataRecords[i + 1].Value;

                dictionary[key] = value;
            }

            return dictionary;
        }

        /// <summary>
        /// Record 1 must box a short and record 3 an int, since unboxing to another type throws.
        /// Red sits in the low byte: 0x00FF8040 gives r = 64, g = 128, b = 255.
        /// </summary>
        protected static ObraNexMaterialColor GetMatColor(XData colorXData)
        {
            short r1 = (short)colorXData.XDataRecord[1].Value;
            int bgr = (int)colorXData.XDataRecord[3].Value;

            int r = bgr & 0xFF;
            int g = (bgr >> 8) & 0xFF;
            int b = (bgr >> 16) & 0xFF;

            return new ObraNexMaterialColor("assignedColor", r, g, b, r1);
        }

        /// <summary>
        /// Keeps the start point and reverses the rest, so [A, B, C, D] becomes [A, D, C, B], the
        /// same loop run the other way. Zero or one point is copied unchanged; a new list is always
        /// returned.
        /// </summary>
        protected static List<Point3> ReverseContourDir(List<Point3> contour)
        {
            var reversedContour = new List<Point3>();
            if (contour.Count > 1)
            {
                reversedContour.Add(contour[0]);
                for (int i = contour.Count - 1; i > 0; i--)
                {
                    reversedContour.Add(contour[i]);
                }
            }
            else
            {
                reversedContour.AddRange(contour);
            }
            return reversedContour;
        }

        protected static List<Point3> Polyline2DToContour(Polyline2D line, double z = 0, int arcPrecision = 24)
        {
            // netDxf splits curved segments according to arcPrecision; every point gets the same
            // z.
            var vertices = line.PolygonalVertexes(arcPrecision); // Specify arc precision;
            var contour = new List<Point3>(vertices.Count);
            foreach (var item in vertices) contour.Add(new Point3(item.X, item.Y, z));
            return contour;
        }

        /// <summary>
        /// Shoelace sum, twice the signed area, with the modulo index adding the closing edge.
        /// Square (0,0),(1,0),(1,1),(0,1) sums 0 + 1 + 1 + 0 = 2, so true. Clockwise, collinear or
        /// empty input gives false; Z is ignored.
        /// </summary>
        protected static bool IsCounterclockwise(List<Point3> vertices)
        {
            int n = vertices.Count;
            double sum = 0;

            for (int i = 0; i < n; i++)
            {
                var p1 = vertices[i];
                var p2 = vertices[(i + 1) % n];
                sum += (p1.X * p2.Y - p1.Y * p2.X);
            }

            return sum > 0;
        }

        public static void PrintDbgInfoPolyline(List<Point3> pline)
        {
            Trace.WriteLine("\nPOLYLINE:");
            foreach (var v in pline)
            {
                Trace.WriteLine(v.ToString());
            }
        }

    }
}
