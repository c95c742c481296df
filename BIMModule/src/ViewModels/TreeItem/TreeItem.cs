/*
 * Node of an expandable property tree that a flat list shows with indentation. AddChild links
 * items together, and SetIndentsRecourse sets each Indent from the item's depth. getTreeFromItem
 * turns the expanded parts of the tree into one collection in display order. IsExpanded also
 * drives the toggle text shown for the item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BIMModule.Types;

namespace BIMModule.ViewModels.TreeItem
{
    // Used when displaying the item tree for .ifc properties
    public class TreeItem : INotifyPropertyChanged
    {
        public static int dbg_isExpandedSet = 0;
        public TreeItem? Parent { get; private set; }
        public List<TreeItem>? Children { get; protected set; }
        public event PropertyChangedEventHandler? PropertyChanged;

        // how far into the tree view this item should be to be properly placed
        public int Indent { get; private set; }
        public Visibility Expandable { get; protected set; }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {               
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                // The toggle text follows every assignment, including the one made in the
                // constructor.
                ToggleBtnText = _isExpanded ? "-" : "+";
            }
        }

        private string? _toggleBtnText;
        public string ToggleBtnText 
        { 
            get
            {
                return _toggleBtnText ?? "";
            }
            set
            {
                _toggleBtnText = value;
                OnPropertyChanged(nameof(ToggleBtnText));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // flattens item tree into an ObservableCollection for the UI tree view
        public ObservableCollection<TreeItem> getTreeFromItem(ObservableCollection<TreeItem>? returnValue)
        {
            // A null argument starts a new collection with this item first; otherwise the item is
            // appended. Children then append themselves into the same collection in preorder, and
            // a collapsed item contributes only itself.
            if (returnValue == null)
            {
                returnValue = new ObservableCollection<TreeItem> { this };
            }
            else
            {
                returnValue.Add(this);
            }

            if (IsExpanded && Children != null)
            {
                foreach (TreeItem child in Children)
                {
                    returnValue.Concat(child.getTreeFromItem(returnValue));
                }
            }

            return returnValue;
        }

        public TreeItem(TreeItem? parent, Visibility expandable, bool isExpanded, string toggleBtnText)
        {
            Parent = parent;
            Indent = 0;
            Expandable = expandable;
            // ToggleBtnText is set after IsExpanded, so the passed text replaces the one chosen by
            // the IsExpanded setter. For example, a non-expandable PropertyTreeItem passes an
            // empty string, so no "+" appears.
            IsExpanded = isExpanded;
            ToggleBtnText = toggleBtnText;
        }

        // adds child in tree of property items for tree view.
        public void AddChild(TreeItem child)
        {
            // Only sets the parent link; Indent keeps its old value until SetIndentsRecourse runs.
            child.Parent = this;

            if (Children == null) Children = new List<TreeItem> { child };
            else Children.Add(child);
        }

        // for updating indents when moving an item in the tree displayed in the treeview.
        public void SetIndentsRecourse()
        {
            UpdateIndent();

            if (Children == null || !Children.Any()) return;
            foreach (TreeItem child in Children)
            {
                child.SetIndentsRecourse();
            }
        }

        /// <summary>
        /// Counts the ancestors up to the root and uses ten units per level: a root gets 0 and a
        /// grandchild gets 20.
        /// </summary>
        private void UpdateIndent()
        {
            int indentCount = 0;
            TreeItem? parent = Parent;

            while (parent != null)
            {
                indentCount++;
                parent = parent.Parent;
            }

            Indent = indentCount * 10;
        }
    }
}
