/*
 * Makes frozen copies of WPF 3D meshes, models and model groups shifted by a fixed vector, and
 * holds a fixed palette of display colors. TranslateModelGroup passes each direct GeometryModel3D
 * child to TranslateGeometryModel, which calls TranslateMesh to move the positions, and can record
 * in a map which copy came from which source model. ObraNexColors exposes one shared color
 * instance each for element categories, hover, selection and openings, with alpha below one only
 * for the three opening colors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BIMModule.Types;
namespace BIMModule.Helpers
{
    internal static class MeshGeometryTranslator
    {
        public static MeshGeometry3D TranslateMesh(MeshGeometry3D source, Vector3D delta)
        {
            // Only the positions are copied and shifted. Indices, normals and texture coordinates
            // are taken frozen (shared when the source's are frozen, else copied), because a pure
            // translation leaves them unchanged and freezing the mesh must not freeze the source's.
            var positions = new Point3DCollection(source.Positions.Count);
            foreach (var point in source.Positions)
                positions.Add(new Point3D(point.X + delta.X, point.Y + delta.Y, point.Z + delta.Z));
            // Freezing here makes the positions read-only before the mesh that owns them is
            // frozen.
            positions.Freeze();

            var translated = new MeshGeometry3D
            {
                Positions = positions,
                TriangleIndices = (Int32Collection)source.TriangleIndices?.GetAsFrozen(),
                Normals = (Vector3DCollection)source.Normals?.GetAsFrozen(),
                TextureCoordinates = (PointCollection)source.TextureCoordinates?.GetAsFrozen()
            };
            translated.Freeze();
            return translated;
        }

        public static GeometryModel3D TranslateGeometryModel(GeometryModel3D model, Vector3D delta)
        {
            // Models whose geometry is not a mesh are returned unshifted, as a frozen copy when
            // the model is not frozen. Materials and transforms are taken frozen the same way, so
            // freezing a group of copies leaves the source models changeable.
            if (!(model.Geometry is MeshGeometry3D mesh))
                return (GeometryModel3D)model.GetAsFrozen();

            var translated = new GeometryModel3D(TranslateMesh(mesh, delta), (Material)model.Material?.GetAsFrozen())
            {
                BackMaterial = (Material)model.BackMaterial?.GetAsFrozen(),
                Transform = (Transform3D)model.Transform?.GetAsFrozen()
            };
            // The tag is read through the dependency property because GeometryModel3D has no Tag
            // property of its own; an unset tag reads as null and is not copied.
            var tag = model.GetValue(FrameworkElement.TagProperty);
            if (tag != null)
                translated.SetValue(FrameworkElement.TagProperty, tag);
            // A mesh copy is returned unfrozen; TranslateModelGroup freezes it together with its
            // group.
            return translated;
        }

        /// <summary>
        /// Only direct GeometryModel3D children are copied; nested groups, lights and other Model3D
        /// kinds are left out. A null source gives an empty group.
        /// </summary>
        public static Model3DGroup TranslateModelGroup(
            Model3DGroup source,
            Vector3D delta,
            Dictionary<GeometryModel3D, GeometryModel3D> modelMap = null)
        {
            var translatedGroup = new Model3DGroup();
            if (source == null)
                return translatedGroup;

            foreach (var child in source.Children.OfType<GeometryModel3D>())
            {
                var translatedChild = TranslateGeometryModel(child, delta);
                // The map is keyed by source model, so a model listed twice among the children
                // maps to its last copy.
                if (modelMap != null)
                    modelMap[child] = translatedChild;
                translatedGroup.Children.Add(translatedChild);
            }

            // An empty group stays unfrozen and open to additions; a non-empty one is frozen along
            // with its children.
            if (translatedGroup.Children.Count > 0)
                translatedGroup.Freeze();

            return translatedGroup;
        }
    }
    /// <summary>
    /// Each getter returns the same instance every time, so a change to one of these objects is
    /// seen by every user of it.
    /// </summary>
    internal static class ObraNexColors
    {
        internal static ObraNexMaterialColor WallColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.7f,
            Green = 0.6f,
            Blue = 0.4f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor SlabColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.7f,
            Green = 0.7f,
            Blue = 0.75f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor ReBarColor { get; } = new ObraNexMaterialColor
        {
            Alpha = 1,
            Red = 0.962f,
            Green = 0.439f,
            Blue = 0.25f
        };
        internal static ObraNexMaterialColor ColumnColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.7f,
            Green = 0.7f,
            Blue = 0.3f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor BeamColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.4f,
            Green = 0.5f,
            Blue = 0.9f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor DefaultColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.6f,
            Green = 0.6f,
            Blue = 0.6f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor MouseOverColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.95f,
            Green = 0.95f,
            Blue = 0.95f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor SelectedColor { get; } = new ObraNexMaterialColor
        {
            Red = 0.1f,
            Green = 1.0f,
            Blue = 0.1f,
            Alpha = 1.0f
        };
        internal static ObraNexMaterialColor OpeningHighlightColor { get; } = new ObraNexMaterialColor
        {
            Alpha = 0.4f,
            Red = 0.9f,
            Green = 0.9f,
            Blue = 0.0f
        };

        internal static ObraNexMaterialColor OpeningDefaultColor { get; } = new ObraNexMaterialColor
        {
            Alpha = 0.2f,
            Red = 0.3f,
            Green = 0.3f,
            Blue = 1.0f
        };

        /// <summary>
        /// Shares the opening default's RGB and raises its alpha from 0.2 to 0.6, so hover changes
        /// only opacity.
        /// </summary>
        internal static ObraNexMaterialColor OpeningMouseOverColor { get; } = new ObraNexMaterialColor
        {
            Alpha = 0.6f,
            Red = 0.3f,
            Green = 0.3f,
            Blue = 1.0f
        };
    }
}
