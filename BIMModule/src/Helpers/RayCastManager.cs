/*
 * Turns mouse positions in a HelixViewport3D into selection, hover and camera-pivot updates.
 * Initialize must run first to store the viewport, building and main window in static fields;
 * until then the hit-test entry points return without doing anything. MouseHitTest runs a WPF
 * visual hit test and routes the results to the click or hover callback. Those callbacks read the
 * ModelIdentifier in each GeometryModel3D's Tag to find the node and raise the static events with
 * a null sender. A hit on a tagged model moves the camera's fixed rotation point there, while a
 * miss reapplies the last stored pivot, and left clicks in cutting-plane mode also build a cutting
 * plane from the hit triangle and pass it to OnCuttingPlaneAdded.
 */
using BIMModule.Models.IfcProductModels;
using BIMModule.ViewModels;
using Geometry;
using HelixToolkit.Wpf;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BIMModule.Types;
using BIMModule.Types.EventArgsExtensions;

namespace BIMModule.Helpers
{
    public static class RayCastManager
    {
        static HelixViewport3D HelixViewPort;
        static Building Building;
        static MainWindow _mainWindow;
        /// <summary>
        /// Gates all left-click handling. While it is false, clicks neither select nodes, raise
        /// VoidClicked, move the pivot nor create cutting planes.
        /// </summary>
        static bool _mustSelect = false;
        static bool _initialized = false;
        /// <summary>
        /// Together with _lastMouseOverWasVoid, remembers the last hover outcome so MouseOverNode
        /// and MouseOverVoid fire only when the hovered thing changes.
        /// </summary>
        static DrawableIfcNode _lastMouseOverHitNode = null;
        static bool _lastMouseOverWasVoid = false;
        /// <summary>
        /// The last pivot set by a hit or by SetInitialCameraPivot; it only has meaning once
        /// _hasLastCameraPivot is true.
        /// </summary>
        static Point3D _lastCameraPivot;
        static bool _hasLastCameraPivot = false;
        /// <summary>
        /// Written by CameraPivotHitTestCallback during a hit test and read right after it, because
        /// the callback cannot return a point to its caller.
        /// </summary>
        static Point3D? _hitTestPivotResult;

        public static event EventHandler<DrawableIfcNodeEventArgs> NodeClicked;
        public static event EventHandler VoidClicked;
        public static event EventHandler<DrawableIfcNodeEventArgs> MouseOverNode;
        public static event EventHandler MouseOverVoid;

        /// <summary>
        /// Resets the hover memory so the first hover after initialization always raises an event,
        /// but keeps any pivot stored earlier.
        /// </summary>
        internal static void Initialize(HelixViewport3D helixViewport, Building building, MainWindow mainWindow)
        {
            HelixViewPort = helixViewport;
            Building = building;
            _mainWindow = mainWindow;
            _initialized = true;
            _lastMouseOverHitNode = null;
            _lastMouseOverWasVoid = false;
        }

        /// <summary>
        /// May be called before Initialize. The pivot is then only stored and reaches the camera
        /// controller later, through ApplyStickyCameraPivot or a new hit.
        /// </summary>
        public static void SetInitialCameraPivot(Point3D pivot)
        {
            _lastCameraPivot = pivot;
            _hasLastCameraPivot = true;
            if (_initialized) HelixViewPort.CameraController.FixedRotationPoint = pivot;
        }

        public static bool HasCameraPivot => _hasLastCameraPivot;
        public static void MustSelect(bool value)
        {
            _mustSelect = value;
        }

        /// <summary>
        /// Before Initialize this only returns the stored pivot, if any. Otherwise it hit-tests at
        /// the mouse position, moves the pivot to the first tagged model point found and returns
        /// it. On a miss it reapplies and returns the previous pivot, returning false only when no
        /// pivot was ever set.
        /// </summary>
        public static bool TryResolveCameraPivot(Point mousePosition, out Point3D pivot)
        {
            pivot = default;
            if (!_initialized) return TryGetLastCameraPivot(out pivot);

            // Cleared first so a point from an earlier test can't be taken as a hit now.
            _hitTestPivotResult = null;
            PointHitTestParameters parameters = new(mousePosition);
            VisualTreeHelper.HitTest(HelixViewPort, null, CameraPivotHitTestCallback, parameters);

            if (_hitTestPivotResult.HasValue)
            {
                SetCameraPivot(_hitTestPivotResult.Value);
                pivot = _hitTestPivotResult.Value;
                return true;
            }

            ApplyStickyCameraPivot();
            return TryGetLastCameraPivot(out pivot);
        }
        public static void ApplyStickyCameraPivot()
        {
            if (_hasLastCameraPivot && _initialized)
                HelixViewPort.CameraController.FixedRotationPoint = _lastCameraPivot;
        }

