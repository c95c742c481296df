/*
 * Holds a named RGBA colour with float channels, plus diffuse, reflection and specular factors
 * that a material can be built from. A blank name reads back as an empty string.
 */
using BIMModule.ViewModels.TreeItem;
using System.Windows.Media.Media3D;

namespace BIMModule.Types
{
    public class ObraNexMaterialColor
    {
        private string _name;

        /// <summary>
        /// Readonly, so only the seven-argument constructor sets these; the named constructors
        /// leave all three at 0, including DiffuseFactor.
        /// </summary>
        public readonly float DiffuseFactor;
        public readonly float ReflectionFactor;
        public readonly float SpecularFactor;


        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public float Alpha { get; set; }


        public string Name 
        {
            get
            {
                // Null, empty or whitespace-only names read back as an empty string instead of the
                // stored value.
                if (string.IsNullOrWhiteSpace(_name)) return "";
                else return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// Assigned by both unnamed constructors, so those colours report this text as their name.
        /// </summary>
        private readonly string _default_name = "_defaultColorName";


        public ObraNexMaterialColor() 
        {
            this._name = _default_name;
        }

        public ObraNexMaterialColor(string name, float red, float green, float blue, float alpha = 1f)
        {
            this._name = name;
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>
        /// Narrows each double channel to float before delegating; alpha defaults to 1, and no
        /// factors are set.
        /// </summary>
        public ObraNexMaterialColor(string name, double red, double green, double blue, double alpha = 1) : this(name, (float)red, (float)green, (float)blue, (float)alpha) { }

        

        /// <summary>
        /// The only constructor that sets the three factors; defaults give a plain diffuse colour
        /// with factor 1.
        /// </summary>
        public ObraNexMaterialColor(float red, float green, float blue, float alpha = 1, float diffuseFactor = 1, float reflectionFactor = 0, float specularFactor = 0)
        {
            this._name = _default_name;
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
            this.Alpha = alpha;

            this.DiffuseFactor = diffuseFactor;
            this.ReflectionFactor = reflectionFactor;
            this.SpecularFactor = specularFactor;
        }
    }
}
