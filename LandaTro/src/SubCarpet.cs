/*
 * Describes part of an owning Carpet as a half-open range of its Bars list, from firstBar up to
 * but excluding lastBar, together with a position text and a stored width, length and weight.
 * GetExtent, GetDims and GetCarpet read bars from the owner by index and stop at the end of the
 * list, so lastBar may exceed the bar count. GetCarpet turns the range into a standalone Carpet
 * with rebased offsets and recomputed dimensions and weight.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using GEOM;


namespace LandaTro
{
    public class SubCarpet {
        string Pos;
        public int firstBar;
        public int lastBar;
        public int wi;
        public int le;
        public int kg;
        Carpet owner;

        // unalter part
        public SubCarpet(Carpet c, Carpet from)
        {
            // Takes the position, width, length and weight from another carpet, truncating the
            // weight to int, and starts with the empty range 0 to 0.
            Pos = from.PosTxt();
            owner = c;
            firstBar = lastBar = 0;
            wi = from.Width_i;
            le = from.Length_i;
            kg = (int)from.Weight;
        }
        // einstellbarens non complete part
        public SubCarpet( Carpet c, string postx )
        {
            // Only the position text is set; the range and all sizes start at 0.
            Pos = postx;
            owner = c;
            firstBar = lastBar = 0;
            wi = le = kg = 0;
        }
        /// <summary>
        /// Copies the range, position and stored sizes from src, but binds the copy to carpet c,
        /// whose Bars the range will then index.
        /// </summary>
        public SubCarpet(Carpet c, SubCarpet src)
        {
            Pos = src.Pos;
            firstBar = src.firstBar;
            lastBar = src.lastBar;
            owner = c;
            kg = src.kg;
            wi = src.wi;
            le = src.le;
        }

        public string PosTxt()
        {
            return Pos;
        }


        /// <summary>
        /// Collects two points per bar in range, at the bar's start and end across. Each across
        /// value is shifted by dx before the owner's ConvX and then scaled by xscale; both points
        /// sit at the bar's Offset scaled by yscale. With no bars in range, the Extents is returned
        /// as newly constructed.
        /// </summary>
        public Extents GetExtent(float dx, float xscale, float yscale)
        {
            Extents ret = new Extents();
            for (int i = firstBar; i < lastBar; i++)
            {
                if (i == owner.Bars.Count)
                    return ret;
                Stab3d cur = owner.Bars.ElementAt<Stab3d>(i);
                PointF p1 = new PointF(owner.ConvX(cur.QuerMas + dx) * xscale,
                                    cur.Offset * yscale);
                PointF p2 = new PointF(owner.ConvX(cur.QuerMas + cur.Len + dx) * xscale,
                                    cur.Offset * yscale);
                ret.AddPt(p1);
                ret.AddPt(p2);
            }
            return ret;
        }

        public Carpet GetCarpet()
        {
            // The new carpet is given a filer.tmp path in the directory of the owner's OrigPath.
            string dstpath = Path.GetDirectoryName(owner.OrigPath) + "\\filer.tmp";
            Carpet part = new Carpet(owner, owner, dstpath);
            part.Bars.Clear();
            // ElementAt throws ArgumentOutOfRangeException when firstBar is not below the bar
            // count. Offsets are rebased to the first bar, so offsets 300, 320 and 340 become 0,
            // 20 and 40.
            int baseoffs = owner.Bars.ElementAt(firstBar).Offset;
            for (int i = firstBar; i < lastBar; i++)
            {
                if (i == owner.Bars.Count)
                {
                    break;
                } else
                {
                    // Each bar is copied, so shifting its Offset leaves the owner's bar unchanged.
                    Stab3d bar = new Stab3d(owner.Bars.ElementAt<Stab3d>(i));
                    bar.Offset -= baseoffs;
                    part.Bars.Add(bar);
                }
            }

            // Width, length and bands are recomputed from the copied bars. The weight then sums
            // bar, band and spiral mass and is truncated to int.
            part.Recalc_Wi_Le();
            part.RecalcBands(false);
            part.Weight = (int)(part.BarMass + part.BandMass_pxml + part.SpiralMass_pxml);

            return part;
        }
        /// <summary>
        /// Determine the dimensions of self
        /// </summary>
        /// <param name="wi">out: width</param>
        /// <param name="le">out: length</param>
        /// <param name="kg">out: weight (always 0 here)</param>
        public void GetDims(out int wi, out int le, out int kg)
        {
            // With no bars in range the min/max sentinels stay, and width and length are 0.
            int minAcross = int.MaxValue;
            int maxAcross = int.MinValue;
            int minAlong = int.MaxValue;
            int maxAlong = int.MinValue;
            // Here kg is the out parameter, which hides the field of the same name; likewise wi
            // and le, so this method leaves the stored fields unchanged.
            kg = 0;

            for (int i = firstBar; i < lastBar; i++)
            {
                if (i == owner.Bars.Count)
                {
                    break;
                }
                Stab3d cur = owner.Bars.ElementAt(i);
                // The owner's X base value is added to both start and end, so it cancels out of
                // the width. Bars at QuerMas 10 with Len 100 and at QuerMas 20 with Len 50 give a
                // width of 110 − 10 = 100, whatever the base.
                int start = owner.GetXBaseValue() + cur.QuerMas;
                int end = start + cur.Len;
                if (start < minAcross)
                    minAcross = start;
                if (end > maxAcross)
                    maxAcross = end;
                if (cur.Offset < minAlong)
                    minAlong = cur.Offset;
                if (cur.Offset > maxAlong)
                    maxAlong = cur.Offset;
            }

            wi = maxAcross < minAcross ? 0 : maxAcross - minAcross;
            // Length is the spread of offsets along the carpet; for example, bars at 0 and 150
            // give 150.
            le = maxAlong < minAlong ? 0 : maxAlong - minAlong;
        }

        public void SetFirstIndex(int i)
        {
            firstBar = i;
        }
        /// <summary>
        /// Shifts the start of the range by dpl, which may be negative; lastBar stays as it is.
        /// </summary>
        public void AddFirstIndex(int dpl)
        {
            firstBar += dpl;
        }
        /// <summary>
        /// endind is exclusive, because the range loops run only while the index is below lastBar.
        /// </summary>
        public void SetBarIndexes(int startind, int endind)
        {
            firstBar = startind;
            lastBar = endind;
        }
    }
}
