using System.Windows;
using System.Windows.Input;
using BIMModule.ViewModels;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for FilterView.xaml
    /// </summary>
    public partial class FilterView : Window
    {
        public FilterView(FilterViewModel viewModel)
        {
            InitializeComponent();

            // Restore default filter selections
            viewModel.ResetFiltersCommand.Execute(null);

            // Wire the view-to-viewmodel event
            viewModel.RequestClose += (s, e) => this.Hide();
            viewModel.RequestOpen += (_, _) =>
            {
                // The owner is taken from the main window on the first open where one exists.
                if (Owner == null 
                    && Application.Current?.MainWindow is not null) // avoid CS8604
                    Owner = Application.Current.MainWindow; 

                // Calling Show on a visible window is skipped; Activate still brings it to the
                // front on repeated requests.
                if (!IsVisible)
                    Show();

                Activate();
            };

            // Set the ViewModel as the DataContext
            this.DataContext = viewModel;
        }

        // Drag to move window
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
