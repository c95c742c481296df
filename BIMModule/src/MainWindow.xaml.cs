/*
 * Hosts the main BIM viewer window. It wires a FileService, a MenuController and a
 * ViewportController to the XAML controls, loads an IFC building, and passes the result to the
 * building browser grid, the storey toolbar, and the filter, display, ray-cast and cutting-plane
 * view models. Selection flows in two directions: viewport clicks and browser grid changes both
 * end in _selectedBrowserNodes and _lastSelectedBrowserNode, which drive the property grid and the
 * viewport highlight. _suspendBrowserSelectionSync stops programmatic grid updates from feeding
 * back into that flow. The property grid is a flat collection in which the rows of an expanded set
 * follow it directly, and the add, delete and edit handlers keep that list and the IfcProperty
 * objects behind it in step.
 */
using System.Windows;
using BIMModule.ViewModels;
using System;
using BIMModule.Models.IfcProductModels;
using Geometry;
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Linq;
using BIMModule.Services;
using System.Threading.Tasks;
using BIMModule.Views;
using BIMModule.Helpers;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using BIMModule.ViewModels.TreeItem;
using BIMModule.Types;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Point = System.Windows.Point;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using BIMModule.ViewModels.BuildingBrowser;

namespace BIMModule
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read-only view of the viewport controller's mode; it reports false while no controller
        /// exists.
        /// </summary>
        public bool CuttingPlaneMode
        {
            get { return _viewportController?.CuttingPlaneMode ?? false; }
        }

        /// <summary>
        /// Starts as an empty Building from Init and is replaced by the result of each LoadIfc
        /// call.
        /// </summary>
        public Building IfcBuilding;
        const double planeMovingSpeed = 10;
        /// <summary>
        /// Flat row list shown in propertiesDataGrid: an expanded property set is followed directly
        /// by its child rows, and the expand, add and delete handlers rely on that ordering when
        /// they compute insert positions.
        /// </summary>
        ObservableCollection<TreeItem> _propertyItems;
        /// <summary>
        /// Filled per storey by AddBuildingStoreyToolbarButtons and then reversed, so list order
        /// matches the order in stackPnlBuildingStoreys; each button's Tag holds the browser node
        /// it isolates.
        /// </summary>
        private List<ToggleButton> _buildingStoreyToolbarButtons;

        /// <summary>Last node that supplied properties in the property grid (anchor for add/delete).</summary>
        private BuildingBrowserNode _lastSelectedBrowserNode;
        /// <summary>
        /// Current browser selection, capped at MaxBrowserSelectionItems. Its order matters: when
        /// no primary row is known, the last element becomes the node whose properties are shown.
        /// </summary>
        private readonly List<BuildingBrowserNode> _selectedBrowserNodes = new List<BuildingBrowserNode>();
        /// <summary>
        /// Set while code itself rewrites the grid's SelectedItems, so
        /// buildingBrowserDataGrid_SelectionChanged does not read the half-built selection back
        /// into _selectedBrowserNodes.
        /// </summary>
        private bool _suspendBrowserSelectionSync;
        /// <summary>
        /// One cap for both selected browser nodes and highlighted drawables. For example, 600
        /// selected rows keep the first 500 nodes and show a trace message.
        /// </summary>
        private const int MaxBrowserSelectionItems = 500;

        /// <summary>
        /// Tool windows are created in Init and reused through Show and Hide; the loading bar is
        /// recreated for each progress run.
        /// </summary>
        LoadingBarView _loadingBarView;
        CuttingPlanesWindow _cuttingPlanesWindow;
        FilterView _filterView;
        PreferencesView _preferencesWindow;
        /// <summary>
        /// Source path of the loaded IFC, set when a load starts; SaveIfcObjectsToSeparateIfc does
        /// nothing while it is null.
        /// </summary>
        private string _openedFilename = null;
        /// <summary>
        /// File requested on the command line is only remembered here and opened in onLoad, once
        /// the window and its services exist.
        /// </summary>
        private string _initOpenFileName;
        /// <summary>
        /// True only while a storey button's Checked handler unchecks the other buttons; the
        /// Unchecked handler reads it to skip restoring the tree state during a switch.
        /// </summary>
        private bool _isSwitchingBuildingStoreyButtons = false; // Reentrancy guard for storey buttons
        private FileService _fileService;
        private MenuController _menuController;
        private ViewportController _viewportController;

        /// <summary>
        /// InitializeComponent must run before Init, because Init binds and configures named
        /// controls such as buildingBrowserDataGrid and HelixViewPort.
        /// </summary>
        public MainWindow(string loadFileName)
        {
            this.InitializeComponent();
            Init();

            if (loadFileName != null)
            {
                _initOpenFileName = loadFileName;
            }
        }

        private void Init()
        {
            // View models must exist before the next statement, whose binding Source is
            // BuildingTreeViewModel.
            ViewModelLocator.InitVMs();

            // The grid is bound one-way to the flat row list of the tree view model; expanding or
            // collapsing nodes changes FlatRows rather than a hierarchical control.
            this.buildingBrowserDataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(BuildingTreeViewModel.FlatRows))
            {
                Mode = BindingMode.OneWay,
                Source = ViewModelLocator.BuildingTreeViewModel
            });

            // Initialize services
            _fileService = new FileService();
            // Progress can be reported while LoadIfcAsync runs, so the handler marshals its
            // updates onto the dispatcher.
            _fileService.ProgressChanged += OnFileServiceProgressChanged;
            // The menu controller shares this FileService instance, so MRU and load state seen by
            // the menus match the window's.
            _menuController = new MenuController(_fileService);
            _menuController.InitializeMenuItems(
                mnuShowOpenings,
                mnuShowOpeningsExcluded,
                mnuShowOpeningsOnly,
                mnuGenerateCuttingPlanes,
                mnuExportRf,
                mnuExportCs,
                mnuCutPlanesWindow,
                mnuShowEdges,
                mnuShowWireframeOnly,
                mnuRecentFiles,
                mnuFilter,
                mnuResetView
            );

            // Wire up menu controller callbacks
            _menuController.SetCallbacks(
                loadIfcCallback: LoadIfc,
                setTraceTextCallback: (text) => txtTrace.Text = text,
                closeApplicationCallback: () => this.Close(),
                viewHomeCallback: () => _viewportController?.ViewHome(),
                resetBuildingStoreyToolbarButtonsCallback: () => {
                    // Unchecking each button fires its Unchecked handler, which restores the saved
                    // tree state because _isSwitchingBuildingStoreyButtons is false outside a
                    // switch.
                    foreach (var button in _buildingStoreyToolbarButtons)
                    {
                        button.IsChecked = false;
                    }
                },
                mainWindow: this,
                showPreferencesWindowCallback: () => _preferencesWindow.Show(),
                showCuttingPlanesWindowCallback: (show) => {
                    // The cutting-plane window is hidden rather than closed, so the one instance
                    // from Init stays reusable.
                    if (show)
                        _cuttingPlanesWindow.Show();
                    else
                        _cuttingPlanesWindow.Hide();
                },
                getCuttingPlanesWindowCallback: () => _cuttingPlanesWindow,
                showProgressCallback: ShowProgressDialog,
                hideProgressCallback: CloseProgressDialog
            );

            // Initialize viewport controller
            _viewportController = new ViewportController();
            // A click that hits no element clears the whole browser selection, the property grid
            // and the highlight.
            _viewportController.SetCallbacks(
                onVoidClickedCallback: () => ClearBuildingTreeSelection(),
                setTraceTextCallback: (text) => txtTrace.Text = text
            );
            // Elements hit in the viewport enter the same selection path as browser rows, through
            // HandleIfcNodeClicked.
            _viewportController.NodeClicked += HandleIfcNodeClicked;

            _propertyItems = new ObservableCollection<TreeItem>();

            HelixViewPort.DataContext = ViewModelLocator.HelixViewPortViewModel;

            // Left-button drag rotates the camera; clearing RotateGesture2 leaves that the single
            // rotate gesture.
            HelixViewPort.RotateGesture = new MouseGesture(MouseAction.LeftClick);
            HelixViewPort.RotateGesture2 = null;

            // Empty building so IfcBuilding is non-null before any file is loaded.
            IfcBuilding = new Building();

            //CuttingPlanesWindow
            if (_cuttingPlanesWindow != null) _cuttingPlanesWindow.Close();
            // Init runs from the constructor and again from onLoad, so any tool windows built by
            // the earlier run are closed before new ones replace them.
            if (_filterView != null) _filterView.Close();
            if (_preferencesWindow != null) _preferencesWindow.Close();
            _cuttingPlanesWindow = new CuttingPlanesWindow(this, new Point(122, 100));
            _filterView = new FilterView(ViewModelLocator.FilterViewModel);
            _preferencesWindow = new PreferencesView();
            this.Activated += OnMainWindowActivated;
            
            // Filters change which elements are visible, so the menu states are resynced and an
            // active storey isolation is reapplied against the new filter result.
            ViewModelLocator.FilterViewModel.FiltersApplied += (_, _) =>
            {
                _menuController.SyncMenuStates();
                ReapplyStoreyToolbarIsolationIfAny();
            };

            //Building Storey Buttons
            _buildingStoreyToolbarButtons = new List<ToggleButton>();

            //Reset Filter
            ViewModelLocator.FilterViewModel.ResetFiltersCommand.Execute(null);

            //just to override the binding
            _menuController.SetMenuItemsEnabled(false);
            // The cutting-plane button stays disabled until LoadIfc enables it together with the
            // menu items.
            btnCuttingPlanes.IsEnabled = false;
        }

        /// <summary>
        /// async void because it is an event handler. Init runs again here, replacing the services,
        /// controllers and tool windows created during construction, before the MRU list is read
        /// and any start-up file is loaded.
        /// </summary>
        private async void onLoad(object sender, RoutedEventArgs e)
        {
            Init();

            _fileService.InitializeMRU();
            _menuController.UpdateMnuRecents();

            // WPF only accepts an Owner that has already been shown, which is why owners are
            // assigned here in the Loaded handler and not in Init.
            ConfigureOwnedToolWindows(); // owner because of z order

            if (_initOpenFileName != null)
            {
                await LoadIfc(_initOpenFileName);
            }
        }

        /// <summary>
        /// Resets title, progress and status on the shared view model first, so a new dialog never
        /// shows values left over from the previous load. A fresh view is created each time,
        /// because a closed WPF window cannot be shown again.
        /// </summary>
        private void ShowProgressDialog(string title)
        {
            ViewModelLocator.LoadingBarViewModel.LoadingTitle = title;
            ViewModelLocator.LoadingBarViewModel.LoadingProgress = 0;
            ViewModelLocator.LoadingBarViewModel.LoadingStatus = string.Empty;
            _loadingBarView = new LoadingBarView();
            _loadingBarView.DataContext = ViewModelLocator.LoadingBarViewModel;
            _loadingBarView.Title = title;
            _loadingBarView.Show(); //non-modal
        }

        /// <summary>
        /// Nulling the field lets a second close, or a close without a dialog, be a no-op.
        /// </summary>
        private void CloseProgressDialog()
        {
            _loadingBarView?.Close();
            _loadingBarView = null;
        }

        /// <summary>
        /// Loads a file and refreshes every dependent view in order: menus, browser tree, storey
        /// buttons, display and ray-cast bindings, cutting planes, filters, bounds cube, then
        /// camera.
        /// </summary>
        private async Task LoadIfc(string fileName)
        {
            _openedFilename = fileName;

            ShowProgressDialog("Loading IFC…");

            // The finally closes the progress dialog even if LoadIfcAsync throws. The exception
            // then leaves this method before any view is updated, and IfcBuilding keeps the
            // previous building.
            try
            {
                IfcBuilding = await _fileService.LoadIfcAsync(fileName);
            }
            finally
            {
                CloseProgressDialog();
            }

            // Passes the new building and path to the menu controller before the menus are
            // enabled, so export and save items act on this file.
            _menuController.UpdateBuilding(IfcBuilding, _openedFilename);
            _menuController.UpdateMnuRecents();

            _menuController.SetMenuItemsEnabled(true);
            btnCuttingPlanes.IsEnabled = true;

            // --- Populate and register nodes ---
            ViewModelLocator.BuildingTreeViewModel.Init(IfcBuilding);

            //properties data grid
            propertiesDataGrid.ItemsSource = null;

            // Old buttons point at the previous building's storey nodes, so they are removed
            // before the browser-tree-based buttons are rebuilt.
            ClearBuildingStoreyToolbarButtons();

            AddBuildingStoreyToolbarButtons();

            // Bind logical -> visual model through DisplayManager
            DisplayManager.Building = IfcBuilding;

            // Initialize ray casting after building is loaded
            RayCastManager.Initialize(HelixViewPort, IfcBuilding, this);

            //remove cutplanes
            ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Clear();

            // Properties from any IFC product (list flatten); graphics use typed library objects only
            ViewModelLocator.FilterViewModel.RefreshPropertySets(IfcBuilding);
            // Filters run only after RefreshPropertySets has collected the new building's
            // properties, and transparent objects are sorted after the filter pass.
            ViewModelLocator.FilterViewModel.ApplyFiltersCommand.Execute(null);
            DisplayManager.SortTransparentObjects();

            //cube with building dimension
            addBoundsCube();

            // Initialize viewport controller and view elements
            _viewportController.Initialize(HelixViewPort, IfcBuilding);
            // ViewHome needs the controller initialized with the new viewport and building first.
            _viewportController.ViewHome();

            // setup filter window again
            ViewModelLocator.FilterViewModel.RequestClose -= OnFilterRequestClose;
            // Unsubscribing before subscribing keeps exactly one RequestClose handler however many
            // files are loaded.
            ViewModelLocator.FilterViewModel.RequestClose += OnFilterRequestClose;

            // The window title ends with the full path of the loaded file.
            Title = "GalveLor BIMTools - " + fileName;

            TreeItem.dbg_isExpandedSet = 0;
        }

        private void OnFilterRequestClose(object sender, EventArgs e) => _menuController.HandleFilterWindowClosed();


        private void onCameraChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Public pass-through for other windows; it does nothing until the viewport controller
        /// exists.
        /// </summary>
        public void ViewHome()
        {
            _viewportController?.ViewHome();
        }

        public void ViewElements(List<DrawableIfcNode> elements)
        {
            _viewportController?.ViewElements(elements);
        }

        /// <summary>
        /// Vector3D is a value type, so the normalized copy has to be written back to the camera to
        /// take effect.
        /// </summary>
        private void NormalizeLookDir()
        {
            Vector3D lookDir = HelixViewPort.Camera.LookDirection;
            lookDir.Normalize();
            HelixViewPort.Camera.LookDirection = lookDir;
        }

        // Child dialogs as owned windows: always above MainWindow and Z-ordered with it.
        private void ConfigureOwnedToolWindows()
        {
            _cuttingPlanesWindow.Owner = this;
            _filterView.Owner = this;
        }

        // After main activation, float FilterView above MainWindow and release Topmost again.
        private void OnMainWindowActivated(object sender, EventArgs e)
        {
            BringFilterViewAboveMainWindow();
        }

        // Briefly toggles Topmost to bring a visible FilterView to the front.
        private void BringFilterViewAboveMainWindow()
        {
            // A hidden FilterView is left alone. Setting Topmost true raises the visible one above
            // the main window, and resetting it at once stops it from staying above other
            // applications.
            if (_filterView == null || !_filterView.IsVisible) return;

            _filterView.Topmost = true;
            _filterView.Topmost = false;
        }

        /// <summary>When filters change, keep the active storey toolbar button's isolation in sync.</summary>
        private void ReapplyStoreyToolbarIsolationIfAny()
        {
            // The Checked handler keeps at most one button checked, so the first checked button
            // with a storey node is reapplied and the loop stops.
            foreach (var b in _buildingStoreyToolbarButtons)
            {
                if (b.IsChecked != true)
                    continue;
                // Tag may hold null or a non-storey browser node when the storey was not found in
                // the tree; such buttons are skipped.
                var storeyNode = b.Tag as BuildingBrowserStoreyNode;
                if (storeyNode == null)
                    continue;
                ViewModelLocator.BuildingTreeViewModel.IsolateStoreyRespectingFilters(storeyNode);
                return;
            }
        }
        
        /// <summary>
        /// Removes the buttons from the panel and forgets them; the Contains check skips buttons
        /// already detached from it.
        /// </summary>
        private void ClearBuildingStoreyToolbarButtons()
        {
            foreach (var button in _buildingStoreyToolbarButtons)
            {
                if (stackPnlBuildingStoreys.Children.Contains(button))
                    stackPnlBuildingStoreys.Children.Remove(button);
            }
            _buildingStoreyToolbarButtons.Clear();
        }

        private void AddBuildingStoreyToolbarButtons()
        {
            for (int i = 0; i < IfcBuilding.BuildingStoreys.Count; i++)
            {
                ToggleButton toolbarButton = new ToggleButton(); //toolbar_button
                // Label is the name followed by the long name in brackets; for example, Name "L1"
                // and LongName "Ground" give "L1( Ground)".
                toolbarButton.Content = IfcBuilding.BuildingStoreys[i].Name + "( " + IfcBuilding.BuildingStoreys[i].LongName + ")";
                // A resource reference resolves the style by key at runtime and follows later
                // changes to that resource.
                toolbarButton.SetResourceReference(FrameworkElement.StyleProperty, "CustomToggleButtonStyle");
                toolbarButton.Width = 100;
                toolbarButton.Height = 30;
                toolbarButton.FontSize = 14;
                toolbarButton.FontWeight = FontWeight.FromOpenTypeWeight(600);
                // Added under the key typeof(Border), this style becomes the implicit style for
                // Borders inside the button, rounding the corners of its template border.
                Style border_border = new Style(typeof(Border));
                border_border.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(5)));

                // Rounded corners for the button's inner border
                toolbarButton.Resources.Add(typeof(Border), border_border);
                toolbarButton.ToolTip = "Isolate " + IfcBuilding.BuildingStoreys[i].Name;
                toolbarButton.Margin = new Thickness(2, 2, 2, 2);
                var boundStorey = IfcBuilding.BuildingStoreys[i];
                // If the storey has no browser node yet, its tree path is expanded to create one;
                // if that also fails, the button's Tag ends up null.
                var storeyBrowserNode = ViewModelLocator.BuildingTreeViewModel.GetBrowserNodeByIfcObj(boundStorey);
                if (storeyBrowserNode == null)
                    ViewModelLocator.BuildingTreeViewModel.TryExpandPathToIfcNode(boundStorey, out storeyBrowserNode);
                toolbarButton.Tag = storeyBrowserNode is BuildingBrowserStoreyNode ss ? ss : (BuildingBrowserNode)storeyBrowserNode;

                // Switching storeys works like this: checking a second button finds another
                // already checked, so no tree state is saved. The earlier button is unchecked with
                // the flag set, so its Unchecked handler does not restore, and the new storey is
                // isolated. The saved state is therefore the one from before the first isolation.
                toolbarButton.Checked += (object sender, RoutedEventArgs e) =>
                {
                    bool alreadyChecked = _buildingStoreyToolbarButtons.Any(tb => tb != toolbarButton && tb.IsChecked == true);
                    if (!alreadyChecked)
                    {
                        ViewModelLocator.BuildingTreeViewModel.SaveTreeState();
                    }

                    // The flag must be set before the loop below, because setting IsChecked to
                    // false raises Unchecked synchronously inside it.
                    _isSwitchingBuildingStoreyButtons = alreadyChecked;
                    try
                    {
                        // Uncheck all other storey toolbar buttons
                        foreach (var button in _buildingStoreyToolbarButtons)
                        {
                            if (button != toolbarButton && button.IsChecked == true)
                            {
                                if (button.Tag is BuildingBrowserStoreyNode otherStorey)
                                {
                                    // The storey node's own check state is cleared alongside its
                                    // button, so tree and toolbar agree.
                                    otherStorey.IsChecked = false;
                                }
                                button.IsChecked = false;
                            }
                        }

                        // Handle the newly checked node
                        var boundStorey2 = toolbarButton.Tag as BuildingBrowserStoreyNode;
                        if (boundStorey2 != null)
                        {
                            // Isolation respects active filters, so hidden-by-filter elements of
                            // this storey stay hidden.
                            ViewModelLocator.BuildingTreeViewModel.IsolateStoreyRespectingFilters(boundStorey2);
                        }
                    }
                    finally
                    {
                        // Reset in finally so a throwing isolation call cannot leave later user
                        // unchecks unable to restore the tree.
                        _isSwitchingBuildingStoreyButtons = false;
                    }

                    e.Handled = true;
                };
                // A plain user uncheck restores the tree saved when the first storey button was
                // checked; during a switch the flag suppresses this.
                toolbarButton.Unchecked += (object sender, RoutedEventArgs e) =>
                {
                    // Only restore if we're NOT switching to another storey button
                    if (!_isSwitchingBuildingStoreyButtons)
                    {
                        ViewModelLocator.BuildingTreeViewModel.RestoreTreeState(); // not filtered
                    }
                    e.Handled = true;
                };

                _buildingStoreyToolbarButtons.Add(toolbarButton);
            }

            //reverse list to add from top to bottom floor
            _buildingStoreyToolbarButtons.Reverse();

            // Adds the buttons to the panel in the reversed list order.
            foreach (var button in _buildingStoreyToolbarButtons)
                this.stackPnlBuildingStoreys.Children.Add(button);
        }

        // ---------- MnuFile Menu ------------
        private void onMnuSave_Click(object sender, RoutedEventArgs e) => _menuController.OnMnuSave_Click(sender, e);
        private void onMnuSaveAs_Click(object sender, RoutedEventArgs e) => _menuController.OnMnuSaveAs_Click(sender, e);

        // ---------- MnuView Menu ----------
        private void onResetView_Click(object sender, RoutedEventArgs e) => _menuController.OnResetView_Click(sender, e);
        private void RecentFileMnuItem_Click(object sender, RoutedEventArgs e) => _menuController.RecentFileMnuItem_Click(sender, e);
        private void onAbout_Click(object sender, RoutedEventArgs e) => _menuController.OnAbout_Click(sender, e);
        private void onMnuLoad_Click(object sender, RoutedEventArgs e) => _menuController.OnMnuLoad_Click(sender, e);
        /// <summary>
        /// Values outside 0–100, such as -1, are dropped. Valid updates are queued to the UI
        /// dispatcher at Send priority, because the event may be raised off the UI thread.
        /// </summary>
        private void OnFileServiceProgressChanged(object sender, ProgressEventArgs e)
        {
            if (e.PercentProgress < 0 || e.PercentProgress > 100)
                return;

            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    ViewModelLocator.LoadingBarViewModel.LoadingProgress = e.PercentProgress;
                    ViewModelLocator.LoadingBarViewModel.LoadingStatus = e.Status;
                }));
        }
        private void onGenerateCuttingPlanes_Click(object sender, RoutedEventArgs e) => _menuController.OnGenerateCuttingPlanes_Click(sender, e);
        /// <summary>
        /// Mouse events are forwarded to the viewport controller, which handles cutting-plane mode
        /// and picking; before it exists they are ignored.
        /// </summary>
        private void ViewPort_MouseMove(object sender, MouseEventArgs e)
        {
            _viewportController?.HandleMouseMove(sender, e);
        }

        /// <summary>
        /// For CuttingPlaneModus
        /// </summary>
        private void onViewportMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This and onViewPortLeftMouseDown both route to HandleMouseDown, so either XAML hook
            // reaches the same logic.
            _viewportController?.HandleMouseDown(sender, e);
        }

        private void onViewPortLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewportController?.HandleMouseUp(sender, e);
        }

        private void onViewPortLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewportController?.HandleMouseDown(sender, e);
        }

        private void onExportReinforcement_Click(object sender, RoutedEventArgs e) => _menuController.OnExportReinforcement_Click(sender, e);
        private void onBuildingExportDxf_Click(object sender, RoutedEventArgs e) => _menuController.OnBuildingExportDxf_Click(sender, e);
        private void onShowEdges_Click(object sender, RoutedEventArgs e) => _menuController.OnShowEdges_Click(sender, e);
        private void onShowWireFrameOnly_Click(object sender, RoutedEventArgs e) => _menuController.OnShowWireFrameOnly_Click(sender, e);
        private void onShowOpenings_Click(object sender, RoutedEventArgs e) => _menuController.OnShowOpenings_Click(sender, e);
        private void onShowOpeningsOnly_Click(object sender, RoutedEventArgs e) => _menuController.OnShowOpeningsOnly_Click(sender, e);
        private void onShowOpeningsExcluded_Click(object sender, RoutedEventArgs e) => _menuController.OnShowOpeningsExcluded_Click(sender, e);
        private void onMnuExit_Click(object sender, RoutedEventArgs e) => _menuController.OnMnuExit_Click(sender, e);
        private void onPreferences_Click(object sender, RoutedEventArgs e) => _menuController.OnPreferences_Click(sender, e);


        /// <summary>
        /// The menu controller handles the checked item first; the controller then shows the planes
        /// and enters cutting-plane mode so clicks act on planes.
        /// </summary>
        private void onShowCuttingPlanes_Checked(object sender, RoutedEventArgs e)
        {
            _menuController.OnShowCuttingPlanes_Checked(sender, e);
            _viewportController?.ShowCuttingPlanes();
            _viewportController?.SetCuttingPlaneMode(true);
        }

        /// <summary>
        /// Mirror of the Checked handler: the planes are hidden and the controller leaves
        /// cutting-plane mode.
        /// </summary>
        private void onShowCuttingPlanes_Unchecked(object sender, RoutedEventArgs e)
        {
            _menuController.OnShowCuttingPlanes_Unchecked(sender, e);
            _viewportController?.HideCuttingPlanes();
            _viewportController?.SetCuttingPlaneMode(false);
        }

        // Called by CuttingPlanesWindow when it's closed - uncheck the menu item
        public void HandleCuttingPlaneWindowClosed()
        {
            // Keeps the menu item, the toolbar button and the controller's mode in step when the
            // window closes itself.
            _menuController.HandleCuttingPlaneWindowClosed();
            btnCuttingPlanes.IsChecked = false;
            _viewportController?.SetCuttingPlaneMode(false);
        }


        /// <summary>
        /// Flips mnuCutPlanesWindow's checked state and then refreshes the display.
        /// </summary>
        private void btnCuttingPlanes_Click(object sender, RoutedEventArgs e)
        {
            if (!mnuCutPlanesWindow.IsChecked)
            {
                mnuCutPlanesWindow.IsChecked = true;
            }
            else
            {
                mnuCutPlanesWindow.IsChecked = false;
            }

            DisplayManager.RefreshDisplay();
        }

        /// <summary>
        /// Converts the building's bounds into cube faces stored on CuttingPlanesWindowViewModel; a
        /// scale of 1.0 keeps the bounds at their own size.
        /// </summary>
        private void addBoundsCube()
        {
            // Get building bounds from IFC
            Bounds3D bounds = IfcBuilding.Bounds;

            const double scale = 1.0;

            // Convert to cube faces
            CuttingPlanesWindowViewModel.BoundsCubeFaces = GeometryProxy.BoundsToCubeFaces(bounds, scale);
        }

        /// <summary>
        /// Builds a new context menu with a single Copy item on every right click, replacing any
        /// earlier one; Copy puts the TextBlock's text on the clipboard.
        /// </summary>
        private void Property_RightClick(object sender, EventArgs e)
        {
            TextBlock selected = sender as TextBlock;

            if (selected != null)
            {
                selected.ContextMenu = new ContextMenu();
                MenuItem copy = new MenuItem();
                copy.Header = "Copy";
                copy.Click += (obj, sender) =>
                {
                    Clipboard.SetText(selected.Text);
                };
                selected.ContextMenu.Items.Add(copy);
            }
        }

        /// <summary>
        /// Resets the colour of every plane, then highlights one; selectedIndex must be a valid
        /// index into CuttingPlanes.
        /// </summary>
        public void HighlightSelectedCutPlane(int selectedIndex)
        {
            foreach (CuttingPlane cp in ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes)
            {
                cp.ResetColor();
            }

            ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes[selectedIndex].Highlight();
        }

        public void DeleteCutPlane(int index)
        {
            _viewportController?.DeleteCutPlane(index);
        }

        /// <summary>
        /// Opens a new non-modal cross-section window per call, built from the current building and
        /// the given plane.
        /// </summary>
        public void ShowCrossSection(CuttingPlane cutPlane)
        {
            CrossSectionWindow w = new CrossSectionWindow(this.IfcBuilding, cutPlane, this);
            w.Show();
        }

        // element properties
        private void PropToggleButton_Click(object sender, MouseButtonEventArgs e)
        {
            // Only rows whose DataContext is a PropertyTreeItem can be expanded.
            if (!(sender is FrameworkElement fe) || !(fe.DataContext is PropertyTreeItem ptvi)) return;

            ptvi.IsExpanded = !ptvi.IsExpanded;
            // Children are inserted right after their parent row, or removed, in the flat list.
            // For example, a set at index 3 with two children gets them at indexes 4 and 5 on
            // expand; collapsing removes those same child objects by reference.
            for (int i = 0; i < _propertyItems.Count; i++)
            {
                PropertyTreeItem pti = _propertyItems[i] as PropertyTreeItem;
                if (pti != null && ptvi.Equals(pti) && ptvi.Children != null)
                {
                    if (ptvi.IsExpanded == true)
                    {
                        List<TreeItem> children = ptvi.Children;
                        for (int j = 0; j < children.Count; j++)
                        {
                            _propertyItems.Insert(i + 1 + j, children[j]);
                        }
                    }
                    else
                    {
                        foreach (var child in ptvi.Children)
                        {
                            _propertyItems.Remove(child);
                        }
                    }
                }
            }
            propertiesDataGrid.ItemsSource = _propertyItems;
        }

        /// <summary>
        /// Double-clicking a browser row frames the nodes currently highlighted by the display
        /// manager.
        /// </summary>
        private void buildingBrowserDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewportController?.ViewElements(DisplayManager.HighlightedNodes);
        }

        private void BuildingBrowserExpandBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the node's expansion; FlatRows then grows or shrinks. Marking the event
            // handled stops the grid from processing the click further.
            if (!(sender is FrameworkElement fe) || !(fe.DataContext is BuildingBrowserGridRow row)) return;
            row.Node.IsExpanded = !row.Node.IsExpanded;
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from child and returns the first ancestor, or child itself, of
        /// type T, or null at the root.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T typed)
                    return typed;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        /// <summary>Clears the browser selection, the property grid and the viewport highlight.</summary>
        private void ClearBuildingTreeSelection()
        {
            // Clearing SelectedItems raises SelectionChanged; the flag makes that event return
            // early instead of resyncing from an empty grid.
            _suspendBrowserSelectionSync = true;
            try
            {
                _selectedBrowserNodes.Clear();
                _lastSelectedBrowserNode = null;
                buildingBrowserDataGrid.SelectedItems.Clear();

                // Properties derive from _lastSelectedBrowserNode, so the grid is cleared as well.
                _propertyItems.Clear();
                propertiesDataGrid.ItemsSource = _propertyItems;

                // An empty list removes any viewport highlight.
                _viewportController?.HighlightNodes(new List<DrawableIfcNode>());
            }
            finally
            {
                _suspendBrowserSelectionSync = false;
            }
        }

        /// <summary>
        /// Applies the internal <see cref="_selectedBrowserNodes"/> list to grid rows and optional scroll.
        /// </summary>
        private void SyncDataGridSelectionToBrowserNodes(IReadOnlyList<BuildingBrowserNode> selection, BuildingBrowserNode primaryForProperties)
        {
            // Rebuilds the grid's selection from browser nodes; a node with no row in the flat
            // list (FindGridRow returns null) is skipped.
            buildingBrowserDataGrid.SelectedItems.Clear();
            foreach (var node in selection)
            {
                var row = ViewModelLocator.BuildingTreeViewModel.FindGridRow(node);
                if (row != null)
                    buildingBrowserDataGrid.SelectedItems.Add(row);
            }

            if (primaryForProperties != null)
            {
                var row = ViewModelLocator.BuildingTreeViewModel.FindGridRow(primaryForProperties);
                if (row != null)
                {
                    // Setting CurrentItem makes a later read of the grid choose the same primary
                    // node in SyncBrowserSelectionFromGrid.
                    buildingBrowserDataGrid.CurrentItem = row;
                    buildingBrowserDataGrid.ScrollIntoView(row);
                }
            }
        }
        /// <summary>
        /// Ignored while code is changing the selection; user changes resync from the grid.
        /// </summary>
        private void buildingBrowserDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suspendBrowserSelectionSync)
                return;

            // Internal list must track only the actual grid selection (not the full tree).
            SyncBrowserSelectionFromGrid();
        }

        /// <summary>
        /// Reads the grid's current selection and updates internal browser nodes, property tabs, and the viewport.
        /// </summary>
        private void SyncBrowserSelectionFromGrid()
        {
            // The grid may still show more rows selected than the 500 kept here; only the internal
            // list is capped.
            var rows = buildingBrowserDataGrid.SelectedItems.Cast<BuildingBrowserGridRow>().ToList();
            _selectedBrowserNodes.Clear();
            foreach (var row in rows.Take(MaxBrowserSelectionItems))
                _selectedBrowserNodes.Add(row.Node);
            if (rows.Count > MaxBrowserSelectionItems)
                txtTrace.Text = $"Selection limited to {MaxBrowserSelectionItems} items.";

            // The primary node is the grid's current row if that row is selected, otherwise the
            // last selected node. For example, with rows A, B, C selected and the current cell on
            // an unselected row D, C becomes primary.
            BuildingBrowserNode primary =
                (buildingBrowserDataGrid.CurrentItem as BuildingBrowserGridRow)?.Node;
            if (primary != null && !_selectedBrowserNodes.Contains(primary))
                primary = null;
            if (primary == null && _selectedBrowserNodes.Count > 0)
                primary = _selectedBrowserNodes[^1];

            _lastSelectedBrowserNode = primary;

            // With nothing selected, the property grid and highlight are cleared and no properties
            // are loaded.
            if (_lastSelectedBrowserNode == null)
            {
                _propertyItems.Clear();
                propertiesDataGrid.ItemsSource = _propertyItems;
                _viewportController?.HighlightNodes(new List<DrawableIfcNode>());
                return;
            }

            RefreshPropertiesForPrimaryBrowserNode(_lastSelectedBrowserNode);
            RefreshViewportHighlightFromBrowserSelection();
        }

        /// <summary>
        /// Replaces the property rows with one row per property of the node; a null node just
        /// empties the grid.
        /// </summary>
        private void RefreshPropertiesForPrimaryBrowserNode(BuildingBrowserNode primary)
        {
            if (primary == null)
            {
                _propertyItems.Clear();
                propertiesDataGrid.ItemsSource = _propertyItems;
                return;
            }

            _propertyItems.Clear();
            foreach (var prop in primary.GetProperties())
                _propertyItems.Add(prop.ToPropertyTreeItem());
            propertiesDataGrid.ItemsSource = _propertyItems;
        }

        /// <summary>
        /// Gathers the drawable nodes under all selected nodes and stops at the cap. For example,
        /// two storeys with 400 drawables each yield the first 500 and a trace message.
        /// </summary>
        private List<DrawableIfcNode> CollectDrawablesFromBrowserNodesCapped(IEnumerable<BuildingBrowserNode> nodes)
        {
            var list = new List<DrawableIfcNode>();
            foreach (var n in nodes)
            {
                foreach (var d in n.GetAllNodes().OfType<DrawableIfcNode>())
                {
                    if (list.Count >= MaxBrowserSelectionItems)
                    {
                        txtTrace.Text = $"Highlight limited to {MaxBrowserSelectionItems} objects.";
                        return list;
                    }

                    list.Add(d);
                }
            }

            return list;
        }

        /// <summary>Viewport: same capped aggregation as before; <c>_selectedBrowserNodes</c> is already synced from the grid.</summary>
        private void RefreshViewportHighlightFromBrowserSelection()
        {
            _viewportController?.HighlightNodes(CollectDrawablesFromBrowserNodesCapped(_selectedBrowserNodes));
        }

        /// <summary>
        /// Updates <see cref="_selectedBrowserNodes"/>, properties, and grid/viewport — e.g. after <see cref="ExpandDataGridTo"/> or <see cref="SelectSingleObjectByIfcNode"/>.
        /// </summary>
        private void ApplyBrowserSelectionState(IReadOnlyList<BuildingBrowserNode> selection, BuildingBrowserNode primaryForProperties)
        {
            // The internal list, properties and highlight are updated first; the grid is updated
            // last under the suspend flag, so its SelectionChanged does not overwrite what was
            // just set.
            _selectedBrowserNodes.Clear();
            foreach (var n in selection.Take(MaxBrowserSelectionItems))
                _selectedBrowserNodes.Add(n);
            if (selection.Count > MaxBrowserSelectionItems)
                txtTrace.Text = $"Selection limited to {MaxBrowserSelectionItems} items.";

            // The primary is used as given, even when the cap kept it out of
            // _selectedBrowserNodes.
            _lastSelectedBrowserNode = primaryForProperties;
            RefreshPropertiesForPrimaryBrowserNode(primaryForProperties);
            RefreshViewportHighlightFromBrowserSelection();

            _suspendBrowserSelectionSync = true;
            try
            {
                // A snapshot is passed, so the grid sync iterates a list that no handler can
                // change meanwhile.
                SyncDataGridSelectionToBrowserNodes(_selectedBrowserNodes.ToList(), primaryForProperties);
            }
            finally
            {
                _suspendBrowserSelectionSync = false;
            }
        }

        /// <summary>Selected <see cref="BuildingBrowserNode"/> instances for build-menu and other commands (from <see cref="_selectedBrowserNodes"/>).</summary>
        private List<BuildingBrowserNode> GetBrowserNodesForCommands()
        {
            // Returns a copy, so commands can work on the selection while it changes.
            return _selectedBrowserNodes.ToList();
        }

        /// <summary>True when there is at least one selected row and a building loaded.</summary>
        private bool HasBrowserSelectionForContextMenu()
        {
            // False when IfcBuilding equals a freshly constructed Building, or when nothing is
            // selected.
            if (IfcBuilding.Equals(new Building()) || _selectedBrowserNodes.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// A viewport hit whose tree path cannot be expanded is highlighted alone, leaving the
        /// selection and property grid unchanged. With Ctrl held, the hit toggles in or out of the
        /// selection; otherwise it replaces the selection.
        /// </summary>
        public void HandleIfcNodeClicked(object sender, BIMModule.Types.EventArgsExtensions.DrawableIfcNodeEventArgs args)
        {
            DrawableIfcNode selectedIfcNode = args.Node;

            if (!ViewModelLocator.BuildingTreeViewModel.TryExpandPathToIfcNode(selectedIfcNode, out var viewNode) || viewNode == null)
            {
                // Fall back to ray-cast highlight only, not modifying the property grid.
                _viewportController?.HighlightNodes(new List<DrawableIfcNode> { selectedIfcNode });
                return;
            }

            // Other modifiers may be held as well; only the Control bit is tested.
            bool ctrlHeld = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            if (ctrlHeld)
            {
                // Multi-select: ctrl+click toggles the node in/out of the selected set.
                if (_selectedBrowserNodes.Contains(viewNode))
                {
                    // Deselecting the last node goes through the full clear; otherwise the last
                    // remaining node becomes primary.
                    _selectedBrowserNodes.Remove(viewNode);
                    if (_selectedBrowserNodes.Count == 0)
                    {
                        ClearBuildingTreeSelection();
                        return;
                    }
                    var remaining = _selectedBrowserNodes.ToList();
                    var primary = remaining[^1];
                    ApplyBrowserSelectionState(remaining, primary);
                }
                else
                {
                    // Adding beyond the cap is refused with a message instead of dropping an
                    // earlier node.
                    if (_selectedBrowserNodes.Count >= MaxBrowserSelectionItems)
                    {
                        txtTrace.Text = $"Selection limited to {MaxBrowserSelectionItems} items.";
                        return;
                    }
                    var previous = _selectedBrowserNodes.ToList();
                    previous.Add(viewNode);
                    ApplyBrowserSelectionState(previous, viewNode);
                }
                return;
            }

            // Plain click: the hit node becomes both the whole selection and the primary.
            ApplyBrowserSelectionState(new List<BuildingBrowserNode> { viewNode }, viewNode);
        }

        private void HelixCntxtMenu_Opened(object sender, EventArgs e)
        {
            // Without a selection, all three items are disabled and the rest of the checks are
            // skipped.
            if (!HasBrowserSelectionForContextMenu())
            {
                cntxtMnuItemIsolate.IsEnabled = false;
                cntxtMnuItemSaveToIFC.IsEnabled = false;
                cntxtMnuItemDebugView.IsEnabled = false;
                return;
            }

            var commandNodes = GetBrowserNodesForCommands();
            // Saving to IFC needs at least one selected node backed by an IFC object, and the
            // debug view needs a drawable one.
            bool anyIfc = commandNodes.Exists(b => b.DerivedFrom != null);
            // Isolate + IFC save need a tree selection even if ray cast missed (those items are disabled in that branch).
            cntxtMnuItemIsolate.IsEnabled = true;
            cntxtMnuItemSaveToIFC.IsEnabled = anyIfc;
            cntxtMnuItemDebugView.IsEnabled = GetFirstDrawableFromCommandSelection() != null;
        }

        /// <summary>
        /// Returns the IFC object of the first selected node that is drawable, in selection order,
        /// or null.
        /// </summary>
        private DrawableIfcNode GetFirstDrawableFromCommandSelection()
        {
            foreach (var n in GetBrowserNodesForCommands())
            {
                if (n.DerivedFrom is DrawableIfcNode d)
                    return d;
            }
            return null;
        }

        private void CntxtMnu_Isolate_Checked(object sender, RoutedEventArgs e)
        {
            var commandSel = GetBrowserNodesForCommands();
            if (commandSel.Count == 0)
                return;
            // The tree state is saved before isolating, so the Unchecked handler can restore the
            // full tree.
            ViewModelLocator.BuildingTreeViewModel.SaveTreeState();
            ViewModelLocator.BuildingTreeViewModel.IsolateTreeItems(commandSel);
        }
        private void CntxtMnu_Isolate_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.BuildingTreeViewModel.RestoreTreeState(); //not filtered
        }

        private void CntxtMnuSaveSelectedToIFC_Click(object sender, EventArgs e)
        {
            // Collects the IFC objects behind the selected nodes; nodes without one are skipped,
            // and an empty result saves nothing.
            var sel = new List<IfcNode>();
            foreach (var node in GetBrowserNodesForCommands())
            {
                if (node.DerivedFrom != null)
                    sel.Add(node.DerivedFrom);
            }

            if (sel.Count == 0)
                return;
            SaveIfcObjectsToSeparateIfc(sel);
        }

        private void cntxtMnuItemDebugView_Click(object sender, RoutedEventArgs e)
        {
            var selected = GetFirstDrawableFromCommandSelection();
            if (selected == null)
                return;

            var dbgView = new DebugView(selected);
            dbgView.Show();
        }

        /// <summary>
        /// Needs a loaded file, because the objects are written using the opened file as source. A
        /// null path from the save dialog writes nothing.
        /// </summary>
        private void SaveIfcObjectsToSeparateIfc(List<IfcNode> nodes)
        {
            if (_openedFilename == null) return;

            string filePath = _fileService.ShowSaveFileDialog("IFC (*.ifc)|*.ifc");

            if (filePath != null)
            {
                _fileService.SaveIfcObjects(_openedFilename, filePath, nodes);
                txtTrace.Text = "Objects were successfully saved to IFC: " + filePath;
            }
        }

        /// <summary>
        /// Tree expand only (no row/property sync). For code that separately updates selection.
        /// </summary>
        internal void ExpandDataGridTo(IfcNode obj)
        {
            // Expands the tree path and scrolls to the row. Rows may not be generated until a
            // layout pass, so the lookup and scroll run once now and again at Background priority
            // after pending layout work.
            if (!ViewModelLocator.BuildingTreeViewModel.TryExpandPathToIfcNode(obj, out var vn) || vn == null)
                return;

            buildingBrowserDataGrid.UpdateLayout();
            var row = ViewModelLocator.BuildingTreeViewModel.FindGridRow(vn);
            if (row != null) buildingBrowserDataGrid.ScrollIntoView(row);

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                buildingBrowserDataGrid.UpdateLayout();
                var r = ViewModelLocator.BuildingTreeViewModel.FindGridRow(vn);
                if (r != null) buildingBrowserDataGrid.ScrollIntoView(r);
            }));
        }

        /// <summary>
        /// E.g. after ray cast: ensure row is expanded, select it, and bring it into view.
        /// </summary>
        public void SelectSingleObjectByIfcNode(IfcNode obj)
        {
            // The node's tree path is expanded first; if that fails nothing changes. Otherwise the
            // node becomes the sole selection and primary, as for a plain viewport click.
            if (!ViewModelLocator.BuildingTreeViewModel.TryExpandPathToIfcNode(obj, out var viewNode) || viewNode == null)
                return;

            ApplyBrowserSelectionState(new List<BuildingBrowserNode> { viewNode }, viewNode);
        }

        // Uncheck every building-storey toolbar button (tree checkbox toggles external filter).
        private void BuildingBrowserCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking each button runs its Unchecked handler, which restores the saved tree
            // because no switch is in progress.
            if (!(sender is CheckBox))
                return;

            foreach (var button in _buildingStoreyToolbarButtons)
                button.IsChecked = false;
        }

        private void CntxtMnuDeleteProperty_Click(object sender, RoutedEventArgs e)
        {
            // Deleting needs a selected editable PropertyTreeItem; a non-editable one only shows a
            // trace message.
            if (!(propertiesDataGrid.SelectedItem is PropertyTreeItem selected))
                return;

            if (selected.Seed.Editable == false)
            {
                txtTrace.Text = "This property can not be deleted!";
                return;
            }

            // An expanded set loses its own row and its visible child rows, and every child
            // property is removed from the owner before the set itself. A collapsed row is removed
            // from the grid and its owner alone.
            if (selected.IsExpanded)
            {
                var toRemove = new List<PropertyTreeItem> { selected }.Concat(selected.Children.OfType<PropertyTreeItem>()).ToList();
                foreach (var prop in toRemove)
                {
                    _propertyItems.Remove(prop);
                }
                if (selected.Children != null)
                {
                    foreach (var child in selected.Children.OfType<PropertyTreeItem>())
                        selected.Seed.PropertyOf.RemoveProperty(child.Seed);
                }
                selected.Seed.PropertyOf.RemoveProperty(selected.Seed);
            }
            else
            {
                _propertyItems.Remove(selected);
                selected.Seed.PropertyOf.RemoveProperty(selected.Seed);
            }

            propertiesDataGrid.ItemsSource = _propertyItems;
        }

        /// <summary>
        /// The MRU list is written before the windows close; closing every window of the
        /// application leaves no tool window open after the main one.
        /// </summary>
        private void onClose(object sender, EventArgs e)
        {
            // Save MRU list
            _fileService.WriteMRUToRegistry();

            foreach (Window window in Application.Current.Windows)
            {
                window.Close();
            }
        }

        private void btnAddPropertySet_Click(object sender, RoutedEventArgs e)
        {
            // Needs a primary browser node backed by an IFC object; a missing PropertySets list is
            // created first.
            if (_lastSelectedBrowserNode?.DerivedFrom == null) return;
            var selectedIfc = _lastSelectedBrowserNode.DerivedFrom;
            if (selectedIfc.PropertySets == null)
                selectedIfc.PropertySets = new List<IfcProperty>();

            PropertyTreeItem selected = propertiesDataGrid.SelectedItem as PropertyTreeItem;
            IfcProperty seedProperty = new IfcProperty(selectedIfc, "Name", "", IfcProperty.PropertySource.User, true);
            // need to add a subproperty to be able to expand and delete
            seedProperty.Children = new List<IfcProperty>
            {
                new IfcProperty(selectedIfc, "Name", "Value", IfcProperty.PropertySource.User, true)
            };
            // The new set is appended to the object's sets and its row to the end of the grid. For
            // example, with 7 rows it is inserted at index 7, that row's first cell becomes
            // current and editing starts.
            selectedIfc.PropertySets.Add(seedProperty);
            //get index, insert
            int itemIndex = _propertyItems.Count;
            _propertyItems.Insert(itemIndex, seedProperty.ToPropertyTreeItem());

            propertiesDataGrid.ItemsSource = _propertyItems;
            _ = propertiesDataGrid.Focus();
            propertiesDataGrid.CurrentCell = new DataGridCellInfo(propertiesDataGrid.Items[itemIndex], propertiesDataGrid.Columns[0]);
            _ = propertiesDataGrid.BeginEdit();
        }

        private void btnAddProperty_Click(object sender, RoutedEventArgs e)
        {
            // New properties attach to the primary node's IFC object; a missing PropertySets list
            // is created first.
            if (_lastSelectedBrowserNode?.DerivedFrom == null) return;
            var selectedIfc = _lastSelectedBrowserNode.DerivedFrom;
            if (selectedIfc.PropertySets == null)
                selectedIfc.PropertySets = new List<IfcProperty>();
            PropertyTreeItem selected = propertiesDataGrid.SelectedItem as PropertyTreeItem;
            // A selected non-editable set refuses new children, and a row with neither children
            // nor a parent is not a set, so it is rejected too.
            if (selected != null && selected.Children != null && selected.Seed.Editable == false)
            {
                txtTrace.Text = "This Property is not editable!";
                return;
            }

            if (selected == null || (selected.Children == null && selected.Parent == null))
            {
                txtTrace.Text = "Select a Property Set, or create a new one!";
                return;
            }

            int index = 0;
            IfcProperty item = new IfcProperty(selectedIfc, "Name", "Value", IfcProperty.PropertySource.User, true);
            PropertyTreeItem pti;

            // When a child row is selected, the new property goes into its parent set and its row
            // below the set's last child. For example, a parent at row 4 with children a, b and c
            // at rows 5–7 and b selected gives selectedChildIndex 2; after the add there are 4
            // children, so the index is 6 + 4 - 2 = 8, right after c.
            if (selected.Parent != null)
            {
                pti = item.ToPropertyTreeItem((PropertyTreeItem)selected.Parent);

                //if we selected a subchild, get the parent and insert new child
                int selectedChildIndex = 0;

                for (int i = 0; i < selected.Parent.Children.Count; i++)
                {
                    if (selected.Parent.Children[i].Equals(selected))
                        selectedChildIndex = i + 1;
                }

                selected = selected.Parent as PropertyTreeItem;
                selected.Seed.Children.Add(item);
                selected.Children.Add(pti);
                //calculate index
                index = propertiesDataGrid.SelectedIndex + selected.Children.Count - selectedChildIndex;
            }
            else
            {
                // When the set row itself is selected, the new row goes after its last child. For
                // example, a set at row 4 now having 3 children gives index 7.
                pti = item.ToPropertyTreeItem(selected);
                selected.Seed.Children.Add(item);
                selected.Children.Add(pti);
                //calculate index
                index = propertiesDataGrid.SelectedIndex + selected.Children.Count;
            }

            // A collapsed set is expanded by inserting all its children, including the new one,
            // right after the selected row, so the computed index is not used for this insertion.
            if (selected.IsExpanded == false)
            {
                selected.IsExpanded = true;
                for (int i = 0; i < selected.Children.Count; i++)
                {
                    _propertyItems.Insert(i + 1 + propertiesDataGrid.SelectedIndex, selected.Children[i]);
                }
            }
            else // insert into tree
            {
                // If the computed index lies past the end of the list, the row is appended
                // instead.
                try
                {
                    _propertyItems.Insert(index, pti);
                }
                catch (ArgumentOutOfRangeException)
                {
                    _propertyItems.Add(pti);
                }
            }

            propertiesDataGrid.ItemsSource = _propertyItems;
            _ = propertiesDataGrid.Focus();

            // The current cell falls back to the last row if the computed index is out of range.
            try
            {
                propertiesDataGrid.CurrentCell = new DataGridCellInfo(propertiesDataGrid.Items[index], propertiesDataGrid.Columns[0]);
            }
            catch (ArgumentOutOfRangeException)
            {
                propertiesDataGrid.CurrentCell = new DataGridCellInfo(propertiesDataGrid.Items[propertiesDataGrid.Items.Count - 1], propertiesDataGrid.Columns[0]);
            }

            _ = propertiesDataGrid.BeginEdit();
        }

        /// <summary>
        /// F2 starts editing the current cell; Delete goes through the same checks as the context
        /// menu's delete.
        /// </summary>
        internal void propertiesDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    _ = propertiesDataGrid.BeginEdit();
                    e.Handled = true;
                    break;

                case Key.Delete:
                    CntxtMnuDeleteProperty_Click(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Only template columns are handled. A non-editable property cancels the edit; otherwise
        /// the editor's text box gets focus with all text selected, so typing replaces the old
        /// text.
        /// </summary>
        private void propertiesDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            if (e.Column is DataGridTemplateColumn)
            {
                // Prevent editing of read-only properties
                if (e.Row.DataContext is PropertyTreeItem selectedItem && _lastSelectedBrowserNode != null)
                {
                    if (!selectedItem.Seed.Editable)
                    {
                        txtTrace.Text = "This Property is not editable!";
                        _ = propertiesDataGrid.CancelEdit();
                        return;
                    }
                }

                // https://learn.microsoft.com/en-us/archive/msdn-magazine/2008/september/foundations-edit-controls-in-the-wpf-datagrid 
                if (e.EditingElement is TextBox textBox)
                {
                    _ = textBox.Focus();
                    textBox.SelectAll();  // Select all text
                    return; // just handle the case, otherwise the next if triggers as well
                }

                // assume templated column
                if (e.Column.GetCellContent(e.Row) is FrameworkElement cellContent)
                {
                    // In a templated cell, the editor is found as the first TextBox anywhere in
                    // the cell content.
                    TextBox textBoxContent = FindVisualChild<TextBox>(cellContent);
                    if (textBoxContent != null)
                    {
                        _ = textBoxContent.Focus();
                        textBoxContent.SelectAll(); // Select all text
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search: it returns the first descendant of type T, checking each child
        /// before that child's own subtree, or null if none exists.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t)
                    return t;

                T result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Only committed edits are written back. The column is recognized by its header text
        /// "Name" or "Value", and both the tree item and its underlying IfcProperty get the new
        /// text.
        /// </summary>
        private void propertiesDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Change the ItemsSource
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // "Name" or "Value"
                TextBox currentEditor = e.EditingElement as TextBox;
                if (currentEditor == null)
                {
                    // for templated columns
                    if (e.EditingElement is ContentPresenter content)
                    {
                        currentEditor = FindVisualChild<TextBox>(content);
                    }
                }

                if (currentEditor != null)
                {
                    if (e.Row.DataContext is PropertyTreeItem selectedItem && _lastSelectedBrowserNode != null)
                    {
                        if (e.Column.Header.ToString() == "Name")
                        {
                            selectedItem.Name = (currentEditor).Text;
                            selectedItem.Seed.PropertyName = currentEditor.Text;
                        }
                        if (e.Column.Header.ToString() == "Value")
                        {
                            selectedItem.Value = (currentEditor).Text;
                            selectedItem.Seed.PropertyValue = currentEditor.Text;
                        }
                    }
                }
            }
        }

        internal void ClearBuildingDataGrid()
        {
            // Internal entry point that clears the selection, property grid and highlight.
            ClearBuildingTreeSelection();
        }

        /// <summary>
        /// Called when the filter menu item or toolbar button is checked by the user.
        /// </summary>
        private void Filter_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps the toolbar button in step when the filter is switched on from either control.
            _menuController.Filter_Checked(sender, e);
            btnFilter.IsChecked = true;
        }

        /// <summary>
        /// Called when the filter menu item or toolbar button is unchecked by the user.
        /// </summary>
        private void Filter_Unchecked(object sender, RoutedEventArgs e)
        {
            // Keeps the toolbar button in step when the filter is switched off from either
            // control.
            _menuController.Filter_Unchecked(sender, e);
            btnFilter.IsChecked = false;
        }

        /// <summary>
        /// Handle the FilterView window close event to keep UI state in sync.
        /// </summary>
        private void handleFilterWindowClosed()
        {
            // The menu controller and toolbar button are both reset when the filter window closes.
            _menuController.HandleFilterWindowClosed();
            btnFilter.IsChecked = false;
        }
    }
}
