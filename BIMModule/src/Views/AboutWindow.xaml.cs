/*
 * About window owned by the main window; releasing the mouse over it closes it.
 */
using System.Windows;
using System.Windows.Input;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.Owner = mainWindow;
        }

        private void onWindowMouseUp(object sender, MouseEventArgs e)
        {
            this.Close();
        }
    }
}
