/*
 * Loading bar window whose only code makes the application's main window its owner.
 */
using System.Windows;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for LoadingBarView.xaml
    /// </summary>
    public partial class LoadingBarView : Window
    {
        public LoadingBarView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
