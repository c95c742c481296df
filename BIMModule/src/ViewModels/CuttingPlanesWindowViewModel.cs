/*
 * Collects cutting planes raised by ray-cast picking and by the manual cutting-plane view into one
 * observable list, and refreshes the display after each addition. Construction moves both event
 * subscriptions from the instance held by ViewModelLocator to the new instance, so planes stop
 * reaching the replaced one. The class also picks the bounds-cube face whose normal is closest to
 * a given normal, and tests whether a hit 3D model is one of the planes.
 */
using BIMModule.Helpers;
using BIMModule.Types;
using BIMModule.Views;
using Geometry;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using Face3D = BIMModule.Types.Face3D;

namespace BIMModule.ViewModels
{
    public class CuttingPlanesWindowViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<BIMModule.Types.CuttingPlane> CuttingPlanes { get; } = new();
        public static Face3D[] BoundsCubeFaces { get; internal set; }
        public Point3 AxisCenterPoint { get; internal set; }

        public CuttingPlanesWindowViewModel()
        {
            // The instance this one replaces stops collecting planes.
            if (ViewModelLocator.CuttingPlanesViewModel != null)
            {
                RayCastManager.OnCuttingPlaneAdded -= ViewModelLocator.CuttingPlanesViewModel.AddCutplane;
                ManualCuttingPlaneVIew.OnCuttingPlaneAdded -= ViewModelLocator.CuttingPlanesViewModel.AddCutplane;
            }
            RayCastManager.OnCuttingPlaneAdded += AddCutplane;
            ManualCuttingPlaneVIew.OnCuttingPlaneAdded += AddCutplane;
        }

        private void AddCutplane(BIMModule.Types.CuttingPlane cuttingPlane)
        {
            CuttingPlanes.Add(cuttingPlane);
            DisplayManager.RefreshDisplay();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// This method returns the matching bounds cube face, no matter the basis/orientation
        /// </summary>
        /// <param name="meshNormal">The normal to match</param>
        public Face3D GetMatchingBoundsCubeFace(Vector3 meshNormal)
        {
            // The face list is cached in a static property and rebuilt only when it is null or
            // does not have six faces. The match reads only each face's Plane.Normal, and a fixed
            // 0 to 10 cube supplies the six orientations.
            if (BoundsCubeFaces == null || BoundsCubeFaces.Length != 6)
            {
                Geometry.Bounds3D bounds = new Geometry.Bounds3D()
                {
                    Xmin = 0,
                    Xmax = 10,
                    Ymin = 0,
                    Ymax = 10,
                    Zmin = 0,
                    Zmax = 10
                };

                BoundsCubeFaces = GeometryProxy.BoundsToCubeFaces(bounds, 1);
            }

            //from the bounds cube faces find the matching normal basis
            double maxAngle = double.MaxValue;
            // The smallest angle wins, and on a tie the earlier face is kept. For a normal of
            // (0,0,1), the +Z face is at 0°, the side faces at 90° and the -Z face at 180°.
            Face3D matchingBoundsFace = BoundsCubeFaces[0];

            foreach (Face3D boundsFace in BoundsCubeFaces) //find the face with the closest normal
            {
                double angle = Vector3.AngleBetween(boundsFace.Plane.Normal, meshNormal);

                if (angle < maxAngle)
                {
                    maxAngle = angle;
                    matchingBoundsFace = boundsFace;
                }
            }
            return matchingBoundsFace;
        }

        internal bool ContainsModel(GeometryModel3D modelHit)
        {
            // Each plane is cast to GeometryModel3D, and Contains compares the hit model against
            // those casts.
            return CuttingPlanes.Select(cp => (GeometryModel3D)cp).Contains(modelHit);
        }
    }
}
