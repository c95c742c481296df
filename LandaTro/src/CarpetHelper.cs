/*
 * Declares an internal CarpetHelper class whose only member is an empty constructor.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using MProgUtils;
using XMLExt;
using GEOM;

namespace LandaTro
{
    class CarpetHelper
    {
        public CarpetHelper()
        {

        }
    }
}
