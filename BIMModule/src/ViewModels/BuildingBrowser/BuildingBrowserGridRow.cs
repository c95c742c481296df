namespace BIMModule.ViewModels.BuildingBrowser
{
    /// <summary>
    /// One row in the browser <see cref="System.Windows.Controls.DataGrid"/> (tree depth + node).
    /// </summary>
    /// <remarks>
    /// Immutable pair stored on <see cref="BuildingBrowserFlatProjection.FlatRows"/>. Keep this type free of WPF dependencies.
    /// </remarks>
    public sealed class BuildingBrowserGridRow
    {
        /// <summary>Adapter wrapper for the domain node at this position in the preorder walk.</summary>
        public BuildingBrowserNode Node { get; }

        /// <summary>Zero-based depth from the root node (0 = top-level IfcBuilding).</summary>
        public int Depth { get; }

        /// <summary>
        /// Depth is stored as given. AppendVisible passes 0 for the root and the parent's depth
        /// plus one below it.
        /// </summary>
        public BuildingBrowserGridRow(BuildingBrowserNode node, int depth)
        {
            Node = node;
            Depth = depth;
        }
    }
}