        private static bool TryGetLastCameraPivot(out Point3D pivot)
        {
            if (_hasLastCameraPivot)
            {
                pivot = _lastCameraPivot;
                return true;
            }
            pivot = default;
            return false;
        }

        private static void SetCameraPivot(Point3D pivot)
        {
            _lastCameraPivot = pivot;
            _hasLastCameraPivot = true;
            if (_initialized) HelixViewPort.CameraController.FixedRotationPoint = pivot;
        }

        /// <summary>
        /// Skips results that are not mesh hits, or whose model has no ModelIdentifier tag with a
        /// node. It stops at the first result that has one, so untagged geometry never becomes the
        /// pivot.
        /// </summary>
        private static HitTestResultBehavior CameraPivotHitTestCallback(HitTestResult rawresult)
        {
            if (rawresult is not RayMeshGeometry3DHitTestResult raymeshResult || raymeshResult.ModelHit is not GeometryModel3D model)
                return HitTestResultBehavior.Continue;

            if (model.GetValue(FrameworkElement.TagProperty) is not ModelIdentifier identifier || identifier.Node == null)
                return HitTestResultBehavior.Continue;

            _hitTestPivotResult = raymeshResult.PointHit;
            return HitTestResultBehavior.Stop;
        }
        /// <summary>
        /// Does a hittest in the 3dviewport
        /// </summary>
        /// <param name="e">the input event args used to get the mouse position</param>
        /// <param name="evnt">The event that triggered the hittest</param>
        public static void MouseHitTest(MouseEventArgs e, HitTestEvent evnt)
        {
            if (!_initialized) return;
            // The position is taken relative to the viewport because the hit test below is run in
            // that element's coordinate space.
            MouseHitTest(e.GetPosition(HelixViewPort), evnt);
        }

        /// <summary>
        /// Does a hittest in the 3dviewport
        /// </summary>
        /// <param name="mousePosition">The position of the mouse relative to the viewport</param>
        /// <param name="evnt">The event that triggered the hittest</param>
        public static void MouseHitTest(Point mousePosition, HitTestEvent evnt)
        {
            if (!_initialized) return;

            // Perform the hit test
            PointHitTestParameters parameters = new(mousePosition);
            // Event values other than LeftClick and Mouse do nothing.
            switch (evnt)
            {
                case HitTestEvent.LeftClick:
                    VisualTreeHelper.HitTest(HelixViewPort, null, HTResultLeftClick, parameters);
                    break;
                case HitTestEvent.Mouse:
                    VisualTreeHelper.HitTest(HelixViewPort, null, HTResultMouseOver, parameters);
                    break;
            }
        }


        /// <summary>
        /// Handles the result of a left click hittest.
        /// </summary>
        /// <param name="rawresult"></param>
        /// <returns>Result of the hittest</returns>
        private static HitTestResultBehavior HTResultLeftClick(HitTestResult rawresult)
        {
            // Every path returns Stop, so only the first result reported is examined; a click
            // whose first hit is untagged geometry selects nothing. A result that isn't a 3D ray
            // hit counts as a click on empty space.
            if (rawresult is RayHitTestResult rayResult)
            {
                if (_mustSelect)
                {
                    // Check if the hit result is a RayMeshGeometry3DHitTestResult
                    if (rayResult is RayMeshGeometry3DHitTestResult raymeshResult)
                    {
                        // Get the model hit by casting the hit result to GeometryModel3D
                        var geometryModel = raymeshResult.ModelHit as GeometryModel3D;
                        var identifier = geometryModel?.GetValue(FrameworkElement.TagProperty) as ModelIdentifier;
                        if (identifier != null)
                            SetCameraPivot(rayResult.PointHit);
                        // In cutting-plane mode, a click on any model not already held by the
                        // cutting-planes view model creates a plane through the hit point,
                        // oriented by the hit triangle's normal. The node click event below still
                        // fires afterward.
                        if (_mainWindow.CuttingPlaneMode && !ViewModelLocator.CuttingPlanesViewModel.ContainsModel(geometryModel))
                        {
                            Vector3 normal = GetRaymeshResultNormal(raymeshResult);
                            Point3 pointOnPlane = new(rayResult.PointHit.X, rayResult.PointHit.Y, rayResult.PointHit.Z);
                            CuttingPlane cuttingPlane = CuttingPlane.FromPointAndNormal(pointOnPlane, normal);

                            Line ray = new(pointOnPlane, normal);
                            Point3 rayPlaneIntersection = cuttingPlane.Face.Plane.IntersectLine(ray);

                            if (rayPlaneIntersection != null)
                            {
                                double distance = (rayPlaneIntersection.ToVector3() - pointOnPlane.ToVector3()).GetLength();
                                _mainWindow.txtTrace.Text = distance.ToString();
                            }
                            cuttingPlane.Name = "CuttingPlane";
                            AddCuttingPlane(cuttingPlane);
                        }

                        // A model without a ModelIdentifier, or one whose Node is null, raises no
                        // click event.
                        var node = identifier?.Node;
                        if (node != null)
                        {
                            NodeClicked?.Invoke(null, new DrawableIfcNodeEventArgs(node));
                        }
                    }
                }
            }
            else if (_mustSelect)
            {
                VoidClicked?.Invoke(null, EventArgs.Empty);
            }
            return HitTestResultBehavior.Stop;
        }

