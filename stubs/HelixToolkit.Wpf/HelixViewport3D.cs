// Stand-in for HelixToolkit.Wpf, which no registry here serves: a plain 3D viewport on WPF's
// Viewport3D with the members this project calls (camera, zoom, rotation by mouse, lights), and
// MeshGeometryHelper.FindSharpEdges. It is not the toolkit.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf {
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl {
        public static readonly RoutedEvent CameraChangedEvent =
            EventManager.RegisterRoutedEvent("CameraChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

        readonly Viewport3D viewport = new Viewport3D();
        Point? lastMouse;

        public HelixViewport3D() {
            Background = Brushes.Transparent;
            Content = viewport;
            viewport.Camera = new PerspectiveCamera { FieldOfView = 45 };
            CameraController = new CameraController(this);
            CameraController.ResetCamera();
        }

        public event RoutedEventHandler CameraChanged {
            add => AddHandler(CameraChangedEvent, value);
            remove => RemoveHandler(CameraChangedEvent, value);
        }

        public Visual3DCollection Children => viewport.Children;
        public ProjectionCamera Camera => (ProjectionCamera)viewport.Camera;
        public CameraController CameraController { get; }
        public bool IsZoomEnabled { get; set; } = true;
        public double ZoomSensitivity { get; set; } = 1;
        public MouseGesture RotateGesture { get; set; } = new MouseGesture(MouseAction.RightClick);
        public MouseGesture RotateGesture2 { get; set; }

        internal void OnCameraChanged() {
            RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
        }

        /// <summary>Points the camera at the box's centre from a distance that shows all of it.</summary>
        public void ZoomExtents(Rect3D bounds, double animationTime = 0) {
            // animationTime is ignored here, and the camera jumps to its new place at once, unlike
            // HelixToolkit, which animates the move over that many milliseconds.
            if (bounds.IsEmpty) return;
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            double distance = radius / Math.Tan(Math.PI * ((PerspectiveCamera)Camera).FieldOfView / 360);
            Vector3D dir = Camera.LookDirection;
            dir.Normalize();
            Camera.Position = center - dir * distance;
            Camera.LookDirection = dir * distance;
            OnCameraChanged();
        }

        bool IsRotate(MouseEventArgs e) {
            bool Pressed(MouseGesture g) => g != null &&
                (g.MouseAction == MouseAction.LeftClick && e.LeftButton == MouseButtonState.Pressed ||
                 g.MouseAction == MouseAction.RightClick && e.RightButton == MouseButtonState.Pressed ||
                 g.MouseAction == MouseAction.MiddleClick && e.MiddleButton == MouseButtonState.Pressed);
            return Pressed(RotateGesture) || Pressed(RotateGesture2);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            if (IsRotate(e) && lastMouse.HasValue) CameraController.Rotate(p.X - lastMouse.Value.X, p.Y - lastMouse.Value.Y);
            lastMouse = IsRotate(e) ? p : (Point?)null;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            base.OnMouseWheel(e);
            if (e.Handled || !IsZoomEnabled) return;
            CameraController.AddZoomForce(-e.Delta / 1200.0 * ZoomSensitivity, Camera.Position + Camera.LookDirection);
        }
    }

    public class CameraController {
        readonly HelixViewport3D owner;

        internal CameraController(HelixViewport3D owner) {
            this.owner = owner;
        }

        public bool FixedRotationPointEnabled { get; set; }
        public Point3D FixedRotationPoint { get; set; }

        /// <summary>Moves the camera toward (negative delta) or away from the point.</summary>
        public void AddZoomForce(double delta, Point3D zoomAround) {
            // Here the zoom is applied at once on each call, unlike HelixToolkit, whose
            // AddZoomForce adds to an inertial zoom speed that plays out over the following
            // frames.
            ProjectionCamera cam = owner.Camera;
            cam.Position -= (zoomAround - cam.Position) * delta;
            owner.OnCameraChanged();
        }

        public void ResetCamera() {
            ProjectionCamera cam = owner.Camera;
            cam.Position = new Point3D(10, 10, 10);
            cam.LookDirection = new Vector3D(-10, -10, -10);
            cam.UpDirection = new Vector3D(0, 0, 1);
            owner.OnCameraChanged();
        }

        /// <summary>Turns the camera around the rotation point by a mouse movement in pixels.</summary>
        internal void Rotate(double dx, double dy) {
            ProjectionCamera cam = owner.Camera;
            Point3D pivot = FixedRotationPointEnabled ? FixedRotationPoint : cam.Position + cam.LookDirection;
            Vector3D right = Vector3D.CrossProduct(cam.LookDirection, cam.UpDirection);
            var turn = new Matrix3D();
            turn.RotateAt(new Quaternion(cam.UpDirection, -dx * 0.5), pivot);
            if (right.Length > 0) turn.RotateAt(new Quaternion(right, -dy * 0.5), pivot);
            cam.Position = turn.Transform(cam.Position);
            cam.LookDirection = turn.Transform(cam.LookDirection);
            owner.OnCameraChanged();
        }
    }

    /// <summary>Ambient light and three directional lights.</summary>
    public class DefaultLights : ModelVisual3D {
        public DefaultLights() {
            var group = new Model3DGroup();
            group.Children.Add(new AmbientLight(Color.FromRgb(60, 60, 60)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(180, 180, 180), new Vector3D(-1, -1, -1)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(120, 120, 120), new Vector3D(1, 1, -1)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(60, 60, 60), new Vector3D(0, 0, 1)));
            Content = group;
        }
    }

    /// <summary>Line segments, a pair of points each, drawn as thin boxes.</summary>
    public class LinesVisual3D : ModelVisual3D {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(nameof(Points), typeof(Point3DCollection), typeof(LinesVisual3D), new PropertyMetadata(null, (d, e) => ((LinesVisual3D)d).Rebuild()));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(LinesVisual3D), new PropertyMetadata(Colors.Black, (d, e) => ((LinesVisual3D)d).Rebuild()));

        public Point3DCollection Points { get => (Point3DCollection)GetValue(PointsProperty); set => SetValue(PointsProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        /// <summary>
        /// Thickness is in model units here, and each line is a solid box that looks thinner as it
        /// gets farther away, unlike HelixToolkit's LinesVisual3D, whose thickness is in screen
        /// pixels.
        /// </summary>
        public double Thickness { get; set; } = 0.01;

        void Rebuild() {
            var mesh = new MeshGeometry3D();
            Point3DCollection pts = Points ?? new Point3DCollection();
            for (int i = 0; i + 1 < pts.Count; i += 2) {
                Vector3D dir = pts[i + 1] - pts[i];
                if (dir.Length == 0) continue;
                Vector3D side = Vector3D.CrossProduct(dir, Math.Abs(dir.Z) < 0.9 * dir.Length ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
                side.Normalize();
                Vector3D up = Vector3D.CrossProduct(side, dir);
                up.Normalize();
                side *= Thickness / 2;
                up *= Thickness / 2;
                int b = mesh.Positions.Count;
                foreach (Point3D p in new[] { pts[i], pts[i + 1] })
                    foreach (Vector3D o in new[] { side + up, side - up, -side - up, -side + up }) mesh.Positions.Add(p + o);
                for (int k = 0; k < 4; k++) {
                    int n = (k + 1) % 4;
                    foreach (int idx in new[] { b + k, b + n, b + 4 + n, b + k, b + 4 + n, b + 4 + k }) mesh.TriangleIndices.Add(idx);
                }
            }
            var material = new DiffuseMaterial(new SolidColorBrush(Color));
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }

    public static class MeshGeometryHelper {
        /// <summary>
        /// The edges (pairs of indices) where two triangles meet at more than minimumAngle degrees.
        /// Edges are matched by position, so meshes with a vertex per face are handled too.
        /// </summary>
        public static Int32Collection FindSharpEdges(MeshGeometry3D mesh, double minimumAngle) {
            var edges = new Int32Collection();
            var seen = new Dictionary<(Point3D, Point3D), (int a, int b, Vector3D normal)>();
            Point3DCollection pos = mesh.Positions;
            Int32Collection idx = mesh.TriangleIndices;
            for (int t = 0; t + 2 < idx.Count; t += 3) {
                Vector3D normal = Vector3D.CrossProduct(pos[idx[t + 1]] - pos[idx[t]], pos[idx[t + 2]] - pos[idx[t]]);
                for (int k = 0; k < 3; k++) {
                    int a = idx[t + k], b = idx[t + (k + 1) % 3];
                    Point3D pa = Round(pos[a]), pb = Round(pos[b]);
                    var key = Before(pa, pb) ? (pa, pb) : (pb, pa);
                    if (seen.TryGetValue(key, out var other)) {
                        if (Vector3D.AngleBetween(normal, other.normal) > minimumAngle) {
                            edges.Add(other.a);
                            edges.Add(other.b);
                        }
                        seen.Remove(key);
                    } else seen[key] = (a, b, normal);
                }
            }
            return edges;
        }

        static bool Before(Point3D a, Point3D b) => a.X != b.X ? a.X < b.X : a.Y != b.Y ? a.Y < b.Y : a.Z <= b.Z;

        static Point3D Round(Point3D p) => new Point3D(Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6));
    }
}
