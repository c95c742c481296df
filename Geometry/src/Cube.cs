/*
 * Builds an axis-aligned cube mesh around a bounding box. FromBounds3D uses the box centre and its
 * largest extent as the edge length. GetCornerPoints returns eight corners pushed outward by the
 * offset, and GetIndices returns 36 indices that form 12 triangles over that corner array. Corner
 * i has the plus sign on X when bit 0 of i is set, on Y for bit 1 and on Z for bit 2, and the
 * index table depends on that order.
 */
using System.Linq;

namespace Geometry {
    public class Cube {
        public Point3 Center { get; set; }
        public double EdgeLength { get; set; }
        
        /// <summary>
        /// Added to each half-edge, so a full side measures EdgeLength + 2 * offset.
        /// </summary>
        private double _offset;
        public Cube(Point3 center, double edgeLength, double offset) {
            Center = center;
            EdgeLength = edgeLength;
            _offset = offset;
        }
        /// <summary>
        /// GetHeight is the Y extent, GetWidth the X extent and GetSizeZ the Z extent. The largest
        /// one wins, so a 2 by 5 by 3 box gives edge 5 and the cube overhangs along the shorter
        /// axes.
        /// </summary>
        public static Cube FromBounds3D(Bounds3D bounds, double offset) {
            double height = bounds.GetHeight();
            double width = bounds.GetWidth();
            double length = bounds.GetSizeZ();

            double[] lengths = { height, width, length };

            return new Cube(bounds.GetCenter(), lengths.Max(), offset);
        }
        public Point3[] GetCornerPoints() {
            // With edge 4 and offset 0.5 the half-edge is 2.5, so the corners lie at the centre
            // plus or minus 2.5 on each axis.
            double edgeLengthHalf = EdgeLength / 2 + this._offset;
            return new Point3[]
            {
                new Point3(Center.X - edgeLengthHalf, Center.Y - edgeLengthHalf, Center.Z - edgeLengthHalf),
                new Point3(Center.X + edgeLengthHalf, Center.Y - edgeLengthHalf, Center.Z - edgeLengthHalf),
                new Point3(Center.X - edgeLengthHalf, Center.Y + edgeLengthHalf, Center.Z - edgeLengthHalf),
                new Point3(Center.X + edgeLengthHalf, Center.Y + edgeLengthHalf, Center.Z - edgeLengthHalf),
                new Point3(Center.X - edgeLengthHalf, Center.Y - edgeLengthHalf, Center.Z + edgeLengthHalf),
                new Point3(Center.X + edgeLengthHalf, Center.Y - edgeLengthHalf, Center.Z + edgeLengthHalf),
                new Point3(Center.X - edgeLengthHalf, Center.Y + edgeLengthHalf, Center.Z + edgeLengthHalf),
                new Point3(Center.X + edgeLengthHalf, Center.Y + edgeLengthHalf, Center.Z + edgeLengthHalf)
            };
        }
        /// <summary>
        /// The indices are fixed positions in the array from GetCornerPoints, so changing the
        /// corner order breaks every face.
        /// </summary>
        public int[] GetIndices() {
            // Define the indices of the points to form the triangles that make up the sides of the cube
            int[] indices = new int[] {
                4, 5, 6, 5, 7, 6, // Bottom face triangles
                0, 2, 1, 1, 2, 3, // Top face triangles
                0, 1, 4, 1, 5, 4, // Front face triangles
                2, 7, 3, 2, 6, 7, // Back face triangles
                1, 3, 7, 1, 7, 5, // Right face triangles
                0, 4, 6, 0, 6, 2  // Left face triangles
            };

            // A new array is built on each call, so changing it does not affect later calls.
            return indices;
        }
    }


}
