/*
 * Shows the cutting planes held by the view model from ViewModelLocator and lets the user select,
 * rename, move, delete and cross-section them, or open a window to add one by hand. SelectItem
 * sets the current plane in _selectedCutPlaneIndex and _selectedCuttingPlane, and most handlers
 * act on those two fields, so they depend on a selection having been made. Effects on the scene go
 * through MainWindow calls (highlight, delete, cross section, closed notice) and DisplayManager.
 * Both close buttons only hide the window, turn cut-plane display off and redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using BIMModule.Types;
using BIMModule.Helpers;
using Geometry;
using BIMModule.ViewModels;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for CuttingPlanesWindow.xaml
    /// </summary>
    public partial class CuttingPlanesWindow : Window
    {
        /// <summary>
        /// -1 means no plane is selected; SelectItem sets this, and Delete_Click puts it back to -1
        /// when the list becomes empty.
        /// </summary>
        private int _selectedCutPlaneIndex = -1;
        /// <summary>
        /// The current plane; SelectItem resets its color to the default before selecting another.
        /// </summary>
        private CuttingPlane _selectedCuttingPlane = null;

        private MainWindow _mainWindow;

        ManualCuttingPlaneVIew _manualCuttingPlaneView;

        /// <summary>
        /// Screen position from the creator, applied to Top and Left when the window loads.
        /// </summary>
        private Point _position;

        public CuttingPlanesWindowViewModel CuttingPlanesViewModel { get; set; }

        public CuttingPlanesWindow(MainWindow parent, Point position)
        {
            InitializeComponent();
            _mainWindow = parent;
            _position = position;

            // The handlers below reach the plane list both through this property and through
            // ViewModelLocator directly.
            CuttingPlanesViewModel = ViewModelLocator.CuttingPlanesViewModel;

            DataContext = CuttingPlanesViewModel;
        }

        // Close window
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps this instance and its selection, so it can be shown again later.
            Hide();
            _mainWindow.HandleCuttingPlaneWindowClosed();

            DisplayManager.CutPlanesVisible = false;
            DisplayManager.RefreshDisplay();
        }

        public void onLoad(object sender, RoutedEventArgs e)
        {
            Top = _position.Y;
            Left = _position.X;

            // With no planes the property panel stays collapsed and nothing is selected; otherwise
            // the first plane is selected.
            if (lstCutPlanes.Items.Count == 0)
            {
                stackPnlProps.Visibility = Visibility.Collapsed;
                return;
            }

            SelectItem(0);

        }

        /// <summary>
        /// An index past the end is ignored, e.g. index 3 with 3 planes returns because 3 &lt; 4;
        /// otherwise the old plane's color is reset, the list and the main-window highlight follow,
        /// and the name, level and color fields are filled.
        /// </summary>
        private void SelectItem(int index)
        {
            if (ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Count < index + 1)
                return;

            if (_selectedCuttingPlane != null)
                _selectedCuttingPlane.Color = CuttingPlane.CuttingPlaneDefaultColor;

            _selectedCutPlaneIndex = index;
            stackPnlProps.Visibility = Visibility.Visible;

            lstCutPlanes.SelectedIndex = index;
            _selectedCuttingPlane = ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes[index];
            _mainWindow.HighlightSelectedCutPlane(index);

            txtSelectedPlane.Text = _selectedCuttingPlane.Name;
            // D rounded to two decimals with a unit, e.g. 2.3456 becomes "2.35 m".
            txtCuttingPlaneLvl.Text = Math.Round(_selectedCuttingPlane.Face.Plane.D, 2) + " m";
            txtColor.Text = _selectedCuttingPlane.Color.ToString();
        }

        private void ShowCrossSection_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.ShowCrossSection(ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes[_selectedCutPlaneIndex]);

        }

        private void btnEditOffset_Click(object sender, RoutedEventArgs e)
        {
            // The level box stays disabled except while editing; its LostFocus handler disables it
            // again.
            if (!txtCuttingPlaneLvl.IsEnabled)
                txtCuttingPlaneLvl.IsEnabled = true;

        }

        private void txtCuttingPlaneLvl_LostFocus(object sender, RoutedEventArgs e)
        {
            txtCuttingPlaneLvl.IsEnabled = false;

            // Puts back the unit, e.g. "2.5" becomes "2.5 m".
            if (!txtCuttingPlaneLvl.Text.EndsWith('m'))
                txtCuttingPlaneLvl.Text += " m";
        }

        /// <summary>
        /// Moves the plane by the difference between the typed level and its current D, e.g. typing
        /// 3 with D at 2.5 moves it 0.5 along the normal; text that does not parse, including text
        /// still ending in " m", leaves the plane where it is.
        /// </summary>
        private void txtCuttingPlaneLvl_Edit(object sender, RoutedEventArgs e)
        {
            double cutPlaneLVL = 0;
            try
            {
                cutPlaneLVL = double.Parse(txtCuttingPlaneLvl.Text);
            }
            catch (Exception)
            {
                return;
            }

            double deltaD = cutPlaneLVL - _selectedCuttingPlane.Face.Plane.D;

            _selectedCuttingPlane.MoveAlongNormal(deltaD);
        }

        private void btnMoveCuttingPlane_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Hover over this button, and scroll to move the cutting plane!\nHold SHIFT for fine movement!");
        }


        private void btnMoveCuttingPlane_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the wheel direction counts: any positive delta moves one step forward, any
            // negative delta one step back.
            int sign;

            if (e.Delta > 0)
                sign = 1;
            else if (e.Delta < 0)
                sign = -1;
            else sign = 0;


            // 0.1 per wheel event, or 0.001 while left Shift is held.
            double step = 0.1;

            if (Keyboard.IsKeyDown(Key.LeftShift))
                step = 0.001;

            _selectedCuttingPlane.MoveAlongNormal(sign * step);
            // Unlike SelectItem, shows D unrounded and without the unit.
            txtCuttingPlaneLvl.Text = _selectedCuttingPlane.Face.Plane.D.ToString();
        }


        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The plane is removed from the main window first, then from the list, both by the
            // current index.
            _mainWindow.DeleteCutPlane(_selectedCutPlaneIndex);

            CuttingPlanesViewModel.CuttingPlanes.RemoveAt(_selectedCutPlaneIndex);

            // Keeps the same index, which now refers to the plane after the deleted one, or the
            // new last plane when the last one was deleted.
            if (ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Count > 0 && _selectedCutPlaneIndex > 0)
            {
                SelectItem(Math.Min(_selectedCutPlaneIndex, ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Count - 1));
            }
            else if (ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Count > 0)
            {
                // Deleting index 0 while planes remain selects the new first plane.
                SelectItem(0);
            }
            else // hide controls stack since list of cut planes is empty
            {
                stackPnlProps.Visibility = Visibility.Collapsed;
                _selectedCutPlaneIndex = -1;
            }
        }

        // Close window
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as the close button.
            Hide();
            _mainWindow.HandleCuttingPlaneWindowClosed();
            DisplayManager.CutPlanesVisible = false;
            DisplayManager.RefreshDisplay();
        }

        private void CutPlane_Selected(object sender, RoutedEventArgs e)
        {
            // When the list reports no selection (-1), falls back to the first plane.
            if (lstCutPlanes.Items.Count <= 0)
                return;

            if (lstCutPlanes.SelectedIndex != -1)
            {
                SelectItem(lstCutPlanes.SelectedIndex);
                return;
            }
            SelectItem(0);


        }

        private void txtSelectedPlane_TextChanged(object sender, RoutedEventArgs e)
        {
            // Writes the name box back to the plane at the current index.
            CuttingPlanesViewModel.CuttingPlanes[_selectedCutPlaneIndex].Name = txtSelectedPlane.Text;

        }

        // Drag to move window
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void btnManualCuttingPlane_Click(object sender, RoutedEventArgs e)
        {
            // A new window is made on every click; the plane it builds goes out through its static
            // OnCuttingPlaneAdded callback.
            _manualCuttingPlaneView = new ManualCuttingPlaneVIew(this);
            _manualCuttingPlaneView.Show();
        }

    }
}
