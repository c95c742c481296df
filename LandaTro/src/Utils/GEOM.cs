/*
 * Plane geometry on PointF values: Extents widens a bounding box one point at a time and reports
 * its corners and centre, and PointFext.minus turns two points into a Vector, whose angle() gives
 * radians that angH.Deg turns into degrees.
 */
using System;
using System.Drawing;

namespace GEOM
{
    /// <summary>
    /// Bounding rectangle of the points added; empty until the first AddPt.
    /// </summary>
    public class Extents
    {
        /// <summary>
        /// Reversed start values, so the first AddPt sets all four bounds to that point's
        /// coordinates.
        /// </summary>
        float minx = float.MaxValue, miny = float.MaxValue, maxx = float.MinValue, maxy = float.MinValue;

        public void AddPt(PointF p)
        {
            minx = Math.Min(minx, p.X);
            miny = Math.Min(miny, p.Y);
            maxx = Math.Max(maxx, p.X);
            maxy = Math.Max(maxy, p.Y);
        }

        public PointF MinPt() { return new PointF(minx, miny); }
        public PointF MaxPt() { return new PointF(maxx, maxy); }
        public PointF MidPt() { return new PointF((minx + maxx) / 2, (miny + maxy) / 2); }
    }

    public class Vector
    {
        public float x;
        public float y;

        public Vector(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>Direction in radians, counter-clockwise from +X.</summary>
        public double angle()
        {
            // Atan2 returns -π to π; for example (0, -1) gives -π/2, which Deg turns into -90.
            return Math.Atan2(y, x);
        }
    }

    public static class PointFext
    {
        public static Vector minus(PointF a, PointF b)
        {
            return new Vector(a.X - b.X, a.Y - b.Y);
        }
    }

    public static class angH
    {
        public static float Deg(double radians)
        {
            return (float)(radians * 180.0 / Math.PI);
        }
    }
}
