namespace BIMModule.ViewModels
{
    public static class ViewModelLocator
    {
        #region Public Fields

        // get the viewport and parts declared in the view model to use in the code behind
        // and parsing pipeline
        public static LoadingBarViewModel LoadingBarViewModel = new LoadingBarViewModel();
        public static HelixViewPortViewModel HelixViewPortViewModel = new HelixViewPortViewModel();
        public static BuildingTreeViewModel BuildingTreeViewModel = new BuildingTreeViewModel();
        public static CuttingPlanesWindowViewModel CuttingPlanesViewModel = new CuttingPlanesWindowViewModel();
        public static FilterViewModel FilterViewModel = new FilterViewModel();
        #endregion Public Fields

        #region Public Methods

        // initialize before parsing .ifc file and before displaying UI or BimViewerRoot
        public static void InitVMs()
        {
            // Every instance is replaced. Bindings and event handlers attached to the previous
            // instances keep pointing at the old objects, so call this before views bind.
            LoadingBarViewModel = new LoadingBarViewModel();
            HelixViewPortViewModel = new HelixViewPortViewModel();
            BuildingTreeViewModel = new BuildingTreeViewModel();
            CuttingPlanesViewModel = new CuttingPlanesWindowViewModel();
            FilterViewModel = new FilterViewModel();
        }
        #endregion Public Methods
    }
}
