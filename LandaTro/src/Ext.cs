/*
 * Extension methods that let label code place text and images on a PdfContents in millimetre
 * coordinates, converting positions to points before calling the PdfFileWriter drawing methods. A
 * debug flag replaces the drawn content with its own coordinates, so a layout can be checked on
 * paper.
 */
using System;
using PdfFileWriter;
using System.Drawing;


namespace LandaTro
{
    public static class Ext
    {
        /// <summary>
        /// One point is 0.352777778 mm, so 25.4 mm gives about 72 pt.
        /// </summary>
        private static double ToPt(double mmval)
        {
            return mmval / 0.352777778;
        }
         
        public static double DrawTextT(this PdfContents conti, PdfFileWriter.PdfFont Font, double FontSize, double PosX, double PosY, TextJustify Justify, double OutlineWidth, Color StrokingColor, Color NonStokingColor, string Text, bool debug = false)
        {
            string toout = Text;
            if (debug)
            {
                toout = String.Format("{0}, {1} {2}", PosX, PosY, Text);
                FontSize = 8;
            }
            // FontSize and OutlineWidth pass through unchanged as points; only the two positions
            // are converted.
            return conti.DrawText(Font, FontSize, ToPt(PosX), ToPt(PosY), Justify, OutlineWidth, StrokingColor, NonStokingColor, toout);
        }
        public static void DrawImageT(this PdfContents conti, PdfImage imi, double PosX, double PosY, double width, bool debug = false)
        {
            if (debug)
            {
                // In debug mode the image is not drawn; its position is printed with the tag QR in
                // 8 pt Arial instead.
                string toout = "";
                toout = String.Format("{0}, {1} {2}", PosX, PosY, "QR");
                double FontSize = 8;
                PdfFont Font = PdfFont.CreatePdfFont(conti.Document, "Arial", FontStyle.Regular, true);

                conti.DrawText(Font, FontSize, ToPt(PosX), ToPt(PosY), TextJustify.Left, 0, Color.Black, Color.Black, toout);
            }
            else
            conti.DrawImage(imi, ToPt(PosX), ToPt(PosY), ToPt(width));
        }
   

    }
}
