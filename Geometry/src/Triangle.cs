using System;
using System.Collections.Generic;

namespace Geometry {
    /// <summary>
    /// The three edges run head to tail, so each edge's P1 is one vertex.
    /// </summary>
    public class Triangle{
        public Segment[] Segments = new Segment[3];
        //the indices are necessary no matter whether the vertices are created w triangulation or only the potential vertex triangles are stored permanently
        public int[] Indices = new int[3];

        /// <summary>
        /// Uses the array as given; Indices stay at zero.
        /// </summary>
        public Triangle(Segment[] segments) {
            this.Segments = segments;
        }
        public Triangle(Point3 p1, Point3 p2, Point3 p3) {
            this.Segments[0] = new Segment(p1, p2);
            this.Segments[1] = new Segment(p2, p3);
            this.Segments[2] = new Segment(p3, p1);
        }
        public Triangle(Vector3 p1, Vector3 p2, Vector3 p3) {
            this.Segments[0] = new Segment(p1.ToPoint3(), p2.ToPoint3());
            this.Segments[1] = new Segment(p2.ToPoint3(), p3.ToPoint3());
            this.Segments[2] = new Segment(p3.ToPoint3(), p1.ToPoint3());
        }

        /// <summary>
        /// Takes the first two edges the plane hits. A plane through a vertex hits both edges
        /// meeting there, so the result can shrink to a single point. Returns null with fewer than
        /// two hits.
        /// </summary>
        public Segment IntersectWithPlane(Plane p) {
            Point3[] result = new Point3[2];
            int idx = 0;
            foreach (Segment s in Segments) {
                Point3 inter = p.IntersectSegment(s);
                if (inter != null) {
                    result[idx] = inter;
                    idx++;
                    if (idx == 2) {

                        return new Segment(result[0], result[1]);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Adjacent means sharing an edge in either direction. Sharing only a vertex does not
        /// count.
        /// </summary>
        public bool isAdjacentTo(Triangle t) {
            foreach (Segment s in Segments) {
                foreach (Segment test in t.Segments) {
                    if (s.Equals(test)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Chains the triangles so that each one is adjacent to the one before it; at a dead end the
        /// chain goes on from the first triangle left. Removes items from the caller's list and
        /// throws on an empty list.
        /// </summary>
        public static List<Triangle> OrderTriangles(List<Triangle> unorderedTriangles) {
            List<Triangle> result = new List<Triangle> { unorderedTriangles[0] };
            Triangle current = unorderedTriangles[0];
            unorderedTriangles.Remove(unorderedTriangles[0]);
            while (unorderedTriangles.Count > 0) {
                bool found = false;
                for (int i = 0; i < unorderedTriangles.Count; i++) {
                    if (current.isAdjacentTo(unorderedTriangles[i])) {
                        result.Add(unorderedTriangles[i]);
                        unorderedTriangles.RemoveAt(i);
                        current = result[result.Count - 1];
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    current = unorderedTriangles[0];
                    result.Add(current);
                    unorderedTriangles.RemoveAt(0);
                }
            }
            return result;
        }

        public override string ToString() {
            string result = "P1: " + Segments[0].P1?.ToString() + ", P2: " + Segments[1].P1?.ToString() + ", P3: " + Segments[2].P1?.ToString();
            if(Indices != null) result += "\nIndices: " + Indices[0] + ", " + Indices[1] + ", " + Indices[2];
            return result;
        }
    }

}
