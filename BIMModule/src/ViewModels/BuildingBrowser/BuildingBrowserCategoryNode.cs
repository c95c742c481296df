/*
 * Lists one storey category's drawable items in the building browser and creates an entity node
 * per item only when the category is expanded. Until then a placeholder child keeps the expander
 * visible. Collapsing clears the flag and restores the placeholder. Checkbox changes reach the
 * items directly, since their nodes may not exist yet.
 */
using System.Collections.Generic;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;

namespace BIMModule.ViewModels.BuildingBrowser;

public sealed class BuildingBrowserCategoryNode : BuildingBrowserNode
{
	private readonly IReadOnlyList<DrawableIfcNode> _items;

	private bool _entitiesMaterialized;

	public BuildingBrowserCategoryNode(Building building, BuildingBrowserStoreyNode parent, string categoryTitle, IReadOnlyList<DrawableIfcNode> items)
		: base(building, parent, "", categoryTitle)
	{
		_items = items;
		ExpandGlyphVisibility = ((items.Count > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
		if (_items.Count > 0)
		{
			Children.Add(new BuildingBrowserExpandPlaceholderNode(building, this));
		}
	}

	public override void EnsureChildrenLoaded()
	{
		if (_entitiesMaterialized)
		{
			return;
		}
		// The flag is set before building, so a repeated expand returns at once. The batch end
		// sits in finally, so an exception cannot leave the batch update open.
		_entitiesMaterialized = true;
		BuildingBrowserPlaceholderSupport.RemoveExpandPlaceholders(Children);
		TreeVm?.BeginBrowserFlatBatchUpdate();
		try
		{
			foreach (DrawableIfcNode item in _items)
			{
				BuildingBrowserEntityNode entityNode = new BuildingBrowserEntityNode(Building, this, item);
				entityNode.TreeVm = TreeVm;
				Children.Add(entityNode);
				RegisterInLookup(entityNode);
			}
		}
		finally
		{
			TreeVm?.EndBrowserFlatBatchUpdate();
		}
	}

	protected override void OnCollapsed()
	{
		TreeVm?.ClearSubtreeForCollapse(this);
		_entitiesMaterialized = false;
		if (_items.Count > 0)
		{
			Children.Add(new BuildingBrowserExpandPlaceholderNode(Building, this));
		}
	}

	/// <summary>
	/// Hides or shows every item in the category inside one bulk update, whether or not entity
	/// nodes have been created.
	/// </summary>
	protected override void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
	{
		DisplayManager.BeginBulkVisibilityUpdate();
		try
		{
			foreach (DrawableIfcNode item in _items)
			{
				item.SetVisibleWithoutChangeNotification(value);
			}
		}
		finally
		{
			DisplayManager.EndBulkVisibilityUpdate();
		}
	}
}
