/*
 * Geometry helpers for closed planar outlines kept as lists of Segment or Point3. Union and
 * Intersect turn segment chains into a single Clipper2 path, run the boolean operation, and
 * rebuild segments from the first result path. That rebuild then chains the segments
 * (SortSegments, then DFS and alignSegments) and merges neighbours (SimplifySegments). The
 * triangulation helpers turn a contour and its top and bottom rings into triangles indexed by each
 * point's vertIdx. The remaining methods handle Z depth, projection onto a plane, clockwise
 * sorting, point-in-polygon tests and list reversal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using System.Text.Json;
using System.Diagnostics;
using Clipper2Lib;

namespace Geometry
{
    public static class Utils
    {
        public enum SegmentPtEquality { None = 0, S1P1EQS2P2 = 1, S1P2EQS2P1 = 2, S1P1EQS2P1 = 3, S1P2EQS2P2 = 4}
        /// <summary>
        /// Absolute tolerance shared with Vector3; IsZero uses a strict "&lt;", while Vector3's
        /// component rounding and null-vector test use "&lt;=".
        /// </summary>
        public static readonly double Epsilon = 0.001;
        public static readonly int Precision = 4;
        public static bool IsZero(this double d) => Math.Abs(d) < Epsilon;
        public static List<Segment>? Union(List<Segment>? shape1, List<Segment>? shape2)
        {
            PathsD pathD1 = SegmentLstToPathsD(shape1);
            PathsD pathD2 = SegmentLstToPathsD(shape2);

            // The trailing 2 is Clipper2's decimal precision, so coordinates are rounded to two
            // places before the union; a null shape becomes an empty PathsD.
            PathsD unitedShapes = Clipper.Union(pathD1, pathD2, FillRule.NonZero, 2);
            return PathsDToSegmentLst(unitedShapes);
        }

        /// <summary>
        /// Returns a new list (null for null or empty input) after repeated passes that merge each
        /// neighbouring pair, and the last segment with the first, until a full pass merges
        /// nothing.
        /// </summary>
        public static List<Segment>? SimplifySegments(List<Segment>? segmentLst)
        {
            if (segmentLst == null || !segmentLst.Any()) return null;
            var segmentsCopy = new List<Segment>(segmentLst);
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < segmentsCopy.Count; i++)
                {
                    if (i == segmentsCopy.Count - 1)
                    {
                        // Wrap-around case: the last and first segments are removed and their
                        // merge is appended at the end, so the list still reads as a closed loop.
                        if (Segment.TryMerge(segmentsCopy[i], segmentsCopy[0], out Segment mergedSegment))
                        {
                            segmentsCopy.RemoveAt(i);
                            segmentsCopy.RemoveAt(0);
                            segmentsCopy.Add(mergedSegment);
                            merged = true;
                        }
                    }
                    else if (Segment.TryMerge(segmentsCopy[i], segmentsCopy[i + 1], out Segment mergedSegment))
                    {
                        // The merged segment takes the pair's place, and the loop goes on from the
                        // same index to test it against its new neighbour.
                        segmentsCopy.RemoveRange(i, 2);
                        segmentsCopy.Insert(i, mergedSegment);
                        merged = true;
                    }
                }
            }
            return segmentsCopy;
        }
        /// <summary>
        /// Orients each segment so the point it shares with the next one is its P2. A segment
        /// sharing no point with either neighbour is left out of the result.
        /// </summary>
        private static List<Segment> alignSegments(List<Segment> segments)
        {
            var aligned = new List<Segment>();
            var prevSegment = segments[0];
            for (int i = 0; i < segments.Count; i++)
            {
                var currSegment = segments[i];
                // if not last element:
                Segment nextSegment;
                if(i < segments.Count - 1) nextSegment = segments[i + 1];
                else nextSegment = prevSegment;

                Point3? nextJoint = currSegment.CommonPoint(nextSegment);
                if (nextJoint != null)
                {
                    // Reverse is called on the same Segment object that is held in the input list.
                    if (currSegment.P1.Equals(nextJoint)) currSegment.Reverse();
                    aligned.Add(currSegment);
                }
                else
                {
                    Point3? jointP = currSegment.CommonPoint(prevSegment);
                    if (jointP != null)
                    {
                        if (currSegment.P1.Equals(jointP)) currSegment.Reverse();
                        aligned.Add(currSegment);
                        // prevSegment only moves forward here; for the last element, nextSegment
                        // is whatever prevSegment holds at that point.
                        if(i < segments.Count - 1) prevSegment = segments[i + 1];
                    }
                }
            }
            return aligned;
        }
        /// <summary>
        /// Reorders a copy into a connected chain, then orients it with alignSegments; null or
        /// empty input gives null.
        /// </summary>
        public static List<Segment>? SortSegments(List<Segment>? segments)
        {
            if (segments == null || !segments.Any()) return null;

            // Membership relies on Segment's own equality and hashing.
            var visited = new HashSet<Segment>();

            var segmentsCopy = new List<Segment>(segments);
            for(int i = 0; i < segmentsCopy.Count; i++)
            {
                if(visited.Contains(segmentsCopy[i])) continue;
                // When a chain ends before all segments are visited, i is set so the loop restarts
                // at index 0 and skips segments already visited.
                if (DFS(i, visited, segmentsCopy)) break;
                else i = -1;
            }

            segmentsCopy = alignSegments(segmentsCopy);

            return segmentsCopy;
        }
        /// <summary>
        /// Marks the segment at index as visited and moves the first unvisited segment joined to it
        /// to index+1, then recurses from there. It returns true only once every segment in the
        /// list has been visited.
        /// </summary>
        private static bool DFS(int index, HashSet<Segment> visited, List<Segment> segmentLst)
        {
            Segment? segment = segmentLst[index];
            if (segment == null) return false;

            visited.Add(segment);
            var connectedSegment = segmentLst.FirstOrDefault(s => Segment.IsJoint(s, segment) && !visited.Contains(s));
            if (connectedSegment != null) 
            { 
                var csIndex = segmentLst.IndexOf(connectedSegment);                
                segmentLst.RemoveAt(csIndex);
                segmentLst.Insert(index+1, connectedSegment);
                if (!DFS(index + 1, visited, segmentLst)) { return false; }
            }
            if (visited.Count == segmentLst.Count) return true;
            else return false;
        }
        private static List<Segment> PathsDToSegmentLst(PathsD pathsd)
        {
            List<Segment> returnLst = new List<Segment>();
            // No result paths gives an empty list; only the first path is converted, and extra
            // ones are only traced.
            if (pathsd.Count == 0) return returnLst;
            if (pathsd.Count > 1) Trace.WriteLine("Geometry.PathsDToSegmentLst(): pathsD contained more elements than 1 --> this is unexpected");

            PathD path = pathsd[0];
            for (int i = 0; i <= path.Count - 1; i++)
            {
                Point3 p1, p2;
                // The last vertex is joined back to the first, so n path points yield n segments
                // forming a closed ring.
                if (i == path.Count - 1)
                {
                    p1 = new Point3(path[i].x, path[i].y, 0);
                    p2 = new Point3(path[0].x, path[0].y, 0);
                }
                else
                {
                    p1 = new Point3(path[i].x, path[i].y, 0);
                    p2 = new Point3(path[i + 1].x, path[i + 1].y, 0);
                }
                returnLst.Add( new Segment(p1, p2));                
            }
            returnLst = SortSegments(returnLst);
            returnLst = SimplifySegments(returnLst);
            return returnLst;
        }
        /// <summary>
        /// Chains segments into one path: the first segment adds both ends, and each later one adds
        /// its P1, or its P2 when P1 repeats the last point. For example, (0,0)-(1,0) followed by
        /// (1,0)-(1,1) gives [(0,0),(1,0),(1,1)].
        /// </summary>
        private static PathsD SegmentLstToPathsD(List<Segment>? segmentLst)
        {
            // Null gives an empty PathsD; an empty list gives a PathsD holding one empty path.
            if (segmentLst == null) return new PathsD();
            PathsD retPathsD = new PathsD();
            PathD path = new PathD();
            foreach (Segment s in segmentLst)
            {
                if (path.Any())
                {
                    PointD newP = new PointD(s.P1.X, s.P1.Y);
                    PointD lastP = path.Last();
                    if (newP.Equals(lastP))
                    {
                        newP = new PointD(s.P2.X, s.P2.Y);
                    }
                    path.Add(newP);
                }
                else
                {
                    path.Add(new PointD(s.P1.X, s.P1.Y));
                    path.Add(new PointD(s.P2.X, s.P2.Y));
                }
            }
            retPathsD.Add(path);
            return retPathsD;
        }
       
        public static List<Segment>? Intersect(List<Segment>? clip, List<Segment>? subject)
        {
            if (clip == null) clip = new List<Segment>();
            if (subject == null) subject = new List<Segment>();

            PathsD pathD1 = SegmentLstToPathsD(clip);
            PathsD pathD2 = SegmentLstToPathsD(subject);

            // subject is passed as Clipper's subject and clip as its clip, in the reverse of this
            // method's parameter order, with the same two-decimal precision as Union.
            PathsD clippedShape = Clipper.Intersect(pathD2, pathD1, FillRule.NonZero, 2);
            
            return PathsDToSegmentLst(clippedShape);
        }
        /// <summary>
        /// Highest Z in top minus lowest Z in bottom; for bottom Z values {0, -2} and top {5, 3}
        /// the result is 5 - (-2) = 7. Both lists must be non-empty, because element 0 is read
        /// first.
        /// </summary>
        public static double getDepthBetweenContours(List<Point3> bottom, List<Point3> top)
        {
            double lowestValue = bottom[0].Z;
            foreach (Point3 p in bottom)
            {
                if (p.Z < lowestValue) lowestValue = p.Z;
            }

            double highestValue = top[0].Z;
            foreach (Point3 p in top)
            {
                if (p.Z > highestValue) highestValue = p.Z;
            }

            return highestValue - lowestValue;
        }

        public static List<Point3> ProjectContourToPlane(Plane plane, List<Point3> contour2D)
        {
            List<Point3> newContour = new List<Point3>();

            foreach (Point3 p in contour2D)
            {
                newContour.Add(plane.ProjectPoint(p));
            }

            return newContour;
        }
        /// <summary>
        /// Drops the point along +Z or -Z onto the plane; if IntersectLine returns null, all three
        /// coordinates stay at Double.MinValue.
        /// </summary>
        public static Point3 ProjectPointToPlane(Point3 point, Plane plane)
        {
            Point3 returnPoint = new Point3(Double.MinValue, Double.MinValue, Double.MinValue);

            Line verticalLine = new Line(point, Vector3.Up());
            Point3? intersect = plane.IntersectLine(verticalLine);
            if (intersect != null)
            {
                returnPoint = intersect;
            }
            return returnPoint;
        }
        /// <summary>
        /// Ear clipping in the XY plane: the vertex at currentIndex is cut off when it is convex
        /// (turns the same way as the contour) and no other remaining vertex lies in the triangle it
        /// forms with its two neighbours. Every point needs vertIdx set, because Value throws on null.
        /// </summary>
        public static List<Triangle>? TriangulateContour(List<Point3> contour)
        {
            // Each ear cut removes one point, so a contour of n points gives n-2 triangles.
            List<Triangle> triangles = new List<Triangle>();

            List<Point3> remainingPoints = new List<Point3>(contour);
            int currentIndex = 0;
            // Twice the signed area in XY: positive for a counter-clockwise contour.
            double area = 0;
            for (int i = 0; i < contour.Count; i++)
                area += contour[i].X * contour[(i + 1) % contour.Count].Y - contour[(i + 1) % contour.Count].X * contour[i].Y;

            while (remainingPoints.Count > 2)
            {

                // After an ear is removed currentIndex is not advanced, so this wraps it back into
                // range before the next test.
                currentIndex %= remainingPoints.Count;

                int previousIndex = (currentIndex - 1 + remainingPoints.Count) % remainingPoints.Count;
                int nextIndex = (currentIndex + 1) % remainingPoints.Count;

                Point3 prevPoint = remainingPoints[previousIndex];
                Point3 currentPoint = remainingPoints[currentIndex];
                Point3 nextPoint = remainingPoints[nextIndex];

                // Z of (current-prev) × (next-current); multiplying by area below accepts turns in
                // the contour's own direction, and collinear vertices too, because zero passes ">=
                // 0".
                double turn = (currentPoint.X - prevPoint.X) * (nextPoint.Y - currentPoint.Y) - (currentPoint.Y - prevPoint.Y) * (nextPoint.X - currentPoint.X);
                if (turn * area >= 0 && !IsVertexInsideTriangle(prevPoint, currentPoint, nextPoint, remainingPoints))
                {
                    var tri = new Triangle(prevPoint, currentPoint, nextPoint);
                    tri.Indices = new int[] { prevPoint.vertIdx!.Value, currentPoint.vertIdx!.Value, nextPoint.vertIdx!.Value };
                    triangles.Add(tri);
                    remainingPoints.RemoveAt(currentIndex);
                }
                else
                {
                    // Check the next point in the list
                    currentIndex++;
                }               
            }
            return triangles;
        }
        /// <summary>
        /// Each index i forms the quad b1, t1, t2, b2 with the next index (wrapping), split into
        /// two triangles. Four points per ring give eight triangles; rings of different sizes give
        /// an empty list.
        /// </summary>
        public static List<Triangle> TriangulateSides(List<Point3> top, List<Point3> bottom)
        {
            List<Triangle> triangles = new List<Triangle>();
            if (top.Count != bottom.Count) return triangles;
            for (int i = 0; i < top.Count; i++)
            {
                int j = (i + 1) % top.Count; // Outer vertices in the top and bottom lists are co-indexed
                Point3 b1 = bottom[i];
                Point3 b2 = bottom[j];
                Point3 t1 = top[i];
                Point3 t2 = top[j];
                Triangle tri1 = new Triangle(b1, t1, t2);
                tri1.Indices = new int[] { b1.vertIdx!.Value, t1.vertIdx!.Value, t2.vertIdx!.Value };
                Triangle tri2 = new Triangle(b1, t2, b2);
                tri2.Indices = new int[] { b1.vertIdx!.Value, t2.vertIdx!.Value, b2.vertIdx!.Value };

                triangles.Add(tri1);
                triangles.Add(tri2);
            }
            return triangles;
        }
        private static bool IsVertexInsideTriangle(Point3 A, Point3 B, Point3 C, List<Point3> contour)
        {
            // Check if any other vertex in the contour lies inside the triangle formed by A, B, and C
            foreach (var point in contour)
            {
                // Corners are excluded by reference only, so a separate Point3 at a corner's
                // coordinates is still tested. Boundary points count as inside, because
                // IsOnSameSide accepts zero.
                if (!ReferenceEquals(point, A) && !ReferenceEquals(point, B) && !ReferenceEquals(point, C) && IsPointInsideTriangle(A, B, C, point))
                {
                    return true; // Found a vertex inside the triangle
                }
            }
            return false; // No vertex found inside the triangle
        }
        private static bool IsPointInsideTriangle(Point3 A, Point3 B, Point3 C, Point3 P)
        {
            return IsOnSameSide(A, B, C, P) &&
                   IsOnSameSide(B, C, A, P) &&
                   IsOnSameSide(C, A, B, P);
        }
        /// <summary>
        /// Both cross products lie along Z, so their dot is the product of the two Z values. It is
        /// "&gt;= 0" when P is on C's side of line AB or on the line.
        /// </summary>
        private static bool IsOnSameSide(Point3 A, Point3 B, Point3 C, Point3 P)
        {
            Vector3 v1 = Vector3.Cross(new Vector3(B.X - A.X, B.Y - A.Y, 0), new Vector3(P.X - A.X, P.Y - A.Y, 0));
            Vector3 v2 = Vector3.Cross(new Vector3(B.X - A.X, B.Y - A.Y, 0), new Vector3(C.X - A.X, C.Y - A.Y, 0));

            return Vector3.Dot(v1, v2) >= 0;
        }
        public static List<Point3> SortPointsClockwise(List<Point3> points)
        {
            if (points.Count < 3)
            {
                throw new ArgumentException("At least three points are required to form a polygon.");
            }

            // Ensure all points have the same Z coordinate
            double zCoordinate = points[0].Z;
            // Z values are compared exactly, without Epsilon.
            if (points.Any(p => p.Z != zCoordinate))
            {
                throw new ArgumentException("All points must have the same Z coordinate.");
            }

            // Calculate the centroid of the points
            double centroidX = points.Average(p => p.X);
            double centroidY = points.Average(p => p.Y);

            // Sort points by angle relative to the centroid
            var sortedPoints = points.OrderByDescending(p => Math.Atan2(p.Y - centroidY, p.X - centroidX)).ToList();
            return sortedPoints;
        }
        /// <summary>
        /// Even-odd ray cast toward +X, flipping inside at each edge crossing. For the unit square
        /// and point (0.5,0.5), only the x=1 edge crosses to the right, so the point is inside.
        /// </summary>
        public static bool IsPointInContour(Point3 point, List<Point3> contour)
        {
            int count = contour.Count;
            bool inside = false;

            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                Point3 pi = contour[i];
                Point3 pj = contour[j];

                // The first test guarantees pi.Y and pj.Y differ, so the division below is never
                // by zero.
                bool intersect = ((pi.Y > point.Y) != (pj.Y > point.Y)) &&
                                 (point.X < (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y) + pi.X);

                if (intersect)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
        public static List<Point3> ReversePList(List<Point3> original)
        {
            var reversed = new List<Point3>();
            // Builds a new list in reverse order; the Point3 objects are the same instances.
            for(int i = original.Count -1; i >= 0; i--) { reversed.Add(original[i]); }
            return reversed;
        }
    }
}
