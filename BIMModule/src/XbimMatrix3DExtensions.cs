using System.Windows.Media.Media3D;
using Xbim.Common.Geometry;
using XbimMatrix3D = Xbim.Common.Geometry.XbimMatrix3D;

/// <summary>
/// dotnet: Matrix3D ←→ XbimMatrix3D helper class.
/// </summary>
public static class XbimMatrix3DExtensions
{
    /// <summary>
    /// Converts by <see cref="XbimMatrix3D"/> to <see cref="Matrix3D"/>.
    /// </summary>
    /// <param name="m">The xbim matrix to convert.</param>
    /// <returns>Converted Matrix.</returns>
    public static Matrix3D ToMatrix3D(this XbimMatrix3D m)
    {
        // The xbim translation row (OffsetX, OffsetY, OffsetZ) maps to the fourth row of the WPF
        // matrix, so both use the row-vector convention and no transpose is needed.
        return new Matrix3D(
            m.M11, m.M12, m.M13, m.M14,
            m.M21, m.M22, m.M23, m.M24,
            m.M31, m.M32, m.M33, m.M34,
            m.OffsetX, m.OffsetY, m.OffsetZ, m.M44);
    }

    /// <summary>
    /// Converts by <see cref="XbimMatrix3D"/> to <see cref="MatrixTransform3D"/>.
    /// </summary>
    /// <param name="m">The xbim matrix to convert.</param>
    /// <returns>Converted MatrixTransform3D.</returns>
    public static MatrixTransform3D ToMatrixTransform3D(this XbimMatrix3D m)
    {
        // Wraps the converted matrix so it can be assigned directly as a WPF Transform3D on a
        // model or visual.
        return new MatrixTransform3D(m.ToMatrix3D());
    }
}
