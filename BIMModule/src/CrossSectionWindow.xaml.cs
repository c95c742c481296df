/*
 * Shows a 2D cross-section of a building cut by a plane and lets the user inspect its nodes. On
 * load, it builds a CrossSection sized to the canvas, draws it, and fills the tree view. Drawing
 * always starts from a cleared canvas and goes through DrawNode, with colour by element type and
 * visibility set by the menu check boxes. Selecting a tree item redraws everything and overdraws
 * that node in yellow. Context-menu actions can jump to the node in the parent MainWindow, copy
 * its name, inspect it, or remove it from the "WRONG_NODES" group. Export writes walls, slabs,
 * columns and openings to separate DXF layers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BIMModule.Controls;
using BIMModule.Models.IfcProductModels;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using Microsoft.Win32;
using netDxf.Tables;
using Point = System.Windows.Point;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace BIMModule
{
    /// <summary>
    /// Interaktionslogik für CrossSectionWindow.xaml
    /// </summary>
    public partial class CrossSectionWindow : Window
    {
        /// <summary>
        /// Columns are drawn with this same colour as walls.
        /// </summary>
        private readonly Color _wallColor = Colors.Red;
        private readonly Color _slabColor = Colors.Beige;
        private readonly Color _openingColor = Colors.Cyan;
        private readonly Color _slabOpeningColor = Colors.Blue;
        /// <summary>
        /// Drawn last over a node's normal polylines to mark the tree selection.
        /// </summary>
        private readonly Color _highlightedNodeColor = Colors.Yellow;

        private List<DrawableIfcNode2d> node2dRepresentations =
            new List<DrawableIfcNode2d>();

        private List<DrawableIfcNode2d> crossSectionLayer = new List<DrawableIfcNode2d>();

        private List<DrawableIfcNode2d> openingLayer = new List<DrawableIfcNode2d>();
        /// <summary>
        /// Gives both the window title and the plane the CrossSection is computed for.
        /// </summary>
        private CuttingPlane cutPlane;

        private Building BuildingReceived;
        /// <summary>
        /// Created in onLoad. Every drawing, tree and export method reads it, so these must not run
        /// before the window has loaded.
        /// </summary>
        private CrossSection crossSection;

        private MainWindow MainWindowParent;

        public CrossSectionWindow(Building building, CuttingPlane cutPlane, MainWindow mainWindowParent)
        {
            this.cutPlane = cutPlane;
            InitializeComponent();
            BuildingReceived = building;
            // The title text comes from the plane's name, so cutPlane must not be null here.
            Title = "Cross Section of the model by " + cutPlane.Name;
            MainWindowParent = mainWindowParent;
        }

        private void onLoad(object sender, RoutedEventArgs e)
        {
            // Forces a layout pass so ActualWidth and ActualHeight hold the real canvas size. The
            // CrossSection uses that size to fit the drawing to the canvas.
            CrossSectionCanvas.UpdateLayout();
            crossSection = new CrossSection(BuildingReceived, cutPlane, CrossSectionCanvas.ActualWidth,
                CrossSectionCanvas.ActualHeight);
            DisplayCrossSection();
            FillTreeView();
        }

        private void FillTreeView()
        {
            // Each node supplies its own top-level tree item, including any children.
            foreach (var node2d in crossSection.Nodes)
            {
                TreeViewNodes.Items.Add(node2d.ToTreeView());
            }
        }

        private void onTreeViewKeyUp(object sender, KeyEventArgs e)
        {
            // Space deletes the selected node, the same as the context-menu Delete command.
            if (e.Key == Key.Space)
            {
                // No selection, or a selected item whose tag is not a DrawableIfcNode2d, is skipped.
                DrawableIfcNode2d deleted = (TreeViewNodes.SelectedItem as TreeViewItem)?.Tag as DrawableIfcNode2d;
                if (deleted != null)
                    DeleteItem(deleted);
            }
        }

        private void onShow3dView(object sender, RoutedEventArgs e)
        {
            DrawableIfcNode2d node2d = ((TreeViewNodes.SelectedItem as TreeViewItem)?.Tag as DrawableIfcNode2d);
            if (node2d != null)
            {
                // Shows the node's owning element in the main window. It expands the data grid to
                // that element, selects it, and moves focus there.
                MainWindowParent.ExpandDataGridTo(node2d.Parent);
                MainWindowParent.SelectSingleObjectByIfcNode(node2d.Parent);
                MainWindowParent.Focus();
            }
        }

        private void onCpyName(object sender, RoutedEventArgs e)
        {
            // Copies the visible header text, not the node object.
            if (TreeViewNodes.SelectedItem is TreeViewItem item)
                Clipboard.SetText(item.Header.ToString());
        }

        private void onNode2dDeleted(object sender, RoutedEventArgs e)
        {
            DrawableIfcNode2d deleted = (TreeViewNodes.SelectedItem as TreeViewItem)?.Tag as DrawableIfcNode2d;
            if (deleted != null)
                DeleteItem(deleted);
        }

        private void onInspect(object sender, RoutedEventArgs e)
        {
            DrawableIfcNode2d node = (TreeViewNodes.SelectedItem as TreeViewItem)?.Tag as DrawableIfcNode2d;
            if (node != null)
                new IfcNode2dDisplay(node, this).Show();
        }

        /// <summary>
        /// Looks for the top-level tree item whose tag is the string "WRONG_NODES"; if several
        /// match, the last one wins. It removes the current tree selection from that group, so only
        /// the tree changes and the drawing is untouched.
        /// </summary>
        private void DeleteItem(DrawableIfcNode2d deleted)
        {
            TreeViewItem wrongNodes = null;
            foreach (TreeViewItem item in TreeViewNodes.Items)
            {
                if (item != null)
                    if (item.Tag != null)
                        if (item.Tag.GetType() == typeof(string))
                            if (item.Tag == "WRONG_NODES")
                            {
                                wrongNodes = item;
                            }
            }

            if (wrongNodes != null)
                if (wrongNodes.Items.Count > 0)
                {
                    wrongNodes.Items.Remove(TreeViewNodes.SelectedItem);
                    // Keeps a selection after the removal. The last remaining child is selected,
                    // or the group item itself once the group is empty.
                    if (wrongNodes.Items.Count > 0)
                        ((TreeViewItem) wrongNodes.Items.GetItemAt(wrongNodes.Items.Count - 1)).IsSelected = true;
                    else
                        wrongNodes.IsSelected = true;
                }
        }

        private void onTreeViewRightClick(object sender, RoutedEventArgs e)
        {
            // A right click can start on the header text or another inner element, so the search
            // walks up to the owning TreeViewItem.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                // Delete is offered for the items DeleteItem acts on: those in the "WRONG_NODES" group.
                ContextMenuItemDelete.IsEnabled = (treeViewItem.Parent as TreeViewItem)?.Tag as string == "WRONG_NODES";
                // Focusing the item makes it the tree's selected item, so the menu handlers, which
                // all read SelectedItem, act on the item that was right-clicked.
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Stops at the first TreeViewItem ancestor. It returns null when the click was outside
            // any item.
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        private void onTreeViewSelect(object sender, RoutedEventArgs e)
        {
            if (TreeViewNodes.SelectedItem == null)
                return;

            object tag = ((TreeViewItem) TreeViewNodes.SelectedItem).Tag;
            DrawableIfcNode2d node2DSelected = null;
            // This is an exact type check, so tags of a derived type and string tags such as the
            // group marker are not highlighted.
            if (tag.GetType() == typeof(DrawableIfcNode2d))
            {
                node2DSelected = (DrawableIfcNode2d) ((TreeViewItem) TreeViewNodes.SelectedItem).Tag;
                System.Diagnostics.Trace.WriteLine(node2DSelected.Bounds.ToString());
                DisplayStatusMsg(node2DSelected.Bounds.ToString());
                HighlightNode(node2DSelected);
                foreach (var wall2d in node2dRepresentations)
                {
                    if (wall2d.Openings != null)
                    {
                        foreach (var opening in wall2d.Openings)
                        {
                            if (opening.Equals(node2DSelected))
                                HighlightNode(opening);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each highlight rebuilds the whole drawing first, so only the latest selection stays
        /// yellow. The node's normal polylines are removed before it is redrawn in yellow, so the
        /// highlight is not hidden under them.
        /// </summary>
        private void HighlightNode(DrawableIfcNode2d node)
        {
            CrossSectionCanvas.ClearContent();
            DisplayCrossSection();
            RemoveNodeDrawing(node);
            DrawNode(node, _highlightedNodeColor);
        }

        private void RemoveNodeDrawing(DrawableIfcNode2d node)
        {
            List<UIElement> uiElementsToDelete = new List<UIElement>();
            // Polylines are matched to the node through their Tag. They are collected first and
            // removed afterwards, because removing from Children while enumerating it would
            // invalidate the enumeration.
            foreach (UIElement element in CrossSectionCanvas.Content.Children)
            {
                if (element is Polyline)
                    if (((Polyline) element).Tag.Equals(node))
                    {
                        uiElementsToDelete.Add(element);
                    }
            }

            foreach (UIElement element in uiElementsToDelete)
            {
                CrossSectionCanvas.RemoveUIElement(element);
            }
        }

        private void DisplayCrossSection()
        {
            CrossSectionCanvas.ClearContent();

            // A node is drawn only if its owning element is a Wall, Column or Slab and the
            // matching menu item is checked. Openings are drawn straight after their host, so they
            // appear on top of it.
            foreach (var node2d in crossSection.Nodes)
            {
                if (mnuShowWalls.IsChecked == true)
                    if (node2d.Parent is Wall)
                    {
                        DrawNode(node2d, _wallColor);
                        DrawOpenings(node2d);
                    }

                if (mnuShowColumns.IsChecked == true)
                    if (node2d.Parent is Column)
                    {
                        DrawNode(node2d, _wallColor);
                    }

                if (mnuShowSlabs.IsChecked == true)
                    if (node2d.Parent is Slab)
                    {
                        DrawNode(node2d, _slabColor);
                        DrawOpenings(node2d);
                    }
            }
        }

        private void DrawOpenings(DrawableIfcNode2d nodeWithOpenings)
        {
            // Openings are cyan in walls and blue in any other host, which here means slabs.
            Color color = nodeWithOpenings.Parent is Wall ? _openingColor : _slabOpeningColor;

            if (nodeWithOpenings.Openings != null)
                if (mnuShowOpenings.IsChecked == true)
                    foreach (DrawableIfcNode2d node2d in nodeWithOpenings.Openings)
                    {
                        // Openings with no segments are skipped; DrawNode would also return early
                        // for them.
                        if (node2d.NodeSegments != null)
                        {
                            DrawNode(node2d, color);
                        }
                    }
        }


        private void DrawNode(DrawableIfcNode2d node, Color c)
        {
            if (node == null)
                return;
            if (node.NodeSegments == null)
                return;

            // The section's translation and scaling map model coordinates onto the canvas area
            // measured in onLoad.
            List<Polyline> polyLines = node.ToPolyline(c, crossSection.Translation, crossSection.Scaling);
            foreach (Polyline polyline in polyLines)
            {
                CrossSectionCanvas.AddPolyLine(polyline);
            }
        }


        private void onExport_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Drawing Exchange (*.dxf)|*.dxf";

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                netDxf.DxfDocument doc = new netDxf.DxfDocument();
                // Each category goes on its own named layer in the DXF file.
                Layer wallLayer = new Layer("Walls");
                Layer slabLayer = new Layer("Slabs");
                Layer columnLayer = new Layer("Columns");
                Layer openingLayer = new Layer("Openings");
                // Export reads the CrossSection's own lists, so it ignores the visibility check
                // boxes and any removals made in the tree.
                foreach (var wall2d in crossSection.Walls)
                    doc.Entities.Add(wall2d.ToDxf(wallLayer));
                foreach (var slab2d in crossSection.Slabs)
                    doc.Entities.Add(slab2d.ToDxf(slabLayer));
                foreach (var col2d in crossSection.Columns)
                    doc.Entities.Add(col2d.ToDxf(columnLayer));
                foreach (var open2d in crossSection.Openings)
                    doc.Entities.Add(open2d.ToDxf(openingLayer));

                doc.Save(dialog.FileName);
            }
        }

        private void onClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        public void DisplayStatusMsg(string msg)
        {
            txtStatusMsg.Text = msg;
        }

        private void onLayerCheck(object sender, RoutedEventArgs e)
        {
            // Any check-box change redraws from scratch, which also clears the current yellow
            // highlight.
            DisplayCrossSection();
        }
    }
}
