using System;
using System.Collections.ObjectModel;
using System.Windows;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;

namespace BIMModule.ViewModels.BuildingBrowser
{
    /// <summary>
    /// Removes transient lazy-expand rows (see <see cref="BuildingBrowserExpandPlaceholderNode"/>)
    /// before lazy <see cref="BuildingBrowserNode.Children"/> rebuild or full subtree clear.
    /// </summary>
    internal static class BuildingBrowserPlaceholderSupport
    {
        internal static void RemoveExpandPlaceholders(
            System.Collections.ObjectModel.ObservableCollection<BuildingBrowserNode> children)
        {
            // Walks backwards so RemoveAt does not shift entries still to be checked. In [a, P,
            // P], removing index 2 then 1 leaves [a].
            for (int i = children.Count - 1; i >= 0; i--)
            {
                if (children[i] is BuildingBrowserExpandPlaceholderNode)
                {
                    children.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Single <see cref="BuildingBrowserNode.Children"/> row used only to show an expand toggle while
    /// <see cref="BuildingBrowserRootNode"/> / <see cref="BuildingBrowserStoreyNode"/> defer real child
    /// materialization. Never added to DataGrid rows.
    /// </summary>
    /// <remarks>Expand glyph stays Collapsed; there is no domain element behind this row.</remarks>
    public sealed class BuildingBrowserExpandPlaceholderNode : BuildingBrowserNode
    {
        /// <summary>
        /// No names and no domain element. The glyph is hidden so this row never offers its own
        /// expander.
        /// </summary>
        public BuildingBrowserExpandPlaceholderNode(Building building, BuildingBrowserNode parent)
            : base(building, parent, string.Empty, string.Empty, null)
        {
            ExpandGlyphVisibility = Visibility.Collapsed;
        }

        protected override void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
        {
            // No domain element to toggle.
        }
    }

    /// <summary>
    /// Root IfcBuilding row. Children are materialized on first expand; collapsing clears the entire
    /// building subtree and swaps in a placeholder so the grid does not retain thousands of mixed-type rows.
    /// </summary>
    public sealed class BuildingBrowserRootNode : BuildingBrowserNode
    {
        private bool _storeysMaterialized;

        public BuildingBrowserRootNode(Building building, BuildingTreeViewModel vm)
            : base(building, null, "IfcBuilding", "Building", null)
        {
            TreeVm = vm;
            // A building without storeys shows no expander.
            ExpandGlyphVisibility = Building.BuildingStoreys.Count > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public override void EnsureChildrenLoaded()
        {
            if (_storeysMaterialized)
            {
                return;
            }

            // The flag is set before any work, so a nested call during loading returns at once.
            _storeysMaterialized = true;
            // Placeholders go first, so only real storeys remain under the root.
            BuildingBrowserPlaceholderSupport.RemoveExpandPlaceholders(Children);

            // One batch covers all storeys and their contents, so the flat rows rebuild once
            // instead of once per added node.
            TreeVm?.BeginBrowserFlatBatchUpdate();
            try
            {
                foreach (BuildingStorey storey in Building.BuildingStoreys)
                {
                    BuildingBrowserStoreyNode storeyNode =
                        new BuildingBrowserStoreyNode(Building, this, storey);
                    storeyNode.TreeVm = TreeVm;
                    Children.Add(storeyNode);
                    RegisterInLookup(storeyNode);
                    storeyNode.EnsureChildrenLoaded();
                }
            }
            finally
            {
                // The batch always ends, even after an exception. Otherwise the depth stays raised
                // and the grid stops refreshing.
                TreeVm?.EndBrowserFlatBatchUpdate();
            }
        }

        protected override void OnCollapsed()
        {
            TreeVm?.ClearSubtreeForCollapse(this);
            // Cleared after the subtree is removed, so the next expand loads the storeys again.
            _storeysMaterialized = false;

            // The placeholder comes back only when there is something to expand.
            if (Building.BuildingStoreys.Count > 0)
            {
                Children.Add(new BuildingBrowserExpandPlaceholderNode(Building, this));
            }
        }

        protected override void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
        {
            // Avoid materializing children while a tri-state/parent update runs.
            DisplayManager.BeginBulkVisibilityUpdate();
            try
            {
                foreach (BuildingStorey storey in Building.BuildingStoreys)
                {
                    storey.SetVisibleWithoutChangeNotification(value);

                    // Each storey's nodes with a representation are set along with the storey,
                    // without creating browser nodes.
                    foreach (DrawableIfcNode node in storey.GetAllNodesWithRepresentation())
                    {
                        node.SetVisibleWithoutChangeNotification(value);
                    }
                }

                // Direct spatial children of the building are set as well.
                foreach (DrawableIfcNode spatialChild in Building.Children)
                {
                    spatialChild.SetVisibleWithoutChangeNotification(value);
                }
            }
            finally
            {
                // Ends the bulk update even if a setter throws.
                DisplayManager.EndBulkVisibilityUpdate();
            }
        }
    }
}
