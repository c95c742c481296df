using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common.Geometry;

namespace BIMModule.Types
{
    /// <summary>
    /// The WPF mesh of one shape of the geometry store, with its material, colour and id.
    /// </summary>
    public class ObraNexMeshGeometry3D
    {
        // A packed normal holds two angles in steps of 1/252 of their range, Y being the pole: the
        // angle around Y from +Z towards +X, then the angle from +Y.
        private const double PackSize = 252;

        private MeshGeometry3D _mesh;

        public ObraNexMaterialColor DisplayColor { get; set; }
        public string ID { get; set; }
        public GeometryModel3D WpfModel { get; set; }

        internal ObraNexMeshGeometry3D(ObraNexMaterial material)
        {
            Material wpfMaterial = material;
            WpfModel = new GeometryModel3D { Material = wpfMaterial, BackMaterial = wpfMaterial };
        }

        public void BeginUpdate()
        {
            _mesh = new MeshGeometry3D();
        }

        /// <summary>
        /// Reads the triangulated shape (version byte; vertex and triangle counts; the vertices;
        /// then each face's triangles, planar faces with one packed normal, other faces with one per
        /// corner) and adds it, moved by the transform, with a vertex per triangle corner.
        /// </summary>
        public void Read(byte[] shapeData, XbimMatrix3D transform)
        {
            Matrix3D m = transform.ToMatrix3D();
            using var br = new BinaryReader(new MemoryStream(shapeData));
            br.ReadByte();
            int vertexCount = br.ReadInt32();
            br.ReadInt32();
            var vertices = new Point3D[vertexCount];
            for (int i = 0; i < vertexCount; i++)
                vertices[i] = m.Transform(new Point3D(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

            int faceCount = br.ReadInt32();
            for (int f = 0; f < faceCount; f++)
            {
                int triangles = br.ReadInt32();
                if (triangles == 0) continue;
                bool planar = triangles > 0;
                triangles = System.Math.Abs(triangles);
                Vector3D faceNormal = planar ? ReadNormal(br, m) : new Vector3D();
                for (int t = 0; t < triangles * 3; t++)
                {
                    int index = ReadIndex(br, vertexCount);
                    Vector3D normal = planar ? faceNormal : ReadNormal(br, m);
                    _mesh.TriangleIndices.Add(_mesh.Positions.Count);
                    _mesh.Positions.Add(vertices[index]);
                    _mesh.Normals.Add(normal);
                }
            }
        }

        public void EndUpdate()
        {
            // The geometry is never changed afterwards, so it is frozen; the model is not, as
            // its tag is set after this and DrawableIfcNode freezes its groups itself.
            _mesh.Freeze();
            WpfModel.Geometry = _mesh;
        }

        private static int ReadIndex(BinaryReader br, int vertexCount)
        {
            if (vertexCount <= byte.MaxValue) return br.ReadByte();
            if (vertexCount <= ushort.MaxValue) return br.ReadUInt16();
            return br.ReadInt32();
        }

        private static Vector3D ReadNormal(BinaryReader br, Matrix3D m)
        {
            double lon = br.ReadByte() / PackSize * System.Math.PI * 2;
            double lat = br.ReadByte() / PackSize * System.Math.PI;
            var normal = m.Transform(new Vector3D(System.Math.Sin(lon) * System.Math.Sin(lat), System.Math.Cos(lat), System.Math.Cos(lon) * System.Math.Sin(lat)));
            normal.Normalize();
            return normal;
        }

        public static explicit operator GeometryModel3D(ObraNexMeshGeometry3D mesh) => mesh.WpfModel;
    }
}
