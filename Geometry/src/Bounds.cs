/*
 * Axis-aligned bounding boxes in 2D and 3D, each kept as a min/max pair per axis in public mutable
 * fields. An empty box is inverted, with min at double.MaxValue and max at double.MinValue, so the
 * first value Union compares replaces both ends; the constructors and Reset build this state.
 * Bounds3D adds a Z range on top of the 2D box and overrides Translate and ToString. Converting
 * between the two copies only the X and Y ranges. Sizes, centre, diagonal and orientation are all
 * taken from the differences between the stored ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry {
    public class Bounds2D {
        public double Xmin;
        public double Ymin;
        public double Xmax;
        public double Ymax;

        /// <summary>
        /// Inverted start: any real coordinate is below Xmin and above Xmax, so the first one
        /// compared sets both.
        /// </summary>
        public Bounds2D() {
            Xmax = double.MinValue;
            Xmin = double.MaxValue;

            Ymax = double.MinValue;
            Ymin = double.MaxValue;
        }
        /// <summary>
        /// Only X and Y are copied, so the Z range of the source is dropped.
        /// </summary>
        public Bounds2D(Bounds3D bounds3) {
            Xmin = bounds3.Xmin;
            Ymin = bounds3.Ymin;

            Xmax = bounds3.Xmax;
            Ymax = bounds3.Ymax;
        }

        public Bounds2D Clone() {
            Bounds2D c = new Bounds2D();
            c.Xmax = this.Xmax;
            c.Ymax = this.Ymax;
            c.Xmin = this.Xmin;
            c.Ymin = this.Ymin;
            return c;
        }
        /// <summary>
        /// Uses exact double comparison with no tolerance, unlike Point3.Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is Bounds2D))
                return false;
            Bounds2D b2 = obj as Bounds2D;
            if (b2 == null)
                return false;
            if (b2.Xmin == this.Xmin && b2.Xmax == this.Xmax && b2.Ymin == this.Ymin && b2.Ymax == this.Ymax)
                return true;
            return false;
        }

        public override string ToString() {
            // Width is the X extent and Length is the Y extent, each rounded to three decimals.
            return "Bounds: TopLeft: (" + Math.Round(Xmin, 3) + "; " + Math.Round(Ymin, 3) + "), Width: " + Math.Round(Xmax - Xmin, 3) + ", Length: " + Math.Round(Ymax - Ymin, 3);
        }
        /// <summary>
        /// Shifts only X and Y and ignores vTranslate.Z; the Bounds3D override adds the Z shift.
        /// </summary>
        public virtual void Translate(Vector3 vTranslate) {
            Xmin += vTranslate.X;
            Xmax += vTranslate.X;

            Ymin += vTranslate.Y;
            Ymax += vTranslate.Y;
        }
        /// <summary>
        /// Takes the outermost ends over the set, so [0,2]x[0,1] and [1,5]x[-1,0] give
        /// [0,5]x[-1,1]. An empty list returns the inverted empty box.
        /// </summary>
        public static Bounds2D Union(List<Bounds2D> boundSet) {
            Bounds2D result = new Bounds2D();
            foreach (Bounds2D b in boundSet) {
                if (b.Xmin < result.Xmin) result.Xmin = b.Xmin;
                if (b.Xmax > result.Xmax) result.Xmax = b.Xmax;
                if (b.Ymin < result.Ymin) result.Ymin = b.Ymin;
                if (b.Ymax > result.Ymax) result.Ymax = b.Ymax;
            }
            return result;

        }
        /// <summary>
        /// Ties count as horizontal, so a 3 by 3 box is Horizontal. On an empty box both extents
        /// overflow to negative infinity and the tie also gives Horizontal.
        /// </summary>
        public Orientation GetOrientation() {
            double width = Xmax - Xmin;
            double length = Ymax - Ymin;
            if (width >= length) return Orientation.Horizontal;
            return Orientation.Vertical;
        }
        /// <summary>
        /// Returns the Y extent, the same value as Bounds3D.GetSizeY.
        /// </summary>
        public double GetHeight() {
            return (Ymax - Ymin);
        }
        public double GetWidth() {
            return (Xmax - Xmin);
        }
        public void Reset() {
            Xmax = double.MinValue;
            Xmin = double.MaxValue;

            Ymax = double.MinValue;
            Ymin = double.MaxValue;
        }
        /// <summary>
        /// Uses the minimum X and Y; Z is always 0.
        /// </summary>
        public Point3 GetTopLeft() {
            return new Point3(Xmin, Ymin, 0);
        }
    }

    public class Bounds3D : Bounds2D {
        public double Zmin;
        public double Zmax;
        /// <summary>
        /// The base constructor has already inverted X and Y; this also makes Z empty.
        /// </summary>
        public Bounds3D() {
            Zmax = double.MinValue;
            Zmin = double.MaxValue;
        }
        /// <summary>
        /// The base constructor runs first, then the X and Y ranges are overwritten from bounds2. Z
        /// stays empty until it is set.
        /// </summary>
        public Bounds3D(Bounds2D bounds2) {
            Xmin = bounds2.Xmin;
            Xmax = bounds2.Xmax;
            Ymin = bounds2.Ymin;
            Ymax = bounds2.Ymax;
            Zmax = double.MinValue;
            Zmin = double.MaxValue;
        }
        /// <summary>
        /// The contour must be non-empty, because Enumerable.Min and Max throw on an empty
        /// sequence. The Z values taken from extLength and 0 are overwritten by the contour's own Z
        /// minimum and maximum.
        /// </summary>
        public Bounds3D(List<Point3> contour, double extLength) {
            this.Reset();
            Zmax = extLength;
            Zmin = 0;
            // Each axis is scanned separately, so the contour is walked six times.
            Xmin = contour.Min(p => p.X);
            Xmax = contour.Max(p => p.X);
            Ymin = contour.Min(p => p.Y);
            Ymax = contour.Max(p => p.Y);
            Zmin = contour.Min(p => p.Z);
            Zmax = contour.Max(p => p.Z);

        }

        public double GetSizeX() {
            return Xmax - Xmin;
        }
        public double GetSizeY() {
            return Ymax - Ymin;
        }
        public double GetSizeZ() {
            return Zmax - Zmin;
        }

        public Point3 GetCenter() {
            // Centre is max minus half the extent; X in [2,6] gives 6 - 2 = 4.
            double cX = Xmax - (Xmax - Xmin) / 2;
            double cY = Ymax - (Ymax - Ymin) / 2;
            double cZ = Zmax - (Zmax - Zmin) / 2;
            // On an empty axis the extent is MinValue - MaxValue, which overflows to negative
            // infinity, so the centre becomes infinite. Any such axis, for example the unset Z
            // after Bounds3D(Bounds2D), makes the whole result the origin.
            if (cX == double.NegativeInfinity || cX == double.PositiveInfinity ||
                cY == double.NegativeInfinity || cY == double.PositiveInfinity ||
                cZ == double.NegativeInfinity || cZ == double.PositiveInfinity) {
                return new Point3(0, 0, 0);
            }
            return new Point3(cX, cY, cZ);
        }
        /// <summary>
        /// The diagonal vector runs from the min corner to the max corner, and its components are
        /// the three extents.
        /// </summary>
        public Vector3 GetDiagonal() {
            return new Vector3(Xmax - Xmin, Ymax - Ymin, Zmax - Zmin);
        }
        /// <summary>
        /// Works like the 2D Union but also widens Z; an empty list gives an empty 3D box.
        /// </summary>
        public static Bounds3D Union(List<Bounds3D> boundSet) {
            Bounds3D result = new Bounds3D();
            foreach (Bounds3D b in boundSet) {
                if (b.Xmin < result.Xmin) result.Xmin = b.Xmin;
                if (b.Xmax > result.Xmax) result.Xmax = b.Xmax;
                if (b.Ymin < result.Ymin) result.Ymin = b.Ymin;
                if (b.Ymax > result.Ymax) result.Ymax = b.Ymax;
                if (b.Zmin < result.Zmin) result.Zmin = b.Zmin;
                if (b.Zmax > result.Zmax) result.Zmax = b.Zmax;
            }
            return result;

        }
        public override void Translate(Vector3 vTranslate) {
            base.Translate(vTranslate);
            Zmin += vTranslate.Z;
            Zmax += vTranslate.Z;
        }
        public override string ToString() {
            // Values are not rounded here, unlike the 2D ToString, and each part starts on a new
            // line.
            return "\nPosition: (" + this.Xmin + "; " + this.Ymin + "; " + this.Zmin + ")" +
                "\nWidth: " + (Xmax - Xmin) +
                "\nLength: " + (Ymax - Ymin) +
                "\nHeight: " + (Zmax - Zmin);
        }

    }



}
