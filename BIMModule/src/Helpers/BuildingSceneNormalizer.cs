/*
 * Moves a loaded building so the centre of its bounds sits at the world origin, recording the
 * applied shift in WorldOriginOffset. It then recalculates storey bounds and then building bounds
 * from the moved geometry.
 */
using BIMModule.Models.IfcProductModels;
using Geometry;

namespace BIMModule.Helpers
{
    public static class BuildingSceneNormalizer
    {
        private const double MinCenterMagnitudeToRecenter = 1.0;

        public static void RecenterToOrigin(Building building)
        {
            if (building == null) throw new ArgumentNullException(nameof(building));

            Point3 center = building.Bounds.GetCenter();
            double magnitude = Math.Sqrt(center.X * center.X + center.Y * center.Y + center.Z * center.Z);
            // A building whose centre lies within one model unit of the origin is left untouched,
            // and WorldOriginOffset is not written.
            if (magnitude < MinCenterMagnitudeToRecenter)
                return;

            // For a centre at (1000, 2000, 0) the translation is (-1000, -2000, 0) and the stored
            // offset is (1000, 2000, 0); adding the offset maps scene points back to model
            // coordinates.
            Vector3 translation = new Vector3(-center.X, -center.Y, -center.Z);
            building.WorldOriginOffset = new Vector3(center.X, center.Y, center.Z);

            // One cache is passed to every child, so all translations in this call share it.
            var meshTranslationCache = new Dictionary<System.Windows.Media.Media3D.GeometryModel3D, System.Windows.Media.Media3D.GeometryModel3D>();
            foreach (DrawableIfcNode child in building.Children)
                child.TranslateScene(translation, meshTranslationCache);

            RecalculateBounds(building);
        }

        /// <summary>
        /// Storeys are recalculated before the building, the same order used during loading.
        /// </summary>
        private static void RecalculateBounds(Building building)
        {
            foreach (var storey in building.BuildingStoreys)
            {
                storey.Bounds = new Bounds3D();
                storey.CalculateBounds();
            }

            building.Bounds = new Bounds3D();
            building.CalculateBounds();
        }
    }
}
