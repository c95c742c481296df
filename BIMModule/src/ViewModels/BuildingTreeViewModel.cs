/*
 * Maintains the view-model behind a lazily loaded building browser tree. Init builds a root node
 * for a Building, expands it and attaches it to a flat projection, whose rows are what the grid
 * shows. RegisterBrowserNode indexes loaded nodes by IFC product label, so a model object can be
 * mapped back to its browser node. To reach an object that is not loaded yet, the code walks the
 * storey, category and entity nodes and expands each one so its children load. It does this inside
 * a batch so the flat rows rebuild only once. Checkbox states can be saved by node id, restored
 * later, or resynced from the domain objects.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.ViewModels.BuildingBrowser;
using System.Windows;
using Xbim.Common;
using Xbim.Ifc;
namespace BIMModule.ViewModels
{
    /// <summary>
    /// View-model for the building tree. <see cref="FlatRows"/> exposes the visible rows
    /// in a flat, indent-driven order.
    /// </summary>
    public class BuildingTreeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Init runs, and most public methods return early while it is null.
        /// </summary>
        private BuildingBrowserRootNode? _root;
        /// <summary>
        /// Snapshot taken by SaveTreeState. RestoreTreeState consumes it and sets it back to null,
        /// so a second restore without a new save does nothing.
        /// </summary>
        private Dictionary<int, bool>? _treeStateByNodeId;

        private readonly ObservableCollection<BuildingBrowserNode> _browserRoots = new();
        /// <summary>
        /// Maps an IfcProductLabel to the node registered for it. Only positive labels are stored,
        /// and a later registration under the same label replaces the earlier node.
        /// </summary>
        private readonly Dictionary<int, BuildingBrowserNode> _nodeByProductLabel = new();
        // Source of truth for FlatRows. Recomputes itself on expand/collapse and supports
        // batching for parent-cascade operations so partial states are never observable.
        private readonly BuildingBrowserFlatProjection _flatProjection = new();

        public ObservableCollection<BuildingBrowserGridRow> FlatRows => _flatProjection.FlatRows;
        public ObservableCollection<BuildingBrowserNode> BrowserRoots => _browserRoots;
        public IReadOnlyDictionary<int, BuildingBrowserNode> NodeByProductLabel => _nodeByProductLabel;
        public BuildingBrowserRootNode? BrowserRoot => _root;

        /// <summary>
        /// Wraps multi-step tree mutations (e.g. parent → all descendants check-changes) so
        /// the flat projection only rebuilds once instead of exposing intermediate states.
        /// </summary>
        internal void BeginBrowserFlatBatchUpdate() => _flatProjection.BeginBatchUpdates();

        /// <summary>
        /// Each call pairs with an earlier BeginBrowserFlatBatchUpdate. The methods in this class
        /// end their batches in finally blocks, so an exception still closes the batch.
        /// </summary>
        internal void EndBrowserFlatBatchUpdate() => _flatProjection.EndBatchUpdates();

        public void Init(Building building)
        {
            // The label index is cleared first so entries from a previously loaded building do not
            // survive.
            _nodeByProductLabel.Clear();
            _root = new(
                building,
                this);

            _browserRoots.Clear();
            _browserRoots.Add(_root);

            // The root is expanded silently and its children loaded before Attach, so the
            // projection starts from the already expanded tree. The three notifications that
            // follow let bindings pick up the new collections.
            _root.SetIsExpandedSilently(true);
            _root.EnsureChildrenLoaded();
            _flatProjection.Attach(_root);

            OnPropertyChanged(nameof(BrowserRoots));
            OnPropertyChanged(nameof(BrowserRoot));
            OnPropertyChanged(nameof(FlatRows));
        }

        /// <summary>Returns the synthetic row representing <paramref name="node"/> if it is currently visible.</summary>
        public BuildingBrowserGridRow? FindGridRow(BuildingBrowserNode node) => _flatProjection.FindRow(node);

        internal void RegisterBrowserNode(BuildingBrowserNode node)
        {
            // Nodes without a DerivedFrom object, or with a label of zero or less, are never
            // indexed, so lookups by object cannot find them.
            if (node.DerivedFrom == null) return;
            int label = node.DerivedFrom.IfcProductLabel;
            if (label <= 0) return;
            _nodeByProductLabel[label] = node;
        }

        internal void UnregisterBrowserNode(BuildingBrowserNode node)
        {
            if (node.DerivedFrom == null) return;
            int label = node.DerivedFrom.IfcProductLabel;
            // The entry is removed only if it is this exact node, so unregistering a stale node
            // leaves a newer node under the same label in place.
            if (_nodeByProductLabel.TryGetValue(label, out BuildingBrowserNode? existing) && ReferenceEquals(existing, node))
                _nodeByProductLabel.Remove(label);
        }

        /// <summary>
        /// Recursion depth of ClearSubtreeForCollapse. Only a call entered at depth 0 rebuilds the
        /// flat rows.
        /// </summary>
        private int _collapseDepth;
        internal void ClearSubtreeForCollapse(BuildingBrowserNode node)
        {
            bool rebuildAtEnd = _collapseDepth == 0;
            _collapseDepth++;
            try
            {
                // Children are copied with ToList because the recursive calls clear Children
                // lists. Each child subtree is first unsubscribed from the projection and then
                // cleared recursively. For example, collapsing a storey with two loaded categories
                // of three leaf entities each makes 9 calls but rebuilds the rows once.
                foreach (var c in node.Children.ToList())
                    _flatProjection.UnsubscribeRecursive(c);
                foreach (var c in node.Children.ToList())
                    ClearSubtreeForCollapse(c);
                UnregisterBrowserNode(node);
                node.Children.Clear();
            }
            finally
            {
                _collapseDepth--;
            }
            // This runs after the depth has been restored, so nested calls skip it and only the
            // outermost call rebuilds.
            if (rebuildAtEnd) _flatProjection.RebuildFlatRows();
        }

        /// <summary>
        /// Records IsChecked by NodeId for every currently loaded node. Children that are not
        /// loaded are not captured, and a null root leaves an empty snapshot.
        /// </summary>
        public void SaveTreeState()
        {
            _treeStateByNodeId = new Dictionary<int, bool>();
            if (_root == null) return;
            foreach (BuildingBrowserNode node in DepthFirstPreOrder(_root))
                _treeStateByNodeId[node.NodeId] = node.IsChecked;
        }

        public void RestoreTreeState()
        {
            if (_treeStateByNodeId == null || _root == null) return;
            // Pre-order means a parent's saved value is applied before its descendants' values.
            // Nodes missing from the snapshot keep their current state.
            foreach (BuildingBrowserNode node in DepthFirstPreOrder(_root))
            {
                if (_treeStateByNodeId.TryGetValue(node.NodeId, out bool checkedState))
                    node.IsChecked = checkedState;
            }
            _treeStateByNodeId = null;
        }

        /// <summary>
        /// A lazy recursive iterator that yields each node before its children and visits only
        /// children that are already loaded.
        /// </summary>
        private static IEnumerable<BuildingBrowserNode> DepthFirstPreOrder(BuildingBrowserNode root)
        {
            yield return root;
            foreach (var child in root.Children)
            {
                foreach (var n in DepthFirstPreOrder(child))
                    yield return n;
            }
        }

        /// <summary>Lookup only (materialized browser node), no tree path materialization.</summary>
        public BuildingBrowserNode? GetBrowserNodeByIfcObj(IfcNode obj)
        {
            // Returns null when the node for the object has not been loaded or its label was not
            // indexed.
            return _nodeByProductLabel.TryGetValue(obj.IfcProductLabel, out BuildingBrowserNode? n) ? n : null;
        }

        /// <summary>
        /// Materializes the path from <see cref="BrowserRoot"/> to the row for <paramref name="obj"/>,
        /// expands those nodes, and sets <paramref name="node"/> to the materialized row.
        /// </summary>
        public bool TryExpandPathToIfcNode(IfcNode obj, out BuildingBrowserNode? node)
        {
            node = null;

            // If the object is not indexed, the path is materialized and the index is checked
            // again. Expanding nodes along the path is what is expected to bring the target into
            // the index.
            if (!_nodeByProductLabel.TryGetValue(obj.IfcProductLabel, out BuildingBrowserNode? leaf))
            {
                if (!TryMaterializeBrowserPathFor(obj))
                    return false;
                if (!_nodeByProductLabel.TryGetValue(obj.IfcProductLabel, out leaf))
                    return false;
            }

            var toExpand = new List<BuildingBrowserNode>();
            // Walks Parent links from the leaf up to the root, then reverses the list so expansion
            // runs top-down. For example, entity, category, storey, root becomes root, storey,
            // category, entity. The leaf itself is expanded too.
            for (BuildingBrowserNode? walk = leaf; walk != null; walk = walk.Parent)
                toExpand.Add(walk);
            toExpand.Reverse();

            // The batch makes the projection rebuild once after all the ancestors are expanded.
            _flatProjection.BeginBatchUpdates();
            try
            {
                foreach (BuildingBrowserNode ancestor in toExpand)
                    ancestor.IsExpanded = true;
            }
            finally
            {
                _flatProjection.EndBatchUpdates();
            }

            node = leaf;
            return true;
        }

        /// <summary>
        /// Loads storey / category / entity children along the default building layout so
        /// <see cref="_nodeByProductLabel"/> can reach items that are not materialized yet.
        /// </summary>
        private bool TryMaterializeBrowserPathFor(IfcNode target)
        {
            if (_root == null) return false;

            _flatProjection.BeginBatchUpdates();
            try
            {
            Building building = _root.Building;
            // Storeys are direct children of the root, so a storey target only needs the root and
            // that storey expanded. The storey is matched by reference on DerivedFrom.
            if (target is BuildingStorey storeyOnly)
            {
                _root.IsExpanded = true;
                foreach (var child in _root.Children)
                {
                    if (child is BuildingBrowserStoreyNode sn && ReferenceEquals(sn.DerivedFrom, storeyOnly))
                    {
                        sn.IsExpanded = true;
                        return true;
                    }
                }
                return false;
            }

            // Any other target must be drawable. The path is storey, then the category named by
            // GetCategoryTitleForDrawableInStorey, then the entity. If any step is missing, the
            // method returns false.
            if (target is not DrawableIfcNode d) return false;
            BuildingStorey? s = FindStoreyContainingDrawable(building, d);
            if (s == null) return false;
            string? wantedCategoryType = GetCategoryTitleForDrawableInStorey(s, d);
            if (wantedCategoryType == null) return false;

            _root.IsExpanded = true;
            BuildingBrowserStoreyNode? storeyBrow = null;
            foreach (var child in _root.Children)
            {
                if (child is BuildingBrowserStoreyNode sn2 && ReferenceEquals(sn2.DerivedFrom, s))
                {
                    storeyBrow = sn2;
                    break;
                }
            }
            if (storeyBrow == null) return false;
            storeyBrow.IsExpanded = true;

            BuildingBrowserCategoryNode? cat = null;
            foreach (var child in storeyBrow.Children)
            {
                // Categories are matched by an ordinal comparison of Type, so the titles returned
                // by GetCategoryTitleForDrawableInStorey must match exactly.
                if (child is BuildingBrowserCategoryNode c && string.Equals(c.Type, wantedCategoryType, StringComparison.Ordinal))
                {
                    cat = c;
                    break;
                }
            }
            if (cat == null) return false;
            cat.IsExpanded = true;

            // This loads the category's entities and, for composite-slab parts or openings, the
            // host entity's children, so the target's own node gets created.
            var entity = FindEntityBrowserForDrawable(cat, d);
            if (entity != null && !ReferenceEquals(entity.DerivedFrom, d))
            {
                entity.IsExpanded = true;
            }

                return true;
            }
            finally
            {
                // The batch ends here on every return path, including the early false returns.
                _flatProjection.EndBatchUpdates();
            }
        }

        /// <summary>
        /// Searches storeys in order and returns the first one where the target is an element with
        /// representation, a child of a composite slab, or an opening of such an element.
        /// </summary>
        private static BuildingStorey? FindStoreyContainingDrawable(Building building, DrawableIfcNode d)
        {
            foreach (var s in building.BuildingStoreys)
            {
                foreach (var e in s.GetAllNodesWithRepresentation())
                {
                    if (ReferenceEquals(e, d)) return s;
                    if (e is CompositeSlab cs && cs.Children.Contains(d)) return s;
                    if (e.Openings != null && e.Openings.Contains(d)) return s;
                }
            }
            return null;
        }

        /// <summary>Category title for the type path used in <see cref="BuildingBrowserStoreyNode"/> children (host vs its openings).</summary>
        private static string? GetCategoryTitleForDrawableInStorey(BuildingStorey s, DrawableIfcNode d)
        {
            // Openings are listed under their host's category. Hosts are checked as walls,
            // columns, beams, slabs and then proxies, and the first host that holds the opening
            // decides the category. Reinforcement is not searched for openings.
            if (d is Opening opening)
            {
                foreach (var w in s.Walls)
                    if (w.Openings != null && w.Openings.Contains(opening)) return "Walls";
                foreach (var c in s.Columns)
                    if (c.Openings != null && c.Openings.Contains(opening)) return "Columns";
                foreach (var b in s.Beams)
                    if (b.Openings != null && b.Openings.Contains(opening)) return "Beams";
                foreach (var a in s.Slabs)
                    if (a.Openings != null && a.Openings.Contains(opening)) return "Slabs";
                foreach (var p in s.BuildingElementProxies)
                    if (p.Openings != null && p.Openings.Contains(opening)) return "Building Element Proxies";
                return null;
            }

            if (s.Walls.Contains(d)) return "Walls";
            if (s.Columns.Contains(d)) return "Columns";
            if (s.Beams.Contains(d)) return "Beams";
            if (s.BuildingElementProxies.Contains(d)) return "Building Element Proxies";
            if (s.Reinforcement.Contains(d)) return "Reinforcement";
            // Slabs are checked by reference and also through composite slab children, so parts of
            // a composite slab fall under "Slabs".
            foreach (var a in s.Slabs)
            {
                if (ReferenceEquals(a, d)) return "Slabs";
                if (a is CompositeSlab cs && cs.Children.Contains(d)) return "Slabs";
            }
            return null;
        }

        /// <summary>
        /// Searches the category's entities and only one level of nesting below them, for
        /// composite-slab parts and openings.
        /// </summary>
        private static BuildingBrowserEntityNode? FindEntityBrowserForDrawable(BuildingBrowserCategoryNode cat, DrawableIfcNode d)
        {
            cat.EnsureChildrenLoaded();
            foreach (var n in cat.Children)
            {
                if (n is not BuildingBrowserEntityNode ent) continue;
                if (ReferenceEquals(ent.DerivedFrom, d)) return ent;

                if (ent.DerivedFrom is not DrawableIfcNode hostd)
                {
                    continue;
                }
                // A host's children are loaded only when that host contains the target, so the
                // other entities stay unloaded.
                if (hostd is CompositeSlab cs && cs.Children.Contains(d))
                {
                    ent.EnsureChildrenLoaded();
                    foreach (var g in ent.Children)
                    {
                        if (g is BuildingBrowserEntityNode gt && ReferenceEquals(gt.DerivedFrom, d))
                            return gt;
                    }
                }
                if (hostd.Openings != null && hostd.Openings.Contains(d))
                {
                    ent.EnsureChildrenLoaded();
                    foreach (var g in ent.Children)
                    {
                        if (g is BuildingBrowserEntityNode gt && ReferenceEquals(gt.DerivedFrom, d))
                            return gt;
                    }
                }
            }
            return null;
        }

        public void IsolateTreeItems(IReadOnlyList<BuildingBrowserNode> items)
        {
            if (_root == null) return;
            // The root is unchecked before the items are checked, so the items' true state is the
            // last one applied.
            _root.IsChecked = false;
            foreach (var it in items)
                it.IsChecked = true;
        }

        /// <summary>
        /// Isolates one storey through the display manager instead of pushing tree checkbox states.
        /// </summary>
        public void IsolateStoreyRespectingFilters(BuildingBrowserStoreyNode storeyNode)
        {
            if (storeyNode.DerivedFrom is not BuildingStorey s) return;
            Helpers.DisplayManager.IsolateBuildingStorey(s);
        }

        public void ShowAllVisible()
        {
            if (_root == null) return;
            // Reuses isolation with the root as the only item: the root is unchecked and then
            // checked again.
            IsolateTreeItems(new List<BuildingBrowserNode> { _root });
        }

        public void SyncCheckboxesFromDomain()
        {
            if (_root == null) return;
            SyncCheckboxesFromDomainRecursive(_root);
        }

        private static void SyncCheckboxesFromDomainRecursive(BuildingBrowserNode node)
        {
            // Placeholder nodes are skipped together with anything below them.
            if (node is BuildingBrowserExpandPlaceholderNode) return;
            node.SyncIsCheckedFromDomain();
            foreach (var c in node.Children)
                SyncCheckboxesFromDomainRecursive(c);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
