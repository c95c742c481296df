/*
 * Builds a slab from a closed DXF polyline and its XData, then an IFC solid with openings. FromDxf
 * reads color and properties, bottom and top planes from PLANES, and SLAB records in groups of
 * four from index 4. An O_TOP group gives a separate top contour by handle; each O_HOLE group
 * gives an opening whose type follows the sign of its depth. The constructor scales contours and
 * plane offsets, and CreateGeometry and GetOpeningRepresentations later build solids in a given
 * model.
 */
using Geometry;
using BIMModule.Types;
using BIMModule.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System.Collections.Generic;
using System;
using Xbim.Ifc;
using System.Linq;

using Vector3 = Geometry.Vector3;
using static BIMModule.Models.CADModels.CADOpening;
using Xbim.Ifc4.GeometricModelResource;
using System.Windows;
using System.Diagnostics;

namespace BIMModule.Models.CADModels
{
    public class CADSlab : CADObject
    {
        /// <summary>
        /// DXF handle of the source polyline, used in the error message of CreateGeometry.
        /// </summary>
        private string _handle;
        public override ObraNexMaterialColor Color { get; set; }
        public Plane TopPlane { get; private set; }
        public Plane BottomPlane { get; private set; }
        public List<Point3> TopContour2D { get; private set; }
        public List<CADOpening> Openings { get; private set; }
        public override IfcSolidModel Geometry { get; set; }
        public override List<Point3> BaseContour2D { get; protected set; }
        public override string Stage { get; set; }

        public CADSlab(string handle, string stage, List<Point3> topContour2D, List<Point3> bottomContour2D, Plane topPlane, Plane bottomPlane, List<CADOpening> openings, ObraNexMaterialColor color, List<Dictionary<string, dynamic>> properties)
        {
            // A missing plane becomes a zero-normal plane at 0, so ScaleToDistanceUnit can scale D
            // without null checks.
            if (topPlane == null) topPlane = new Plane(Vector3.NullVec, 0);
            if (bottomPlane == null) bottomPlane = new Plane(Vector3.NullVec, 0);
            _handle = handle;
            Stage = stage;
            TopContour2D = topContour2D;
            BaseContour2D = bottomContour2D;
            TopPlane = topPlane;
            BottomPlane = bottomPlane;
            Color = color;
            Properties = properties;
            // Openings stays null when none were given.
            if (openings != null) Openings = openings;
            // Openings are not scaled here; each CADOpening scales itself in its own constructor.
            ScaleToDistanceUnit();
        }

        // e = opening
        internal List<IfcSolidModel> GetOpeningRepresentations(IfcStore model)
        {
            // Returns null rather than an empty list when the slab has no openings.
            if (Openings == null) return null;

            var openings = new List<IfcSolidModel>();

            foreach (var e in Openings)
            {
                // Each opening's geometry is built anew on every call of this method.
                e.CreateGeometry(model);
                // An opening whose geometry stays null is left out, so the result can be shorter
                // than Openings.
                if (e.Geometry != null)
                    openings.Add(e.Geometry);
            }

            return openings;
        }

        /// <summary>
        /// Every point in both contours is multiplied by the factor and its list slot replaced;
        /// with a factor of 0.001 a plane offset of 3000 becomes 3.
        /// </summary>
        protected override void ScaleToDistanceUnit()
        {
            double scaleFactor = IfcExporter.Settings.DistanceUnitMM / 1000.0;
            for (int i = 0; i < TopContour2D.Count; i++)
            {
                TopContour2D[i] = TopContour2D[i] * scaleFactor;
            }
            for (int i = 0; i < BaseContour2D.Count; i++)
            {
                BaseContour2D[i] = BaseContour2D[i] * scaleFactor;
            }
            TopPlane.D *= scaleFactor;
            BottomPlane.D *= scaleFactor;
        }

