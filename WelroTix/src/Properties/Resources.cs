/*
 * Looks up four bitmaps by name in the assembly's embedded PxmlGen.Properties.Resources set; each
 * property read calls GetObject again and casts its result to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace PxmlGen.Properties {
    /// <summary>
    /// The images of Properties/Resources.resx.
    /// </summary>
    internal static class Resources {
        /// <summary>
        /// The manager is built once, when the class is first used.
        /// </summary>
        static readonly ResourceManager manager = new ResourceManager("PxmlGen.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap progress2 => (Bitmap)manager.GetObject("progress2");
        internal static Bitmap hundegger2 => (Bitmap)manager.GetObject("hundegger2");
        internal static Bitmap bandactive => (Bitmap)manager.GetObject("bandactive");
        internal static Bitmap bandinactive => (Bitmap)manager.GetObject("bandinactive");
    }
}
