/*
 * Maintains the contents of the Helix 3D viewport for the loaded Building: it decides which
 * drawable nodes are visible, builds the Model3DGroup and edge points from them, and recolors
 * nodes for selection and mouse-over. Visibility changes come from two paths that end in
 * RefreshDisplay. Filter and isolation calls wrap their work in Begin/EndBulkVisibilityUpdate and
 * refresh once at the end. Per-node VisibleChanged events go through a 40 ms one-shot timer, which
 * refreshes on the UI dispatcher. Recoloring takes a node's geometry out of the current viewport
 * group, changes its material and adds it back, with _modelsInHelix tracking which geometry ids
 * are in the group. Shared state is all static, so there is one display per process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Linq;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using BIMModule.Types.EventArgsExtensions;
using BIMModule.ViewModels;
using HelixToolkit.Wpf;
using DiffuseMaterial = System.Windows.Media.Media3D.DiffuseMaterial;
using Material = System.Windows.Media.Media3D.Material;

namespace BIMModule.Helpers
{
    public static class DisplayManager
    {
        public static Building? Building;
        /// <summary>
        /// Maps ModelIdentifier.Id (read from each geometry's Tag) to the geometry currently placed
        /// in the viewport group, so the same id is not added twice; RefreshDisplay replaces it
        /// wholesale and the add/remove helpers keep it in step.
        /// </summary>
        private static Dictionary<string, GeometryModel3D> _modelsInHelix = new Dictionary<string, GeometryModel3D>();
        /// <summary>
        /// Debounce timer for visibility-change events; set up in the static constructor and
        /// restarted by RequestDebouncedVisibilityRefresh.
        /// </summary>
        private static System.Timers.Timer _batchTimer;
        private static readonly object _visibilityRefreshLock = new object();
        /// <summary>
        /// Set by RequestDebouncedVisibilityRefresh and read-and-cleared by ProcessBatch, always
        /// under _visibilityRefreshLock because the timer callback runs on a different thread.
        /// </summary>
        private static bool _visibilityRefreshPending;
        /// <summary>
        /// Nesting depth of Begin/EndBulkVisibilityUpdate; the refresh runs only when it drops back
        /// to zero.
        /// </summary>
        private static int _bulkVisibilityDepth;
        public enum SelectionMode
        {
            AddToSelection,
            RemoveFromSelection,
            ClearAndSelect
        }
        static DisplayManager()
        {
            // With AutoReset off the timer fires once per Start, 40 ms after the last restart.
            _batchTimer = new System.Timers.Timer(40);
            _batchTimer.AutoReset = false;
            _batchTimer.Elapsed += ProcessBatch;
        }
        public static PropertyFilterCriteria? ActivePropertyFilter { get; private set; }

        public static CategoryFilterSettings CategoryFilters { get; private set; } =
            CategoryFilterSettings.Default;

        /// <summary>
        /// Defers the display refresh until the matching <see cref="EndBulkVisibilityUpdate"/>.
        /// Calls may be nested; the refresh runs when the outermost update ends.
        /// </summary>
        public static void BeginBulkVisibilityUpdate()
        {
            _bulkVisibilityDepth++;
        }

        public static void EndBulkVisibilityUpdate()
        {
            // An unmatched End is ignored, so the depth never goes negative and no refresh is
            // triggered by it.
            if (_bulkVisibilityDepth <= 0) return;
            _bulkVisibilityDepth--;
            if (_bulkVisibilityDepth == 0)
            {
                // Highlights on nodes that the bulk update hid are cleared before the rebuild, so
                // the refreshed viewport and _highlightedNodes agree.
                RemoveHighlightFromNoLongerVisibleDrawables();
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Timer callback. It runs on a thread-pool thread, so it only consumes the pending flag
        /// there and does the rebuild on the UI thread.
        /// </summary>
        private static void ProcessBatch(object? sender, ElapsedEventArgs e)
        {
            bool shouldRefresh;
            lock (_visibilityRefreshLock)
            {
                // Reading and clearing in one locked step means a request arriving after this
                // point sets the flag again and restarts the timer, so it gets its own pass.
                shouldRefresh = _visibilityRefreshPending;
                _visibilityRefreshPending = false;
            }

            if (!shouldRefresh) return;
            // Invoke blocks until the dispatcher has run the refresh. If there is no current
            // Application, nothing is refreshed, and the flag has already been cleared.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    RefreshDisplay();
                }
                catch (Exception ex)
                {
                    // Exceptions from the rebuild are reported through the trace event instead of
                    // propagating into the timer thread.
                    RequestWriteToTrace?.Invoke(null, new MessageEventArgs("Exception during ProcessBatch " + ex.Message));
                }
            }, DispatcherPriority.Background);
        }

        public static event System.EventHandler<MessageEventArgs> RequestWriteToTrace;

        /// <summary>
        /// Limits how many geometry add/remove failures are logged per rebuild.
        /// </summary>
        private static int _geometryOpFailureLogBudget = 64;

        /// <summary>
        /// Spends one unit of the shared budget per message. With the budget at 64, the first 64
        /// failures are logged, the 64th is followed by a single suppression notice, and later ones
        /// are silent until RefreshDisplay or RemoveHighlightFromNoLongerVisibleDrawables resets
        /// the budget.
        /// </summary>
        private static void LogGeometryOpFailure(string context, string operation, string message)
        {
            if (_geometryOpFailureLogBudget <= 0) return;
            _geometryOpFailureLogBudget--;
            RequestWriteToTrace?.Invoke(null,
                new MessageEventArgs($"{context}: skipped {operation}: {message}"));
            if (_geometryOpFailureLogBudget == 0)
                RequestWriteToTrace?.Invoke(null,
                    new MessageEventArgs(
                        "Further geometry add/remove failures suppressed during this rebuild."));
        }

        /// <summary>
        /// Returns true when the model ends up in the group, including when it was already there.
        /// It returns false for a null group or when Add throws; callers use false to drop the id
        /// they had just recorded in _modelsInHelix.
        /// </summary>
        private static bool SafelyAddGeometryToGroup(Model3DGroup? group, GeometryModel3D model, string context)
        {
            if (group == null) return false;
            if (group.Children.Contains(model)) return true;
            try
            {
                group.Children.Add(model);
                return true;
            }
            catch (Exception e)
            {
                LogGeometryOpFailure(context, "add", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes only what the group actually contains; a failing Remove is logged and otherwise
        /// ignored.
        /// </summary>
        private static void SafelyRemoveGeometryFromGroup(Model3DGroup? group, GeometryModel3D model, string context)
        {
            if (group == null) return;
            if (!group.Children.Contains(model)) return;
            try
            {
                group.Children.Remove(model);
            }
            catch (Exception e)
            {
                LogGeometryOpFailure(context, "remove", e.Message);
            }
        }

        /// <summary>
        /// Adds a node's geometry to the group the viewport currently shows. Tagged geometry whose
        /// id is already recorded is skipped, while untagged geometry is always offered to
        /// SafelyAddGeometryToGroup, which itself ignores duplicates. A failed add rolls back the
        /// id entry.
        /// </summary>
        private static void AddDrawableIfcNodeToHelix(DrawableIfcNode node)
        {
            var modelGroup = BIMModule.ViewModels.ViewModelLocator.HelixViewPortViewModel?.ModelGroup;
            if (modelGroup == null) return;
            foreach (GeometryModel3D geometry in node.mDisplayed.Children)
            {
                var identifier = geometry.GetValue(FrameworkElement.TagProperty) as ModelIdentifier;
                if (identifier != null)
                {
                    if (_modelsInHelix.ContainsKey(identifier.Id))
                    {
                        continue;
                    }
                    _modelsInHelix.Add(identifier.Id, geometry);
                }
                if (!SafelyAddGeometryToGroup(modelGroup, geometry, "AddDrawableIfcNodeToHelix") && identifier != null)
                    _modelsInHelix.Remove(identifier.Id);
            }
        }

        /// <summary>
        /// Counterpart of AddDrawableIfcNodeToHelix: forgets each tagged id and removes each
        /// geometry from the current viewport group.
        /// </summary>
        private static void RemoveDrawableIfcNodeFromHelix(DrawableIfcNode node)
        {
            var modelGroup = BIMModule.ViewModels.ViewModelLocator.HelixViewPortViewModel?.ModelGroup;
            if (modelGroup == null) return;
            foreach (GeometryModel3D geometry in node.mDisplayed.Children)
            {
                var identifier = geometry.GetValue(FrameworkElement.TagProperty) as ModelIdentifier;
                if (identifier != null)
                {
                    _modelsInHelix.Remove(identifier.Id);
                }
                SafelyRemoveGeometryFromGroup(modelGroup, geometry, "RemoveDrawableIfcNodeFromHelix");
            }
        }
       
        /// <summary>
        /// For each visible node, takes its geometry out of the viewport, applies the selection
        /// color and re-adds it. Re-adding reads mDisplayed.Children after SetMaterial, so the ids
        /// are registered against the geometry present once the material has changed.
        /// </summary>
        private static void SetItemsMaterialSelected(List<DrawableIfcNode> selectedItems)
        {
            foreach (DrawableIfcNode geometry in selectedItems)
            {
                // Hidden nodes are neither recolored nor added, so they keep their current
                // material.
                if (!geometry.Visible)
                {
                    continue;
                }
                RemoveDrawableIfcNodeFromHelix(geometry);
                if (geometry is Opening) geometry.SetMaterial(ObraNexColors.OpeningHighlightColor);
                else geometry.SetMaterial(ObraNexColors.SelectedColor);

                AddDrawableIfcNodeToHelix(geometry);
            }
        }

        /// <summary>
        /// Resets every deselected node's material. Only visible nodes are put back into the
        /// viewport, so a node hidden while selected stays out of it.
        /// </summary>
        private static void RestoreItemMaterial(List<DrawableIfcNode> deselectedNodes)
        {
            foreach(var geometry in deselectedNodes)
            {
                RemoveDrawableIfcNodeFromHelix(geometry);
                if (geometry.Visible)
                {
                    geometry.ResetMaterial();
                    AddDrawableIfcNodeToHelix(geometry);
                }
                else
                {
                    geometry.ResetMaterial();
                }

            }
        }
        /// <summary>
        /// Keeps highlighted nodes that are still visible. Hidden ones are taken out of the
        /// viewport and reset to their own material, and the set is rebuilt from the survivors.
        /// </summary>
        private static void RemoveHighlightFromNoLongerVisibleDrawables()
        {
            if (_highlightedNodes.Count == 0) return;
            _geometryOpFailureLogBudget = 64;
            var pruned = new HashSet<DrawableIfcNode>(_highlightedNodes.Count);
            foreach (var node in _highlightedNodes)
            {
                if (node.Visible)
                {
                    pruned.Add(node);
                    continue;
                }
                RemoveDrawableIfcNodeFromHelix(node);
                node.ResetMaterial();
            }

            _highlightedNodes = pruned;
        }

        /// <summary>
        /// Replaces the selection with the visible, non-null entries of nodes and touches only the
        /// difference. Example: current {A, B} and nodes [B, C] with C visible gives addHighlight
        /// [C] and removeHighlight [A], while B is left as it is. An empty list clears the whole
        /// selection.
        /// </summary>
        public static void HighlightNodes(List<DrawableIfcNode> nodes)
        {

            var updatedHighlightedNodes = new HashSet<DrawableIfcNode>(
                nodes.Where(n => n != null && n.Visible));
            List<DrawableIfcNode> addHighlight = updatedHighlightedNodes.Except(_highlightedNodes).ToList();
            List<DrawableIfcNode> removeHighlight = _highlightedNodes.Except(updatedHighlightedNodes).ToList();
            SetItemsMaterialSelected(addHighlight);
            RestoreItemMaterial(removeHighlight);
            _highlightedNodes = updatedHighlightedNodes;
        }
        private static DrawableIfcNode? _mouseOverNode = null;
        private static HashSet<DrawableIfcNode> _highlightedNodes = new HashSet<DrawableIfcNode>();
        /// <summary>
        /// The getter returns a copy. The setter swaps the set without recoloring anything, and
        /// null becomes an empty set.
        /// </summary>
        public static List<DrawableIfcNode> HighlightedNodes
        {
            get => _highlightedNodes.ToList();
            set => _highlightedNodes = value != null
                ? new HashSet<DrawableIfcNode>(value)
                : new HashSet<DrawableIfcNode>();
        }

        /// <summary>
        /// Moves the hover color to node. A null or hidden node clears the hover, the same node
        /// does nothing, and a highlighted node clears the hover so the selection color stays.
        /// Otherwise the new node is painted first, then the previous hover node is restored.
        /// </summary>
        internal static void HandleMouseOver(object? sender, DrawableIfcNodeEventArgs args)
        {
            var node = args.Node;
            if (node == null || !node.Visible)
            {
                ClearMouseOverNodes(sender, EventArgs.Empty);
                return;
            }
            if (node.Equals(_mouseOverNode)) return;
            if (_highlightedNodes.Contains(node))
            {
                ClearMouseOverNodes(sender, EventArgs.Empty);
                return;
            }
            RemoveDrawableIfcNodeFromHelix(node);
            node.SetMaterial(ObraNexColors.MouseOverColor);
            AddDrawableIfcNodeToHelix(node);
            // A previous hover node that has since been highlighted keeps its selection material,
            // so only the reference moves.
            if (_mouseOverNode == null || _highlightedNodes.Contains(_mouseOverNode))
            {
                _mouseOverNode = node;
                return;
            }
            RemoveDrawableIfcNodeFromHelix(_mouseOverNode);
            _mouseOverNode.ResetMaterial();
            AddDrawableIfcNodeToHelix(_mouseOverNode);
            _mouseOverNode = node;
        }

        /// <summary>
        /// Clears the selection by resetting every highlighted node's material and re-adding only
        /// the visible ones. The hover node is not touched here.
        /// </summary>
        internal static void HandleVoidClicked(object? sender, EventArgs args)
        {
            if (_highlightedNodes.Count == 0) return;

            foreach(var node in _highlightedNodes)
            {
                RemoveDrawableIfcNodeFromHelix(node);
                node.ResetMaterial();
                if (node.Visible) AddDrawableIfcNodeToHelix(node);
            }

            _highlightedNodes.Clear();
        }

        /// <summary>
        /// Restores the hover node's own material and forgets it. If the hover node is highlighted,
        /// it keeps its selection material and stays recorded as the hover node.
        /// </summary>
        internal static void ClearMouseOverNodes(object? sender, EventArgs args)
        {
            if (_mouseOverNode == null) return;
            if (_highlightedNodes.Contains(_mouseOverNode)) return;
            RemoveDrawableIfcNodeFromHelix(_mouseOverNode);
            _mouseOverNode.ResetMaterial();
            if (_mouseOverNode.Visible) AddDrawableIfcNodeToHelix(_mouseOverNode);
            _mouseOverNode = null;
        }

        private static bool _showOpenings = false;
        private static bool _showOpeningsOnly = false;
        private static bool _showOpeningsExcluded = false;
        private static bool _cuttingPlanesVisible = false;
        /// <summary>
        /// Stores the flag, passes it to the Building and rebuilds. The flag also decides whether
        /// FilterVisibleObjects includes openings at all.
        /// </summary>
        public static bool ShowOpenings
        {
            get { return _showOpenings; }
            set
            {
                _showOpenings = value;
                Building?.HandleShowOpeningsChecked(value);
                RefreshDisplay();
            }
        }
        public static bool ShowOpeningsOnly
        {
            get { return _showOpeningsOnly; }
            set
            {
                _showOpeningsOnly = value;
                Building?.HandleShowOpeningsOnlyChecked(value);
                RefreshDisplay();
            }
        }
        public static bool ShowOpeningsExcluded
        {
            get { return _showOpeningsExcluded; }
            set
            {
                _showOpeningsExcluded = value;
                Building?.HandleShowOpeningsExcludedChecked(value);
                RefreshDisplay();
            }
        }
        /// <summary>
        /// Setting this does not rebuild; the value is read by filterCutplanes and RefreshDisplay
        /// on the next refresh.
        /// </summary>
        public static bool CutPlanesVisible
        {
            get { return _cuttingPlanesVisible; }
            set { _cuttingPlanesVisible = value; }
        }
        private static bool _displayWireFrameOnly = false;
        /// <summary>
        /// When true, RefreshDisplay shows no element geometry, only cut planes (if enabled) and
        /// the edge points.
        /// </summary>
        public static bool DisplayWireFrameOnly
        {
            get { return _displayWireFrameOnly; }
            set
            {
                _displayWireFrameOnly = value;
                RefreshDisplay();
            }
        }

        private static bool _displayEdges = true;
        public static bool DisplayEdges
        {
            get { return _displayEdges; }
            set
            {
                _displayEdges = value;
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Extension method that runs action on each item in enumeration order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
            {
                action(item);
            }
        }

        /// <summary>
        /// Gathers the edge points of the given nodes, or of all currently visible ones, into one
        /// collection for the viewport. Rebar nodes contribute no edges, and nothing is assigned
        /// when edges are turned off.
        /// </summary>
        private static void RefreshEdges(List<DrawableIfcNode>? nodesToRefresh = null)
        {
            if (!_displayEdges) return;
            var nodes = nodesToRefresh ?? FilterVisibleObjects();
            var edges = new Point3DCollection();
            foreach (var _node in nodes)
            {
                if (_node is ReBar) continue;
                foreach (var edge in _node.Edges)
                {
                    edges.Add(edge);
                }
            }
            ViewModelLocator.HelixViewPortViewModel.Edges = edges;
        }
        /// <summary>
        /// Rebuilds the viewport from scratch: a new group and a new id map are filled from the
        /// visible nodes, the edges are refreshed, and the cut planes are appended. One of three
        /// groups is then assigned to the viewport. Does nothing until the viewport view model
        /// exists.
        /// </summary>
        public static void RefreshDisplay()
        {
            if (ViewModelLocator.HelixViewPortViewModel == null) return;
            _geometryOpFailureLogBudget = 64;
            var modelGroup = new Model3DGroup();
            //Facets
            var facets = new Point3DCollection();
            var visible = FilterVisibleObjects();

            // The map is replaced rather than cleared because it must describe the new group, not
            // the one being discarded.
            _modelsInHelix = new Dictionary<string, GeometryModel3D>();
            foreach (var _node in visible)
                {
                    foreach (GeometryModel3D geometry in _node.mDisplayed.Children)
                    {
                        var identifier = geometry.GetValue(FrameworkElement.TagProperty) as ModelIdentifier;
                        if (identifier != null)
                        {
                            // A duplicate id among visible nodes is skipped, so the first geometry
                            // with that id wins.
                            if (!_modelsInHelix.TryAdd(identifier.Id, geometry))
                            {
                                continue;
                            }
                        }
                        if (!SafelyAddGeometryToGroup(modelGroup, geometry, "RefreshDisplay") && identifier != null)
                            _modelsInHelix.Remove(identifier.Id);
                    }
                }
                
            RefreshEdges(visible);
            Model3DGroup cutPlanesFiltered = filterCutplanes();
            if (cutPlanesFiltered.Children.Count > 0)
            {
                foreach (GeometryModel3D geometryModel3D in cutPlanesFiltered.Children)
                {
                    SafelyAddGeometryToGroup(modelGroup, geometryModel3D, "RefreshDisplay cut-plane");
                }
            }
            
            // Wireframe with cut planes shows only the cut planes; wireframe without them assigns
            // an empty group, leaving just the edges. Otherwise the full group is shown. The id
            // map is filled in every case, even when its group is not assigned.
            if (_displayWireFrameOnly)
                if (_cuttingPlanesVisible)
                    ViewModelLocator.HelixViewPortViewModel.ModelGroup = cutPlanesFiltered;
                else
                    ViewModelLocator.HelixViewPortViewModel.ModelGroup = new Model3DGroup();
            else
                ViewModelLocator.HelixViewPortViewModel.ModelGroup = modelGroup;

        }

        /// <summary>
        /// Returns a new group holding the cutting planes from CuttingPlanesViewModel when cut
        /// planes are on, or an empty group otherwise.
        /// </summary>
        private static Model3DGroup filterCutplanes()
        {
            Model3DGroup cutPlanesVisible = new Model3DGroup();
            if (_cuttingPlanesVisible)
            {
                foreach (CuttingPlane cuttingPlane in ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes)
                {
                    cutPlanesVisible.Children.Add(cuttingPlane);
                }
            }
            return cutPlanesVisible;
        }

        /// <summary>
        /// Considers only direct children of the Building that are DrawableIfcNode and currently
        /// visible; openings are included only when ShowOpenings is set.
        /// </summary>
        private static List<DrawableIfcNode> FilterVisibleObjects()
        {
            if (Building == null) return new List<DrawableIfcNode>();
            if (_showOpenings)
                return Building.Children.OfType<DrawableIfcNode>().Where((node) => node.Visible).ToList();
            return Building.Children.OfType<DrawableIfcNode>().Where((_node) => _node.Visible && _node is not Opening).ToList();
        }

        /// <summary>
        /// Builds category settings from the flags and reapplies them together with the current
        /// property filter.
        /// </summary>
        public static void ApplyCategoryFilters(
            bool displayWalls,
            bool displaySlabs,
            bool displayColumns,
            bool displayBeams,
            bool displayOpenings,
            bool displayRebars,
            bool displayProxies)
        {
            ApplyDisplayFilters(new CategoryFilterSettings
            {
                DisplayWalls = displayWalls,
                DisplaySlabs = displaySlabs,
                DisplayColumns = displayColumns,
                DisplayBeams = displayBeams,
                DisplayOpenings = displayOpenings,
                DisplayRebars = displayRebars,
                DisplayProxies = displayProxies
            }, ActivePropertyFilter);
        }

        /// <summary>
        /// Stores both filters and recomputes every element's visibility in one bulk update, so the
        /// viewport rebuilds once. Then it syncs the tree checkboxes. An inactive property filter
        /// is stored as null. The openings-only and openings-excluded flags are reset without
        /// calling their Building handlers. Nothing is stored when no Building is loaded.
        /// </summary>
        public static void ApplyDisplayFilters(
            CategoryFilterSettings categoryFilters,
            PropertyFilterCriteria? propertyFilter)
        {
            if (Building == null) return;
            CategoryFilters = categoryFilters;
            ActivePropertyFilter = propertyFilter is { IsActive: true } ? propertyFilter : null;
            _showOpenings = categoryFilters.DisplayOpenings;
            _showOpeningsOnly = false;
            _showOpeningsExcluded = false;
            BeginBulkVisibilityUpdate();
            try
            {
                ApplyFiltersToAllDrawables();
            }
            finally
            {
                EndBulkVisibilityUpdate();
            }

            ViewModelLocator.BuildingTreeViewModel.SyncCheckboxesFromDomain();
        }

        /// <summary>
        /// A node is shown only when both the category filter and the active property filter accept
        /// it; a null property filter is passed through to the evaluator as is.
        /// </summary>
        private static bool IsDrawableVisible(DrawableIfcNode node)
        {
            return CategoryFilters.AllowsDrawable(node)
                && PropertyFilterEvaluator.Matches(node, ActivePropertyFilter);
        }

        /// <summary>
        /// Shows only nodes that belong to the storey and also pass the current filters, and hides
        /// every other non-opening node. The whole change runs as one bulk update.
        /// </summary>
        public static void IsolateBuildingStorey(BuildingStorey storey)
        {
            if (Building == null) return;
            HashSet<DrawableIfcNode> isolatedNodes = storey.GetAllNodesWithRepresentation().ToHashSet();
            BeginBulkVisibilityUpdate();
            try
            {
                foreach (DrawableIfcNode node in Building.Children)
                {
                    // Openings are skipped here; their visibility is applied afterwards through
                    // HandleShowOpeningsChecked.
                    if (node is Opening) continue;
                    bool shouldBeVisible = isolatedNodes.Contains(node) && IsDrawableVisible(node);
                    node.SetVisibleWithoutChangeNotification(shouldBeVisible);
                }

                Building.HandleShowOpeningsChecked(_showOpenings);
            }
            finally
            {
                EndBulkVisibilityUpdate();
            }

            ViewModelLocator.BuildingTreeViewModel.SyncCheckboxesFromDomain();
        }

        /// <summary>
        /// Sets each non-opening child's visibility without raising VisibleChanged, so no debounced
        /// refreshes are queued. Opening visibility is then delegated to the Building.
        /// </summary>
        private static void ApplyFiltersToAllDrawables()
        {
            if (Building == null) return;
            foreach (DrawableIfcNode node in Building.Children)
            {
                if (node is Opening) continue;
                node.SetVisibleWithoutChangeNotification(IsDrawableVisible(node));
            }

            Building.HandleShowOpeningsChecked(CategoryFilters.DisplayOpenings);
        }

        /// <summary>
        /// Each call adds a new handler per node, so subscribing a node twice makes it request
        /// twice per change. The debounce still collapses those requests into one refresh.
        /// </summary>
        internal static void SubscribeToDrawableIfcNodeEvnts(IEnumerable<DrawableIfcNode> nodes)
        {
            foreach (var child in nodes)
            {
                child.VisibleChanged += (s, e) => HandleNodeVisibleChange(s, e);
            }
        }

        /// <summary>
        /// Marks a refresh as pending and restarts the 40 ms timer. Example: changes at 0, 10 and
        /// 30 ms lead to a single refresh at about 70 ms.
        /// </summary>
        private static void RequestDebouncedVisibilityRefresh()
        {
            lock (_visibilityRefreshLock)
            {
                _visibilityRefreshPending = true;
            }

            _batchTimer.Stop();
            _batchTimer.Start();
        }

        private static void HandleNodeVisibleChange(object sender, EventArgs args)
        {
            RequestDebouncedVisibilityRefresh();
        }

        // temporary function to show the transparent objects
        internal static void SortTransparentObjects()
        {
            // Reorders the children of the current viewport group so all fully opaque geometry
            // comes first, followed by translucent geometry in ascending alpha order. The same
            // collection is then assigned back to the group.
            var transparentGeometry = new List<GeometryModel3D>();
            var opaqueGeometry = new List<GeometryModel3D>();
            var modelGroup = ViewModelLocator.HelixViewPortViewModel.ModelGroup;

            var modelGroupChildren = modelGroup.Children;
            // Separate opaque and transparent geometry
            foreach (var child in modelGroupChildren.OfType<GeometryModel3D>())
            {
                var alpha = GetMaterialAlpha(child);
                if (alpha == 255)
                {
                    opaqueGeometry.Add(child);
                }
                else
                {
                    transparentGeometry.Add(child);
                }
            }

            // Sort transparent geometry by alpha (ascending)
            transparentGeometry.Sort((a, b) => GetMaterialAlpha(a).CompareTo(GetMaterialAlpha(b)));

            // Clear the current child collection
            modelGroupChildren.Clear();

            // Add the opaque geometry to the collection
            foreach (var opaqueModel in opaqueGeometry)
            {
                modelGroupChildren.Add(opaqueModel);
            }

            // Add the sorted transparent geometry to the collection
            foreach (var transparentModel in transparentGeometry)
            {
                modelGroupChildren.Add(transparentModel);
            }

            // Update the ModelGroup with the sorted collection
            ViewModelLocator.HelixViewPortViewModel.ModelGroup.Children = modelGroupChildren;
        }

        /// <summary>
        /// Reads alpha from a DiffuseMaterial with a SolidColorBrush and treats any other material
        /// as opaque (255). A MaterialGroup throws instead, and that exception escapes from
        /// SortTransparentObjects, including from inside its sort comparison.
        /// </summary>
        private static byte GetMaterialAlpha(GeometryModel3D model)
        {
            if (model.Material is DiffuseMaterial diffuseMaterial && diffuseMaterial.Brush is SolidColorBrush solidColorBrush)
            {
                return solidColorBrush.Color.A;
            }
            if(model.Material is MaterialGroup materialGroup)
            {
                throw new Exception("DisplayManager.GetMaterialAlpha: BIMTools is not prepared to handle material groups. Please report this error to the developer");
            }
            return 255; // Default to opaque if no alpha found
        }


    }
}
