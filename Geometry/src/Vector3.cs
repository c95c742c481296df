/*
 * Mutable 3D vector used by the geometry code for directions, normals and offsets. Points become
 * vectors through the constructors and Point3 conversion. Equality and the tests for zero,
 * colinear, perpendicular and parallel all compare against Utils.Epsilon as an absolute tolerance.
 * Most operations return new vectors; RoundSmallComponents and TransformByMatrix4 change this
 * instance.
 */
using System;
using System.Linq;
using netDxf;
using System.Diagnostics;

namespace Geometry
{
    public class Vector3
    {
        public static readonly Vector3 NullVec = new Vector3(0, 0, 0);
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        public double X { get; set; }
        public double Y { get; set;}
        public double Z { get; set;}

        public Vector3(double X, double Y, double Z) { 
            this.X = X;
            this.Y = Y;
            this.Z = Z; 
        }

        public Vector3(Point3 p)
        {
            X = p.X; Y = p.Y; Z = p.Z;
        }

        // Directional vector from point a to b.
        public Vector3(Point3 from, Point3 to)
        {
            X = to.X - from.X;
            Y = to.Y - from.Y;
            Z = to.Z - from.Z;
        }
        public static Vector3 Up()
        {
            return new Vector3(0, 0, 1);
        }
        public static Vector3 operator -(Vector3 v, Vector3 w) { return new Vector3(v.X - w.X, v.Y - w.Y, v.Z - w.Z); }
        public static Vector3 operator +(Vector3 v, Vector3 w) { return new Vector3(v.X + w.X, v.Y + w.Y, v.Z + w.Z); }
        /// <summary>
        /// Vector times vector is the dot product, the same value as Dot.
        /// </summary>
        public static double operator *(Vector3 v, Vector3 w) { return v.X * w.X + v.Y * w.Y + v.Z * w.Z; }
        public static Vector3 operator *(Vector3 v, double mult) { return new Vector3(v.X * mult, v.Y * mult, v.Z * mult); }
        public static Vector3 operator /(Vector3 v, double div) { return new Vector3(v.X / div, v.Y / div, v.Z / div); }
        public Vector3 Copy() { return new Vector3(X, Y, Z); }
        /// <summary>
        /// Euclidean distance, from the length of b - a.
        /// </summary>
        public static double GetDistance(Point3 a, Point3 b)
        {
            Vector3 p = new Vector3(a, b);
            return p.GetLength();
        }
        
