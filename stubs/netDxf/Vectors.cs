// Replacement for the netDxf library, which no registry here serves: the members that this
// project calls, written for it. Points, vectors and the 4x4 transformation matrix.
namespace netDxf {
    public struct Vector3 {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3(double x, double y, double z) {
            X = x; Y = y; Z = z;
        }
    }

    /// <summary>Row-major 4x4 matrix; a point is a column vector, the translation is M14, M24, M34.</summary>
    public struct Matrix4 {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }
        public double M34 { get; set; }
        public double M41 { get; set; }
        public double M42 { get; set; }
        public double M43 { get; set; }
        public double M44 { get; set; }

        public Matrix4(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24,
                       double m31, double m32, double m33, double m34, double m41, double m42, double m43, double m44) {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }
    }
}
