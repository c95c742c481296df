/*
 * Tree item that shows one IfcProperty's name and value, read from the seed at construction. The
 * expand button reads "+" only when the item is expandable.
 */
using System.Windows;
using BIMModule.Types;

namespace BIMModule.ViewModels.TreeItem
{
    // Items in the tree that show Elements and their properties
    public class PropertyTreeItem : TreeItem
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
        public int Id;

        public IfcProperty Seed;

        public PropertyTreeItem(IfcProperty seed, Visibility expandable, PropertyTreeItem parent) : 
                    base(parent, expandable, false, expandable == Visibility.Visible ? "+" : "")
        {
            Seed = seed;
            Name = seed.PropertyName;
            Value = seed.PropertyValue;
        }      
    }
}
