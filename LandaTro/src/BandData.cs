/*
 * Describes one band strip of a carpet: its spiral diameter, a start and end position along the
 * carpet, bar totals and an offset. It moves that data between XML outline nodes and memory.
 * ReadXml and WriteXml use the same node names, so a band written by WriteXml reads back its name,
 * spiral diameter, offset and Y range. Compare reports the first differing field through
 * MsgBox.ShowFErr. The Carpet owner supplies the spiral settings, the offset conversion and the
 * ring length.
 */
using System;
using System.Xml;
using XMLExt;
using MProgUtils;

namespace LandaTro
{
    public class BandData {
        public short SpiralDs;      // in cm
        public int startY;          // in cm
        public int endY;            // in cm
        public double AreaBars;
        public int BarCount;
        public int miny;
        public int maxy;
        public int Offset;          // in cm
        public string Name;

        public BandData()
        {
            Name = "";
        }

        /// <summary>
        /// Falls back to a diameter of 0.012 and a length of 1.2 when the carpet's values are zero
        /// or negative, then multiplies the length by what the carpet's getfikgm gives for that
        /// diameter.
        /// </summary>
        public double SpiralWeight(Carpet carp)
        {
            double diam = (carp.TecComment_spiraldiam > 0) ? carp.TecComment_spiraldiam : 0.012;
            double length = (carp.TecComment_spirallen > 0) ? carp.TecComment_spirallen : 1.2;
            return length * carp.getfikgm(diam);
        }

        /// <summary>
        /// Checks the fields in a fixed order and returns at the first difference with the result
        /// of ShowFErr, or true when all seven match. AreaBars is compared with exact double
        /// equality.
        /// </summary>
        public bool Compare(BandData other)
        {
            if (SpiralDs != other.SpiralDs)
                return MsgBox.ShowFErr("BandData SprialDs difference");
            if (startY != other.startY)
                return MsgBox.ShowFErr("BandData startY difference {0} {1}", startY, other.startY);
            if (endY != other.endY)
                return MsgBox.ShowFErr("BandData endY difference");
            if (AreaBars != other.AreaBars)
                return MsgBox.ShowFErr("BandData AreaBars difference (diff diameters!)");
            if (BarCount != other.BarCount)
                return MsgBox.ShowFErr("BandData BarCount difference");
            if (miny != other.miny)
                return MsgBox.ShowFErr("BandData miny difference");
            if (maxy != other.maxy)
                return MsgBox.ShowFErr("BandData maxy difference");

            return true;
        }
        public BandData NewCopy()
        {
            BandData cp = new BandData();
            cp.SpiralDs = SpiralDs;
            cp.startY = startY;
            cp.endY = endY;
            cp.AreaBars = AreaBars;
            cp.BarCount = BarCount;
            cp.miny = miny;
            cp.maxy = maxy;
            return cp;
        }
        /// <summary>
        /// Length of the band along the carpet; for example, startY 20 and endY 380 give 360.
        /// </summary>
        public int Len()
        {
            return endY - startY;
        }
        /// <summary>
        /// Appends an SVertex with X, Y and a fixed LineAttribute of "0000" under the shape node
        /// and returns the new vertex.
        /// </summary>
        public XmlNode AddVertex(XmlNode shap, int x, int y)
        {
                XmlElement vert = shap.AddNode("SVertex");
                vert.AddNode("X", x.ToString());
                vert.AddNode("Y", y.ToString());
                vert.AddNode("LineAttribute", "0000");
                return vert;
        }
        /// <summary>
        /// A missing GenericInfo01, X or second-vertex Y makes the Parse calls throw
        /// FormatException. Only the first vertex's Y may be empty, and then startY is 0. The
        /// method returns true whenever it does not throw.
        /// </summary>
        public bool ReadXml(XmlNode bi)
        {
                Name = bi.InnerTxt("Name", "");
                SpiralDs = short.Parse(bi.InnerTxt("GenericInfo01", ""));
                Offset = int.Parse(bi.InnerTxt("X", ""));
                XmlNode shap = bi.FindNodeB("Shape", 0, true).FindNodeB("SVertex", 0, true);
                string tmpy = shap.InnerTxt("Y");
                startY = (tmpy == "") ? 0 : int.Parse(tmpy);
                shap = bi.FindNodeB("Shape", 0, true).FindNodeB("SVertex", 1, true);
                endY = int.Parse(shap.InnerTxt("Y"));
                return true;
        }
        public XmlNode WriteXml(XmlNode parent, int indx, Carpet owner)
        {
            int wdth = 9;

            XmlElement oline = parent.AddNode("Outline");
            oline.AddAttrib("Type", "mountpart");
            // For pxml owners the stored Offset is written; otherwise the owner converts this
            // band's offset with GetOtherOffset.
            if (owner.Ispxml)
                oline.AddNode("X", Offset.ToString());
            else
                oline.AddNode("X", owner.GetOtherOffset(this).ToString());
            oline.AddNode("Y", "0");
            oline.AddNode("Z", "0");
            oline.AddNode("Height", "0.8");
            oline.AddNode("Name", "Band " + indx.ToString());
            oline.AddNode("GenericInfo01", SpiralDs.ToString());
            oline.AddNode("GenericInfo02", owner.RingLen);
            oline.AddNode("MountingInstruction", "0");
            oline.AddNode("MountPartType", "00"); // "Hand/Fremdware" erst mal alles in einem Band
            oline.AddNode("Layer", "2"); // Fillings
            // The shape is a rectangle 18 wide centred on X 0, running from startY to endY. The
            // first two vertices must keep Y as startY and then endY, because ReadXml takes startY
            // from vertex 0 and endY from vertex 1.
            XmlElement shap = oline.AddNode("Shape");
            AddVertex(shap, wdth, startY);
            AddVertex(shap, wdth, endY);
            AddVertex(shap, -wdth, endY);
            AddVertex(shap, -wdth, startY);
            return oline;
        }
    }
}
