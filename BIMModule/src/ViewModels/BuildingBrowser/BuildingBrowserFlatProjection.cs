/*
 * Keeps FlatRows as the visible preorder of a node tree so that a flat grid can show it. Attach
 * subscribes to PropertyChanged and Children.CollectionChanged on every node reachable from the
 * root. Each handler is stored per node so it can be detached later. Subtrees added or removed
 * afterwards are subscribed or unsubscribed from OnChildrenChanged. Any IsExpanded change or
 * child-collection change rebuilds FlatRows from scratch, unless a batch opened by
 * BeginBatchUpdates is active; in that case the rebuild waits for the outermost EndBatchUpdates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
namespace BIMModule.ViewModels.BuildingBrowser
{
    /// <summary>
    /// Flat row cache for the browser <see cref="System.Windows.Controls.DataGrid"/>.
    /// </summary>
    /// <remarks>
    /// This type does not know about IFC. It walks <see cref="BuildingBrowserNode.Children"/>, honors
    /// <see cref="BuildingBrowserNode.IsExpanded"/>, and stays in sync via collection and property events.
    /// </remarks>
    internal sealed class BuildingBrowserFlatProjection
    {
        /// <summary>
        /// Nodes that currently hold handlers from this instance. Add returning false is what stops
        /// SubscribeRecursive from attaching a second pair of handlers to the same node.
        /// </summary>
        private readonly HashSet<BuildingBrowserNode> _subscribed = new HashSet<BuildingBrowserNode>();

        /// <summary>
        /// The lambdas attached to each node are kept here because an anonymous handler can only be
        /// removed with the same delegate instance.
        /// </summary>
        private readonly Dictionary<
            BuildingBrowserNode,
            PropertyChangedEventHandler> _propertyHandlers = new Dictionary<
                BuildingBrowserNode,
                PropertyChangedEventHandler> ();

        private readonly Dictionary<
            BuildingBrowserNode,
            NotifyCollectionChangedEventHandler> _collectionHandlers = new Dictionary<
                BuildingBrowserNode,
                NotifyCollectionChangedEventHandler>();

        /// <summary>
        /// Nesting count of open batches; zero means every refresh request rebuilds immediately.
        /// For example, the sequence Begin, Begin, End, End rebuilds only on the second End.
        /// </summary>
        private int _batchUpdateDepth;

        /// <summary>
        /// Start of the walk in RebuildFlatRows. It is set when a BuildingBrowserRootNode is
        /// subscribed and cleared when that node is unsubscribed, so the rows stay empty once the
        /// root has left the tree.
        /// </summary>
        private BuildingBrowserRootNode _rootForWalk;

        /// <summary>Flattened visible preorder (root first). Assign to <see cref="System.Windows.Controls.DataGrid"/> ItemsSource.</summary>
        public ObservableCollection<BuildingBrowserGridRow> FlatRows { get; } = new ObservableCollection<BuildingBrowserGridRow>();

        /// <summary>
        /// Batches notifications from bulk child updates (e.g. expanding a storey). Use with
        /// <see cref="EndBatchUpdates"/> in try/finally after enumerating products.
        /// </summary>
        public void BeginBatchUpdates()
        {
            _batchUpdateDepth++;
        }

        /// <summary>Rebuilds <see cref="FlatRows"/> when the outermost batch ends.</summary>
        public void EndBatchUpdates()
        {
            // An End call with no open batch is ignored, so the depth never goes negative.
            if (_batchUpdateDepth == 0)
            {
                return;
            }

            _batchUpdateDepth--;

            if (_batchUpdateDepth == 0)
            {
                RebuildFlatRows();
            }
        }

        /// <summary>
        /// Shared by the event handlers. While a batch is open the request is dropped rather than
        /// queued, because EndBatchUpdates rebuilds everything anyway.
        /// </summary>
        private void RequestFlatRowsRefresh()
        {
            if (_batchUpdateDepth == 0)
            {
                RebuildFlatRows();
            }
        }

        /// <summary>
        /// Subscribes recursively and rebuilds <see cref="FlatRows"/>.
        /// </summary>
        public void Attach(BuildingBrowserRootNode root)
        {
            // Detaching first removes the handlers from any previously attached tree, so nodes of
            // an old tree no longer trigger rebuilds of this instance's rows.
            Detach();

            SubscribeRecursive(root);
            RebuildFlatRows();
        }

        /// <summary>Clears subscriptions and grid rows (no-op if never attached).</summary>
        public void Detach()
        {
            // Resetting the depth discards any open batches, so an EndBatchUpdates arriving after
            // Detach hits the zero check and does nothing.
            _batchUpdateDepth = 0;

            // Iterates a copy because UnsubscribeSingle removes each node from _subscribed.
            foreach (BuildingBrowserNode node in new List<BuildingBrowserNode>(_subscribed))
            {
                UnsubscribeSingle(node);
            }

            FlatRows.Clear();
        }

        /// <summary>
        /// Unsubscribes the children before the node itself, walking a snapshot of each Children
        /// collection. Nodes that are not in _subscribed are skipped by UnsubscribeSingle.
        /// </summary>
        public void UnsubscribeRecursive(BuildingBrowserNode node)
        {
            foreach (BuildingBrowserNode child in new List<BuildingBrowserNode>(node.Children))
            {
                UnsubscribeRecursive(child);
            }

            UnsubscribeSingle(node);
        }

        /// <summary>
        /// Linear scan by reference over the visible rows. Returns null for a node hidden under a
        /// collapsed ancestor or not in the attached tree.
        /// </summary>
        public BuildingBrowserGridRow FindRow(BuildingBrowserNode node)
        {
            foreach (BuildingBrowserGridRow row in FlatRows)
            {
                if (ReferenceEquals(row.Node, node))
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Always a full rebuild: the rows are cleared first, then refilled by AppendVisible
        /// starting at depth 0.
        /// </summary>
        public void RebuildFlatRows()
        {
            FlatRows.Clear();

            if (_subscribed.Count == 0)
            {
                return;
            }

            if (_rootForWalk == null)
            {
                // Walk starts at the root node; without Attach(root) there is nothing to enumerate.
                return;
            }

            AppendVisible(_rootForWalk, depth: 0);
        }

        /// <summary>
        /// Preorder: a node's row comes before its descendants, and a collapsed node contributes
        /// only its own row. Example: an expanded root with two storeys, the first storey expanded
        /// with three children, yields the root at 0, a storey at 1, three rows at 2 and the second
        /// storey at 1, six rows in all.
        /// </summary>
        private void AppendVisible(BuildingBrowserNode node, int depth)
        {
            // Returning here also skips anything below the placeholder.
            if (node is BuildingBrowserExpandPlaceholderNode)
            {
                // Expander-only; not a grid row.
                return;
            }

            FlatRows.Add(new BuildingBrowserGridRow(node, depth));

            if (!node.IsExpanded)
            {
                return;
            }

            foreach (BuildingBrowserNode child in node.Children)
            {
                AppendVisible(child, depth + 1);
            }
        }

        /// <summary>
        /// Subscribes the node and then its current children. Nodes added later are reached through
        /// the CollectionChanged handler attached here.
        /// </summary>
        private void SubscribeRecursive(BuildingBrowserNode node)
        {
            if (!_subscribed.Add(node))
            {
                return;
            }

            if (node is BuildingBrowserRootNode root)
            {
                _rootForWalk = root;
            }

            // Only IsExpanded triggers a rebuild; other property changes on the node leave the
            // rows alone.
            PropertyChangedEventHandler onPropertyChanged = (_, e) =>
            {
                if (e.PropertyName == nameof(BuildingBrowserNode.IsExpanded))
                {
                    RequestFlatRowsRefresh();
                }
            };

            _propertyHandlers[node] = onPropertyChanged;
            node.PropertyChanged += onPropertyChanged;

            // The lambda captures node so that OnChildrenChanged knows which parent's collection
            // raised the event.
            NotifyCollectionChangedEventHandler onCollectionChanged = (_, e) => OnChildrenChanged(node, e);

            _collectionHandlers[node] = onCollectionChanged;
            node.Children.CollectionChanged += onCollectionChanged;

            foreach (BuildingBrowserNode child in node.Children)
            {
                SubscribeRecursive(child);
            }
        }

        /// <summary>
        /// Keeps subscriptions in step with the tree: added subtrees are subscribed, removed
        /// subtrees are unsubscribed, and Replace does both. Every action then ends with a refresh
        /// request.
        /// </summary>
        private void OnChildrenChanged(BuildingBrowserNode parent, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (object o in e.NewItems)
                        {
                            if (o is BuildingBrowserNode n)
                            {
                                SubscribeRecursive(n);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (object o in e.OldItems)
                        {
                            if (o is BuildingBrowserNode n)
                            {
                                UnsubscribeRecursive(n);
                            }
                        }
                    }
                    break;
                // Old items are unsubscribed before new ones are subscribed, so a node that
                // appears in both lists ends up subscribed.
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (object o in e.OldItems)
                        {
                            if (o is BuildingBrowserNode n)
                            {
                                UnsubscribeRecursive(n);
                            }
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (object o in e.NewItems)
                        {
                            if (o is BuildingBrowserNode n)
                            {
                                SubscribeRecursive(n);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Order changed; flat list is rebuilt below.
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Rare for this tree; full rebuild is enough.
                    break;
            }

            RequestFlatRowsRefresh();
        }

        /// <summary>
        /// Removes both handlers using the delegates stored at subscription time. Returns early for
        /// a node that was never subscribed or was already removed.
        /// </summary>
        private void UnsubscribeSingle(BuildingBrowserNode node)
        {
            if (!_subscribed.Remove(node))
            {
                return;
            }

            if (_propertyHandlers.TryGetValue(node, out PropertyChangedEventHandler ph))
            {
                node.PropertyChanged -= ph;
                _propertyHandlers.Remove(node);
            }

            if (_collectionHandlers.TryGetValue(node, out NotifyCollectionChangedEventHandler ch))
            {
                node.Children.CollectionChanged -= ch;
                _collectionHandlers.Remove(node);
            }

            if (ReferenceEquals(_rootForWalk, node))
            {
                _rootForWalk = null;
            }
        }
    }
}
