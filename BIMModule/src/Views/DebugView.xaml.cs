/*
 * Read-only window listing a drawable IFC node's GUID, openings flag, color, shape count and
 * bounding box as name/value text pairs, with the node's name and GUID in the title.
 */
using System.Collections.Generic;
using System.Windows;
using BIMModule.Models.IfcProductModels;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for DebugView.xaml
    /// </summary>
    public partial class DebugView : Window
    {
        public DebugView(DrawableIfcNode node)
        {
            InitializeComponent();
            PopulateNodeProperties(node);
        }

        private void PopulateNodeProperties(DrawableIfcNode node)
        {
            // Every value is turned to text once with ToString, so it shows whatever format that
            // type produces.
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("GUID", node.Guid),
                new KeyValuePair<string, string>("Openings Included", node.OpeningsIncluded.ToString()),
                new KeyValuePair<string, string>("Default Color", node.ObjectColor.ToString()),
                new KeyValuePair<string, string>("Shapes Count", node.Shapes.Count.ToString()),
                new KeyValuePair<string, string>("Bounds Xmin", node.Bounds.Xmin.ToString()),
                new KeyValuePair<string, string>("Bounds Xmax", node.Bounds.Xmax.ToString()),
                new KeyValuePair<string, string>("Bounds Ymin", node.Bounds.Ymin.ToString()),
                new KeyValuePair<string, string>("Bounds Ymax", node.Bounds.Ymax.ToString()),
                new KeyValuePair<string, string>("Bounds Zmin", node.Bounds.Zmin.ToString()),
                new KeyValuePair<string, string>("Bounds Zmax", node.Bounds.Zmax.ToString()),
                new KeyValuePair<string, string>("Width (X)", node.Bounds.GetWidth().ToString()),
                new KeyValuePair<string, string>("Height (Y)", node.Bounds.GetHeight().ToString()),
                new KeyValuePair<string, string>("Height (Z)", node.Bounds.GetSizeZ().ToString()),
                new KeyValuePair<string, string>("Center", node.Bounds.GetCenter().ToString()),
            };

            // A plain List is not observable, so later changes to the node do not reach this
            // window.
            NodePropertiesList.ItemsSource = items;
            // Title reads "DebugView - " followed by the node's name and its GUID in parentheses.
            Title = "DebugView - " + node.Name + " (" + node.Guid + ")";
        }
    }
}
