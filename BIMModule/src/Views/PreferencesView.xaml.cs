/*
 * Preferences window whose code only hides it on close, so the instance can be reused, and lets
 * the left mouse button drag it by its title bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BIMModule.Views
{
    public partial class PreferencesView : Window
    {
        public PreferencesView()
        {
            InitializeComponent();
        }

        // Close window
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hide, not Close: WPF cannot show a window again once it has been closed.
            this.Hide();
        }

        // Drag to move window
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

    }
}
