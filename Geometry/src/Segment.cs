/*
 * A straight segment between two points, with a cached P1 to P2 direction vector and length. The
 * constructor and RefreshFromEndpoints compute both; ScaleBy recomputes only the length. Two
 * segments are joint when they share an endpoint and neither contains the other, and TryMerge
 * joins joint segments that share a line into one. IntersectWith goes through
 * Line.IntersectWithLine and then checks that the point lies on both segments. Equals ignores
 * direction.
 */
using System;

namespace Geometry {
    public class Segment {
        public Point3 P1 { get; set; }
        public Point3 P2 { get; set; }
        public Vector3 vDirection { get; set; }
        /// <summary>
        /// Cached value; assigning P1 or P2 directly leaves Length and vDirection unchanged until
        /// RefreshFromEndpoints runs.
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// A zero-length sentinel at the origin, used as TryMerge's output when the merge fails.
        /// </summary>
        public static Segment Invalid = new Segment(Point3.Origin, Point3.Origin);
        public Segment(Point3 p1, Point3 p2) {
            P1 = p1;
            P2 = p2;
            vDirection = new Vector3(p1, p2);
            CalculateLength();
        }
        private void CalculateLength() {
            Length = Math.Sqrt(Math.Pow(P1.X - P2.X, 2) + Math.Pow(P1.Y - P2.Y, 2) + Math.Pow(P1.Z - P2.Z, 2));
        }
        public void RefreshFromEndpoints() {
            vDirection = new Vector3(P1, P2);
            CalculateLength();
        }
        public Segment Clone() {
            return new Segment(this.P1.Clone(), this.P2.Clone());
        }
        public void Reverse() {
            Point3 temp = this.P1.Clone();
            this.P1 = this.P2;
            this.P2 = temp; 
            // The swap reverses vDirection, and the length stays the same.
            RefreshFromEndpoints();
        }
        /// <summary>
        /// Both endpoints must lie on this segment within tolerance.
        /// </summary>
        public bool ContainsSegment(Segment s) {
            if (s.P1.OnSegment(this) && s.P2.OnSegment(this))
                return true;
            return false;
        }
        /// <summary>
        /// Uses the same four endpoint tests as IsJoint and returns this segment's shared endpoint.
        /// (0,0)-(1,0) with (1,0)-(1,1) gives P2, (1,0); segments that are not joint give null.
        /// </summary>
        public Point3? CommonPoint(Segment other) {
            if (IsJoint(this, other) == false) return null;
            
            bool p1_1 = P1.Equals(other.P2) && !P2.OnSegment(other);
            bool p2_2 = P2.Equals(other.P1) && !P1.OnSegment(other);
            bool p1_2 = P1.Equals(other.P1) && !P2.OnSegment(other);
            bool p2_1 = P2.Equals(other.P2) && !P1.OnSegment(other);

            if (p1_2 || p1_1) return P1;
            else if (p2_2 || p2_1) return P2;
            return null;
        }
        /// <summary>
        /// Containment in either direction rules out a joint. Each endpoint match also needs the
        /// other end of s1 to lie off s2. Example: (0,0)-(2,0) and (2,0)-(3,0) share (2,0), and
        /// (0,0) is not on the second segment, so they are joint.
        /// </summary>
        public static bool IsJoint(Segment s1, Segment s2) {
            if (s1.ContainsSegment(s2) || s2.ContainsSegment(s1)) {
                return false;
            } else {
                bool p1_1 = s1.P1.Equals(s2.P2) && !s1.P2.OnSegment(s2);
                bool p2_2 = s1.P2.Equals(s2.P1) && !s1.P1.OnSegment(s2);
                bool p1_2 = s1.P1.Equals(s2.P1) && !s1.P2.OnSegment(s2);
                bool p2_1 = s1.P2.Equals(s2.P2) && !s1.P1.OnSegment(s2);

                if (p1_2 || p1_1 || p2_2 || p2_1) return true;
                
            }
            return false;
        }
        public bool SharesLine(Segment other) {            
            if (this.GetLine().Equals(other.GetLine())) return true; 
            return false;
        }
        /// <summary>
        /// After the endpoint check, p must be collinear with the direction, no farther from P1
        /// than Length, and not behind P1. For (0,0,0)-(4,0,0), the point (2,0,0) passes, and
        /// (-1,0,0) fails because its vector points the opposite way.
        /// </summary>
        public static bool OnSegment(Segment s, Point3 p) {
            if (p.Equals(s.P1) || p.Equals(s.P2)) return true;
            Vector3 v1 = new Vector3(p.X - s.P1.X, p.Y - s.P1.Y, p.Z - s.P1.Z);
            bool colinear = Vector3.isColinear(v1, s.vDirection);
            if (colinear && s.Length >= v1.GetLength() && !v1.isNegativeTo(s.vDirection)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The merged segment spans the two ends that are not shared: (0,0)-(2,0) with (2,0)-(3,0)
        /// matches s1.P2 == s2.P1 and gives (0,0)-(3,0).
        /// </summary>
        public static bool TryMerge(Segment s1, Segment s2, out Segment merged) {
            merged = Segment.Invalid;
            if (!Segment.IsJoint(s1, s2) || !s1.SharesLine(s2)) {
                return false;
            }
            if (s1.P1.Equals(s2.P1)) {
                merged = new Segment(s1.P2, s2.P2);
                return true;
            } else if (s1.P1.Equals(s2.P2)) {
                merged = new Segment(s1.P2, s2.P1);
                return true;
            } else if (s1.P2.Equals(s2.P1)) {
                merged = new Segment(s1.P1, s2.P2);
                return true;
            } else if (s1.P2.Equals(s2.P2)) {
                merged = new Segment(s1.P1, s2.P1);
                return true;
            } else
                return false;
        }
        public void Translate(Vector3 vTranslate) {
            // Moves the Point3 instances in place; direction and length need no refresh because
            // translation keeps them.
            P1.Translate(vTranslate);
            P2.Translate(vTranslate);
        }
        public bool IntersectWith(Segment segment, out Point3 intersection) {
            intersection = Point3.Origin;
            Point3 inters;
            // Parallel or skew lines return false before either segment is checked.
            bool linesIntersect = this.GetLine().IntersectWithLine(segment.GetLine(), out inters);
            if (linesIntersect) {
                bool onThis = OnSegment(this, inters);
                bool onOther = OnSegment(segment, inters);
                if(onThis && onOther) {
                    intersection = inters;
                    return true;
                } else return false;                
            } else return false;
        }
        
        /// <summary>
        /// An overload rather than an override, and it matches endpoints in either order.
        /// </summary>
        public bool Equals(Segment s) {
            if (s == null)
                return false;
            if ((s.P1.Equals(P1) && s.P2.Equals(P2)) || (s.P1.Equals(P2) && s.P2.Equals(P1))) return true;
            return false;
        }
        public Line GetLine() {
            return new Line(P1, vDirection);
        }
        public override string ToString() {
            return $"p1: ({P1.X}, {P1.Y}, {P1.Z}), p2: ({P2.X}, {P2.Y}, {P2.Z})";
        }

        public void ScaleBy(double scaling) {
            // Each endpoint is replaced by a new point rounded to four decimals, and the length is
            // then recomputed from them.
            this.P1 *= scaling;
            this.P2 *= scaling;
            this.CalculateLength();
        }

    }
}
