using System.ComponentModel;
using BIMModule.Helpers;

namespace BIMModule.ViewModels
{
    // This provides the data for the binding in LoadingBarView during file import.
    // Supports ID and labels to allow multiple concurrent loading bars.
    public class LoadingBarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the title has a default. Status starts empty and progress at 0 in both
        /// constructors.
        /// </summary>
        private string _loadingTitle = "Loading IFC...";
        private string _loadingStatus;
        private int _loadingProgress;

        public event PropertyChangedEventHandler PropertyChanged;

        //  Title of the bar
        public string LoadingTitle {
            get
            {
                return _loadingTitle;
            }
            set
            {
                _loadingTitle = value;
                OnPropertyChanged(nameof(LoadingTitle));
            }
        }

        // text explaining current steps
        public string LoadingStatus {
            get
            {
                return _loadingStatus;
            }
            set
            {
                _loadingStatus = value;
                OnPropertyChanged(nameof(LoadingStatus));
            }
        }

        // loading progress between 0-100
        public int LoadingProgress {
            get
            {
                return _loadingProgress;
            }
            set
            {
                 // Stored as given with no clamping, so callers must keep it within 0 to 100.
                 _loadingProgress = value;
                 OnPropertyChanged(nameof(LoadingProgress));
            }
        }

        // ID equal to the number of active loading bars during construction
        public int ID { get; private set; }

        public LoadingBarViewModel(int iD)
        {
            // The caller supplies the ID; nothing here counts active bars.
            ID = iD;
            _loadingStatus = string.Empty;
            _loadingProgress = 0;
        }

        // Default constructor. 
        // ID equal to the number of active loading bars during construction. 0 here
        public LoadingBarViewModel()
        {
            ID = 0;
            _loadingStatus = string.Empty;
            _loadingProgress = 0;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
