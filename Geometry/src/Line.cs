/*
 * An infinite 3D line stored as a point and a direction vector, built from a segment, from two
 * points or directly. Equals holds when the other line's point lies on this line and the
 * directions are parallel, so lines with different anchors or direction lengths can be equal.
 * IntersectWithLine finds the crossing with cross products. Project drops a point onto the line
 * along the normalized direction, and PerpendicularFrom builds its result from Project.
 */
using PeterO.Numbers;
using System;

namespace Geometry {
    public class Line {
        public Point3 LinePoint;
        public Vector3 LineVec;

        /// <summary>
        /// The direction is the segment's P1 to P2 vector, not normalized, so its length equals the
        /// segment length.
        /// </summary>
        public Line(Segment segment) {
            LinePoint = segment.P1;
            LineVec = segment.vDirection;
        }
        /// <summary>
        /// The direction points from p1 to p2; identical points give a zero direction.
        /// </summary>
        public static Line From2Points(Point3 p1, Point3 p2) {
            return new Line(p1, new Vector3(p1, p2));
        }
        public override bool Equals(object obj) {
            if (!(obj is Line))
                return false;
            Line other = obj as Line;
            if (other == null)
                return false;
            if (other.LinePoint.OnLine(this) && other.LineVec.isParallelTo(this.LineVec))
                return true;
            return false;
        }
        public Line(Point3 linePoint, Vector3 lineVec) {
            this.LinePoint = linePoint;
            this.LineVec = lineVec;
        }

        public bool IsParallelTo(Line other) {
            if (LineVec.isParallelTo(other.LineVec))
                return true;
            return false;
        }
        /// <summary>
        /// w·(d_other × d_this) is zero only for coplanar lines, and a nonzero cross magnitude
        /// rules out parallel lines. t is the parameter along the other line, not along this one.
        /// </summary>
        public bool IntersectWithLine(Line line, out Point3 intersection) {
            Vector3 w = new Vector3(this.LinePoint - line.LinePoint);
            Vector3 crossProduct = Vector3.Cross(line.LineVec, this.LineVec);
            Vector3 crossProductW = Vector3.Cross(w, this.LineVec);
            // Values are cast to float before being compared with Epsilon.
            float wmul = (float)(w * crossProduct);
            if (Math.Abs(wmul) < Utils.Epsilon && crossProduct.sqrMagnitude() > Utils.Epsilon) {
                // Example: this line through (0,1,0) with direction (1,0,0), the other through the
                // origin with direction (0,1,0). Then w = (0,1,0) and both cross products are
                // (0,0,-1), so t = 1/1 = 1 and the intersection is (0,1,0).
                float t = (float)(crossProductW * crossProduct) / (float)(crossProduct.sqrMagnitude());
                // The Point3 * operator rounds to four decimals, and Round then snaps near-zero
                // values and rounds to Utils.Precision.
                intersection = line.LinePoint + new Point3(line.LineVec * t);
                intersection.Round();
                return true;
            }
            else {
                // On failure the shared Origin instance is returned, so callers must check the
                // bool.
                intersection = Point3.Origin;
                return false;
            }
        }
        public Point3 Project(Point3 target) {
            Point3 pointOnLine1 = this.LinePoint;
            Point3 pointOnLine2;
            // The out overload yields LinePoint + LineVec without moving LinePoint.
            this.LinePoint.Translate(this.LineVec, out pointOnLine2);

            // Calculate the direction vector of the line
            Vector3 lineDir = new Vector3(pointOnLine1, pointOnLine2).Normalized();

            // Calculate the parameter t along the line that the projection point lies on
            Vector3 w = new Vector3(target - this.LinePoint);
            // Because lineDir is unit length, t is the signed distance from LinePoint to the foot
            // of the perpendicular.
            double t = Vector3.Dot(lineDir, w);

            // Calculate the coordinates of the projection point using the parameter t
            Point3 projectionPointOffset = (lineDir * t).ToPoint3();
            Point3 projectionPoint = pointOnLine1 + projectionPointOffset;
            return projectionPoint;
        }

        public override string ToString() {
            return $"linePoint: {LinePoint}, LineVec: {LineVec}";
        }
        public Line PerpendicularFrom(Point3 p) {
            Point3 startPoint = this.Project(p);
            // The foot's Z is replaced by p's Z, so the returned line runs horizontally from p.
            startPoint.Z = p.Z;
            return Line.From2Points(p, startPoint);
        }
    }
}
