/*
 * Converts a DXF drawing of structural objects into an IFC4 file with xBIM. Execute loads the
 * drawing, reads the settings and CAD objects, adds bridging openings to walls that beams pass
 * through, then builds a project with one building and one storey for each integer stage from the
 * lowest to the highest. Each CAD object is sent by type to a Create method, which wraps its
 * geometry in a "Body" shape representation; for walls and slabs it also adds opening elements and
 * property sets. The building and each storey are made in their own transactions, while elements
 * are made inside the one transaction that attaches them to storeys. The public
 * CreateExtrudedAreaSolid and CreateFacetedBrep build solid geometry items with optional colour
 * styling. Settings is static state replaced by every Execute call, and failures end in a false
 * return after an event or a console message.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.SharedBldgElements;
using Xbim.IO;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.ProfileResource;
using BIMModule.Helpers;
using BIMModule.Types.EventArgsExtensions;
using netDxf;
using BIMModule.Models.CADModels;
using System.IO;
using BIMModule.Types;
using Xbim.Ifc4.GeometricModelResource;
using Vector3 = Geometry.Vector3;

namespace BIMModule.Helpers
{
  /// <summary>
  /// Contains functions that are used to create IFC entries based on StructureObject.
  /// </summary>
  internal static class IfcExporter
  {
        /// <summary>
        /// Export options read from the DXF document by DxfBIMToolsProxy.GetIfcSettings; only
        /// BuildingStoreyNames is read in this file.
        /// </summary>
        internal struct IfcSettings
        {
            public int DistanceUnitMM;
            public int BottomBuildingStorey;
            public string[] BuildingStoreyNames;

            /// <summary>
            /// Runs for new IfcSettings(), but not for default(IfcSettings), which leaves
            /// BuildingStoreyNames null.
            /// </summary>
            public IfcSettings()
            {
                BottomBuildingStorey = 0;
                DistanceUnitMM= 0;
                // Twenty slots by default, so with this constructor a drawing spanning more than
                // twenty stages fails the storey-name loop in Execute.
                BuildingStoreyNames = new string[20];
            }
        }
        /// <summary>
        /// Replaced at the start of each Execute call and readable by other code in the assembly
        /// afterwards; it holds the settings of the last drawing loaded.
        /// </summary>
        internal static IfcSettings Settings { get; private set; }

        /// <summary>
        /// Raised with a null sender, and only when the stage range needs more storey names than
        /// Settings provides; other failures in Execute write to the console instead.
        /// </summary>
        public static event EventHandler<MessageEventArgs> RequestErrorReport;

        /// <summary>
        /// Executes the data converter. Block names corresponding to <see cref="StructureObject.ObjectName"/> should be present in the .dxf document with cuboid geometry defined clockwise. 
        /// </summary>
        internal static bool Execute(string input, string output)
        {
            // Every step below works on this loaded document, so a failing load ends the export
            // before any model is created.
            DxfDocument dxfDocument = DxfDocument.Load(input);

            Settings = DxfBIMToolsProxy.GetIfcSettings(dxfDocument);

            // Get all objects
            var cadObjects = DxfBIMToolsProxy.GetCADObjects(dxfDocument);
            // Beams and walls are pulled out first because their openings have to exist before
            // CreateWall reads them through GetOpeningRepresentations.
            var beams = cadObjects.OfType<CADBeam>().ToList();
            var walls = cadObjects.OfType<CADWall>().ToList();

            // Adds openings to wall.Openings in place; it must run before the storey loop, where
            // CreateWall turns those openings into IfcOpeningElement instances.
            GenerateBridgingOpenings(walls, beams);

            List<string> storeyNames = new List<string>();

            // Each Stage string must parse as an integer, or int.Parse throws; with no CAD objects
            // at all, Min throws because the sequence is empty.
            int minStageIndex = cadObjects.Min(ms => int.Parse(ms.Stage));
            int maxStageIndex = cadObjects.Max(ms => int.Parse(ms.Stage));

            // Max is never below Min, so this is the number of integers in the stage range: stages
            // "-1", "0" and "2" give 2 - (-1) + 1 = 4 storeys, for stages -1, 0, 1 and 2,
            // including the unused stage 1.
            int buildingStoreyCount = Math.Abs(maxStageIndex - minStageIndex) + 1; // Calculation removing the minus if there are any found.

            try
            {
                // Takes one name per storey from index 0 upward; more storeys than array slots
                // throws the IndexOutOfRangeException caught below, while a null array would throw
                // NullReferenceException, which this catch does not handle.
                for (int i = 0; i < buildingStoreyCount; i++)
                    storeyNames.Add(Settings.BuildingStoreyNames[i]);
            }
            catch(IndexOutOfRangeException e)
            {
                RequestErrorReport?.Invoke(null, new MessageEventArgs("Error: building storey count could not be calculated properly from input dxf! \nException: " + e.Message));
                return false;
            }

            // Start ifc model creation
            using (var model = CreateandInitModel("ExportedIFC"))
            {
                // The using block disposes the model on every return path below, including the
                // failure returns.
                if (model != null)
                {
                    IfcBuilding building = CreateBuilding(model, "Building");

                    List<IfcBuildingStorey> buildingStoreys = new List<IfcBuildingStorey>();
                    for (int i = 0; i < storeyNames.Count; i++)
                    {
                        // Storey i gets the name at index i and stage i + minStageIndex, so with
                        // min -1 the first storey is stage -1 and is named BuildingStoreyNames[0].
                        IfcBuildingStorey buildingStorey = CreateBuildingStorey(model, storeyNames[i].ToString(), i + minStageIndex);
                        buildingStoreys.Add(buildingStorey);
                    }

                    // All element builders run inside this one transaction, because
                    // model.Instances.New needs an open transaction and the Create methods open
                    // none of their own.
                    using (var txn = model.BeginTransaction("Add BuildingStoreys"))
                    {
                        foreach (IfcBuildingStorey buildingStorey in buildingStoreys)
                        {
                            // Objects are matched to storeys by text: the storey's LongName is the
                            // stage integer's ToString, so a Stage written as "01" parses to 1 but
                            // does not equal "1" and is attached to no storey.
                            foreach (var cadObj in cadObjects.Where(obj => (IfcLabel)obj.Stage == buildingStorey.LongName))
                            {
                                // The first matching case wins, so the CADExtrudeable case only
                                // receives objects that matched none of the cases above it;
                                // objects of any other type are skipped.
                                switch (cadObj)
                                {
                                    case CADWall wall:
                                        buildingStorey.AddElement(CreateWall(model, wall));
                                        break;
                                    case CADSlab slab:
                                        buildingStorey.AddElement(CreateSlab(model, slab));
                                        break;
                                    case CADBeam beam:
                                        buildingStorey.AddElement(CreateBeam(model, beam));
                                        break;
                                    case CADCompositeIntersection compositeIntersection:
                                        buildingStorey.AddElement(CreateCompositeIntersection(model, compositeIntersection));
                                        break;
                                    case CADExtrudeable cadExtrudeable:
                                        buildingStorey.AddElement(CreateExtrudeable(model, cadExtrudeable));
                                        break;
                                }
                            }
                            // Every storey in the range is attached to the building, including
                            // ones with no elements.
                            building.AddElement(buildingStorey);
                        }
                        txn.Commit();
                    }

                    // Any shape representation with no items, such as one whose geometry was
                    // missing, stops the export before anything is written.
                    var hasEmptyRepresentation = false;
                    foreach (IfcShapeRepresentation shapeRepresentation in model.Instances.OfType<IfcShapeRepresentation>())
                    {
                        if (!shapeRepresentation.Items.Any())
                            hasEmptyRepresentation = true;
                    }

                    if (hasEmptyRepresentation)
                    {
                        Console.WriteLine("Failed to save IFC: Found empty shape representations");
                        return false;
                    }
                    else
                    {
                        try
                        {
                            // SaveAs chooses the output format from the file extension of output.
                            model.SaveAs(output);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Failed to save ifc");
                            Console.WriteLine(e.Message);
                            return false;
                        }
                        return true;
                    }
                }
                else
                {
                    Console.WriteLine("Failed to initialise the model");
                    return false;
                }
            }
        }

        /// <summary>
        /// For each wall, finds the beams the wall includes, keeps one beam per line perpendicular
        /// to the wall axis, and adds a bridging opening for each kept beam to the wall's Openings
        /// list; walls whose Openings is null get none.
        /// </summary>
        private static void GenerateBridgingOpenings(List<CADWall> walls, List<CADBeam> beams)
        {
            foreach (var wall in walls)
            {
                List<CADBeam> beamsInWall = new List<CADBeam>();
                foreach (var beam in beams)
                {
                    if (wall.Includes(beam))
                        beamsInWall.Add(beam);
                }
                // beamsInWall is emptied by FilterNecessaryBeams, which is safe because it is a
                // fresh list for each wall.
                List<CADBeam> beamsForOpenings = FilterNecessaryBeams(beamsInWall, wall);
                foreach (var relevantBeam in beamsForOpenings)
                {
                    var bridgingOpenings = new CADBridgingOpening(relevantBeam, wall);
                    if (wall.Openings != null)
                        wall.Openings.Add(bridgingOpenings.CreateOpening());
                }
            }

        }
        /// <summary>
        /// Repeatedly takes the first remaining beam, removes every other beam whose start point
        /// lies on the line through that start point perpendicular to the wall axis, and keeps the
        /// chosen one. Example: if A and B start on the same perpendicular and C does not, the
        /// result is [A, C]. The input list is consumed and ends empty.
        /// </summary>
        private static List<CADBeam> FilterNecessaryBeams(List<CADBeam> beams, CADWall wall)
        {
            List<CADBeam> necessaryBeams = new List<CADBeam>();
            // The loop below iterates this copy while removing from beams, since removing from a
            // list while a foreach runs over it would throw.
            List<CADBeam> beamCopy = new List<CADBeam>(beams);
            // Each pass removes the chosen beam, so the loop ends after at most one pass per beam.
            while (beams.Count > 0)
            {
                var chosenBeam = beams[0];
                var CADWallAxisPerp = wall.Axis.PerpendicularFrom(chosenBeam.StartPoint);
                foreach (var beam in beamCopy)
                {
                    if (beam.Equals(chosenBeam))
                        continue;
                    // A beam already removed or already chosen makes Remove simply return false,
                    // so repeated hits are harmless.
                    if (beam.StartPoint.OnLine(CADWallAxisPerp))
                        beams.Remove(beam);
                }
                necessaryBeams.Add(chosenBeam);
                beams.Remove(chosenBeam);
            }

            return necessaryBeams;
        }
        /// <summary>
        /// Creates a storey in its own transaction, placed at the origin with no relative
        /// placement; it is called outside the "Add BuildingStoreys" transaction, since both would
        /// otherwise be open at once.
        /// </summary>
        private static IfcBuildingStorey CreateBuildingStorey(IfcStore model, string name, int stage)
        {
            using (var txn = model.BeginTransaction("Create BuildingStorey"))
            {
                var buildingStorey = model.Instances.New<IfcBuildingStorey>();
                buildingStorey.Name = name;
                // Execute matches CAD objects to this storey by comparing their Stage text with
                // this value, so the format written here is what Stage strings must match.
                buildingStorey.LongName = stage.ToString();    //the long name holds the stage of the beam.
                buildingStorey.CompositionType = IfcElementCompositionEnum.ELEMENT;
                // Placement
                var localPlacement = model.Instances.New<IfcLocalPlacement>();
                buildingStorey.ObjectPlacement = localPlacement;
                var placement = model.Instances.New<IfcAxis2Placement3D>();
                localPlacement.RelativePlacement = placement;
                placement.Location = model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0));

                txn.Commit();
                return buildingStorey;
            }
        }
        /// <summary>
        /// Creates the building at the origin in its own transaction and, if the model already has
        /// an IfcProject, adds the building to it; without a project the building stays unattached.
        /// </summary>
        private static IfcBuilding CreateBuilding(IfcStore model, string name)
        {
            using (var txn = model.BeginTransaction("Create Building"))
            {
                var building = model.Instances.New<IfcBuilding>();
                building.Name = name;
                building.CompositionType = Xbim.Ifc4.Interfaces.IfcElementCompositionEnum.ELEMENT;
                // Placement
                var localPlacement = model.Instances.New<IfcLocalPlacement>();
                building.ObjectPlacement = localPlacement;
                var placement = model.Instances.New<IfcAxis2Placement3D>();
                localPlacement.RelativePlacement = placement;
                placement.Location = model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0));
                var site = model.Instances.OfType<IfcProject>().FirstOrDefault();
                site?.AddBuilding(building);
                txn.Commit();
                return building;
            }
        }
        /// <summary>
        /// Creates an in-memory IFC4 store with fixed editor and application details for the file
        /// header, then creates and initialises the project in one transaction.
        /// </summary>
        private static IfcStore CreateandInitModel(string projectName)
        {
            //first we need to set up some credentials for client applications
            XbimEditorCredentials credentials = new XbimEditorCredentials
            {
                ApplicationDevelopersName = "xbim developer",
                ApplicationFullName = "Hello Wall Application",
                ApplicationIdentifier = "HelloWall.exe",
                ApplicationVersion = "1.0",
                EditorsFamilyName = "Team",
                EditorsGivenName = "xbim",
                EditorsOrganisationName = "xbim developer"
            };

            var model = IfcStore.Create(credentials, XbimSchemaVersion.Ifc4, XbimStoreType.InMemoryModel);
            using (var txn = model.BeginTransaction("Initialise Model"))
            {
                var project = model.Instances.New<IfcProject>();
                // Initialize fills UnitsInContext with SI units; the next lines then overwrite the
                // first unit in that list.
                project.Initialize(ProjectUnits.SIUnitsUK);
                var units = project.UnitsInContext;
                var lengthUnit = model.Instances.New<IfcSIUnit>(unit =>
                {
                    unit.UnitType = IfcUnitEnum.LENGTHUNIT;
                    unit.Prefix = null;
                    unit.Name = IfcSIUnitName.METRE;
                });
                // Puts a plain metre length unit, with no prefix, at index 0 of the unit
                // assignment, in place of whatever Initialize stored there.
                units.Units[0] = lengthUnit;
                project.UnitsInContext = units;
                project.Name = projectName;
                txn.Commit();
                // Returning here still commits first, and the store outlives the transaction,
                // which is disposed on the way out.
                return model;
            }
        }
        /// <summary>
        /// Builds an IfcSlab of type FLOOR from a CADExtrudeable; the object creates its own
        /// geometry in the model, and no placement or property sets are added here.
        /// </summary>
        private static IfcSlab CreateExtrudeable(IfcStore model, CADExtrudeable cadExtrudeable)
        {
            IfcSlab element = model.Instances.New<IfcSlab>();

            element.Name = "Extrudeable";

            cadExtrudeable.CreateGeometry(model);
            // If the created geometry is not an IfcExtrudedAreaSolid, the cast yields null and no
            // valid item reaches the representation.
            IfcExtrudedAreaSolid geometry = cadExtrudeable.Geometry as IfcExtrudedAreaSolid;

            var bodyRep = model.Instances.New<IfcShapeRepresentation>();
            bodyRep.ContextOfItems = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
            bodyRep.RepresentationType = "Brep";
            bodyRep.RepresentationIdentifier = "Body";
            // The body context is the first IfcGeometricRepresentationContext found in the model,
            // the same lookup the other builders use.
            bodyRep.Items.Add(geometry);

            //Model as a Product
            var prodRep = model.Instances.New<IfcProductDefinitionShape>();
            prodRep.Representations.Add(bodyRep);
            element.Representation = prodRep;

            element.PredefinedType = IfcSlabTypeEnum.FLOOR;

            return element;
        }

        /// <summary>
        /// Builds a standard-case wall from the faceted brep the CADWall creates, turns each
        /// opening solid into an IfcOpeningElement that voids the wall, and then attaches the
        /// wall's property sets.
        /// </summary>
        private static IfcWallStandardCase CreateWall(IfcStore model, CADWall cadWall)
        {
            var element = model.Instances.New<IfcWallStandardCase>();
            element.Name = "Wall";

            cadWall.CreateGeometry(model);
            IfcFacetedBrep geometry = cadWall.Geometry as IfcFacetedBrep;
            // These include the bridging openings added by GenerateBridgingOpenings before export;
            // a null result means no openings are created.
            List<IfcSolidModel> openingOutlines = cadWall.GetOpeningRepresentations(model);

            var bodyRep = model.Instances.New<IfcShapeRepresentation>();
            bodyRep.ContextOfItems = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
            bodyRep.RepresentationType = "Brep";
            bodyRep.RepresentationIdentifier = "Body";
            bodyRep.Items.Add(geometry);

            //Model as a Product
            var prodRep = model.Instances.New<IfcProductDefinitionShape>();
            prodRep.Representations.Add(bodyRep);
            element.Representation = prodRep;

            element.PredefinedType = IfcWallTypeEnum.STANDARD;

            if (openingOutlines != null)
            {
                foreach (var openingOutline in openingOutlines)
                {
                    var opening = model.Instances.New<IfcOpeningElement>();
                    opening.Name = "Opening";

                    var opLineRep = model.Instances.New<IfcShapeRepresentation>();
                    opLineRep.ContextOfItems = bodyRep.ContextOfItems;
                    opLineRep.RepresentationType = "Brep";
                    opLineRep.RepresentationIdentifier = "Body";
                    opLineRep.Items.Add(openingOutline);

                    var prodOpRep = model.Instances.New<IfcProductDefinitionShape>();
                    prodOpRep.Representations.Add(opLineRep);
                    opening.Representation = prodOpRep;


                    // The IfcRelVoidsElement instance is the only link between the opening and the
                    // wall; nothing else refers to the opening.
                    var relVoids = model.Instances.New<IfcRelVoidsElement>();
                    relVoids.RelatingBuildingElement = element;
                    relVoids.RelatedOpeningElement = opening;

                }
            }
            AddProperties(model, element, cadWall);
            return element;
        }

        /// <summary>
        /// Turns each dictionary in cadObject.Properties into one IfcPropertySet. The value of the
        /// first entry is the set name and every later entry becomes a single-value property, for
        /// example {"Set": "Pset_A", "Height": 3.0} gives set "Pset_A" with property Height. Each
        /// set is linked to the element by its own IfcRelDefinesByProperties.
        /// </summary>
        private static void AddProperties(IfcStore model, IfcElement element, CADObject cadObject)
        {
            if (cadObject.Properties != null)
            {
                foreach (Dictionary<string,object> properties in cadObject.Properties)
                {
                    // An empty dictionary has no name entry, so it produces no property set.
                    if (properties.Count == 0)
                    {
                        continue;
                    }
                    // The first entry's key is not used, only its value; the fallback name applies
                    // only when ToString itself returns null.
                    string propertySetName = properties.First().Value.ToString() ?? "UnnamedPropertySet";

                    var propSet = model.Instances.New<IfcPropertySet>();
                    propSet.Name = propertySetName;

                    // Skip(1) drops the name entry; values are converted to IFC4 value types by
                    // IfcPropertyValueConverter.ToIfc4Value.
                    foreach (var item in properties.Skip(1))
                    {
                        var prop = model.Instances.New<IfcPropertySingleValue>();
                        prop.Name = item.Key;
                        prop.NominalValue = IfcPropertyValueConverter.ToIfc4Value(item.Value);
                        propSet.HasProperties.Add(prop);
                    }

                    var relDef = model.Instances.New<IfcRelDefinesByProperties>();
                    relDef.RelatedObjects.Add(element);
                    relDef.RelatingPropertyDefinition = propSet;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as CreateWall, but produces an IfcSlab of type FLOOR from the
        /// CADSlab's faceted brep and openings.
        /// </summary>
        private static IfcSlab CreateSlab(IfcStore model, CADSlab cadSlab)
        {
            var element = model.Instances.New<IfcSlab>();
            element.Name = "Slab";

            cadSlab.CreateGeometry(model);

            IfcFacetedBrep geometry = cadSlab.Geometry as IfcFacetedBrep;
            List<IfcSolidModel> openings = cadSlab.GetOpeningRepresentations(model);

            var bodyRep = model.Instances.New<IfcShapeRepresentation>();
            bodyRep.ContextOfItems = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
            bodyRep.RepresentationType = "Brep";
            bodyRep.RepresentationIdentifier = "Body";
            bodyRep.Items.Add(geometry);

            //Model as a Product
            var prodRep = model.Instances.New<IfcProductDefinitionShape>();
            prodRep.Representations.Add(bodyRep);
            element.Representation = prodRep;
            element.PredefinedType = IfcSlabTypeEnum.FLOOR;

            if (openings != null)
            {
                foreach (var openingOutline in openings)
                {
                    var opening = model.Instances.New<IfcOpeningElement>();
                    opening.Name = "Opening";

                    var opLineRep = model.Instances.New<IfcShapeRepresentation>();
                    opLineRep.ContextOfItems = bodyRep.ContextOfItems;
                    opLineRep.RepresentationType = "Brep";
                    opLineRep.RepresentationIdentifier = "Body";
                    opLineRep.Items.Add(openingOutline);

                    var prodOpRep = model.Instances.New<IfcProductDefinitionShape>();
                    prodOpRep.Representations.Add(opLineRep);
                    opening.Representation = prodOpRep;


                    var relVoids = model.Instances.New<IfcRelVoidsElement>();
                    relVoids.RelatingBuildingElement = element;
                    relVoids.RelatedOpeningElement = opening;

                }
            }
            AddProperties(model, element, cadSlab);
            return element;
        }
        /// <summary>
        /// Builds an IfcBeam whose body is the boolean intersection of the two bodies' geometries,
        /// so only the volume common to Body1 and Body2 remains; no placement or property sets are
        /// added.
        /// </summary>
        private static IfcBeam CreateCompositeIntersection(IfcStore model, CADCompositeIntersection compositeIntersection)
        {
            var element = model.Instances.New<IfcBeam>();
            element.Name = "Composite";

            compositeIntersection.CreateGeometry(model);

            // Body1.Geometry and Body2.Geometry are read after CreateGeometry has run on the
            // composite, and they become the first and second operands.
            var geometryComposite = model.Instances.New<IfcBooleanResult>();
            geometryComposite.Operator = IfcBooleanOperator.INTERSECTION;

            geometryComposite.SecondOperand = compositeIntersection.Body2.Geometry;
            geometryComposite.FirstOperand = compositeIntersection.Body1.Geometry;

            var beamRep = model.Instances.New<IfcShapeRepresentation>();
            beamRep.ContextOfItems = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
            // Typed "SolidModel" rather than "Brep" because the item is a boolean result, not a
            // boundary representation.
            beamRep.RepresentationType = "SolidModel";
            beamRep.RepresentationIdentifier = "Body";
            beamRep.Items.Add(geometryComposite);

            var prodRep = model.Instances.New<IfcProductDefinitionShape>();
            prodRep.Representations.Add(beamRep);
            element.Representation = prodRep;

            element.PredefinedType = IfcBeamTypeEnum.NOTDEFINED;

            return element;
        }

        /// <summary>
        /// Builds a solid by extruding a closed 2D outline along local +Z by extrusionDepth. The
        /// local placement uses axisZ as its Z axis and axisX as its reference X direction, and the
        /// origin lies elevation units along axisZ, raised by zOffset in world Z. Colour is applied
        /// only when color is not null.
        /// </summary>
        public static IfcExtrudedAreaSolid CreateExtrudedAreaSolid(IfcStore model, List<Point3> contour, double extrusionDepth, Vector3 axisZ, Vector3 axisX, double elevation, double zOffset, ObraNexMaterialColor color)
        {
            var curveContour = model.Instances.New<IfcCompositeCurve>();
            curveContour.Segments.Add(model.Instances.New<IfcCompositeCurveSegment>());

            var polyLine = model.Instances.New<IfcPolyline>();
            foreach (var vertex in contour)
            {
                // Only X and Y of each vertex are used; Z is dropped because the profile lies in
                // the local XY plane.
                var point = model.Instances.New<IfcCartesianPoint>(p => p.SetXY(vertex.X, vertex.Y));
                polyLine.Points.Add(point);
            }
            // The outline is used exactly as given; unlike CreateBeam, no copy of the first point
            // is appended here.
            curveContour.Segments[0].ParentCurve = polyLine;

            //create the profile of the beam set perpendicular to the X axis - it will follow the beam
            var footPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
            footPrint.ProfileType = IfcProfileTypeEnum.AREA;
            footPrint.OuterCurve = curveContour;

            //create the direction of the extrusion, z axis is facing up, the beam is drawn from the initial point using the pline/polyline
            var extrudedDirection = model.Instances.New<IfcDirection>();
            // The direction is in the placement's local frame, so the solid grows along axisZ once
            // the placement is applied.
            extrudedDirection.SetXYZ(0, 0, 1);

            //Assemble the geometry for IfcShapeRepresentation
            var geometry = model.Instances.New<IfcExtrudedAreaSolid>();
            geometry.SweptArea = footPrint;
            geometry.ExtrudedDirection = extrudedDirection;
            geometry.Depth = new IfcPositiveLengthMeasure(extrusionDepth);

            // Set actual postion of the beam
            var position = model.Instances.New<IfcCartesianPoint>();
            // Example: axisZ (0,0,1), elevation 3 and zOffset 0.5 give (0, 0, 3.5); axisZ (1,0,0),
            // elevation 2 and zOffset 0.5 give (2, 0, 0.5).
            position.SetXYZ(axisZ.X * elevation, axisZ.Y * elevation, zOffset + axisZ.Z * elevation);

            var pos = model.Instances.New<IfcAxis2Placement3D>();
            pos.Location = position;

            // axisZ and axisX are written unchanged, so the caller supplies them as independent,
            // non-parallel directions.
            pos.Axis = model.Instances.New<IfcDirection>();
            pos.Axis.SetXYZ(axisZ.X, axisZ.Y, axisZ.Z);

            pos.RefDirection = model.Instances.New<IfcDirection>();
            pos.RefDirection.SetXYZ(axisX.X, axisX.Y, axisX.Z);

            geometry.Position = pos;

            // Assign material and colour
            if(color != null)
                AssignMaterialToIfcElement(model, geometry, color);

            return geometry;
        }

        /// <summary>
        /// Builds a standard-case beam by extruding BaseContour2D along the beam's Normal by Depth
        /// from Position. It adds a layered material, a presentation layer and, for the plan view,
        /// a 2D axis line from StartPoint to EndPoint. No property sets are attached here, unlike
        /// walls and slabs.
        /// </summary>
        private static IfcBeamStandardCase CreateBeam(IfcStore model, CADBeam cadBeam)
        {
            var element = model.Instances.New<IfcBeamStandardCase>();
            element.Name = ("Beam");

            var curveContour = model.Instances.New<IfcCompositeCurve>();
            curveContour.Segments.Add(model.Instances.New<IfcCompositeCurveSegment>());

            var polyLine = model.Instances.New<IfcPolyline>();
            foreach (var vertex in cadBeam.BaseContour2D)
            {
                var point = model.Instances.New<IfcCartesianPoint>();
                point.SetXY(vertex.X, vertex.Y);
                polyLine.Points.Add(point);
            }
            // Repeats the first vertex at the end so the polyline closes, as the closed profile
            // below needs; an empty BaseContour2D would throw on index 0.
            var final_point = model.Instances.New<IfcCartesianPoint>();
            final_point.SetXY(cadBeam.BaseContour2D[0].X, cadBeam.BaseContour2D[0].Y);
            polyLine.Points.Add(final_point);
            curveContour.Segments[0].ParentCurve = polyLine;

            //create the profile of the beam set perpendicular to the X axis - it will follow the beam
            var footPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
            footPrint.ProfileType = IfcProfileTypeEnum.AREA;
            footPrint.OuterCurve = curveContour;

            //create the direction of the extrusion, z axis is facing up, the beam is drawn from the initial point using the pline/polyline
            var extrudedDirection = model.Instances.New<IfcDirection>();
            extrudedDirection.SetXYZ(0, 0, 1);

            //Assemble the geometry for IfcShapeRepresentation
            var geometry = model.Instances.New<IfcExtrudedAreaSolid>();
            geometry.SweptArea = footPrint;
            geometry.ExtrudedDirection = extrudedDirection;
            // IfcPositiveLengthMeasure expects a depth above zero; the value is not checked here.
            geometry.Depth = new IfcPositiveLengthMeasure(cadBeam.Depth);

            //Set actual postion of the beam
            var position = model.Instances.New<IfcCartesianPoint>();
            position.SetXYZ(cadBeam.Position.X, cadBeam.Position.Y, cadBeam.Position.Z);
            var pos = model.Instances.New<IfcAxis2Placement3D>();
            pos.Location = position;
            pos.Axis = model.Instances.New<IfcDirection>();

            // Only writes a trace message; the value is still used unchanged as the placement axis
            // below.
            if (cadBeam.Normal.X == 1) Trace.WriteLine("IfcExporter.CreateBeam: cadBeam.Normal.X = 1");

            pos.Axis.SetXYZ(cadBeam.Normal.X, cadBeam.Normal.Y, cadBeam.Normal.Z);
            // The equality tests below are exact, so a beam whose ends differ by a tiny amount in
            // both X and Y falls through to (1,0,0). Example: StartPoint (2,0) and EndPoint (2,5)
            // share X, giving (-1,0,0).
            pos.RefDirection = model.Instances.New<IfcDirection>();

            // These two rules are added to ensure that the IfcRepresentation has been drawn in the right context.
            // If the beams are facing the X-axis I drew them with their RefDirection pointing -1 in the X axis.
            // And if the normal is facing the Y-axis I drew them with their RefDirection pointing in the 1 in the Y axis.
            // Otherwise I choose 1 in the X-axis.

            if (cadBeam.StartPoint.X == cadBeam.EndPoint.X)
                pos.RefDirection.SetXYZ(-1, 0, 0);
            else if (cadBeam.StartPoint.Y == cadBeam.EndPoint.Y)
                pos.RefDirection.SetXYZ(0, 1, 0);
            else
                pos.RefDirection.SetXYZ(1, 0, 0);

            // The Location assigned again on the next line is the same point pos already holds.
            geometry.Position = pos;
            geometry.Position.Location = position;

            #region BeamRepresentationWithMaterial
            var beamRep = model.Instances.New<IfcShapeRepresentation>();
            var gcontext = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
            beamRep.ContextOfItems = gcontext;
            beamRep.RepresentationType = "Brep";
            beamRep.RepresentationIdentifier = "Body";
            beamRep.Items.Add(geometry);

            //Model as a Product
            var prodRep = model.Instances.New<IfcProductDefinitionShape>();
            prodRep.Representations.Add(beamRep);
            element.Representation = prodRep;

            //Placement
            var lp = model.Instances.New<IfcLocalPlacement>();
            // The element itself sits at the origin, so the solid's position alone sets where the
            // beam appears.
            var ax = model.Instances.New<IfcAxis2Placement3D>();
            ax.Location = model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0));
            lp.RelativePlacement = ax;
            element.ObjectPlacement = lp;

            //Material and layers
            var matUsage = model.Instances.New<IfcMaterialLayerSetUsage>();
            // One layer of thickness 10, offset 150 from the reference line along the placement's
            // second axis in the negative sense.
            var layerSet = model.Instances.New<IfcMaterialLayerSet>();
            var layer = model.Instances.New<IfcMaterialLayer>();
            layer.LayerThickness = 10;
            layerSet.MaterialLayers.Add(layer);
            matUsage.ForLayerSet = layerSet;
            matUsage.LayerSetDirection = IfcLayerSetDirectionEnum.AXIS2;
            matUsage.DirectionSense = IfcDirectionSenseEnum.NEGATIVE;
            matUsage.OffsetFromReferenceLine = 150;
            var material = model.Instances.New<IfcMaterial>();
            material.Name = "some material2";
            layer.Material = material;

            var relAssMat = model.Instances.New<IfcRelAssociatesMaterial>();
            relAssMat.RelatingMaterial = material;
            relAssMat.RelatedObjects.Add(element);
            // This replaces the material set two lines above, so the beam is linked to the layer
            // set usage, and the material reaches it only through the layer.
            relAssMat.RelatingMaterial = matUsage;

            #endregion

            #region IfcPresentationLayerAssignment

            //IfcPresentationLayerAssignment in IfcShapeRepresentation 
            var ifcPresentationLayerAssignments = model.Instances.New<IfcPresentationLayerAssignment>();
            // Puts the body representation into one named presentation layer; every beam gets its
            // own layer instance with the same name.
            ifcPresentationLayerAssignments.Name = "some ifcPresentationLayerAssignments";
            ifcPresentationLayerAssignments.AssignedItems.Add(beamRep);

            #endregion

            #region Axis representation on the top view

            // Reuses the first two-dimensional context in the model, so the plan context is
            // created by the first beam and found again by later ones.
            var gContext2D = model.Instances.OfType<IfcGeometricRepresentationContext>()
                .FirstOrDefault(c => c.CoordinateSpaceDimension == 2) ?? CreateGeometricContext2D(model);

            var axisLineRep = model.Instances.New<IfcShapeRepresentation>();
            axisLineRep.ContextOfItems = gContext2D;
            axisLineRep.RepresentationIdentifier = "Axis";
            axisLineRep.RepresentationType = "Curve2D";

            // Makes a polyline with the coordinates of the beam. This is used for visualising the structure on a top view.

            IfcPolyline middleAxisVisual;
            // The axis runs from StartPoint to EndPoint in plan XY only; the beam's height is not
            // part of it.
            middleAxisVisual = model.Instances.New<IfcPolyline>();
            var pt1 = model.Instances.New<IfcCartesianPoint>();
            pt1.SetXY(cadBeam.StartPoint.X, cadBeam.StartPoint.Y);
            var pt2 = model.Instances.New<IfcCartesianPoint>();
            pt2.SetXY(cadBeam.EndPoint.X, cadBeam.EndPoint.Y);

            middleAxisVisual.Points.Add(pt1);
            middleAxisVisual.Points.Add(pt2);
            axisLineRep.Items.Add(middleAxisVisual);


            // The context chosen above is two-dimensional, so this check passes whenever the items
            // are present; a failing check would leave the beam with its body representation only.
            if (axisLineRep.Items.Any() && ValidateGeometricContext(axisLineRep))
            {
                prodRep.Representations.Add(axisLineRep);
            }

            #endregion

            element.PredefinedType = IfcBeamTypeEnum.BEAM;

            return element;
        }

        /// <summary>
        /// Creates a solid shape representation from a bottom and a top contour.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="bottomPlane"></param>
        /// <param name="topPlane"></param>
        /// <param name="bottomContour2D"></param>
        /// <param name="topContour2D"></param>
        /// <param name="material"></param>
        /// <returns></returns>
        public static IfcFacetedBrep CreateFacetedBrep(IfcStore model, Plane bottomPlane, Plane topPlane, List<Point3> bottomContour2D, List<Point3> topContour2D, ObraNexMaterialColor material)
        {
            // Both contours are projected from 2D onto their planes and must have the same number
            // of points, because the loop below indexes the top contour with the bottom contour's
            // count.
            List<Point3> bottomContour = Utils.ProjectContourToPlane(bottomPlane, bottomContour2D);
            List<Point3> topContour = Utils.ProjectContourToPlane(topPlane, topContour2D);

            // Gives vertices 1-based indices: bottom points get 1..n and top points n+1..2n. With
            // a 4-point contour, bottom is 1..4 and top is 5..8, matching the order of
            // ifcVertexList below, so index minus 1 picks the right point.
            for (int i = 0; i < bottomContour.Count; i++)
            {
                bottomContour[i].vertIdx = i + 1;
                topContour[i].vertIdx = i + 1 + bottomContour.Count;
            }

            var tris_top_contour = new List<Triangle>();
            var tris_bottom_contour = new List<Triangle>();
            // Any triangulation failure is rethrown as a plain Exception with a "Triangulation
            // module - " prefix on the original message.
            try
            {
                tris_top_contour = Triangulation.TriangulateContour(topContour);
                tris_bottom_contour = Triangulation.TriangulateContour(bottomContour);
            }
            catch (Exception ex)
            {
                throw new Exception("Triangulation module - " + ex.Message);
            }

            // The side triangles join matching top and bottom vertices and use the same 1-based
            // indices as the cap triangles.
            var tris_contoure_sides = Utils.TriangulateSides(topContour, bottomContour);


            #region Assemble Triangulated Shape
            // Bottom points are added first and top points second, which is the order the vertIdx
            // numbering above assumes.
            var ifcVertexList = new List<IfcCartesianPoint>();
            for (int i = 0; i < bottomContour.Count; i++)
            {
                var ifcV = model.Instances.New<IfcCartesianPoint>();
                ifcV.SetXYZ(bottomContour[i].X, bottomContour[i].Y, bottomContour[i].Z);
                ifcVertexList.Add(ifcV);
            }
            for (int i = 0; i < topContour.Count; i++)
            {
                var ifcV = model.Instances.New<IfcCartesianPoint>();
                ifcV.SetXYZ(topContour[i].X, topContour[i].Y, topContour[i].Z);
                ifcVertexList.Add(ifcV);
            }


            // Faces are collected in the order bottom cap, sides, top cap.
            var ifcPolyLoops = new List<IfcPolyLoop>();
            for (int i = 0; i < tris_bottom_contour.Count; i++) // Indices - 1 because tight triangulation index 0. 
            {
                var triangle = tris_bottom_contour[i];
                int idx1 = triangle.Indices[0] - 1;
                int idx2 = triangle.Indices[1] - 1;
                int idx3 = triangle.Indices[2] - 1;

                var ifcPoly = model.Instances.New<IfcPolyLoop>();
                ifcPoly.Polygon.Add(ifcVertexList[idx1]);
                ifcPoly.Polygon.Add(ifcVertexList[idx2]);
                ifcPoly.Polygon.Add(ifcVertexList[idx3]);
                ifcPolyLoops.Add(ifcPoly);
            }

            for (int i = 0; i < tris_contoure_sides.Count; i++) // Indices - 1 because count from triangulation idx 0
            {
                var triangle = tris_contoure_sides[i];
                int idx1 = triangle.Indices[0] - 1;
                int idx2 = triangle.Indices[1] - 1;
                int idx3 = triangle.Indices[2] - 1;
                var ifcPoly = model.Instances.New<IfcPolyLoop>();
                ifcPoly.Polygon.Add(ifcVertexList[idx1]);
                ifcPoly.Polygon.Add(ifcVertexList[idx2]);
                ifcPoly.Polygon.Add(ifcVertexList[idx3]);
                ifcPolyLoops.Add(ifcPoly);
            }

            for (int i = 0; i < tris_top_contour.Count; i++) // Indices - 1 because tight triangulation idx 0
            {
                var triangle = tris_top_contour[i];
                int idx1 = triangle.Indices[0] - 1;
                int idx2 = triangle.Indices[1] - 1;
                int idx3 = triangle.Indices[2] - 1;
                var ifcPoly = model.Instances.New<IfcPolyLoop>();
                ifcPoly.Polygon.Add(ifcVertexList[idx1]);
                // idx3 is added before idx2, which reverses the winding of the top cap relative to
                // the bottom cap, so the two caps face opposite ways.
                ifcPoly.Polygon.Add(ifcVertexList[idx3]);
                ifcPoly.Polygon.Add(ifcVertexList[idx2]);
                ifcPolyLoops.Add(ifcPoly);
            }


            // Each triangle becomes a face with a single outer bound whose orientation follows the
            // loop's own vertex order.
            var ifcFaceList = new List<IfcFace>();
            foreach (var ifcPolyLoop in ifcPolyLoops)
            {
                var ifcPolyFace = model.Instances.New<IfcFace>();
                var ifcPolyFaceBnd = model.Instances.New<IfcFaceBound>();
                ifcPolyFaceBnd.Bound = ifcPolyLoop;
                ifcPolyFaceBnd.Orientation = true;
                ifcPolyFace.Bounds.Add(ifcPolyFaceBnd);
                ifcFaceList.Add(ifcPolyFace);
            }


            // All faces go into one closed shell, so the result is a watertight solid only if the
            // caps and sides together enclose the volume.
            var ifcClosedShell = model.Instances.New<IfcClosedShell>();
            foreach (var ifcFace in ifcFaceList)
            {
                ifcClosedShell.CfsFaces.Add(ifcFace);
            }

            // The brep has no placement of its own; its vertices are already in the coordinates of
            // the projected contours.
            var tri_shape = model.Instances.New<IfcFacetedBrep>();
            tri_shape.Outer = ifcClosedShell;
            #endregion

            // Set color and material 
            if(material != null)
                AssignMaterialToIfcElement(model, tri_shape, material);


            return tri_shape;
        }

        #region Material and colour
        /// <summary>
        /// Styles one geometry item rather than an element: colour channels given in 0–255 are
        /// scaled to 0–1 and rendered on both sides of the surface, and the style is attached
        /// through a new IfcStyledItem.
        /// </summary>
        private static void AssignMaterialToIfcElement(IfcStore model, IfcRepresentationItem geometry, ObraNexMaterialColor material)
        {
            var ifcColourRGB = model.Instances.New<IfcColourRgb>();
            // Example: a Red of 128 becomes 128 / 255.0 ≈ 0.502.
            ifcColourRGB.Red = (IfcNormalisedRatioMeasure) (material.Red / 255.0);
            ifcColourRGB.Green = (IfcNormalisedRatioMeasure) (material.Green / 255.0);
            ifcColourRGB.Blue = (IfcNormalisedRatioMeasure) (material.Blue / 255.0);

            var ifcSubStyle = model.Instances.New<IfcSurfaceStyleRendering>();
            ifcSubStyle.SurfaceColour = ifcColourRGB;
            // Alpha is used without scaling, so it must already be a ratio between 0 and 1, unlike
            // the colour channels.
            ifcSubStyle.Transparency = (IfcNormalisedRatioMeasure?)material.Alpha;

            var ifcSurfStyle = model.Instances.New<IfcSurfaceStyle>();
            ifcSurfStyle.Side = IfcSurfaceSide.BOTH;
            ifcSurfStyle.Styles.Add(ifcSubStyle);

            var ifcStyle = model.Instances.New<IfcStyledItem>();
            ifcStyle.Item = geometry;
            ifcStyle.Styles.Add(ifcSurfStyle);
        }
        #endregion

        #region Geometry Helper Functions

        /// <summary>
        /// Creates and returns a geometric context 2D IfcGeometricRepresentationContext object that has been added to the 'model'.
        /// </summary>
        /// <param name="model">The current IfcStore model</param>
        /// <returns>Returns the created IfcGeometricRepresentationContext object.</returns>
        private static IfcGeometricRepresentationContext CreateGeometricContext2D(IfcStore model)
        {
            // Creates a plan context with 2 dimensions and precision 0.00001, whose world
            // coordinate system is a new 2D placement; CreateBeam only calls this when no
            // two-dimensional context exists yet.
            var gContext2D = model.Instances.New<IfcGeometricRepresentationContext>();
            gContext2D.ContextType = "Plan";
            gContext2D.CoordinateSpaceDimension = 2;
            gContext2D.Precision = 0.00001;
            gContext2D.WorldCoordinateSystem = model.Instances.New<IfcAxis2Placement2D>();

            return gContext2D;
        }

        /// <summary>
        /// Checks that 'shapeRep' and its 'shapeRep.ContextOfItems' are not null and that a "Curve2D" 'shapeRep' lies in a two-dimensional context.
        /// </summary>
        /// <param name="shapeRep">The IfcShapeRepresentation to be verified.</param>
        /// <returns>Returns true if 'shapeRep' is valid, false otherwise.</returns>
        private static bool ValidateGeometricContext(IfcShapeRepresentation shapeRep)
        {
            // Returns false when the representation or its context is missing, and for a
            // representation of type "Curve2D" whose context is not two-dimensional.
            if (shapeRep == null || shapeRep.ContextOfItems == null)
            {
                return false;
            }
            else
            {
                // If the context is not an IfcGeometricRepresentationContext, the cast yields
                // null, the comparison with 2 is true, and a "Curve2D" representation is rejected.
                if (shapeRep.RepresentationType == "Curve2D" && (shapeRep.ContextOfItems as IfcGeometricRepresentationContext)?.CoordinateSpaceDimension != 2)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
