/*
 * Unit tests for the Geometry library: ear triangulation of planar contours, union and
 * intersection of segment rings, chaining and merging of segments, planes and projection onto
 * them, triangle ordering, 2D bounds and point and vector basics. Small helpers build the shapes,
 * a square of indexed points and a closed ring of segments, and sum triangle areas. The
 * triangulation tests compare that sum with each polygon's known area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Xunit;

namespace Geometry.Tests {
    public class GeometryTests {
        /// <summary>
        /// Counterclockwise square of side size at height z, each point's vertIdx set to its place
        /// in the list.
        /// </summary>
        static List<Point3> Square(double size, double z = 0) {
            var pts = new List<Point3> { new Point3(0, 0, z), new Point3(size, 0, z), new Point3(size, size, z), new Point3(0, size, z) };
            for (int i = 0; i < pts.Count; i++) pts[i].vertIdx = i;
            return pts;
        }

        /// <summary>
        /// Segment i runs from point i to point i + 1, and the modulo joins the last point back to
        /// the first.
        /// </summary>
        static List<Segment> Ring(params (double x, double y)[] pts) =>
            pts.Select((p, i) => new Segment(new Point3(p.x, p.y, 0), new Point3(pts[(i + 1) % pts.Length].x, pts[(i + 1) % pts.Length].y, 0))).ToList();

        /// <summary>
        /// Half the length of the cross product of any two edges of a triangle is its area,
        /// whatever the winding, so the sum is the unsigned total.
        /// </summary>
        static double Area(List<Triangle> tris) => tris.Sum(t => Vector3.Cross(t.Segments[0].vDirection, t.Segments[1].vDirection).GetLength() / 2);

        [Fact]
        public void TriangulateContour_CoversAConcaveContourInEitherWinding() {
            // An L shape of area 3: a concave corner that a wrong ear test would cut across.
            var l = new List<Point3> { new Point3(0, 0, 5), new Point3(2, 0, 5), new Point3(2, 1, 5), new Point3(1, 1, 5), new Point3(1, 2, 5), new Point3(0, 2, 5) };
            for (int i = 0; i < l.Count; i++) l[i].vertIdx = i;
            foreach (var contour in new[] { l, Enumerable.Reverse(l).ToList() }) {
                var tris = Triangulation.TriangulateContour(contour);
                // A simple polygon of n vertices gives n - 2 triangles, so 6 corners give 4.
                Assert.Equal(4, tris.Count);
                Assert.Equal(3.0, Area(tris), 6);
                // No triangle may use a vertex index twice.
                Assert.All(tris, t => Assert.Equal(3, t.Indices.Distinct().Count()));
            }

            // A notch whose reflex corner (2, 1) has no vertex inside its neighbours' triangle.
            var notch = new List<Point3> { new Point3(0, 0, 0), new Point3(4, 0, 0), new Point3(4, 4, 0), new Point3(2, 1, 0), new Point3(0, 4, 0) };
            for (int i = 0; i < notch.Count; i++) notch[i].vertIdx = i;
            // The 4 x 4 square, area 16, minus the notch triangle (0, 4), (2, 1), (4, 4) of base 4
            // and height 3, area 6, leaves 10.
            Assert.Equal(10.0, Area(Utils.TriangulateContour(notch)), 6);
        }

        [Fact]
        public void TriangulateContour_WorksInAVerticalPlane() {
            var wall = new List<Point3> { new Point3(0, 3, 0), new Point3(4, 3, 0), new Point3(4, 3, 2), new Point3(0, 3, 2) };
            for (int i = 0; i < wall.Count; i++) wall[i].vertIdx = i + 10;
            // The rectangle lies in the plane y = 3 and has no extent in y, so it can only be
            // triangulated in that plane's own axes; 4 x 2 gives two triangles of total area 8.
            var tris = Triangulation.TriangulateContour(wall);
            Assert.Equal(2, tris.Count);
            Assert.Equal(8.0, Area(tris), 6);
        }

        [Fact]
        public void UnionAndIntersect_OfOverlappingSquares() {
            var a = Ring((0, 0), (2, 0), (2, 2), (0, 2));
            var b = Ring((1, 1), (3, 1), (3, 3), (1, 3));
            // Outline of the squares 0..2 and 1..3: eight edges of lengths 2, 1, 1, 2, 2, 1, 1, 2,
            // perimeter 12.
            var union = Utils.Union(a, b);
            Assert.Equal(8, union.Count);
            Assert.Equal(12.0, union.Sum(s => s.P1.GetDistance(s.P2)), 6);

            // The common part is the unit square 1..2, whose outline reaches the corners (1, 1)
            // and (2, 2).
            var cut = Utils.Intersect(a, b);
            Assert.Equal(4, cut.Count);
            Assert.Contains(cut, s => s.P1.Equals(new Point3(1, 1, 0)) || s.P2.Equals(new Point3(1, 1, 0)));
            Assert.Contains(cut, s => s.P1.Equals(new Point3(2, 2, 0)) || s.P2.Equals(new Point3(2, 2, 0)));
        }

        [Fact]
        public void Intersect_OfDisjointShapesIsEmpty() {
            var a = Ring((0, 0), (1, 0), (1, 1), (0, 1));
            var b = Ring((5, 5), (6, 5), (6, 6), (5, 6));
            // Without overlap the result is an empty list, not null.
            Assert.Empty(Utils.Intersect(a, b));
        }

        [Fact]
        public void SortAndSimplify_ChainShuffledSegmentsAndMergeCollinearOnes() {
            // A square whose bottom edge is split in two, given out of order and partly reversed.
            var s = new List<Segment> {
                new Segment(new Point3(2, 2, 0), new Point3(2, 0, 0)),
                new Segment(new Point3(0, 0, 0), new Point3(1, 0, 0)),
                new Segment(new Point3(0, 2, 0), new Point3(2, 2, 0)),
                new Segment(new Point3(1, 0, 0), new Point3(2, 0, 0)),
                new Segment(new Point3(0, 2, 0), new Point3(0, 0, 0)),
            };
            // One closed chain, each end meeting the next start and the last meeting the first, so
            // the reversed inputs come out flipped and all five segments are kept.
            var sorted = Utils.SortSegments(s);
            Assert.Equal(5, sorted.Count);
            for (int i = 0; i < sorted.Count; i++) Assert.True(sorted[i].P2.Equals(sorted[(i + 1) % sorted.Count].P1));

            // Merging the collinear halves (0, 0)-(1, 0) and (1, 0)-(2, 0) leaves the square's 4
            // edges.
            var simple = Utils.SimplifySegments(sorted);
            Assert.Equal(4, simple.Count);
            // An empty list and a null list both give null, not an empty result.
            Assert.Null(Utils.SimplifySegments(new List<Segment>()));
            Assert.Null(Utils.SortSegments(null));
        }

        [Fact]
        public void ProjectContourToPlane_LiftsEachPointAlongZ() {
            var plane = Plane.FromPointAndNormal(new Point3(0, 0, 3), new Vector3(0, 0, 1));
            // Each corner of the z = 0 square goes onto the plane z = 3.
            var projected = Utils.ProjectContourToPlane(plane, Square(1));
            Assert.All(projected, p => Assert.Equal(3.0, p.Z, 6));

            // No vertical line through (1, 1) meets the plane x = 0, so ProjectPoint throws, while
            // Utils.ProjectPointToPlane returns X = double.MinValue instead.
            var vertical = new Plane(new Vector3(1, 0, 0), 0);
            Assert.Throws<InvalidOperationException>(() => vertical.ProjectPoint(new Point3(1, 1, 0)));
            Assert.Equal(double.MinValue, Utils.ProjectPointToPlane(new Point3(1, 1, 0), vertical).X);
        }

        [Fact]
        public void PlaneFromRawNormal_ReversedSegment_AndOrderedTriangles() {
            var plane = Plane.FromPointAndNormal(new Point3(0, 0, 3), new Vector3(0, 0, 2));
            // D is 3, not 6, so the normal (0, 0, 2) is normalised before D = n · p is taken at
            // (0, 0, 3).
            Assert.Equal(3.0, plane.D, 9);

            var seg = new Segment(new Point3(0, 0, 0), new Point3(0, 0, 4));
            // The segment now runs from (0, 0, 4) down to the origin, and it must still cross z =
            // 3 and still contain (0, 0, 2).
            seg.Reverse();
            Assert.NotNull(plane.IntersectSegment(seg));
            Assert.True(new Point3(0, 0, 2).OnSegment(seg));

            // A fan around the origin in chain order, each triangle sharing an edge with the next.
            var fan = new List<Triangle> {
                new Triangle(new Point3(0, 0, 0), new Point3(1, 0, 0), new Point3(1, 1, 0)),
                new Triangle(new Point3(0, 0, 0), new Point3(1, 1, 0), new Point3(0, 1, 0)),
                new Triangle(new Point3(0, 0, 0), new Point3(0, 1, 0), new Point3(-1, 1, 0)) };
            Assert.Equal(3, Triangle.OrderTriangles(fan).Count);
            // Starting from the middle of the fan, the chain reaches a dead end.
            var fromMiddle = new List<Triangle> {
                new Triangle(new Point3(0, 0, 0), new Point3(1, 1, 0), new Point3(0, 1, 0)),
                new Triangle(new Point3(0, 0, 0), new Point3(1, 0, 0), new Point3(1, 1, 0)),
                new Triangle(new Point3(0, 0, 0), new Point3(0, 1, 0), new Point3(-1, 1, 0)) };
            // Runs on a task with a 5 s wait, so a chain that never ends fails the test instead of
            // hanging it; all three triangles must still come back.
            var ordering = System.Threading.Tasks.Task.Run(() => Triangle.OrderTriangles(fromMiddle));
            Assert.True(ordering.Wait(5000));
            Assert.Equal(3, ordering.Result.Count);
        }

        [Fact]
        public void Bounds_UnionAndOrientation() {
            var a = new Bounds2D { Xmin = 0, Xmax = 4, Ymin = 0, Ymax = 1 };
            var b = new Bounds2D { Xmin = -1, Xmax = 1, Ymin = 2, Ymax = 9 };
            // The smallest box holding both: x -1..4, y 0..9.
            var u = Bounds2D.Union(new List<Bounds2D> { a, b });
            Assert.Equal(new Bounds2D { Xmin = -1, Xmax = 4, Ymin = 0, Ymax = 9 }, u);
            // a is 4 wide and 1 high, so Horizontal; u is 5 wide and 9 high, so Vertical; the 2 x
            // 2 square shows that a tie counts as Horizontal.
            Assert.Equal(Orientation.Horizontal, a.GetOrientation());
            Assert.Equal(Orientation.Vertical, u.GetOrientation());
            Assert.Equal(Orientation.Horizontal, new Bounds2D { Xmin = 0, Xmax = 2, Ymin = 0, Ymax = 2 }.GetOrientation());
        }

        [Fact]
        public void PointAndVector_Operations() {
            Assert.Equal(new Vector3(0, 0, 1), Vector3.Cross(Vector3.UnitX, Vector3.UnitY));
            // From (1, 1, 1) to (4, 5, 1) is (3, 4, 0), of length 5.
            Assert.Equal(5.0, new Vector3(new Point3(1, 1, 1), new Point3(4, 5, 1)).GetLength(), 9);
            // Equality is tolerant: an X difference of 0.0001 still counts as equal, but 0.1 does
            // not.
            Assert.True(new Point3(1, 2, 3).Equals(new Point3(1.0001, 2, 3)));
            Assert.False(new Point3(1, 2, 3).Equals(new Point3(1.1, 2, 3)));
            // The hash agrees with that tolerance for these points 0.00002 apart, so the set keeps
            // one.
            Assert.Single(new HashSet<Point3> { new Point3(0.00004, 0, 0), new Point3(0.00006, 0, 0) });

            var moved = new Vector3(1, 2, 3);
            // Matrix4 holds the translation in M14, M24 and M34, so this matrix adds (10, 20, 30).
            moved.TransformByMatrix4(new netDxf.Matrix4(1, 0, 0, 10, 0, 1, 0, 20, 0, 0, 1, 30, 0, 0, 0, 1));
            Assert.Equal(new Vector3(11, 22, 33), moved);

            // The given vector is added: (1, 2, 3) + (1, 1, 1) = (2, 3, 4).
            var dxf = new Point3(1, 2, 3).ToNetDxfVector3(new Vector3(1, 1, 1));
            Assert.Equal((2.0, 3.0, 4.0), (dxf.X, dxf.Y, dxf.Z));
            Assert.True(Utils.IsPointInContour(new Point3(0.5, 0.5, 0), Square(1)));
            Assert.False(Utils.IsPointInContour(new Point3(1.5, 0.5, 0), Square(1)));
        }
    }
}
