/*
 * Provides the shared view-model behaviour for every row of the building browser tree: identity,
 * the parent chain, an optional IFC domain object, lazy expansion and checkbox visibility. Setting
 * IsExpanded calls the subclass hooks EnsureChildrenLoaded or OnCollapsed. Setting IsChecked
 * writes the domain object's visibility, lets the subclass update domain items that have no nodes
 * yet, then passes the state on to the children. The tree view model reference is inherited from
 * the parent and is used for batched updates and node registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;

namespace BIMModule.ViewModels.BuildingBrowser;

public abstract class BuildingBrowserNode : INotifyPropertyChanged
{
	/// <summary>
	/// Above this many children, child checkboxes are updated only in the UI at idle priority,
	/// instead of through each child's IsChecked setter.
	/// </summary>
	private const int BulkChildCheckboxUiThreshold = 200;

	/// <summary>
	/// Shared by all nodes. Each constructor takes the current value and then increments it, so the
	/// first node gets id 0.
	/// </summary>
	private static int _nextNodeId;

	public int NodeId { get; }

	public Building Building { get; }

	public BuildingBrowserNode? Parent { get; private set; }

	public IfcNode? DerivedFrom { get; protected set; }

	public string Name { get; protected set; }

	public string Type { get; protected set; }

	public int Indent
	{
		get
		{
			int depth = 0;
			for (BuildingBrowserNode? parent = Parent; parent != null; parent = parent.Parent)
			{
				depth++;
			}
			// Ten units per ancestor: a root gives 0, a storey 10, a category 20 and an entity
			// under it 30.
			return depth * 10;
		}
	}

	private Visibility _expandGlyphVisibility = Visibility.Visible;

	public Visibility ExpandGlyphVisibility
	{
		get
		{
			return _expandGlyphVisibility;
		}
		protected set
		{
			if (_expandGlyphVisibility != value)
			{
				_expandGlyphVisibility = value;
				OnPropertyChanged("ExpandGlyphVisibility");
			}
		}
	}

	private bool _isExpanded;

	public bool IsExpanded
	{
		get
		{
			return _isExpanded;
		}
		set
		{
			if (_isExpanded != value)
			{
				_isExpanded = value;
				if (value)
				{
					EnsureChildrenLoaded();
				}
				else
				{
					OnCollapsed();
				}
				OnPropertyChanged("IsExpanded");
			}
		}
	}

	/// <summary>
	/// Updates the flag and notifies without calling EnsureChildrenLoaded or OnCollapsed.
	/// </summary>
	internal void SetIsExpandedSilently(bool value)
	{
		if (_isExpanded != value)
		{
			_isExpanded = value;
			OnPropertyChanged("IsExpanded");
		}
	}

	private bool _isChecked = true;

	public bool IsChecked
	{
		get
		{
			return _isChecked;
		}
		set
		{
			if (_isChecked == value)
			{
				return;
			}
			_isChecked = value;
			OnPropertyChanged("IsChecked");
			if (DerivedFrom != null)
			{
				DerivedFrom.Visible = value;
			}
			ApplyVisibilityToDomainWhenNotFullyMaterialized(value);
			if (Children.Count > BulkChildCheckboxUiThreshold)
			{
				// The copy lets the deferred action walk a fixed list even if Children changes
				// before the dispatcher reaches it. Without a running Application, the same walk
				// happens synchronously.
				List<BuildingBrowserNode> snapshot = Children.ToList();
				bool v = value;
				Dispatcher? dispatcher = Application.Current?.Dispatcher;
				if (dispatcher != null)
				{
					dispatcher.BeginInvoke(new Action(() =>
					{
						foreach (BuildingBrowserNode item in snapshot)
						{
							item.PropagateCheckStateForUiOnlyRecursive(v);
						}
					}), DispatcherPriority.ApplicationIdle, Array.Empty<object>());
				}
				else
				{
					foreach (BuildingBrowserNode item2 in snapshot)
					{
						item2.PropagateCheckStateForUiOnlyRecursive(v);
					}
				}
			}
			else
			{
				// Each child's own setter runs, so its domain object and its descendants are
				// updated recursively.
				foreach (BuildingBrowserNode child in Children)
				{
					child.IsChecked = value;
				}
			}
		}
	}

	/// <summary>
	/// Pulls visibility from the domain object into the checkbox without writing it back or
	/// touching the children.
	/// </summary>
	internal void SyncIsCheckedFromDomain()
	{
		if (DerivedFrom == null)
		{
			return;
		}
		bool visible = DerivedFrom.Visible;
		if (_isChecked != visible)
		{
			_isChecked = visible;
			OnPropertyChanged("IsChecked");
		}
	}

	internal void PropagateCheckStateForUiOnlyRecursive(bool value)
	{
		// Children are updated before this node. Only the flag and the notification change, never
		// the domain object.
		foreach (BuildingBrowserNode child in Children)
		{
			child.PropagateCheckStateForUiOnlyRecursive(value);
		}
		if (_isChecked != value)
		{
			_isChecked = value;
			OnPropertyChanged("IsChecked");
		}
	}

	protected virtual void ApplyVisibilityToDomainWhenNotFullyMaterialized(bool value)
	{
	}

	internal BuildingTreeViewModel? TreeVm { get; set; }

	public ObservableCollection<BuildingBrowserNode> Children { get; } = new ObservableCollection<BuildingBrowserNode>();

	protected BuildingBrowserNode(Building building, BuildingBrowserNode? parent, string name, string type, IfcNode? derivedFrom = null)
	{
		NodeId = _nextNodeId++;
		Building = building;
		Parent = parent;
		Name = name;
		Type = type;
		DerivedFrom = derivedFrom;
		TreeVm = parent?.TreeVm;
	}

	internal void SetParent(BuildingBrowserNode? parent)
	{
		Parent = parent;
		// A null parent, or a parent without a tree view model, keeps the current reference.
		TreeVm = parent?.TreeVm ?? TreeVm;
	}

	public virtual void EnsureChildrenLoaded()
	{
	}

	protected virtual void OnCollapsed()
	{
	}

	public List<IfcProperty> GetProperties()
	{
		if (DerivedFrom == null)
		{
			return new List<IfcProperty>();
		}
		return DerivedFrom.GetProperties();
	}

	/// <summary>
	/// Walks only the nodes currently in Children, so an unexpanded subtree adds nothing below
	/// itself.
	/// </summary>
	public List<IfcNode> GetAllNodes()
	{
		List<IfcNode> list = new List<IfcNode>();
		if (DerivedFrom != null)
		{
			list.Add(DerivedFrom);
		}
		foreach (BuildingBrowserNode child in Children)
		{
			list.AddRange(child.GetAllNodes());
		}
		return list;
	}

	public List<BuildingBrowserNode> GetSelfAndDescendants()
	{
		List<BuildingBrowserNode> list = new List<BuildingBrowserNode> { this };
		foreach (BuildingBrowserNode child in Children)
		{
			list.AddRange(child.GetSelfAndDescendants());
		}
		return list;
	}

	public void ExpandAncestors()
	{
		// Runs nearest ancestor first, and each expansion loads that ancestor's children through
		// IsExpanded.
		for (BuildingBrowserNode? parent = Parent; parent != null; parent = parent.Parent)
		{
			parent.IsExpanded = true;
		}
	}

	protected void RegisterInLookup(BuildingBrowserNode node)
	{
		TreeVm?.RegisterBrowserNode(node);
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
