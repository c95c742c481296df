using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GEOM;
using Svg;
using Svg.Pathing;
using Svg.Transforms;

namespace SVGCREA {
    public enum eHorAlign { Left, Center, Right }
    public enum eVerAlign { Baseline, Center, Bottom }

    /// <summary>
    /// One drawing layer: an SVG document whose elements are given in drawing coordinates (y up)
    /// and stored in SVG coordinates (y down) through Xform. The active layer's colours and stroke
    /// width go to each new element.
    /// </summary>
    public class SvgRenderRect : SvgDocument {
        static SvgRenderRect active;
        System.Drawing.Color stroke = System.Drawing.Color.Black;
        System.Drawing.Color fill = System.Drawing.Color.Empty;
        public float strokewidth = 1;
        float scalex = 1, scaley = 1, originx = 0, originy = 0;

        /// <summary>A layer of the picture box's size, with y = 0 at its bottom.</summary>
        public SvgRenderRect(PictureBox box) {
            Width = box.Width;
            Height = box.Height;
            originy = box.Height;
        }

        public SvgRenderRect(bool activate) {
            if (activate) Activate();
        }

        public void Activate() {
            active = this;
        }

        public void SetColors(System.Drawing.Color strokeColor, System.Drawing.Color fillColor, float width = -1) {
            stroke = strokeColor;
            fill = fillColor;
            if (width >= 0) strokewidth = width;
        }

        /// <summary>Sets the transform (scales, and where y = 0 lies) and activates the layer.</summary>
        public void InitandActivate(float sx, float sy, float ox, float oy) {
            scalex = sx;
            scaley = sy;
            originx = ox;
            originy = oy;
            Activate();
        }

        /// <summary>Drawing coordinates to SVG coordinates.</summary>
        public void Xform(ref PointF p) {
            p = new PointF(originx + scalex * p.X, originy - scaley * p.Y);
        }

        public SvgLine Line(PointF a, PointF b) {
            Xform(ref a);
            Xform(ref b);
            var line = new SvgLine { StartX = a.X, StartY = a.Y, EndX = b.X, EndY = b.Y };
            Apply(line);
            Children.Add(line);
            return line;
        }

        public SvgLine Line(double x1, double y1, double x2, double y2) {
            return Line(new PointF((float)x1, (float)y1), new PointF((float)x2, (float)y2));
        }

        public float FontSize() {
            return 14;
        }

        /// <summary>
        /// A text at p, aligned to it, turned by angle degrees (or upright with vertical), of size
        /// times FontSize(), moved along its direction by gap. Bottom hangs the text below p.
        /// </summary>
        public SvgText TextV2(string text, PointF p, eHorAlign hor, eVerAlign ver, float angle, float gap, float size, bool vertical = false) {
            Xform(ref p);
            float fs = FontSize() * size;
            float y = p.Y + (ver == eVerAlign.Center ? fs * 0.35f : ver == eVerAlign.Bottom ? fs * 0.8f : 0);
            var t = new SvgText(text) {
                X = new SvgUnitCollection { p.X + gap },
                Y = new SvgUnitCollection { y },
                FontSize = fs,
                TextAnchor = hor == eHorAlign.Left ? SvgTextAnchor.Start : hor == eHorAlign.Center ? SvgTextAnchor.Middle : SvgTextAnchor.End,
                Fill = new SvgColourServer(stroke),
            };
            float turn = vertical ? -90 : angle;
            if (turn != 0) t.Transforms = new SvgTransformCollection { new SvgRotate(turn, p.X, p.Y) };
            Children.Add(t);
            return t;
        }

        /// <summary>
        /// Places an SVG block at (x, y) in SVG coordinates, scaled by factor; each id in it gets
        /// the postfix, so that FindById(id, postfix) finds it.
        /// </summary>
        public SvgGroup AddBlock(Stream block, float x, float y, float factor, string postfix) {
            SvgDocument doc = Open<SvgDocument>(block);
            var group = new SvgGroup { Transforms = new SvgTransformCollection { new SvgTranslate(x, y), new SvgScale(factor) } };
            foreach (SvgElement child in doc.Children.ToList()) {
                doc.Children.Remove(child);
                foreach (SvgElement e in new[] { child }.Concat(child.Descendants()))
                    if (!string.IsNullOrEmpty(e.ID)) e.ID = Key(e.ID, postfix);
                group.Children.Add(child);
            }
            Children.Add(group);
            return group;
        }

        public SvgElement FindById(string id, string postfix) {
            string key = Key(id, postfix);
            return this.Descendants().FirstOrDefault(e => e.ID == key);
        }

        static string Key(string id, string postfix) {
            return "_" + postfix + id;
        }

        /// <summary>
        /// A rectangle path around the text, added to the layer, to paint behind it; it takes the
        /// transforms of the blocks that hold the text, so it lies where the text is drawn.
        /// </summary>
        public SvgPath TextBox(SvgText text) {
            RectangleF r = text.Bounds;
            r.Inflate(2, 2);
            var box = new SvgPath { Transforms = new SvgTransformCollection() };
            foreach (SvgElement block in text.Parents.Where(e => e != this).Reverse())
                foreach (SvgTransform t in block.Transforms ?? new SvgTransformCollection()) box.Transforms.Add((SvgTransform)t.Clone());
            PathBuilder.Reset(box, 0, new Vector(r.Left, r.Top), new Vector(r.Right, r.Top), new Vector(r.Right, r.Bottom), new Vector(r.Left, r.Bottom));
            PathBuilder.Close(box);
            Apply(box);
            Children.Add(box);
            return box;
        }

        internal void Apply(SvgVisualElement e) {
            SvgCreat.SetStroke(e, stroke);
            SvgCreat.SetFill(e, fill);
            e.StrokeWidth = strokewidth;
        }

        internal static SvgRenderRect Active => active;
    }

    public static class SvgCreat {
        /// <summary>The active layer's colours and stroke width.</summary>
        public static void Applyprops(SvgVisualElement e) {
            SvgRenderRect.Active?.Apply(e);
        }

        public static void SetFill(SvgVisualElement e, Color c) {
            e.Fill = c.IsEmpty ? SvgPaintServer.None : new SvgColourServer(c);
        }

        public static void SetStroke(SvgVisualElement e, Color c) {
            e.Stroke = c.IsEmpty ? SvgPaintServer.None : new SvgColourServer(c);
        }
    }

    public static class PathBuilder {
        /// <summary>A path through the points, starting at points[first].</summary>
        public static void Reset(SvgPath path, int first, params Vector[] points) {
            path.PathData = new SvgPathSegmentList();
            for (int i = 0; i < points.Length; i++) {
                Vector v = points[(first + i) % points.Length];
                var p = new PointF(v.x, v.y);
                if (i == 0) path.PathData.Add(new SvgMoveToSegment(false, p));
                else path.PathData.Add(new SvgLineSegment(false, p));
            }
        }

        public static void Close(SvgPath path) {
            path.PathData.Add(new SvgClosePathSegment(false));
        }
    }

    public static class EXI {
        public static void CopySizes(SvgDocument dst, SvgDocument src) {
            dst.Width = src.Width;
            dst.Height = src.Height;
        }
    }
}
