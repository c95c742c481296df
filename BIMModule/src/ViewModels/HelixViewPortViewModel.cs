/*
 * Holds the model group and edge points that a bound 3D viewport shows, raising PropertyChanged
 * whenever either one is assigned.
 */
using System.ComponentModel;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace BIMModule.ViewModels
{
    // ViewModel to give the Helix Viewer data to display
    public class HelixViewPortViewModel : INotifyPropertyChanged
    {
        private Model3DGroup _modelGroup;
        private Point3DCollection _edges;

        public event PropertyChangedEventHandler PropertyChanged;

        // the group of data for the Viewport to show
        public Model3DGroup ModelGroup { 
            get
            {
                return _modelGroup;
            }

            // Notifies on every assignment, even with the same instance. Changes made inside the
            // existing group raise nothing from this class.
            set
            {
                _modelGroup = value;
                OnPropertyChanged(nameof(ModelGroup));
            }
        }

        public Point3DCollection Edges { 
            get
            {
                return _edges;
            }
            set
            {
                _edges = value;
                OnPropertyChanged(nameof(Edges));
            }
        }

        /// <summary>
        /// Both start empty rather than null, so bindings have a value before any model is loaded.
        /// </summary>
        public HelixViewPortViewModel()
        {
            _modelGroup = new Model3DGroup();
            _edges = new Point3DCollection();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