        // Normal Operations
        public void RoundSmallComponents()
        {
            if (Math.Abs(X) <= Utils.Epsilon) { X = 0; }
            if (Math.Abs(Y) <= Utils.Epsilon) { Y = 0; }
            if (Math.Abs(Z) <= Utils.Epsilon) { Z = 0; }
        }
        public double GetLength()
        {
            return Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2));
        }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            var i = a.Y * b.Z - a.Z * b.Y;
            var j = a.Z * b.X - a.X * b.Z;
            var k = a.X * b.Y - a.Y * b.X;
            return new Vector3(i, j, k);
        }
        public static double Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
        public static double Cross2d(Vector3 v, Vector3 w)
        {
            return v.X * w.Y - v.Y * w.X;
        }
        /// <summary>
        /// Divides each component by the length, so a zero vector yields NaN components.
        /// </summary>
        public Vector3 Normalized()
        {
            double length = GetLength();
            return new Vector3(X / length, Y / length, Z / length);
        }
        public bool IsNormalized()
        {
            if (Math.Abs(GetLength() - 1) < Utils.Epsilon) return true;
            return false;
        }
        static private bool isNullVector(Vector3 v)
        {
            if (Math.Abs(v.X) <= Utils.Epsilon && Math.Abs(v.Y) <= Utils.Epsilon && Math.Abs(v.Z) <= Utils.Epsilon)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Compares the cross product's components to Epsilon in absolute terms, so the result
        /// scales with the vectors' lengths. For example, (1,0,0) and (2,0.0004,0) have cross
        /// (0,0,0.0004) and count as colinear.
        /// </summary>
        static public bool isColinear(Vector3 a, Vector3 b)
        {
            if (isNullVector(Vector3.Cross(a, b))) { return true; }
            return false;
        }
        static public bool isPerpendicular(Vector3 a, Vector3 b)
        {
            if (Math.Abs(Vector3.Dot(a, b)) < Utils.Epsilon) return true;
            return false;
        }
        /// <summary>
        /// Treats the vector as a homogeneous point with w=1 against a matrix applied as M·v, so
        /// M14..M34 translate it. It then divides by the resulting w and logs the value before and
        /// after through Trace.
        /// </summary>
        public void TransformByMatrix4(Matrix4 transformation)
        {
            Trace.WriteLine("vector: " + this.ToString());
            double w = 1;
            double xO = transformation.M11 * X + transformation.M12 * Y + transformation.M13 * Z + transformation.M14 * w;
            double yO = transformation.M21 * X + transformation.M22 * Y + transformation.M23 * Z + transformation.M24 * w;
            double zO = transformation.M31 * X + transformation.M32 * Y + transformation.M33 * Z + transformation.M34 * w;
            double wO = transformation.M41 * X + transformation.M42 * Y + transformation.M43 * Z + transformation.M44 * w;

            // With an affine matrix (M41..M43 = 0, M44 = 1), wO is 1 and the division leaves the
            // values unchanged.
            this.X = xO/wO; this.Y = yO/wO; this.Z = zO/wO;
            Trace.WriteLine("transformed to: " + this.ToString());
        }
        /// <summary>
        /// True when the two unit vectors sum to the zero vector within Epsilon per component,
        /// meaning they point in opposite directions.
        /// </summary>
        public bool isNegativeTo(Vector3 v)
        {
            Vector3 direction = this.Normalized();
            Vector3 otherDirection = v.Normalized();
            
            if ((direction+otherDirection).Equals(NullVec)) return true;
            return false;
        }
        public Point3 ToPoint3()
        {
            return new Point3(X, Y, Z);
        }
        public override string ToString()
        {
            return "(" + X.ToString() + "; " + Y.ToString() + "; " + Z.ToString() + ")";
        }
        internal double sqrMagnitude()
        {
            return Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2);
        }
        /// <summary>
        /// Same result as the (from, to) constructor.
        /// </summary>
        public static Vector3 GetVector(Point3 from, Point3 to)
        {
            return new Vector3(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
        }
        /// <summary>
        /// Result lies in [0, 180] degrees; (1,0,0) against (0,1,0) gives cos 0 and so 90.
        /// </summary>
        public static double AngleBetween(Vector3 v1, Vector3 v2)
        {
            double dotProduct = Vector3.Dot(v1, v2);
            double magnitudeProduct = v1.GetLength() * v2.GetLength();

            // Prevent division by zero to avoid NaN results
            if (magnitudeProduct == 0)
                throw new InvalidOperationException("Cannot calculate angle with a zero-length vector.");

            // Compute the cosine of the angle using the dot product and magnitudes
            double cosTheta = dotProduct / magnitudeProduct;

            // Clamp the cosine value to the range [-1, 1] to avoid domain errors when using Acos
            cosTheta = Math.Clamp(cosTheta, -1.0, 1.0);

            // Calculate the angle in radians using the arccosine of the clamped cosine value
            double angleInRadians = Math.Acos(cosTheta);

            // Convert the angle from radians to degrees (1 radian = 180/pi degrees)
            double angleInDegrees = angleInRadians * (180.0 / Math.PI);

            // Return the angle in degrees
            return angleInDegrees;
        }


        /// <summary>
        /// Components are equal when they differ by less than Epsilon.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if(!(obj is Vector3)) return false;
            Vector3? other = obj as Vector3;
            if (other == null) return false;

            if (Math.Abs(X - other.X) < Utils.Epsilon && Math.Abs(Y - other.Y) < Utils.Epsilon && Math.Abs(Z - other.Z) < Utils.Epsilon)
            {
                return true;
            }
            return false;
        }

        // returns Vector perpendicular to this around UnitX or UnitY depending on which vector is less parallel to the this instance
        public Vector3 GetPerpendicularVector()
        {
            // The Y axis is used only when |X| is strictly the largest component; otherwise the X
            // axis is used. The cross product is not normalized: (0,0,2) × (1,0,0) = (0,2,0), and
            // (1,0,0) × (0,1,0) = (0,0,1).
            Vector3 around = (Math.Abs(X) > Math.Abs(Y) && Math.Abs(X) > Math.Abs(Z)) ? new Vector3(0,1,0) : new Vector3(1,0,0);
            Vector3 perpendicular = Vector3.Cross(this, around);
            return perpendicular;
        }

        // vector direction is parallel to instance vector direction
        public bool isParallelTo(Vector3 other)
        {
            // Same or opposite unit direction within Epsilon per component both count as parallel.
            if (this.Normalized().Equals(other.Normalized())) return true;
            if (this.isNegativeTo(other)) return true;
            return false;
        }
    }
}