        public override void CreateGeometry(IfcStore model)
        {
            try
            {
                // Bottom plane and base contour go first, then top plane and top contour. A
                // failure is shown in a message box naming the handle instead of being thrown, so
                // Geometry keeps its earlier value and the call returns normally.
                Geometry = IfcExporter.CreateFacetedBrep(model, BottomPlane, TopPlane, BaseContour2D, TopContour2D, Color);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error occured during geometry generation!\n" +
                    "Problem at DXF Handle: " + _handle + "\n" +
                    "Message: " + ex.Message,
                    "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The polyline must carry a SLAB entry, as its records are read without a null check; a
        /// missing COLOR entry leaves the color null.
        /// </summary>
        internal static CADObject FromDxf(Polyline2D line, int index, DxfDocument dxf)
        {
            //get all points (2d - x und y values)
            var contour = Polyline2DToContour(line);

            // SLAB CENTERLINE
            if (IsCounterclockwise(contour)) //reverse
                contour = ReverseContourDir(contour);

            // COLOR
            ObraNexMaterialColor materialColor = null;
            var materialColorXData = line.XData.Values.Where(p => p.ApplicationRegistry.Name.Equals("COLOR")).FirstOrDefault(); // Find entry by name
            if (materialColorXData != null)
                materialColor = GetMatColor(materialColorXData);

            // PROPERTIES
            var properties = CADSlab.GetProperties(line);

            //get Xdata of all entities
            var slabXdata = line.XData.Values.Where(p => p.ApplicationRegistry.Name.Equals("SLAB")).FirstOrDefault(); // Find entry by name

            var topContour = new List<Point3>();
            bool hasTopOpening = false;

            // Records 0 to 3 form a header, record 1 being the local id. From index 4, each group
            // of four has a tag at i and a handle at i + 1; O_HOLE groups carry the depth at i +
            // 3.
            for (int i = 4; i < slabXdata.XDataRecord.Count; i += 4)
            {
                if ((string)slabXdata.XDataRecord[i].Value == "O_TOP")
                {
                    hasTopOpening = true;
                    //GET POLYLINE MAKING UP THE OPENING------------------
                    var handleTopContour = (string)slabXdata.XDataRecord[i + 1].Value;
                    // A handle resolving to something other than a Polyline2D adds no points, yet
                    // hasTopOpening is still set. Several O_TOP groups append to one contour,
                    // whose winding is rechecked after each.
                    var TopContour2D = dxf.GetObjectByHandle(handleTopContour);
                    if (TopContour2D is Polyline2D pline)
                    {
                        topContour.AddRange(Polyline2DToContour(pline));
                    }
                    if (IsCounterclockwise(topContour)) //reverse
                        topContour = ReverseContourDir(topContour);
                }
            }

            // if no TopContour present, take BaseContour as TopContour
            if (!hasTopOpening)
            {
                // A separate list, so base and top contours can have their slots replaced
                // independently during scaling.
                topContour = new List<Point3>(contour);
            }

            //planes XData
            var topAndBottomXdata = line.XData.Values.Where(p => p.ApplicationRegistry.Name.Equals("PLANES")).FirstOrDefault(); // Find entry by name

            List<CADOpening> openings = null;
            CADOpening curOpening;
            Plane topPlane = null;
            Plane bottomPlane = null;
            // The local id becomes the stage of the slab and of each of its openings.
            var localId = slabXdata.XDataRecord[1].Value.ToString();

            //get height and depth from Xdata
            bottomPlane = DxfBIMToolsProxy.getPlaneFromXdata(topAndBottomXdata, 0);
            topPlane = DxfBIMToolsProxy.getPlaneFromXdata(topAndBottomXdata, 12);

            //Opening Entries ------------------------
            for (int i = 4; i < slabXdata.XDataRecord.Count; i += 4)
            {
                if ((string)slabXdata.XDataRecord[i].Value == "O_HOLE")
                {
                    if (openings == null)
                        openings = new List<CADOpening>();

                    //GET POLYLINE MAKING UP THE OPENING------------------
                    var handle = (string)slabXdata.XDataRecord[i + 1].Value;
                    var obj = dxf.GetObjectByHandle(handle);
                    var openingContour = new List<Point3>();
                    if (obj is Polyline2D openingPolyline)
                    {
                        openingContour.AddRange(Polyline2DToContour(openingPolyline));
                    }

                    //GET DEPTH OF OPENING
                    double depth = (double)slabXdata.XDataRecord[i + 3].Value;
                    // The sign of depth selects the opening type below; only its magnitude becomes
                    // the opening depth.
                    double openingDepth = Math.Abs(depth);

                    // check Limits of opening in slab
                    Trace.WriteLine("OPENING:");

                    // The projections are used only when depth is zero, where the opening spans
                    // the distance between the projected bottom and top contours.
                    var btmContourProjected = Utils.ProjectContourToPlane(bottomPlane, contour);
                    var topContourProjected = Utils.ProjectContourToPlane(topPlane, topContour);

                    // IF NO THICKNESS AVAILABLE, INCREASE DEPTH TO THICKNESS OF WALL
                    if (depth == 0)
                        openingDepth = Utils.getDepthBetweenContours(btmContourProjected, topContourProjected);

                    //OPENING TYPE
                    var eOT = EOpeningType.UNDEFINED;
                    // Each finite depth takes exactly one branch; a NaN depth takes none, leaving
                    // UNDEFINED and Plane.XY, for which the opening's CreateGeometry throws.
                    Plane basePlane = Plane.XY;
                    // Zero gives a breakthrough on the bottom plane, negative a bottom exclusion
                    // on the bottom plane, positive a top exclusion from the top plane. Example:
                    // depth -0.05 gives BOTTOM_EXCLUSION with depth 0.05.
                    if (depth == 0)
                    {
                        eOT = EOpeningType.SLAB_BREAKTHRUOGH;
                        basePlane = bottomPlane;
                    }
                    else if (depth < 0)
                    {
                        eOT = EOpeningType.BOTTOM_EXCLUSION;
                        basePlane = bottomPlane;
                    }
                    else if (depth > 0)
                    {
                        eOT = EOpeningType.TOP_EXCLUSION;
                        basePlane = topPlane;
                    }

                    // basePlane.D is copied as a number before the slab constructor scales its
                    // planes, and the opening constructor scales it on its own.
                    curOpening = new CADOpening(openingContour, openingDepth, basePlane.D, localId, eOT);

                    openings.Add(curOpening);

                }
            }

            // The polyline handle is kept for error messages; top contour and base contour are
            // passed in that order.
            return new CADSlab(line.Handle, localId, topContour, contour, topPlane, bottomPlane, openings, materialColor, properties);
        }

    }
}
