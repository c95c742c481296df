/*
 * Shows a copy of a 2D node outline in its own window, scaled and shifted to fit the canvas once
 * it has loaded. Each polyline of the outline is drawn in red and listed in a tree view whose item
 * carries that polyline. Picking an item turns the previous pick back to red, paints the new one
 * yellow and prints its first two points.
 */
using BIMModule.Controls;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using Geometry;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BIMModule
{
    public partial class IfcNode2dDisplay : Window
    {
        private DrawableIfcNode2d Node;
        private List<Polyline> polylines;
        private Polyline currentlySelected;
        private Vector3 Translation;
        private double Scaling;

        public IfcNode2dDisplay(DrawableIfcNode2d node, CrossSectionWindow parent)
        {
            // ScaleBy and Translate in onLoad act on this cloned object, not on the node passed
            // in.
            Node = node.Clone();
            InitializeComponent();
            Title = $"Inspect {Node.Name}";
            currentlySelected = null;
            Scaling = 1;
            Translation = Vector3.NullVec;
            Owner = parent;
        }

        private void onLoad(object sender, RoutedEventArgs e)
        {
            // Layout is forced so that ActualWidth and ActualHeight hold measured sizes before the
            // scale is computed from them.
            DisplayCanvas.UpdateLayout();
            Geometry.Orientation orientation = Node.Bounds.GetOrientation();
            // A vertical outline is fitted to the canvas height, any other one to its width,
            // filling 90% of that dimension.
            if (orientation == Geometry.Orientation.Vertical)
            {
                Scaling = 0.9 * DisplayCanvas.ActualHeight / Node.Bounds.GetHeight();
            }
            else
            {
                Scaling = 0.9 * DisplayCanvas.ActualWidth / Node.Bounds.GetWidth();
            }
            Node.ScaleBy(Scaling);
            // Moves the scaled top-left corner to (5, 5) as a margin; a corner at (20, 30) gives a
            // translation of (-15, -25).
            Translation = (new Vector3(5, 5, 0)) - Node.Bounds.GetTopLeft().ToVector3();
            Node.Translate(Translation);
            DisplayNode();
        }

        private void DisplayNode()
        {
            // The node is already scaled and moved, so no further offset or scale is passed.
            polylines = Node.ToPolyline(Colors.Red, Vector3.NullVec, 1);
            foreach (Polyline polyline in polylines)
            {
                DisplayCanvas.AddPolyLine(polyline);
                TreeViewItem item = new TreeViewItem()
                {
                    Header = polyline.ToString(),
                    Tag = polyline,
                };
                treeViewSegments.Items.Add(item);
            }
        }

        private void onCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void onTreeViewSelect(object sender, RoutedEventArgs e)
        {
            if (treeViewSegments.SelectedItem == null) return;
            if (currentlySelected != null) currentlySelected.Stroke = new SolidColorBrush(Colors.Red);
            currentlySelected = (Polyline)((TreeViewItem)treeViewSegments.SelectedItem).Tag;
            currentlySelected.Stroke = new SolidColorBrush(Colors.Yellow);
            // Only Points[0] and Points[1] are read, so a longer polyline shows just its first two
            // vertices.
            txtSegmentInfo.Text = $"Segment: P1({currentlySelected.Points[0].X.ToString("#.###")}, {currentlySelected.Points[0].Y.ToString("#.###")}), P2({currentlySelected.Points[1].X.ToString("#.###")}, {currentlySelected.Points[1].Y.ToString("#.###")})";
        }
    }
}
