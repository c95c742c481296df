/*
 * A mutable 3D point whose equality works within a tolerance: each coordinate must differ by at
 * most Utils.Epsilon. It also serves as its own IEqualityComparer, with a constant hash. The
 * arithmetic operators return new points, while Translate, RotateAroundAxis and Round change the
 * point in place. OnSegment and OnLine test the point against Segment and Line through Vector3.
 * The optional vertIdx carries a mesh vertex index through triangulation.
 */
using EarClipperLib;
using PeterO.Numbers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Geometry {
    public class Point3 : IEqualityComparer<Point3>{
        public static readonly Point3 Origin = new Point3(0, 0, 0);
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Triangulation copies this from matching contour points. Clone and the operators create
        /// points without it.
        /// </summary>
        public int? vertIdx { get; set; }


        /// <summary>
        /// A sentinel point with every coordinate set to double.MaxValue.
        /// </summary>
        public static Point3 InvalidPoint = new Point3(double.MaxValue, double.MaxValue, double.MaxValue);
        public static Point3 operator -(Point3 v, Point3 w) {
            return new Point3(v.X - w.X, v.Y - w.Y, v.Z - w.Z);
        }
        public static Point3 operator +(Point3 v, Point3 w) {
            return new Point3(v.X + w.X, v.Y + w.Y, v.Z + w.Z);
        }
        /// <summary>
        /// Rotates by angle in degrees about an axis through the origin, using the axis-angle
        /// rotation matrix. The axis is normalized first, so a zero axis gives NaN. Example:
        /// (1,0,0) rotated 90 degrees about (0,0,1) gives about (0,1,0), with a tiny X residue
        /// because the cosine is not exactly zero.
        /// </summary>
        public void RotateAroundAxis(double angle, Vector3 axis) {
            double mag = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double ux = axis.X / mag;
            double uy = axis.Y / mag;
            double uz = axis.Z / mag;

            double theta = angle * (Math.PI / 180);  // convert to radians
            double c = Math.Cos(theta);
            double s = Math.Sin(theta);

            double[] rotationMatrix = new double[] {
            c + ux * ux * (1 - c), ux * uy * (1 - c) - uz * s, ux * uz * (1 - c) + uy * s,
            uy * ux * (1 - c) + uz * s, c + uy * uy * (1 - c), uy * uz * (1 - c) - ux * s,
            uz * ux * (1 - c) - uy * s, uz * uy * (1 - c) + ux * s, c + uz * uz * (1 - c)
            };

            double x = rotationMatrix[0] * X + rotationMatrix[1] * Y + rotationMatrix[2] * Z;
            double y = rotationMatrix[3] * X + rotationMatrix[4] * Y + rotationMatrix[5] * Z;
            double z = rotationMatrix[6] * X + rotationMatrix[7] * Y + rotationMatrix[8] * Z;

            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        public static Point3 operator *(Point3 v, double mult) {
            // Each product is rounded to four decimals, so 0.123456 * 1 gives 0.1235.
            double x = Math.Round(v.X * mult, 4);
            double y = Math.Round(v.Y * mult, 4);
            double z = Math.Round(v.Z * mult, 4);
            return new Point3(x, y, z);
        }
        public Point3(double X, double Y, double Z) {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }
        public Point3(Vector3 v) {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }
        /// <summary>
        /// Values within Epsilon of zero become exactly 0, then every coordinate is rounded to
        /// Utils.Precision decimals.
        /// </summary>
        public void Round() {
            if (Math.Abs(X) < Utils.Epsilon) X = 0;
            if (Math.Abs(Y) < Utils.Epsilon) Y = 0;
            if (Math.Abs(Z) < Utils.Epsilon) Z = 0;
            X = Math.Round(X, Utils.Precision);
            Y = Math.Round(Y, Utils.Precision);
            Z = Math.Round(Z, Utils.Precision);
        }
        public Point3 Clone() {
            return new Point3(X, Y, Z);
        }
        public override string ToString() {
            return $"({X.ToString("#.####")}, {Y.ToString("#.####")}, {Z.ToString("#.####")})";
        }
        public override bool Equals(object obj) {
            if(obj == null || !(obj is Point3)) return false;
            Point3 p = obj as Point3;
            if (p == null) return false;

            return Equals(this, p);
        }
        /// <summary>
        /// Each axis is checked on its own, so the tolerance region is a box rather than a sphere.
        /// </summary>
        public bool Equals(Point3? x, Point3? y) {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (Math.Abs(x.X - y.X) <= Utils.Epsilon &&
                Math.Abs(x.Y - y.Y) <= Utils.Epsilon &&
                Math.Abs(x.Z - y.Z) <= Utils.Epsilon) {
                return true;
            } else
                return false;
        }
        public double GetDistance(Point3 otherPoint) {
            Vector3 vec = new Vector3(this, otherPoint);
            return vec.GetLength();
        }

        /// <summary>
        /// Points equal within Epsilon must hash alike, and such points can chain from any point
        /// to any other, so all points share one hash; hashed collections then rely on Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Returns the same constant as the override, so comparer-based collections behave the same
        /// as object equality.
        /// </summary>
        public int GetHashCode([DisallowNull] Point3 p){
            return 0;
        }

        public void Translate(Vector3 vTranslate) {            
            this.X += vTranslate.X;
            this.Y += vTranslate.Y;
            this.Z += vTranslate.Z;
        }
        /// <summary>
        /// Leaves this point unchanged and returns the shifted copy.
        /// </summary>
        public void Translate(Vector3 vTranslate, out Point3 translated) {
            translated = new Point3(X + vTranslate.X, Y + vTranslate.Y, Z + vTranslate.Z);
        }
        /// <summary>
        /// The 2D cross product of OA and OB, with Z ignored; it is positive when B is
        /// counterclockwise from A around O. O=(0,0), A=(1,0), B=(0,1) gives 1.
        /// </summary>
        public static double crossProduct(Point3 O, Point3 A, Point3 B) {
            return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
        }
        /// <summary>
        /// A point matching an endpoint within tolerance counts as on the segment. Otherwise it
        /// must be on the line and within Length of both ends: for (0,0,0)-(4,0,0), the point
        /// (5,0,0) is on the line but 5 &gt; 4 from P1, so the result is false.
        /// </summary>
        public bool OnSegment(Segment s) {
            Vector3 v1 = new Vector3(s.P1, this);
            Vector3 v2 = new Vector3(s.P2, this);
            if (Equals(s.P1) || Equals(s.P2)) return true;
            if (OnLine(s.GetLine())) {
                if (v1.GetLength() <= s.Length && v2.GetLength() <= s.Length) return true;
            }
            return false;            
        }
        public Vector3 ToVector3() {
            return new Vector3(this.X, this.Y, this.Z);
        }
        /// <summary>
        /// The optional offset is added only in the result; the point itself is not moved.
        /// </summary>
        public netDxf.Vector3 ToNetDxfVector3(Vector3? vTranslate = null) {
            if (vTranslate == null)
                return new netDxf.Vector3(X, Y, Z);
            else
                return new netDxf.Vector3(X + vTranslate.X, Y + vTranslate.Y, Z + vTranslate.Z);
        }
        /// <summary>
        /// The vector from this point to the line's anchor must be parallel or opposite to the
        /// direction. If the point is the anchor, the zero vector is replaced by the direction so
        /// the test passes.
        /// </summary>
        public bool OnLine(Line line) {
            Vector3 other = new Vector3(this, line.LinePoint);
            if (other.Equals(Vector3.NullVec)) {
                other += line.LineVec;
            }
            if (other.isNegativeTo(line.LineVec) || other.isParallelTo(line.LineVec)) 
                return true;
            return false;
        }

    }



}
