using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Enumerable = System.Linq.Enumerable;

namespace BIMModule.ViewModels.TreeItem
{
    /// <summary>
    /// Tree node over a building model, at one of four levels: building root, storey, named element
    /// group, or single element with its openings or sub-slabs.
    /// </summary>
    public class BuildingTreeItem : TreeItem
    {
        /// <summary>
        /// Unique ID for this TreeItem
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// Shared by every instance and only advanced by AssignID, so ids depend on call order
        /// across all trees built in the process.
        /// </summary>
        public static int NextUniqueId = 0;
        private bool _isChecked;


        /// <summary>
        /// If the BuildingTreeItem is a BuildingStorey, sets the BuildingStorey visibility
        /// If on a child node, will set the BuildingStorey or Mesh visibility.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Returning early on an unchanged value keeps the recursive push to children from
                // repeating work or raising redundant change notifications.
                if (_isChecked == value)
                    return;
                _isChecked = value;

                OnPropertyChanged(nameof(IsChecked));
                // Group and root nodes have no DerivedFrom, so only storeys and elements change
                // the model's visibility directly.
                if (DerivedFrom != null)
                {
                    DerivedFrom.Visible = value;
                }

                // Setting each child through the property recurses, so unticking a storey hides
                // every element and opening below it.
                if (Children != null && Children.Count > 0)
                {
                    foreach (BuildingTreeItem node in Children)
                        node.IsChecked = value;
                }

            }
        }

        /// <summary>
        /// Building root to use for backtracking
        /// </summary>
        public Building BuildingRef { get; private set; }

        /// <summary>
        /// This is the name associated with a tree item.
        /// </summary>
        public string Name { get; }

        public string Type { get; }

        public IfcNode? DerivedFrom { get; }

        /// <summary>
        /// Builds the Tree Item that is basically the same as the ifcTree
        /// </summary>
        /// <param name="building"></param>
        public BuildingTreeItem(Building building) : base(null, Visibility.Visible, true, "+")
        {
            // The root node shows a fixed name and type rather than any name held by the building.
            this.Name = "IfcBuilding";
            this.Type = "Building";

            // The backing field is set directly so construction raises no change notification and
            // does not cascade to children.
            this._isChecked = true;
            DerivedFrom = null;
            // The root starts with "-" and an expanded base state, while every lower level starts
            // collapsed with "+".
            this.ToggleBtnText = "-";

            this.BuildingRef = building;

            Children = new List<TreeItem>();
            foreach (BuildingStorey buildingStorey in building.BuildingStoreys)
            {
                AddChild(new BuildingTreeItem(buildingStorey, BuildingRef));
            }
        }

        /// <summary>
        /// BuildingStorey Constructor, first level child
        /// </summary>
        public BuildingTreeItem(BuildingStorey buildingStorey, Building buildingRef) : base(buildingRef.RootTreeItem, Visibility.Visible, false, "+")
        {
            // Storeys display as "Name (LongName)", e.g. "EG (Ground floor)".
            this.Name = $"{buildingStorey.Name} ({buildingStorey.LongName})";
            this.Type = buildingStorey.GetTypeStr();

            _isChecked = true;
            DerivedFrom = buildingStorey;
            this.ToggleBtnText = "+";

            this.BuildingRef = buildingRef;

            Children = new List<TreeItem>();
            // A group node is only added when the storey has at least one element of that kind, so
            // empty groups never appear.
            if (Enumerable.Any(buildingStorey.Walls))
            {
                AddChild(new BuildingTreeItem("Walls", Enumerable.ToList<DrawableIfcNode>(buildingStorey.Walls), BuildingRef, this));
            }

            if (Enumerable.Any(buildingStorey.Beams))
            {
                AddChild(new BuildingTreeItem("Beams", Enumerable.ToList<DrawableIfcNode>(buildingStorey.Beams), BuildingRef, this));
            }

            if (Enumerable.Any(buildingStorey.Slabs))
            {
                AddChild(new BuildingTreeItem("Slabs", Enumerable.ToList<DrawableIfcNode>(buildingStorey.Slabs), BuildingRef, this));
            }

            if (Enumerable.Any(buildingStorey.BuildingElementProxies))
            {
                AddChild(new BuildingTreeItem("Building Element Proxies", Enumerable.ToList<DrawableIfcNode>(buildingStorey.BuildingElementProxies), BuildingRef, this));
            }

            if (Enumerable.Any(buildingStorey.Columns))
            {
                AddChild(new BuildingTreeItem("Columns", Enumerable.ToList<DrawableIfcNode>(buildingStorey.Columns), BuildingRef, this));
            }

            if (Enumerable.Any(buildingStorey.Reinforcement))
            {
                AddChild(new BuildingTreeItem("Reinforcement", Enumerable.ToList<DrawableIfcNode>(buildingStorey.Reinforcement), BuildingRef, this));
            }
        }

        /// <summary>
        /// Creates a BuildingTreeItem for any IfcProductModel list. Should be used for walls, beam, slabs, or building element proxies
        /// </summary>
        /// <param name="containerName">Name of the container. Should be at least the type of the producModel e.g. Walls, Beams, Slabs, BuildingElementProxies</param>
        /// <param name="Items">List of all items that should be in this container</param>
        public BuildingTreeItem(string containerName, List<DrawableIfcNode> Items, Building buildingRef, BuildingTreeItem parent) : base(parent, Visibility.Visible, false, "+")
        {
            // Group nodes carry an empty name; the group label is held in Type.
            this.Name = "";
            this.Type = containerName;
            _isChecked = true;
            DerivedFrom = null;
            this.ToggleBtnText = "+";

            this.BuildingRef = buildingRef;

            Children = new List<TreeItem>();
            foreach (DrawableIfcNode item in Items)
            {
                AddChild(new BuildingTreeItem(item, BuildingRef, this));
            }
        }

        /// <summary>
        /// Recursive function call gets and returns the expanded tree of BuildingTreeItems under this item.
        /// </summary>
        public ObservableCollection<BuildingTreeItem> getTreeFromItem(ObservableCollection<BuildingTreeItem>? returnValue)
        {
            if (returnValue == null)
            {
                returnValue = new ObservableCollection<BuildingTreeItem> { this };
            }
            else
                returnValue.Add(this);

            // Only expanded nodes contribute children, giving the rows currently visible in the
            // tree. The shared collection is filled by the recursive Add calls, not by Concat.
            if (IsExpanded && Children != null)
            {
                foreach (BuildingTreeItem item in Children)
                    returnValue.Concat(item.getTreeFromItem(returnValue));
            }

            return returnValue;
        }

        /// <summary>
        /// For Mesh BuildingTreeItems, these are the nodes at the root level.
        /// They have children being actual Mesh nodes of IfcProductModel type
        /// </summary>
        /// <param name="node"></param>
        /// <param name="buildingRef"></param>
        /// <param name="parent"></param>
        public BuildingTreeItem(IfcNode node, Building buildingRef, BuildingTreeItem parent) : base(parent, Visibility.Collapsed, false, "+")
        {
            // Elements start non-expandable and become expandable only if sub-slabs or openings
            // are found below.
            Expandable = Visibility.Collapsed;

            BuildingRef = buildingRef;

            // A storey passed here takes its tick state from its visibility but keeps no
            // DerivedFrom.
            if (node is BuildingStorey) _isChecked = ((BuildingStorey)node).Visible;

            else if (node is DrawableIfcNode temp)
            {
                DerivedFrom = node;
                _isChecked = temp.Visible;
                if (node is CompositeSlab slab)
                {
                    // handle the child slabs of the composite slab
                    Children = new List<TreeItem>();
                    foreach (Slab sl in slab.Children)
                    {
                        AddChild(new BuildingTreeItem(sl, BuildingRef, this));
                    }
                    Expandable = Visibility.Visible;
                }

                // A composite slab with openings keeps its sub-slabs and lists the openings after
                // them.
                if (temp.Openings != null && Enumerable.Any(temp.Openings))
                {
                    // handle the openings
                    Children ??= new List<TreeItem>();
                    foreach (Opening item in temp.Openings)
                    {
                        AddChild(new BuildingTreeItem(item, BuildingRef, this));
                    }
                    Expandable = Visibility.Visible;
                }
            }
            else DerivedFrom = null;

            Name = node.Name;
            Type = node.GetTypeStr();
            ToggleBtnText = "+";
        }

        public void dbgRecursePrint()
        {
            Trace.WriteLine($"{Name}; {Type}");

            if (Children != null && Enumerable.Any(Children))
            {
                foreach (BuildingTreeItem kid in Children)
                {
                    kid.dbgRecursePrint();
                }
            }
        }



        /// <summary>
        /// Expands all parents upwards so that this item becomes visible in the tree.
        /// </summary>
        public void ExpandTo()
        {
            // The loop starts at the parent and stops at the root; the item itself is not
            // expanded.
            if (this.Parent is null)
                return;

            for (TreeItem? parent = this.Parent; parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }
        }

        /// <summary>
        /// Get right side properties pane with this function.
        /// </summary>
        public List<IfcProperty> GetProperties()
        {
            var values = new List<IfcProperty>();

            // Group and root nodes have no properties, so they yield an empty list.
            if (DerivedFrom != null)
            {
                values = DerivedFrom.GetProperties();
            }

            return values;
        }

        /// <summary>
        /// Selects this node's element and recurses, skipping unticked children so hidden elements
        /// are not highlighted.
        /// </summary>
        internal void Highlight()
        {
            if (DerivedFrom != null)
                DerivedFrom.HandleSelected();

            if (Children != null && Enumerable.Any(Children))
            {
                foreach (BuildingTreeItem kid in Children)
                {
                    if (kid.IsChecked)
                        kid.Highlight();
                }
            }
        }

        /// <summary>
        /// Pre-order list of this node and all descendants, whether or not they are expanded.
        /// </summary>
        public List<BuildingTreeItem> GetChildren()
        {
            List<BuildingTreeItem> value = new List<BuildingTreeItem>() { this };

            if (Children != null)
            {
                foreach (var item in Children)
                {
                    // The cast assumes every child is a BuildingTreeItem; any other TreeItem would
                    // throw here.
                    value.AddRange(((BuildingTreeItem)item).GetChildren());
                }
            }
            return value;
        }

        /// <summary>
        /// Set membership uses Equals, which compares only Id and Type, so items sharing both
        /// collapse to one entry.
        /// </summary>
        internal HashSet<BuildingTreeItem> GetFlatHierarchy()
        {
            HashSet<BuildingTreeItem> value = new HashSet<BuildingTreeItem>();

            foreach (var item in GetChildren())
            {
                value.Add(item);
            }

            return value;
        }


        /// <summary>
        /// Collects DerivedFrom of this node and every descendant; group and root nodes add nothing
        /// themselves.
        /// </summary>
        internal List<IfcNode> GetAllNodes()
        {
            List<IfcNode> value;

            if (DerivedFrom != null)
                value = new List<IfcNode>() { DerivedFrom };
            else
                value = new List<IfcNode>();


            if (Children != null && Enumerable.Any(Children))
            {
                foreach (BuildingTreeItem kid in Children)
                {
                    value.AddRange(kid.GetAllNodes());
                }
            }

            return value;
        }


        /// <summary>
        /// Assigns the value of the builders NextUniqueId to the self and then increments that static Id
        /// When doing this, make sure no ids are skipped.
        /// </summary>
        public void AssignID()
        {
            // Ids stay 0 until this is called, so before assignment every item of the same Type
            // counts as equal.
            this.Id = BuildingTreeItem.NextUniqueId;
            BuildingTreeItem.NextUniqueId++;
        }

        //　二つのオブジェクトが等しいかどうかを調べます（コレクションを除く）
        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;

            BuildingTreeItem? bobj = obj as BuildingTreeItem;
            if (bobj != null)
            {
                if (Id == bobj.Id && Type == bobj.Type)
                    return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The same fields as Equals, so equal items hash alike.
            return (Id.ToString() + Type).GetHashCode();
        }


        public override string ToString()
        {
            return this.DerivedFrom == null ? $"{Type}::{Id}" : $"{this.DerivedFrom.Name}::{Id}";
        }

    }
}
