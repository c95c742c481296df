/*
 * Reads an IFC file into a Building whose nodes carry drawable geometry. OpenIFCFile opens the
 * store and builds or reuses the xbim geometry context, keeping it in the static modelContext. It
 * then blocks on ProcessIfcModelAsync. That method first fills each storey with walls, columns,
 * beams, slabs, rebars and proxies, and attaches openings. It then groups shape instances by
 * product label and generates each child node's geometry in parallel. Bounds are computed per
 * storey and for the building before the scene is recentred, because recentring reads the building
 * bounds; each load replaces the static context handed to DrawableIfcNode.
 */
using BIMModule.Models.IfcProductModels;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.IO;
using Xbim.ModelGeometry.Scene;


namespace BIMModule.Helpers
{
    /// <summary>
    /// Static loader; its state lives in static fields, so every call shares the same context and
    /// progress callback.
    /// </summary>
    public class BuildingLoader
    {

        #region Fields
        /// <summary>
        /// SetDeflection applies these values to the model factors; setting either to NaN leaves
        /// the model's own factor unchanged.
        /// </summary>
        private static double _angularDeflectionOverride = 10;
        private static double _deflectionOverride = 10;
        /// <summary>
        /// Set on each load and passed to DrawableIfcNode before geometry generation; null after a
        /// failed context creation.
        /// </summary>
        private static Xbim3DModelContext? modelContext;
        #endregion

