namespace Geometry {
    /// <summary>Which way a 2D bounds runs longer (Bounds2D.GetOrientation).</summary>
    public enum Orientation {
        Horizontal,
        Vertical
    }
}
