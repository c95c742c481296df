using BIMModule.ViewModels.TreeItem;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BIMModule.Types
{
    internal class ObraNexMaterial
    {
        private Material _material;
        public ObraNexMaterial() { }
        public ObraNexMaterial(ObraNexMaterialColor color)
        {
            _material = MaterialFromSbBimColor(color);
        }
        private static Material MaterialFromSbBimColor(ObraNexMaterialColor color)
        {
            // The channels are scRGB floats, normally in the range 0 to 1.
            Color col = Color.FromScRgb(color.Alpha, color.Red, color.Green, color.Blue);
            Brush brush = new SolidColorBrush(col);
            Material material;

            // Specular takes precedence over reflection, and reflection over diffuse; a specular
            // layer lies on a diffuse base. A specular factor of 0.5 gives a specular power of 50.
            if (color.SpecularFactor > 0)
                material = new MaterialGroup { Children = { new DiffuseMaterial(brush), new SpecularMaterial(brush, color.SpecularFactor * 100) } };

            else if (color.ReflectionFactor > 0)
                material = new EmissiveMaterial(brush);

            else
                material = new DiffuseMaterial(brush);

            // Frozen so the material can be shared between models and cannot be changed later.
            material.Freeze();

            return material;
        }

        /// <summary>
        /// Instances built with the parameterless constructor convert to null.
        /// </summary>
        public static implicit operator Material(ObraNexMaterial sbBimMaterial)
        {
            return sbBimMaterial._material;
        }
    }
}
