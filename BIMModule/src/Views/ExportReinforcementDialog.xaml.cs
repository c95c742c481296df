/*
 * Dialog that asks for a reinforcement export format, DXF or IFC, and whether to export only
 * visible items; callers read Format and VisibleOnly after DialogResult becomes true.
 */
using System.Windows;
using System.Windows.Controls;

namespace BIMModule.Views
{
    public partial class ExportReinforcementDialog : Window
    {
        public ReinforcementExportFormat Format { get; private set; } = ReinforcementExportFormat.Dxf;
        public bool VisibleOnly { get; private set; } = true;

        public ExportReinforcementDialog(Window owner, bool canExportIfc)
        {
            InitializeComponent();
            Owner = owner;
            // Without IFC support the IFC choice is disabled and DXF is checked.
            rbIfc.IsEnabled = canExportIfc;
            if (!canExportIfc) rbDxf.IsChecked = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than IFC being checked counts as DXF.
            Format = rbIfc.IsChecked == true ? ReinforcementExportFormat.Ifc : ReinforcementExportFormat.Dxf;
            VisibleOnly = chkVisibleOnly.IsChecked == true;
            DialogResult = true;
            Close();
        }
    }
}
