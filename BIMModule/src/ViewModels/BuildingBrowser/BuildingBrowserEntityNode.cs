/*
 * Represents one drawable IFC element in the building browser. It expands lazily into child entity
 * nodes for the slabs of a composite slab and for the element's openings. The expander and
 * placeholder appear only when such nested items exist, and that test is repeated on collapse.
 * Checkbox changes are applied to the nested slabs and openings directly, since their nodes may
 * not be materialised.
 */
using System.Linq;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;

namespace BIMModule.ViewModels.BuildingBrowser;

public sealed class BuildingBrowserEntityNode : BuildingBrowserNode
{
	private bool _nestedMaterialized;

	public BuildingBrowserEntityNode(Building building, BuildingBrowserNode parent, DrawableIfcNode drawable)
		: base(building, parent, drawable.Name, drawable.GetTypeStr(), drawable)
	{
		// This runs the IsChecked setter before the placeholder is added. For a hidden element it
		// writes visibility back and hides nested slabs and openings while Children is still
		// empty. A visible element matches the default true, so nothing runs.
		IsChecked = drawable.Visible;
		bool hasNestedChildren = (drawable is CompositeSlab { Children: var children } && children.Any()) || (drawable.Openings != null && drawable.Openings.Any());
		ExpandGlyphVisibility = (hasNestedChildren ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
		if (hasNestedChildren)
		{
			Children.Add(new BuildingBrowserExpandPlaceholderNode(Building, this));
		}
	}

	public override void EnsureChildrenLoaded()
	{
		if (_nestedMaterialized)
		{
			return;
		}
		DrawableIfcNode drawableIfcNode = DerivedFrom as DrawableIfcNode;
		// Without a DrawableIfcNode the method returns before removing the placeholder, and the
		// flag stays false.
		if (drawableIfcNode == null)
		{
			return;
		}
		BuildingBrowserPlaceholderSupport.RemoveExpandPlaceholders(Children);
		TreeVm?.BeginBrowserFlatBatchUpdate();
		try
		{
			if (drawableIfcNode is CompositeSlab { Children: var children } && children.Any())
			{
				foreach (Slab item in children)
				{
					BuildingBrowserEntityNode slabNode = new BuildingBrowserEntityNode(Building, this, item);
					slabNode.TreeVm = TreeVm;
					Children.Add(slabNode);
					RegisterInLookup(slabNode);
				}
			}
			if (drawableIfcNode.Openings != null && drawableIfcNode.Openings.Any())
			{
				foreach (Opening opening in drawableIfcNode.Openings)
				{
					BuildingBrowserEntityNode openingNode = new BuildingBrowserEntityNode(Building, this, opening);
					openingNode.TreeVm = TreeVm;
					Children.Add(openingNode);
					RegisterInLookup(openingNode);
				}
			}
		}
		finally
		{
			TreeVm?.EndBrowserFlatBatchUpdate();
		}
		// The flag is set only after both loops finish. When neither loop produced a node, the
		// expander glyph is hidden.
		_nestedMaterialized = true;
		if (!Children.Any())
		{
			ExpandGlyphVisibility = System.Windows.Visibility.Collapsed;
		}
	}

	protected override void OnCollapsed()
	{
		TreeVm?.ClearSubtreeForCollapse(this);
		_nestedMaterialized = false;
		DrawableIfcNode drawableIfcNode = DerivedFrom as DrawableIfcNode;
		if (drawableIfcNode != null)
		{
			bool hasNestedChildren = (drawableIfcNode is CompositeSlab { Children: var children } && children.Any()) || (drawableIfcNode.Openings != null && drawableIfcNode.Openings.Any());
			ExpandGlyphVisibility = (hasNestedChildren ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
			if (hasNestedChildren)
			{
				Children.Add(new BuildingBrowserExpandPlaceholderNode(Building, this));
			}
		}
	}

	protected override void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
	{
		// Only nested items are touched here, because the element's own visibility was already set
		// through DerivedFrom.Visible in IsChecked.
		DrawableIfcNode drawableIfcNode = DerivedFrom as DrawableIfcNode;
		if (drawableIfcNode != null)
		{
			DisplayManager.BeginBulkVisibilityUpdate();
			try
			{
				if (drawableIfcNode is CompositeSlab compositeSlab)
				{
					foreach (Slab child in compositeSlab.Children)
					{
						child.SetVisibleWithoutChangeNotification(value);
					}
				}
				if (drawableIfcNode.Openings != null)
				{
					foreach (Opening opening in drawableIfcNode.Openings)
					{
						opening.SetVisibleWithoutChangeNotification(value);
					}
				}
			}
			finally
			{
				DisplayManager.EndBulkVisibilityUpdate();
			}
		}
	}
}
