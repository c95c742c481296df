/*
 * Turns menu actions into calls on a FileService, on DisplayManager's static display flags and on
 * view-model singletons, and hands loading, closing and window handling back to delegates supplied
 * by the host. The host first passes its menu items through InitializeMenuItems and its delegates
 * through SetCallbacks, then keeps the current building and file name current with UpdateBuilding.
 * Handlers read these fields and skip any step whose field is still null. Display toggles copy a
 * menu item's check state into a DisplayManager flag, and SyncMenuStates copies the flags back
 * into the check marks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using BIMModule.ViewModels;
using BIMModule.Views;
using Geometry;

namespace BIMModule.Services;

public class MenuController
{
    private readonly FileService _fileService;
    /// <summary>
    /// Stays null until UpdateBuilding supplies a model. Saving, both exports, view reset and
    /// cutting-plane generation all return early without it.
    /// </summary>
    private Building? _building;
    /// <summary>
    /// Path of the loaded IFC file. Save, Save As and IFC reinforcement export read from it, so
    /// they do nothing while it is null.
    /// </summary>
    private string? _openedFilename;
    /// <summary>
    /// All menu item fields are optional. A null item makes the matching handler skip its
    /// check-mark and flag update.
    /// </summary>
    private MenuItem? _mnuShowOpenings;
    private MenuItem? _mnuShowOpeningsExcluded;
    private MenuItem? _mnuShowOpeningsOnly;
    private MenuItem? _mnuGenerateCuttingPlanes;
    private MenuItem? _mnuExportRf;
    private MenuItem? _mnuExportCs;
    private MenuItem? _mnuCutPlanesWindow;
    private MenuItem? _mnuShowEdges;
    private MenuItem? _mnuShowWireframeOnly;
    private MenuItem? _mnuRecentFiles;
    private MenuItem? _mnuFilter;
    private MenuItem? _mnuResetView;
    /// <summary>
    /// Awaited by both the Load handler and the recent-file handler, so loading goes through the
    /// host and not through this class.
    /// </summary>
    private Func<string, Task>? _loadIfcCallback;
    private Action<string>? _setTraceTextCallback;
    private Action? _closeApplicationCallback;
    private Action? _viewHomeCallback;
    private Action? _resetBuildingStoreyToolbarButtonsCallback;
    private MainWindow? _mainWindow;
    private Action? _showPreferencesWindowCallback;
    private Action<bool>? _showCuttingPlanesWindowCallback;
    /// <summary>
    /// Used only on exit, to close the cutting-planes window before the application closes.
    /// </summary>
    private Func<Window?>? _getCuttingPlanesWindowCallback;
    private Action<string>? _showProgressCallback;
    private Action? _hideProgressCallback;

    public MenuController(FileService fileService)
    {
        // A FileService is required because every file operation goes through it.
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
    }

    /// <summary>
    /// Every argument defaults to null, so a second call replaces all stored items and clears any
    /// item it leaves out.
    /// </summary>
    public void InitializeMenuItems(MenuItem? mnuShowOpenings = null, MenuItem? mnuShowOpeningsExcluded = null,
        MenuItem? mnuShowOpeningsOnly = null, MenuItem? mnuGenerateCuttingPlanes = null,
        MenuItem? mnuExportRf = null, MenuItem? mnuExportCs = null, MenuItem? mnuCutPlanesWindow = null,
        MenuItem? mnuShowEdges = null, MenuItem? mnuShowWireframeOnly = null,
        MenuItem? mnuRecentFiles = null, MenuItem? mnuFilter = null, MenuItem? mnuResetView = null)
    {
        _mnuShowOpenings = mnuShowOpenings;
        _mnuShowOpeningsExcluded = mnuShowOpeningsExcluded;
        _mnuShowOpeningsOnly = mnuShowOpeningsOnly;
        _mnuGenerateCuttingPlanes = mnuGenerateCuttingPlanes;
        _mnuExportRf = mnuExportRf;
        _mnuExportCs = mnuExportCs;
        _mnuCutPlanesWindow = mnuCutPlanesWindow;
        _mnuShowEdges = mnuShowEdges;
        _mnuShowWireframeOnly = mnuShowWireframeOnly;
        _mnuRecentFiles = mnuRecentFiles;
        _mnuFilter = mnuFilter;
        _mnuResetView = mnuResetView;
    }

    /// <summary>
    /// Like InitializeMenuItems, each call overwrites every delegate, and an omitted one becomes
    /// null and is then skipped.
    /// </summary>
    public void SetCallbacks(Func<string, Task>? loadIfcCallback = null,
        Action<string>? setTraceTextCallback = null, Action? closeApplicationCallback = null,
        Action? viewHomeCallback = null, Action? resetBuildingStoreyToolbarButtonsCallback = null,
        MainWindow? mainWindow = null, Action? showPreferencesWindowCallback = null,
        Action<bool>? showCuttingPlanesWindowCallback = null, Func<Window?>? getCuttingPlanesWindowCallback = null,
        Action<string>? showProgressCallback = null, Action? hideProgressCallback = null)
    {
        _loadIfcCallback = loadIfcCallback;
        _setTraceTextCallback = setTraceTextCallback;
        _closeApplicationCallback = closeApplicationCallback;
        _viewHomeCallback = viewHomeCallback;
        _resetBuildingStoreyToolbarButtonsCallback = resetBuildingStoreyToolbarButtonsCallback;
        _mainWindow = mainWindow;
        _showPreferencesWindowCallback = showPreferencesWindowCallback;
        _showCuttingPlanesWindowCallback = showCuttingPlanesWindowCallback;
        _getCuttingPlanesWindowCallback = getCuttingPlanesWindowCallback;
        _showProgressCallback = showProgressCallback;
        _hideProgressCallback = hideProgressCallback;
    }

    /// <summary>
    /// Call this after each load or unload so that later save and export clicks act on the current
    /// model and file.
    /// </summary>
    public void UpdateBuilding(Building? building, String? openedFilename)
    {
        _building = building;
        _openedFilename = openedFilename;
    }

    /// <summary>
    /// Switches only the seven items that need a loaded model. Edges, wireframe, recent files,
    /// filter and reset view keep their current state.
    /// </summary>
    public void SetMenuItemsEnabled(bool enabled)
    {
        if (_mnuShowOpenings != null)
            _mnuShowOpenings.IsEnabled = enabled;

        if (_mnuShowOpeningsExcluded != null)
            _mnuShowOpeningsExcluded.IsEnabled = enabled;

        if (_mnuShowOpeningsOnly != null)
            _mnuShowOpeningsOnly.IsEnabled = enabled;

        if (_mnuGenerateCuttingPlanes != null)
            _mnuGenerateCuttingPlanes.IsEnabled = enabled;

        if (_mnuExportRf != null)
            _mnuExportRf.IsEnabled = enabled;

        if (_mnuExportCs != null)
            _mnuExportCs.IsEnabled = enabled;

        if (_mnuCutPlanesWindow != null)
            _mnuCutPlanesWindow.IsEnabled = enabled;
    }

    /// <summary>
    /// Rebuilds the submenu from scratch on every call, so entries never pile up.
    /// </summary>
    public void UpdateMnuRecents()
    {
        if (_mnuRecentFiles == null)
            return;

        _mnuRecentFiles.Items.Clear();

        if (_fileService.RecentFiles.Any())
        {
            _mnuRecentFiles.IsEnabled = true;
            // Caps the list at eight entries, taken in FileService.RecentFiles order. For example,
            // 12 recent files give the first 8, and 3 give all 3.
            int max = _fileService.RecentFiles.Count < 8 ? _fileService.RecentFiles.Count : 8;
            for (int i = 0; i < max; i++)
            {
                MenuItem mnu = new MenuItem();
                // The quoted dots make the separators literal, so 2024-03-05 shows as "2024.03.05"
                // whatever the culture. RecentFileMnuItem_Click looks the file up by this exact
                // header text, so any change here must still match FileService.GetByMnuHeader.
                mnu.Header = _fileService.RecentFiles[i].LastOpened.ToString("yyyy'.'MM'.'dd") + "\t" +
                             _fileService.RecentFiles[i].GetFileName();
                mnu.Click += RecentFileMnuItem_Click;

                _mnuRecentFiles.Items.Add(mnu);
            }
        }
        else
        {
            // An empty history leaves a disabled, childless submenu.
            _mnuRecentFiles.IsEnabled = false;
        }
    }

    public async void OnMnuLoad_Click(object sender, RoutedEventArgs e)
    {
        // A cancelled dialog returns null and nothing is loaded.
        string? fileName = _fileService.ShowOpenFileDialog("IFC files (*.ifc)|*.ifc");

        if (fileName != null && _loadIfcCallback != null)
        {
            await _loadIfcCallback(fileName);
        }
    }

    public void OnMnuSave_Click(object sender, RoutedEventArgs e)
    {
        if (_openedFilename == null || _building == null)
            return;

        // The opened file is passed as both the source and the destination, so the model is
        // written back over the file it was read from.
        _fileService.SaveIfc(_openedFilename, _openedFilename, _building);
        _setTraceTextCallback?.Invoke($"File saved successfully to: {_openedFilename}");
    }

    public void OnMnuSaveAs_Click(object sender, RoutedEventArgs e)
    {
        string? fileName = _fileService.ShowSaveFileDialog("IFC (*.ifc)|*.ifc", null);

        // A cancelled dialog ends here. With no model or file name loaded, the chosen name is
        // discarded without writing anything.
        if (fileName != null)
        {
            if (_openedFilename == null || _building == null)
                return;

            _fileService.SaveIfc(_openedFilename, fileName, _building);
            _setTraceTextCallback?.Invoke($"File saved successfully to: {fileName}");
        }
    }

    /// <summary>
    /// Steps: the options dialog, then a format-dependent save dialog, then collecting the bars,
    /// then either an async DXF export or a synchronous IFC write. Cancelling either dialog ends
    /// the export.
    /// </summary>
    public async void OnExportReinforcement_Click(object sender, RoutedEventArgs e)
    {
        if (_building == null || _mainWindow == null)
            return;

        ExportReinforcementDialog optionsDialog = new ExportReinforcementDialog(
            _mainWindow,
            _openedFilename != null);

        if (optionsDialog.ShowDialog() != true)
            return;

        // Dxf maps to "dxf". Every other format value falls through to "ifc" and to the IFC filter
        // below.
        string extension = optionsDialog.Format == ReinforcementExportFormat.Dxf ? "dxf" : "ifc";
        string filter = optionsDialog.Format == ReinforcementExportFormat.Dxf
            ? "Drawing Exchange (*.dxf)|*.dxf"
            : "IFC (*.ifc)|*.ifc";

        string defaultFileName = BuildReinforcementExportDefaultFileName(_openedFilename, extension);

        string? fileName = _fileService.ShowSaveFileDialog(filter, defaultFileName);
        if (fileName == null)
            return;

        // The bars are gathered only after a file name is chosen, so the "nothing to export"
        // message can appear after the user has already picked a name.
        List<ReBar> reinforcement = GetReinforcementForExport(_building, optionsDialog.VisibleOnly);
        if (reinforcement.Count == 0)
        {
            MessageBox.Show(_mainWindow, "No reinforcement to export.", "Export Reinforcement",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (optionsDialog.Format == ReinforcementExportFormat.Dxf)
        {
            // The finally block hides the progress display even if the export throws. The
            // exception itself still propagates.
            try
            {
                _showProgressCallback?.Invoke("Exporting reinforcement to DXF…");
                await _fileService.ExportReinforcementToDxfAsync(_building, fileName, reinforcement);
                _setTraceTextCallback?.Invoke($"Reinforcement exported to: {fileName}");
            }
            finally
            {
                _hideProgressCallback?.Invoke();
            }
            return;
        }

        // IFC export writes the bars using the opened file, so without its name the export stops
        // silently.
        if (_openedFilename == null)
            return;

        // Cast converts each ReBar at runtime to the IfcNode element type that SaveIfcObjects
        // takes.
        List<IfcNode> exportObjects = reinforcement.Cast<IfcNode>().ToList();

        _fileService.SaveIfcObjects(_openedFilename, fileName, exportObjects);
        _setTraceTextCallback?.Invoke($"Reinforcement exported to: {fileName}");
    }

    /// <summary>
    /// Keeps the opened file's base name and appends "_filtered". For example,
    /// "C:\models\house.ifc" with "dxf" gives "house_filtered.dxf", while a null or empty name
    /// gives "reinforcement_filtered.ifc".
    /// </summary>
    private static string BuildReinforcementExportDefaultFileName(string? openedFilename, string extension)
    {
        string baseName = string.IsNullOrEmpty(openedFilename)
            ? "reinforcement"
            : Path.GetFileNameWithoutExtension(openedFilename);

        return baseName + "_filtered." + extension;
    }

    private static List<ReBar> GetReinforcementForExport(Building building, bool visibleOnly)
    {
        List<ReBar> all = building.GetReinforcement();
        // When visibleOnly is false, the list from GetReinforcement is returned unfiltered. When
        // it is true, a new list holds only the bars whose Visible flag is set.
        return visibleOnly ? all.Where(r => r.Visible).ToList() : all;
    }

    /// <summary>
    /// Exports the planes currently held by the shared CuttingPlanesViewModel. The export runs
    /// synchronously on the calling thread.
    /// </summary>
    public void OnBuildingExportDxf_Click(object sender, RoutedEventArgs e)
    {
        if (_building == null)
            return;

        string? fileName = _fileService.ShowSaveFileDialog("Drawing Exchange (*.dxf)|*.dxf", null);

        if (fileName != null)
        {
            _fileService.ExportCrossSectionsToDxf(_building,
                ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes, fileName);
        }
    }

    public void OnMnuExit_Click(object sender, RoutedEventArgs e)
    {
        // The cutting-planes window is closed before the application-close callback runs.
        var window = _getCuttingPlanesWindowCallback?.Invoke();
        window?.Close();
        _closeApplicationCallback?.Invoke();
    }

    public async void RecentFileMnuItem_Click(object sender, RoutedEventArgs e)
    {
        // Only menu items are handled. The header is used as the lookup key built in
        // UpdateMnuRecents, and a non-string header becomes "".
        if (sender is MenuItem menuItem && _loadIfcCallback != null)
        {
            RecentFile? rf = _fileService.GetByMnuHeader(menuItem.Header as String ?? "");

            // A header that matches no recent file does nothing.
            if (rf != null)
            {
                await _loadIfcCallback(rf.Path);
            }
        }
    }

    public void OnResetView_Click(object sender, RoutedEventArgs e)
    {
        // A missing building, or one with no children, leaves the view untouched.
        if (_building == null || _building.Children.Count == 0)
            return;

        _resetBuildingStoreyToolbarButtonsCallback?.Invoke();

        // Each reset sets a check mark and its DisplayManager flag together, so menu and display
        // agree. Openings and wireframe are turned off, and edges are turned on.
        if (_mnuShowOpenings != null)
        {
            _mnuShowOpenings.IsChecked = false;
            DisplayManager.ShowOpenings = false;
        }

        if (_mnuShowOpeningsExcluded != null)
        {
            _mnuShowOpeningsExcluded.IsChecked = false;
            DisplayManager.ShowOpeningsExcluded = false;
        }

        if (_mnuShowOpeningsOnly != null)
        {
            _mnuShowOpeningsOnly.IsChecked = false;
            DisplayManager.ShowOpeningsOnly = false;
        }

        if (_mnuShowWireframeOnly != null)
        {
            _mnuShowWireframeOnly.IsChecked = false;
            DisplayManager.DisplayWireFrameOnly = false;
        }

        if (_mnuShowEdges != null)
        {
            _mnuShowEdges.IsChecked = true;
            DisplayManager.DisplayEdges = true;
        }

        // Tree visibility and flags are set before the single RefreshDisplay, so one redraw
        // reflects all of them. The camera returns home last.
        ViewModelLocator.BuildingTreeViewModel.ShowAllVisible();
        DisplayManager.RefreshDisplay();
        _viewHomeCallback?.Invoke();
    }

    /// <summary>
    /// Each toggle handler reads the item's check state as it stands when Click fires and copies it
    /// into the matching DisplayManager flag.
    /// </summary>
    public void OnShowEdges_Click(object sender, RoutedEventArgs e)
    {
        if (_mnuShowEdges != null)
        {
            DisplayManager.DisplayEdges = _mnuShowEdges.IsChecked;
        }
    }

    public void OnShowWireFrameOnly_Click(object sender, RoutedEventArgs e)
    {
        if (_mnuShowWireframeOnly != null)
        {
            DisplayManager.DisplayWireFrameOnly = _mnuShowWireframeOnly.IsChecked;
        }
    }

    public void OnShowOpenings_Click(object sender, RoutedEventArgs e)
    {
        if (_mnuShowOpenings != null)
        {
            DisplayManager.ShowOpenings = _mnuShowOpenings.IsChecked;
        }
    }

    public void OnShowOpeningsOnly_Click(object sender, RoutedEventArgs e)
    {
        if (_mnuShowOpeningsOnly != null)
        {
            DisplayManager.ShowOpeningsOnly = _mnuShowOpeningsOnly.IsChecked;
        }
    }

    public void OnShowOpeningsExcluded_Click(object sender, RoutedEventArgs e)
    {
        if (_mnuShowOpeningsExcluded != null)
        {
            DisplayManager.ShowOpeningsExcluded = _mnuShowOpeningsExcluded.IsChecked;
        }
    }

    /// <summary>
    /// The check mark is forced to true before the filter opens through its view-model command.
    /// </summary>
    public void Filter_Checked(object sender, RoutedEventArgs e)
    {
        if (_mnuFilter != null)
        {
            _mnuFilter.IsChecked = true;
        }

        ViewModelLocator.FilterViewModel.OpenCommand.Execute(null);
    }

    /// <summary>
    /// Mirrors Filter_Checked: the check mark is cleared, then the filter closes through
    /// CloseCommand.
    /// </summary>
    public void Filter_Unchecked(object sender, RoutedEventArgs e)
    {
        if (_mnuFilter != null)
        {
            _mnuFilter.IsChecked = false;
        }

        ViewModelLocator.FilterViewModel.CloseCommand.Execute(null);
    }

    /// <summary>
    /// Only clears the check mark. It does not run CloseCommand, so it suits a filter window that
    /// has already closed.
    /// </summary>
    public void HandleFilterWindowClosed()
    {
        if (_mnuFilter != null)
        {
            _mnuFilter.IsChecked = false;
        }
    }

    /// <summary>
    /// Each click creates and shows a new About window that is not modal.
    /// </summary>
    public void OnAbout_Click(object sender, RoutedEventArgs e)
    {
        if (_mainWindow != null)
        {
            AboutWindow aw = new AboutWindow(_mainWindow);
            aw.Show();
        }
    }

    public void OnPreferences_Click(object sender, RoutedEventArgs e)
    {
        _showPreferencesWindowCallback?.Invoke();
    }

    /// <summary>
    /// Turns on plane display and opens the planes window before adding any planes. Each storey's
    /// planes are named after the storey with a one-based number; for example, three planes on
    /// "Level 1" become "Level 1 1", "Level 1 2" and "Level 1 3". No planes are removed here, so
    /// each run adds a new set.
    /// </summary>
    public void OnGenerateCuttingPlanes_Click(object sender, RoutedEventArgs e)
    {
        if (_building == null)
            return;

        DisplayManager.CutPlanesVisible = true;
        _showCuttingPlanesWindowCallback?.Invoke(true);

        foreach (var buildingStorey in _building.BuildingStoreys)
        {
            List<Plane> cutPlanes = buildingStorey.CoverWithCutPlanes();
            for (int i = 0; i < cutPlanes.Count; i++)
            {
                CuttingPlane cuttingPlane = CuttingPlane.FromPointAndNormal(cutPlanes[i].PointOnPlane(), cutPlanes[i].Normal);
                cuttingPlane.Name = buildingStorey.Name + " " + (i + 1);
                RayCastManager.AddCuttingPlane(cuttingPlane);
            }
        }
    }

    /// <summary>
    /// Flag, check mark and window are set together so all three stay in step.
    /// </summary>
    public void OnShowCuttingPlanes_Checked(object sender, RoutedEventArgs e)
    {
        DisplayManager.CutPlanesVisible = true;

        if (_mnuCutPlanesWindow != null)
        {
            _mnuCutPlanesWindow.IsChecked = true;
        }

        _showCuttingPlanesWindowCallback?.Invoke(true);
    }

    /// <summary>
    /// Same as the checked handler but switches all three off.
    /// </summary>
    public void OnShowCuttingPlanes_Unchecked(object sender, RoutedEventArgs e)
    {
        DisplayManager.CutPlanesVisible = false;
        if (_mnuCutPlanesWindow != null)
        {
            _mnuCutPlanesWindow.IsChecked = false;
        }

        _showCuttingPlanesWindowCallback?.Invoke(false);
    }

    /// <summary>
    /// Only clears the check mark. DisplayManager.CutPlanesVisible keeps its value.
    /// </summary>
    public void HandleCuttingPlaneWindowClosed()
    {
        if (_mnuCutPlanesWindow != null)
        {
            _mnuCutPlanesWindow.IsChecked = false;
        }
    }

    /// <summary>
    /// Copies every DisplayManager flag into its check mark. Call it after the flags change
    /// elsewhere so the menu shows the real state.
    /// </summary>
    public void SyncMenuStates()
    {
        if (_mnuShowEdges != null)
        {
            _mnuShowEdges.IsChecked = DisplayManager.DisplayEdges;
        }

        if (_mnuShowWireframeOnly != null)
        {
            _mnuShowWireframeOnly.IsChecked = DisplayManager.DisplayWireFrameOnly;
        }

        if (_mnuShowOpenings != null)
        {
            _mnuShowOpenings.IsChecked = DisplayManager.ShowOpenings;
        }

        if (_mnuShowOpeningsOnly != null)
        {
            _mnuShowOpeningsOnly.IsChecked = DisplayManager.ShowOpeningsOnly;
        }

        if (_mnuShowOpeningsExcluded != null)
        {
            _mnuShowOpeningsExcluded.IsChecked = DisplayManager.ShowOpeningsExcluded;
        }

        if (_mnuCutPlanesWindow != null)
        {
            _mnuCutPlanesWindow.IsChecked = DisplayManager.CutPlanesVisible;
        }
    }
}
