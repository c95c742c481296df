using BIMModule.Helpers;
using BIMModule.ViewModels;
using Geometry;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BIMModule.Types
{
    /// <summary>
    /// Object representing 3D Face
    /// </summary>
    public class Face3D
    {
        /// <summary>
        /// Null until the constructor derives it from the first triangle; the setter treats null as
        /// "no plane yet" and assigns without moving the face.
        /// </summary>
        private Geometry.Plane _plane;
        private Transform3DGroup _transform;
        public GeometryModel3D Geometry { get; set; }
        /// <summary>
        /// Assigning a different plane re-orients the face onto it: rotate about the cutting-plane
        /// axis centre, then slide the face so that its centroid lies on the new plane.
        /// </summary>
        public Geometry.Plane Plane
        {
            get
            {
                return _plane;
            }
            set
            {
                if (_plane == value) return;

                // The first assignment only records the plane; there is no previous normal to
                // rotate from.
                if (_plane == null)
                {
                    _plane = value;
                }
                else
                {
                    Transform3DGroup tr_grp = new Transform3DGroup();
                    // The earlier transform stays first, so the rotation from the previous normal
                    // turns the face where it stands.
                    tr_grp.Children.Add(Transform);

                    // Step 1: Get face centroid
                    Point3 faceCentroid = GetFaceCentroid();

                    // Step 2: Project face center onto new target plane
                    Point3 targetPlaneCentroid = ProjectPointOntoPlane(faceCentroid, value);

                    // Step 3: Rotate faces to target plane, ensuring mesh/face center is rotated
                    //         around the axis center point
                    Transform3D rotationMatrix = RotatePlane(_plane.Normal, value.Normal, ViewModelLocator.CuttingPlanesViewModel.AxisCenterPoint);
                    // The rotation must come first so that the translation below is measured from
                    // where the centroid ends up after rotating.
                    tr_grp.Children.Add(rotationMatrix);

                    // Step 3.1: Get the centroid after rotating the mesh
                    Point3 modifiedFaceCenter = GetRotatedCentroid(tr_grp);


                    // Step 4: Move actual face centroid into project target center on the target plane
                    //         to ensuring no difference in plane distance
                    Vector3 newVec = new Vector3(modifiedFaceCenter, ProjectPointOntoPlane(modifiedFaceCenter, value));
                    Transform3D translationMatrix = new TranslateTransform3D(newVec.X, newVec.Y, newVec.Z);
                    tr_grp.Children.Add(translationMatrix);

                    Transform = tr_grp;
                    // Stored last so the rotation above still reads the previous normal.
                    _plane = value;
                }
            }
        }

        private Point3 GetRotatedCentroid(Transform3D transform)
        {
            Point3 faceCentroid = GetFaceCentroid();
            // A missing mesh or an empty mesh yields null from GetFaceCentroid; that case is
            // reported as Point3.InvalidPoint.
            if (faceCentroid == null) return Point3.InvalidPoint;

            if (transform != null)
            {
                Point3D p = transform.Transform(new Point3D(faceCentroid.X, faceCentroid.Y, faceCentroid.Z));
                return new Point3(p.X, p.Y, p.Z);
            }
            else
            {
                return faceCentroid;
            }

        }


        private Geometry.Point3 ProjectPointOntoPlane(Geometry.Point3 point, Geometry.Plane targetPlane)
        {
            // For a plane z = 0 with normal (0,0,1), a point (2,3,5) at distance 5 along the
            // normal maps to (2,3,0).
            double d = targetPlane.SignedDistanceToPoint(point);
            return point - (targetPlane.Normal * d).ToPoint3();
        }


        /// <summary>
        /// 3D transformations actually applied to this geometry
        /// </summary>
        public Transform3DGroup Transform { 
            get
            { 
                return _transform; 
            } 
            set 
            { 
                _transform = value;
                // The group is applied to the visible model as well, so Transform and
                // Geometry.Transform always hold the same instance.
                Geometry.Transform = value;
                // A frozen group cannot be changed afterwards; that is why AddTransform clones it
                // before appending.
                value.Freeze();
            }
        }

        private Geometry.Point3 GetFaceCentroid()
        {
            // Get the MeshGeometry3D from the Geometry of the Face3D object
            MeshGeometry3D mesh = Geometry.Geometry as MeshGeometry3D;
            // Returns null, not a point, when there is nothing to average; callers must check for
            // it.
            if (mesh == null || mesh.Positions.Count == 0) return null;
            
            // Calculate the geometric centroid of the face
            // This is the average of all vertex positions
            double centroidX = mesh.Positions.Average(p => p.X);
            double centroidY = mesh.Positions.Average(p => p.Y);
            double centroidZ = mesh.Positions.Average(p => p.Z);

            // Create a point at the centroid
            Point3 faceCentroid = new Point3(centroidX, centroidY, centroidZ);

            return faceCentroid;
        }

        /// <summary>
        /// Adds <paramref name="transformGrp"/> to existing <see cref="Transform"/> for this object

        /// </summary>
        /// <param name="transformGrp"></param>
        public void AddTransform(Transform3DGroup transformGrp)
        {
            // The current group is frozen, so the new steps go into an unfrozen clone that keeps
            // the earlier steps in front.
            Transform3DGroup newTransformGrp = _transform.Clone();
            foreach (Transform3D transform in transformGrp.Children)
            {
                newTransformGrp.Children.Add(transform);
            }

            Transform = newTransformGrp;

        }

        /// <summary>
        /// Clone closed bound face, ensuring correct vertex/triangle order!!!!!
        /// </summary>
        /// <returns>closed bound face</returns>
        public Face3D Clone()
        {
            MeshGeometry3D boundFaceMesh = Geometry.Geometry as MeshGeometry3D;
            // Only mesh geometry can be cloned.
            if (boundFaceMesh == null) throw new Exception("ERROR: cloneClosesBoundFace() :: boundFaceMesh was null!");

            MeshGeometry3D closeFaceMesh = new MeshGeometry3D();
            foreach (Point3D p in boundFaceMesh.Positions)
            {
                closeFaceMesh.Positions.Add(new Point3D(p.X, p.Y, p.Z));
            }

            // Requires at least six indices (two triangles), because the back faces below read
            // indices 0 to 5.
            foreach (int index in boundFaceMesh.TriangleIndices)
            {
                closeFaceMesh.TriangleIndices.Add(index);
            }

            // Add triangles in reverse order to ensure normals point inward
            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[0]);
            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[2]);
            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[1]);

            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[3]);
            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[5]);
            closeFaceMesh.TriangleIndices.Add(boundFaceMesh.TriangleIndices[4]);

            return new Face3D(closeFaceMesh);
        }

        public static implicit operator GeometryModel3D(Face3D face)
        {
            // Creates and keeps an empty model if none exists, so the conversion never returns
            // null.
            return face.Geometry ?? (face.Geometry = new GeometryModel3D());
        }

        public Face3D(MeshGeometry3D mesh)
        {
            // Requires at least one triangle, because the plane below is built from the first
            // three indices.
            if (mesh.Positions.Count < 3 || mesh.TriangleIndices.Count < 3) throw new ArgumentException("Mesh must have at least one triangle.");

            // Create material
            Color col = Colors.Gray;
            // A fully transparent grey keeps the face invisible until Highlight gives it a visible
            // colour.
            col.A = 0;
            Material material = new DiffuseMaterial(new SolidColorBrush(col));

            // Construct geometry model
            Geometry = new GeometryModel3D(mesh, material);
            Transform = new Transform3DGroup();

            // Construct plane
            Point3 pt0 = new Point3(mesh.Positions[mesh.TriangleIndices[0]].X, mesh.Positions[mesh.TriangleIndices[0]].Y, mesh.Positions[mesh.TriangleIndices[0]].Z);
            Point3 pt1 = new Point3(mesh.Positions[mesh.TriangleIndices[1]].X, mesh.Positions[mesh.TriangleIndices[1]].Y, mesh.Positions[mesh.TriangleIndices[1]].Z);
            Point3 pt2 = new Point3(mesh.Positions[mesh.TriangleIndices[2]].X, mesh.Positions[mesh.TriangleIndices[2]].Y, mesh.Positions[mesh.TriangleIndices[2]].Z);

            Vector3 vec0 = new Vector3(pt0, pt1);
            Vector3 vec1 = new Vector3(pt0, pt2);

            // The normal follows the winding of the first triangle. For (0,0,0), (1,0,0), (0,1,0)
            // the normal is (0,0,1).
            _plane = global::Geometry.Plane.FromPointAndNormal(pt0, Vector3.Cross(vec0, vec1).Normalized());
        }

        internal void Highlight()
        {
            Color col = Colors.Green;
            // An alpha of 100 out of 255 makes the face semi-transparent green.
            col.A = 100;
            Geometry.Material = new DiffuseMaterial(new SolidColorBrush(col));
        }

        /// <summary>
        /// Calculate transformation matrix from old plane normal to new plane normal
        /// </summary>
        /// <param name="oldNormal">Original normal</param>
        /// <param name="newNormal">New normal</param>
        /// <returns></returns>
        private Transform3D RotatePlane(Vector3 oldNormal, Vector3 newNormal, Point3 axisPoint)
        {
            // Both normals must be unit length; the angle from Acos of the dot product depends on
            // it.
            if (!oldNormal.IsNormalized() || !newNormal.IsNormalized())
            {
                throw new Exception("RotatePlane()::Plane Normal vectors are not normalized");
            }

            Vector3 crossProd = Vector3.Cross(oldNormal, newNormal).Normalized();
            // Parallel or opposite normals give no cross axis, so the X axis is used as a
            // fallback.
            if (crossProd.GetLength() == 0)
            {
                crossProd = new Vector3(1, 0, 0);
            }

            // Clamp dot product to valid range
            double dotProd = Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(oldNormal, newNormal)));

            // 0 to PI
            double angleRadian = Math.Acos(dotProd);

            // 0 to 180
            double angleDegree = angleRadian * (180.0 / Math.PI);

            AxisAngleRotation3D rotator = new AxisAngleRotation3D(GeometryProxy.Vector3ToVector3D(crossProd), angleDegree);
            // The rotation pivots about axisPoint rather than the origin.
            RotateTransform3D rotation = new RotateTransform3D(rotator, GeometryProxy.Point3ToPoint3D(axisPoint));

            Transform3DGroup rot_tr_grp = new Transform3DGroup();
            rot_tr_grp.Children.Add(rotation);

            return rot_tr_grp;
        }

        /// <summary>
        /// Returns the quaternion (x, y, z, w) that turns oldNormal onto newNormal. For (1,0,0) to
        /// (0,1,0): axis (0,0,1), 90°, so roughly (0, 0, 0.7071, 0.7071).
        /// </summary>
        public static Quaternion FromToRotation(Vector3 oldNormal, Vector3 newNormal)
        {
            // Normalize the vectors
            oldNormal = oldNormal.Normalized();
            newNormal = newNormal.Normalized();

            // Find the rotation axis (cross product)
            Vector3 axis = Vector3.Cross(oldNormal, newNormal);

            // Handle parallel vectors (no rotation needed)
            double axisLength = axis.GetLength();
            // Only an exactly zero cross product takes this branch.
            if (axisLength == 0)
            {
                // Vectors are parallel or anti-parallel
                if (Vector3.Dot(oldNormal, newNormal) > 0)
                    return new Quaternion(0, 0, 0, 1); // No rotation
                else
                {
                    // Find any perpendicular axis for 180° rotation
                    axis = oldNormal.GetPerpendicularVector().Normalized();
                    // A zero w is a 180° turn about the axis.
                    return new Quaternion(axis.X, axis.Y, axis.Z, 0);
                }
            }

            // Normalize the rotation axis
            axis = axis / axisLength;

            // Calculate the rotation angle
            double angle = Math.Acos(Vector3.Dot(oldNormal, newNormal));

            // Convert angle-axis to quaternion
            double halfAngle = angle / 2.0;
            double sinHalf = Math.Sin(halfAngle);

            // w = cos(angle/2) and the axis is scaled by sin(angle/2), which keeps the quaternion
            // at unit length.
            return new Quaternion(
                axis.X * sinHalf,
                axis.Y * sinHalf,
                axis.Z * sinHalf,
                Math.Cos(halfAngle)
            );
        }

        internal static Face3D Default = new Face3D(new MeshGeometry3D { Positions = { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) }, TriangleIndices = { 0, 1, 2 } });
    }
}