        private static HitTestResultBehavior HTResultMouseOver(HitTestResult rawresult)
        {
            if (rawresult is RayHitTestResult rayResult)
            {
                if (rayResult is RayMeshGeometry3DHitTestResult raymeshResult)
                {
                    if (raymeshResult.ModelHit is GeometryModel3D geometryModel)
                    {
                        if (geometryModel.GetValue(FrameworkElement.TagProperty) is ModelIdentifier identifier &&
                            identifier.Node != null)
                        {
                            SetCameraPivot(rayResult.PointHit);
                            // Moving within the same node raises nothing. Example: hovering A
                            // raises MouseOverNode and further moves over A stay silent. Empty
                            // space then raises MouseOverVoid once, and returning to A raises
                            // MouseOverNode again.
                            if (ReferenceEquals(_lastMouseOverHitNode, identifier.Node) && !_lastMouseOverWasVoid)
                                return HitTestResultBehavior.Stop;

                            _lastMouseOverHitNode = identifier.Node;
                            _lastMouseOverWasVoid = false;
                            MouseOverNode?.Invoke(null, new DrawableIfcNodeEventArgs(identifier.Node));
                            return HitTestResultBehavior.Stop;
                        }
                    }
                }
                // A ray hit on untagged geometry keeps the hover state and raises no event; only
                // the stored pivot is reapplied.
                ApplyStickyCameraPivot();
            }
            else
            {
                ApplyStickyCameraPivot();
                // Repeated misses raise MouseOverVoid only once until a node is hovered again.
                if (_lastMouseOverWasVoid && _lastMouseOverHitNode == null)
                    return HitTestResultBehavior.Stop;

                _lastMouseOverHitNode = null;
                _lastMouseOverWasVoid = true;
                MouseOverVoid?.Invoke(null, EventArgs.Empty);
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Takes the cross product of the edges between vertices A and B and between A and C. The
        /// normal's sign follows the triangle's vertex order, so reversing the winding flips the
        /// cutting plane.
        /// </summary>
        private static Vector3 GetRaymeshResultNormal(RayMeshGeometry3DHitTestResult rayMeshResult)
        {
            MeshGeometry3D mesh = rayMeshResult.MeshHit;
            int v1 = rayMeshResult.VertexIndex1;
            int v2 = rayMeshResult.VertexIndex2;
            int v3 = rayMeshResult.VertexIndex3;

            // Get the vertices of the hit triangle
            Point3D vertexA = mesh.Positions[v1];
            Point3D vertexB = mesh.Positions[v2];
            Point3D vertexC = mesh.Positions[v3];

            // Calculate the normal of the hit triangle
            Vector3 edge1 = new(new Point3(vertexA.X, vertexA.Y, vertexA.Z), new Point3(vertexB.X, vertexB.Y, vertexB.Z));
            Vector3 edge2 = new(new Point3(vertexA.X, vertexA.Y, vertexA.Z), new Point3(vertexC.X, vertexC.Y, vertexC.Z));
            return Vector3.Cross(edge1, edge2).Normalized();
        }

        #region CuttingPlane
        /// <summary>
        /// Set only from within this assembly. While it is unset, AddCuttingPlane does nothing with
        /// the plane.
        /// </summary>
        public static Action<CuttingPlane> OnCuttingPlaneAdded { get; internal set; }
        public static void AddCuttingPlane(CuttingPlane cuttingPlane)
        {
            OnCuttingPlaneAdded?.Invoke(cuttingPlane);
        }
        #endregion
    }
}
