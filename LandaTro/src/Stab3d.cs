/*
 * Represents one bar with a position across the carpet (QuerMas), a position along it (Offset), a
 * length, a diameter, a position label and a piece count. Bars are read from tec text lines and
 * from XML Bar nodes, and written back as XML. Compare matches two bars field by field. When the
 * bars come from different source types, it uses the Carpet to convert the across position.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Xml;
using System.Windows.Forms;
using XMLExt;
using MProgUtils;

namespace LandaTro
{
    public class Stab3d {
        public int Offset;
        public int Len;
        public int QuerMas;
        public int Ds;   // diameter
        public string Pos;
        public int Stck;

        /// <summary>
        /// Defaults are the position label "unknown" and a piece count of 1; the numeric fields
        /// start at 0.
        /// </summary>
        public Stab3d() {
            Pos = "unknown";
            Stck = 1;
        }
  
        public Stab3d ( Stab3d source )
        {
            Offset = source.Offset;
            Len = source.Len;
            QuerMas = source.QuerMas;
            Ds = source.Ds;
            Pos = source.Pos;
            Stck = source.Stck;
        }

        public void Print(string msg = "Bar")
        {
            string txt = string.Format("offset {0}\nLen {1}\nDs {2}", Offset, Len, Ds);
            MessageBox.Show(txt, msg);
        }

        /// <summary>
        /// With difftypes, the other bar's QuerMas is converted by cp.GetOtherQuerMas before
        /// comparing; otherwise the stored values are compared directly. Returns at the first
        /// difference with ShowFErr's result.
        /// </summary>
        public bool Compare(Stab3d other, bool difftypes, Carpet cp)
        {
            if (Offset != other.Offset)
                return MsgBox.ShowFErr("Bar Offset difference");
            if (difftypes)
            {
                int otherQuerMas = cp.GetOtherQuerMas(other);
                if (QuerMas != otherQuerMas)
                    return MsgBox.ShowFErr("Bar QuerMas difference tec <> pxml {0} vs {1}", QuerMas, otherQuerMas);
            }
            else
            {
                if (QuerMas != other.QuerMas)
                    return MsgBox.ShowFErr("Bar QuerMas difference {0} vs {1}", QuerMas, other.QuerMas);
            }
            if (Len != other.Len)
                return MsgBox.ShowFErr("Bar Len difference");
            if (Ds != other.Ds)
                return MsgBox.ShowFErr("Bar Ds difference");
            if (Pos != other.Pos)
                return MsgBox.ShowFErr("Bar Pos difference");

            return true;
        }
        /// <summary>
        /// Circular cross-section, π·Ds²/4, in the square of the Ds unit; Ds 12 gives about 113.1.
        /// </summary>
        public double BarSectArea()
        {
            return Math.PI * Ds * Ds * 0.25;
        }
        /// <summary>
        /// Leading whitespace is removed and TrimSpacesBetweenString is applied before splitting on
        /// single spaces. Exactly five fields are required, in the order QuerMas, Offset, Len, Ds,
        /// Pos; "  5 120 400 12 P1" gives QuerMas 5, Offset 120, Len 400, Ds 12 and Pos "P1". A
        /// wrong field count returns false, and a non-integer number throws FormatException.
        /// </summary>
        public bool ReadTec(string line)
        {
            line = Regex.Replace(line, "^\\s+", "");
            line = Regex.Replace(line, "^\\s+$", "");
            line = line.TrimSpacesBetweenString();
            string[] spl = line.Split(' ');
            if (spl.Length != 5)
                return false;
            QuerMas = int.Parse(spl[0], CultureInfo.InvariantCulture);
            Offset = int.Parse(spl[1], CultureInfo.InvariantCulture);
            Len = int.Parse(spl[2], CultureInfo.InvariantCulture);
            Ds = int.Parse(spl[3], CultureInfo.InvariantCulture);
            Pos = spl[4];

            return true;
        }
        /// <summary>
        /// Diameter and the first Segment's L are required, while an empty X or Y becomes 0. X
        /// holds the across position and Y the offset along the carpet, as in WriteXml.
        /// </summary>
        public bool ReadXml(XmlNode nod)
        {
            Ds = int.Parse(nod.InnerTxt("Diameter"));
            string y = nod.InnerTxt("Y");
            Offset = (y == "") ? 0 : int.Parse(y);
            string x = nod.InnerTxt("X");
            QuerMas = (x == "") ? 0 : int.Parse(x);
            Len = int.Parse(nod.FindNodeB("Segment", 0, true).InnerTxt("L"));
            Pos = nod.InnerTxt("Pos");
            return true;
        }
        /// <summary>
        /// PieceCount is always written as 1 and Z as 0. For non-pxml owners, the across position
        /// is first converted by GetOtherQuerMas.
        /// </summary>
        public XmlNode WriteXml(XmlNode parent, Carpet owner)
        {
            XmlElement ins = parent.AddNode("Bar");
            ins.AddNode("PieceCount", "1");
            ins.AddNode("Diameter", Ds.ToString());
            if (owner.Ispxml)
                ins.AddNode("X", QuerMas.ToString());
            else
                ins.AddNode("X", owner.GetOtherQuerMas(this).ToString());
            ins.AddNode("Y", Offset.ToString());
            ins.AddNode("Z", "0");
            ins.AddNode("Pos", Pos);
            XmlElement segs = ins.AddNode("Segment");
            segs.AddAttrib("Type", "normal");
            segs.AddNode("L", Len.ToString());
            return ins;
        }
    }

}
