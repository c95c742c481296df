/*
 * Converts between the Geometry library's point, vector and bounds types and WPF Media3D types. It
 * also builds the six sides of a box around a bounds, each as its own mesh. No conversion here
 * applies any scaling.
 */
using Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using BIMModule.Types;

namespace BIMModule.Helpers
{
    public static class GeometryProxy
    {
        /// <summary>
        /// Converts a geometry point to a 3D scene point without scaling.
        /// </summary>
        public static Point3D Point3ToPoint3D(Geometry.Point3 p) => new(p.X, p.Y, p.Z);

        /// <summary>
        /// Expands the bounds by offset into a cube and reads its index list in groups of six, two
        /// triangles per side. Each group becomes one Face3D with its own vertex list. A side's six
        /// indices reference only four distinct corners, so the set keeps each corner once in order
        /// of first use.
        /// </summary>
        public static Face3D[] BoundsToCubeFaces(Geometry.Bounds3D bounds, double offset)
        {
            Geometry.Cube cube = Geometry.Cube.FromBounds3D(bounds, offset);
            Geometry.Point3[] cornerPoints = cube.GetCornerPoints();
            int[] indices = cube.GetIndices();
            Face3D[] result = new Face3D[6];

            for (int i = 0; i < indices.Length; i += 6)
            {
                MeshGeometry3D geometry = new();
                HashSet<int> usedPointIndices = new();

                foreach (int pointIndex in indices.Skip(i).Take(6))
                {
                    if (usedPointIndices.Add(pointIndex))
                        geometry.Positions.Add(Point3ToPoint3D(cornerPoints[pointIndex]));
                }

                // Remaps each global corner index to its position in this face's vertex list. For
                // example, the group [4,5,6,6,7,4] adds corners 4, 5, 6 and 7 and becomes
                // triangles 0,1,2 and 2,3,0.
                for (int j = i; j < i + 6; j++)
                    geometry.TriangleIndices.Add(usedPointIndices.ToList().IndexOf(indices[j]));

                result[i / 6] = new Face3D(geometry);
            }

            return result;
        }

        internal static Vector3D Vector3ToVector3D(Geometry.Vector3 v) => new(v.X, v.Y, v.Z);
        internal static Geometry.Point3 Point3DToPoint(Point3D p) => new(p.X, p.Y, p.Z);
        /// <summary>
        /// Rect3D takes a corner plus sizes, so the minimum corner and the per-axis extents are
        /// passed rather than the min and max points.
        /// </summary>
        internal static Rect3D BoundsToRect3D(Geometry.Bounds3D bounds) => new(
            bounds.Xmin, bounds.Ymin, bounds.Zmin,
            bounds.GetSizeX(), bounds.GetSizeY(), bounds.GetSizeZ()
        );
    }
}
