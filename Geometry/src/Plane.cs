/*
 * A plane in normal form n·x = D. The Normal setter normalizes every assigned vector, so D is the
 * signed distance of the plane from the origin along the normal. The intersection methods solve
 * that equation for a segment or a line, ProjectPoint moves a point along Z onto the plane, and
 * SignedDistanceToPoint returns n·p - D. XY is the plane z = 0.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Geometry {
    public class Plane {
        public static readonly Plane XY = new Plane(new Vector3(0, 0, 1), 0);
        private Vector3 _normal;
        public Vector3 Normal {
            get { return _normal; }
            set { _normal = value.Normalized(); }
        }
        public double D { get; set; }

        /// <summary>
        /// Only the normal is normalized and D is kept as given, so Plane((0,0,2), 4) is the plane
        /// z = 4, not z = 2.
        /// </summary>
        public Plane(Vector3 vNorm, double d) {
            this.Normal = vNorm;
            this.D = d;
        }
        /// <summary>
        /// D is the projection of the point on the unit normal; point (0,0,3) with normal (0,0,5)
        /// gives D = 3.
        /// </summary>
        public static Plane FromPointAndNormal(Point3 point, Vector3 normal) {
            double p = Vector3.Dot(normal.Normalized(), point.ToVector3());
            return new Plane(normal, p);
        }
        /// <summary>
        /// The sign of direction picks the side; distance 2 with direction -1 moves the plane 2
        /// units against the normal.
        /// </summary>
        public void ShiftAlongNormal(double distance, int direction) {
            D += direction * distance;
        }
        public Point3 IntersectSegment(Segment s) {
            Point3 p0 = s.P1;
            Vector3 u = s.vDirection;
            Vector3 n = this.Normal;
            // n times D is the point of the plane closest to the origin, used as the reference
            // point V0.
            Point3 V0 = new Point3(this.Normal.X * this.D, this.Normal.Y * this.D, this.Normal.Z * this.D);
            Vector3 w = new Vector3(V0.X - p0.X, V0.Y - p0.Y, V0.Z - p0.Z);
            double nDotW = n * w;
            double nDotU = n * u;

            // A near-zero n·u means the segment is parallel to the plane or lies in it, and the
            // method returns null.
            if (Math.Abs(nDotU) > 1e-9) {
                // s1 is measured in units of the segment direction: 0 at P1 and 1 at P2.
                double s1 = nDotW / nDotU;
                Point3 intersection = new Point3((p0.X + u.X * s1), (p0.Y + u.Y * s1), (p0.Z + u.Z * s1));
                // Crossings of the infinite line that fall outside the segment return null.
                if (Segment.OnSegment(s, intersection)) {
                    return intersection;
                }
            }

            return null;
        }
        /// <summary>
        /// Moves the point along the Z axis. For the plane z = 2 (normal (0,0,1), D = 2) and point
        /// (1,1,0): norm2 = 1 and t = 2, giving (1,1,2).
        /// </summary>
        public Point3 ProjectPoint(Point3 point2D) {
            Vector3 down = new Vector3(0, 0, 1d);
            Vector3 point = new Vector3(point2D);

            double norm2 = Vector3.Dot(this.Normal, down);
            // Planes that contain the Z direction cannot be reached by moving along Z, so they
            // throw.
            if (Math.Abs(norm2) < 1e-6) {
                throw new InvalidOperationException("The line is parallel to the plane and does not intersect.");
            }
            double t = -(Vector3.Dot(Normal, point) - D) / norm2;

            Point3 containedIntersection = new Point3(point + (down * t));
            if(containedIntersection.Z < 0) {
                Trace.WriteLine("szar");
            }
            return containedIntersection;
        }
        /// <summary>
        /// The line is infinite, so any t is accepted; the method returns null only when the line
        /// is parallel to the plane.
        /// </summary>
        public Point3 IntersectLine(Line line) {
            double normalDotDirection = Vector3.Dot(Normal, line.LineVec);
            // Check if the plane and line are parallel
            if (Math.Abs(normalDotDirection) < Utils.Epsilon)
                return null;

            // Calculate the parameter t for the intersection point
            double t = -(Vector3.Dot(Normal, line.LinePoint.ToVector3()) - D) / normalDotDirection;

            // Calculate the intersection point
            Point3 intersectionPoint = line.LinePoint + line.LineVec.ToPoint3() * t;

            return intersectionPoint;
        }
        public override string ToString() {
            return $"normal: {Normal}D: {D}"; 
        }
        /// <summary>
        /// Positive on the side the normal points to, and zero on the plane.
        /// </summary>
        public double SignedDistanceToPoint(Point3 point) {
            // Calculate the distance from the point to the plane using the plane equation
            return Vector3.Dot(Normal, point.ToVector3()) - D;
        }
        public Point3 PointOnPlane() {            
            if (Normal.GetLength() == 0)
                throw new InvalidOperationException("The normal vector of the plane is zero, so the plane is not well-defined.");          
            Vector3 norm = Normal.Normalized();
            // Returns normal times D, the foot of the perpendicular from the origin.
            return (norm * D).ToPoint3();
        }
    }



}
