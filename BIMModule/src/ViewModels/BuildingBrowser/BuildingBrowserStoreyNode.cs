/*
 * Represents one building storey in the browser and expands lazily into category nodes for its
 * walls, beams, slabs, proxies, columns and reinforcement. Collapsing clears the flag and, if any
 * category has items, adds a placeholder for the next expand. Checkbox changes hide or show every
 * drawable with a representation on the storey in one bulk update.
 */
using System.Collections.Generic;
using System.Linq;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;

namespace BIMModule.ViewModels.BuildingBrowser;

public sealed class BuildingBrowserStoreyNode : BuildingBrowserNode
{
	private readonly BuildingStorey _storey;

	private bool _categoriesMaterialized;

	public BuildingBrowserStoreyNode(Building building, BuildingBrowserRootNode parent, BuildingStorey storey)
		: base(building, parent, storey.Name + " (" + storey.LongName + ")", storey.GetTypeStr(), storey)
	{
		_storey = storey;
		// For a hidden storey, the IsChecked setter runs here and hides each of its represented
		// nodes during construction.
		IsChecked = storey.Visible;
		// Unlike the category and entity nodes, no placeholder is added here. Only the glyph is
		// set, from the same six collections that EnsureChildrenLoaded reads.
		ExpandGlyphVisibility = (HasAnyCategory() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
	}

	private bool HasAnyCategory()
	{
		return _storey.Walls.Any() || _storey.Beams.Any() || _storey.Slabs.Any() || _storey.BuildingElementProxies.Any() || _storey.Columns.Any() || _storey.Reinforcement.Any();
	}

	public override void EnsureChildrenLoaded()
	{
		if (_categoriesMaterialized)
		{
			return;
		}
		_categoriesMaterialized = true;
		BuildingBrowserPlaceholderSupport.RemoveExpandPlaceholders(Children);
		TreeVm?.BeginBrowserFlatBatchUpdate();
		try
		{
			TryAddCategory("Walls", _storey.Walls.Select((Wall x) => (DrawableIfcNode)x).ToList());
			TryAddCategory("Beams", _storey.Beams.Select((Beam x) => (DrawableIfcNode)x).ToList());
			TryAddCategory("Slabs", _storey.Slabs.Select((Slab x) => (DrawableIfcNode)x).ToList());
			TryAddCategory("Building Element Proxies", _storey.BuildingElementProxies.Select((BuildingElementProxy x) => (DrawableIfcNode)x).ToList());
			TryAddCategory("Columns", _storey.Columns.Select((Column x) => (DrawableIfcNode)x).ToList());
			TryAddCategory("Reinforcement", _storey.Reinforcement.Select((ReBar x) => (DrawableIfcNode)x).ToList());
		}
		finally
		{
			TreeVm?.EndBrowserFlatBatchUpdate();
		}
	}

	protected override void OnCollapsed()
	{
		TreeVm?.ClearSubtreeForCollapse(this);
		_categoriesMaterialized = false;
		if (HasAnyCategory())
		{
			Children.Add(new BuildingBrowserExpandPlaceholderNode(Building, this));
		}
	}

	protected override void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
	{
		DisplayManager.BeginBulkVisibilityUpdate();
		try
		{
			foreach (DrawableIfcNode nodeWithRepresentation in _storey.GetAllNodesWithRepresentation())
			{
				nodeWithRepresentation.SetVisibleWithoutChangeNotification(value);
			}
		}
		finally
		{
			DisplayManager.EndBulkVisibilityUpdate();
		}
	}

	/// <summary>
	/// Empty lists produce no node, so only categories with items appear, in the fixed order of the
	/// calls above.
	/// </summary>
	private void TryAddCategory(string title, List<DrawableIfcNode> list)
	{
		if (list.Any())
		{
			BuildingBrowserCategoryNode buildingBrowserCategoryNode = new BuildingBrowserCategoryNode(Building, this, title, list);
			buildingBrowserCategoryNode.TreeVm = TreeVm;
			Children.Add(buildingBrowserCategoryNode);
		}
	}
}