        #region Properties
        /// <summary>
        /// Receives a percentage and a status message while the store opens, geometry is created,
        /// the hierarchy is built and node geometry is generated; during generation it may be
        /// called from worker threads.
        /// </summary>
        public static ReportProgressDelegate? ReportProgress { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns an empty Building if the geometry context cannot be created; exceptions raised
        /// while processing the model are not caught here and reach the caller.
        /// </summary>
        public static Building OpenIFCFile(string fileName)
        {
            Building building = new();

            IfcStore model = IfcStore.Open(fileName,null,null, ReportProgress);

            IfcStyleColorResolver.SetModel(model);
            try
            {
                // A failure here is shown in a message box, not rethrown; the load then stops
                // with the empty building.
                modelContext = new Xbim3DModelContext(model, "model");
                // The deflection factors are set before CreateContext so that tessellation uses
                // them.
                SetDeflection(model);
                // Geometry is only created when the store holds none; a store that already carries
                // geometry is used as it is.
                if (model.GeometryStore.IsEmpty) modelContext.CreateContext(ReportProgress, true);
            }
            catch (Exception ex)
            {
                var logMessage = new StringBuilder();
                logMessage.AppendLine($"Error creating geometry context of '{fileName}' {ex.StackTrace}.");
                Exception ex2 = new Exception(logMessage.ToString(), ex);
                MessageBox.Show(ex2.ToString());
                modelContext = null;
            }

            if (modelContext == null) return building;


            // The async chain runs to completion on the calling thread, so the method returns only
            // after geometry is generated and the scene is recentred.
            ProcessIfcModelAsync(model, building).GetAwaiter().GetResult();

            return building;
        }
        #endregion

        #region Private static Methods
        private static void SetDeflection(IfcStore model)
        {
            IModelFactors? factors = model.ModelFactors;
            if (factors == null) return;
            if (!double.IsNaN(_angularDeflectionOverride)) factors.DeflectionAngle = _angularDeflectionOverride;
            // The tolerance scales the model's millimetre factor, so an override of 10 gives a
            // tolerance of ten millimetres in model units.
            if (!double.IsNaN(_deflectionOverride)) factors.DeflectionTolerance = factors.OneMilliMetre * _deflectionOverride;
        }

        /// <summary>
        /// Groups shape instances by product label, keeping input order; a product with three
        /// instances gets one list of three. Nodes can then look up their shapes by label instead
        /// of scanning every instance.
        /// </summary>
        private static Dictionary<int, List<XbimShapeInstance>> IndexShapesByProductLabel(List<XbimShapeInstance> modelShapes)
        {
            var byProduct = new Dictionary<int, List<XbimShapeInstance>>();
            foreach (var shape in modelShapes)
            {
                int label = shape.IfcProductLabel;
                if (!byProduct.TryGetValue(label, out var list))
                {
                    list = new List<XbimShapeInstance>();
                    byProduct[label] = list;
                }

                list.Add(shape);
            }

            return byProduct;
        }

        /// <summary>
        /// Runs synchronously on the caller and returns an already completed task. Each child node
        /// and its openings read shapes from the shared dictionary, which is only read inside the
        /// loop.
        /// </summary>
        private static Task GenerateGeometryAsync(Building buildingRef, IReadOnlyDictionary<int, List<XbimShapeInstance>> shapesByProduct, int shapeInstanceCount)
        {
            var nodes = buildingRef.Children.ToArray();
            int total = nodes.Length;
            // Progress is reported about fifty times. With 120 nodes the interval is 2, so reports
            // fire at 2, 4, … 120. With fewer than 50 nodes the interval is 1 and every node
            // reports.
            int progressInterval = Math.Max(1, total / 50);
            int completed = 0;
            object statusMessage = "Loading Geometry";

            Parallel.For(0, total, i =>
            {
                var node = nodes[i];

                node.GetShapes(shapesByProduct);
                node.GenerateGeometry();
                var openings = node.Openings;
                if (openings != null && openings.Count > 0)
                {
                    foreach (var o in openings)
                    {
                        o.GetShapes(shapesByProduct);
                        o.GenerateGeometry();
                    }
                }

                // Interlocked keeps the count exact across threads, but two workers can invoke the
                // callback concurrently, so percentages may not arrive in ascending order.
                int done = Interlocked.Increment(ref completed);
                if (done % progressInterval == 0 || done == total)
                {
                    int progressPercent = total > 0 ? done * 100 / total : 0;
                    ReportProgress?.Invoke(progressPercent, statusMessage);
                }
            });

            return Task.CompletedTask;
        }

        // Async method to process the IFC model
        private static async Task ProcessIfcModelAsync(IfcStore model, Building buildingRef)
        {
            // Get application information
            string creatingApp = model.Header.CreatingApplication?.ToString() ?? "Unknown";

            // Output creator info
            Trace.WriteLine("Created by: " + creatingApp);

            try
            {
                // Set the model context for geometry processing
                IfcStyleColorResolver.SetModel(model);

                // Load the IFC hierarchy
                if (model != null)
                {
                    await FetchIfcStoreAsync(model, buildingRef);

                    // Generate the tree and rebuild if necessary
                    buildingRef.GenerateTree();
                }

                // Set the icon color table for proper coloring of elements
                IfcStyleColorResolver.SetModel(model);

                // Now also set the model context for the drawable nodes
                DrawableIfcNode.SetXbim3DModelContext(modelContext);

                // Needs modelContext already set; all shape instances are collected once, and the
                // count passed on is taken from the same list.
                var modelShapes = modelContext.ShapeInstances().ToList();
                var shapesByProduct = IndexShapesByProductLabel(modelShapes);

                await GenerateGeometryAsync(buildingRef, shapesByProduct, modelShapes.Count);

                // First shows the nodes with a representation inside each storey, then every
                // direct child of the building.
                foreach (var s in buildingRef.BuildingStoreys)
                {
                    foreach (var node in s.GetAllNodesWithRepresentation()) node.Visible = true;
                }

                // Set visibility for nodes not in storeys
                foreach (var node in buildingRef.Children) node.Visible = true;

                // Storey bounds come before the building's, and both come before RecenterToOrigin,
                // which takes the centre of building.Bounds.
                foreach (var buildingStorey in buildingRef.BuildingStoreys)
                {
                    buildingStorey.CalculateBounds();
                }
                buildingRef.CalculateBounds();

                BuildingSceneNormalizer.RecenterToOrigin(buildingRef);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the classified source app on the building. getReBars later passes
        /// building.SourceApp to ReBarFactory, so this must run before any storey is filled.
        /// </summary>
        private static void getCreatingApplication(IfcStore model, Building building)
        {
            IfcCreatorApp creator = IfcCreatorAppClassifier.Classify(model);
            building.SourceApp = creator;
            switch (creator)
            {
                case IfcCreatorApp.Exporter:
                    Trace.WriteLine("Created by: Exporter");
                    break;
                case IfcCreatorApp.Tekla:
                    Trace.WriteLine("Created by: Tekla Reinforcement");
                    break;
                case IfcCreatorApp.ArchiCAD:
                    Trace.WriteLine("Created by: ArchiCAD");
                    break;
                case IfcCreatorApp.Revit:
                    Trace.WriteLine("Created by: Autodesk Revit");
                    break;
                case IfcCreatorApp.Unknown:
                    Trace.WriteLine("Created by: Unknown");
                    break;
            }
        }

        /// <summary>
        /// Runs synchronously despite its signature. If there are no storeys, it shows an error box
        /// and returns with the building empty, skipping SetChildren, the openings and the property
        /// set catalog.
        /// </summary>
        private static async Task FetchIfcStoreAsync(IfcStore? model, Building buildingRefDest)
        {
            if (model == null) return;
            getCreatingApplication(model, buildingRefDest);
            // Get building storeys
            var buildingStoreys = model.Instances.OfType<IIfcBuildingStorey>().ToList();
            if (buildingStoreys.Count() > 0)
            {
                for (var i = 0; i < buildingStoreys.Count(); i++)
                {
                    // Pre-loader
                    object statusMessage = "Creating IFC Hierarchy";
                    // With four storeys the reports are 0, 25, 50 and 75; 100 is not reported in
                    // this loop.
                    int progressPercent = i * 100 / buildingStoreys.Count;
                    ReportProgress?.Invoke(progressPercent, statusMessage);

                    // Create buildingstorey
                    var buildingStorey = new BuildingStorey(buildingStoreys[i]);

                    // Sequentially - NOT IN PARALLEL A THIS WILL CRASH BECAUSE OF MODEL USE

                    // Get Walls
                    getWalls(model, buildingStorey);

                    // Loads the columns
                    getColumns(model, buildingStorey);

                    // Loads the beams
                    getBeams(model, buildingStorey);

                    // Loads the slabs
                    getSlabs(model, buildingStorey);

                    // Get reBars
                    getReBars(model, buildingStorey, buildingRefDest);

                    // Get Building Element Proxies
                    getElementProxies(model, buildingStorey);

                    buildingRefDest.BuildingStoreys.Add(buildingStorey);
                }

                // Sort the buildingstoreys by product label
                var orderedList = buildingRefDest.BuildingStoreys.OrderBy(buildingStorey => buildingStorey.IfcProductLabel).ToList();
                // Storeys are replaced by a list ordered by IFC product label, not by the order
                // returned from the model.
                buildingRefDest.BuildingStoreys = orderedList;
            }
            else
            {
                MessageBox.Show("This IFC contains no buildingstoreys, thus considered invalid by this software!", "Loading Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //NOW SET THE CHILDREN
            buildingRefDest.SetChildren();

            // Must follow SetChildren, because openings are attached by looking up existing
            // drawable nodes by label; the children are then set again to take in the openings.
            getOpenings(model, buildingRefDest);
            buildingRefDest.SetChildren();

            // Built last, after children and openings are in place.
            buildingRefDest.BuildPropertySetCatalog();
        }

        /// <summary>
        /// Each get method rescans all model instances of its type for every storey. It keeps those
        /// whose containing structure has the storey's label, so elements with no containment are
        /// skipped.
        /// </summary>
        private static void getElementProxies(IfcStore model, BuildingStorey buildingStorey)
        {
            if (model == null) return;
            // Get building element proxies
            var buildingElementProxies = model.Instances.OfType<IIfcBuildingElementProxy>().Where(b => b.IsContainedIn != null && b.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();
            foreach (IIfcBuildingElementProxy buildingElementProxy in buildingElementProxies)
            {
                var be = new BuildingElementProxy(buildingElementProxy);
                buildingStorey.BuildingElementProxies.Add(be);
            }
        }

        private static void getBeams(IfcStore model, BuildingStorey buildingStorey)
        {
            if (model == null) return;
            // Get beams
            var Beams = model.Instances.OfType<IIfcBeam>().Where(b => b.IsContainedIn != null && b.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();
            foreach (IIfcBeam beam in Beams)
            {
                var be = new Beam(beam);
                buildingStorey.Beams.Add(be);
            }
        }

        private static void getSlabs(IfcStore model, BuildingStorey buildingStorey)
        {
            if (model == null) return;
            // Get slabs
            var slabsInStorey = model.Instances.OfType<IIfcSlab>().Where(p => p.IsContainedIn != null && p.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();

            // Loop through slabs
            foreach (var slab in slabsInStorey)
            {
                // Check if it is a composite entity of multiple slabs (eg rebar slab)
                // Generally these types of slabs are space objects with slab as children
                if (slab.IsDecomposedBy.Count() > 0)
                {
                    // Only the first decomposition relation is used, and related objects that are
                    // not slabs are dropped, so a composite slab can hold an empty list.
                    var decomposition = slab.IsDecomposedBy.ElementAt(0);
                    var relatedObject = new List<Slab>();
                    foreach (var item in decomposition.RelatedObjects)
                    {
                        if (item is not IIfcSlab) continue;
                        var rObjSlab = new Slab((IIfcSlab)item);
                        relatedObject.Add(rObjSlab);
                    }

                    var compositeSlab = new CompositeSlab(slab, relatedObject);
                    buildingStorey.Slabs.Add(compositeSlab);
                }
                else
                {
                    // add a new slab
                    var slabTemp = new Slab(slab);
                    buildingStorey.Slabs.Add(slabTemp);
                }
            }
        }

        private static void getReBars(IfcStore model, BuildingStorey buildingStorey, Building building)
        {
            if (model == null) return;
            // Get reBars
            var reBars = model.Instances.OfType<IIfcReinforcingBar>().Where(p => p.IsContainedIn != null && p.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();
            // Reinforcement is only assigned when the storey has bars; otherwise it keeps the
            // value the BuildingStorey constructor gave it.
            if (reBars != null && reBars.Any())
            {
                buildingStorey.Reinforcement = ReBarFactory.GetRebars(reBars, building.SourceApp);
            }
        }

        private static void getWalls(IfcStore model, BuildingStorey buildingStorey)
        {
            if (model == null) return;
            // Get walls
            var walls = model.Instances.OfType<IIfcWall>().Where(p => p.IsContainedIn != null && p.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();
            foreach (var wall in walls)
            {
                var wallTemp = new Wall(wall);
                buildingStorey.Walls.Add(wallTemp);
            }
        }

        private static void getColumns(IfcStore model, BuildingStorey buildingStorey)
        {
            if (model == null) return;
            // Get columns
            var columns = model.Instances.OfType<IIfcColumn>().Where(p => p.IsContainedIn != null && p.IsContainedIn.EntityLabel == buildingStorey.IfcProductLabel).ToList();

            foreach (var column in columns)
            {
                var columnTemp = new Column(column);
                buildingStorey.Columns.Add(columnTemp);
            }
        }

        /// <summary>
        /// Visits every void relation in the model. A host element that was not loaded as a
        /// drawable node, such as one outside any storey, is skipped. The host's Openings list is
        /// created on its first opening.
        /// </summary>
        private static void getOpenings(IfcStore model, Building building)
        {
            if (model == null) return;
            // Get Openings
            var openingsRels = model.Instances.OfType<IIfcRelVoidsElement>().ToList();
            foreach (var opening in openingsRels)
            {
                // Get the related building element
                var build = building.GetDrawableNodeByProductLabel(opening.RelatingBuildingElement.EntityLabel);
                if (build == null) continue;
                if (build.Openings == null) build.Openings = new List<Opening>();
                // The opening keeps a reference to its host node; GenerateGeometryAsync later
                // builds its geometry right after the host's.
                var newOpening = new Opening(opening, build);
                build.Openings.Add(newOpening);
            }
        }
        #endregion

    }
}
