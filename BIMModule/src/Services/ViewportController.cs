using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Threading;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using BIMModule.Types.EventArgsExtensions;
using BIMModule.ViewModels;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Bounds3D = Geometry.Bounds3D;

namespace BIMModule.Services
{
  /// <summary>
  /// Manages the 3D viewport, including the presentation layer (HelixViewport3D) and all scene state (building, objects, lights).
  /// </summary>
  public class ViewportController
  {
    // Presentation layer
    private HelixViewport3D? _viewport;
    
    // 3D scene state
    private Building? _building;
    private DirectionalLight? _cameraLight;

    // Input and hover state
    private Point _mousePositionAtLeftDown;
    private bool _isLeftMouseDown;
    private DateTime _lastMiddleClickTime;
    /// <summary>
    /// Last mouse position for hover handling (MouseOverNode/MouseOverVoid), so we only ray-cast when the mouse moves.
    /// Uses NaN until first move so the first MouseMove always runs a full ray cast even at the same position.
    /// </summary>
    private Point _lastHoverMousePosition = new Point(double.NaN, double.NaN);

    /// <summary>
    /// Tiny pointer motions are deferred; if the pointer stays still, the timer runs one hit test at the last position.
    /// </summary>
    private Point _pendingHoverHitTestPosition;
    private DispatcherTimer? _hoverHitTestTimer;
    private Point _lastHoverHitTestExecutedPosition = new Point(double.NaN, double.NaN);

    private static readonly TimeSpan HoverHitTestCoalesceInterval = TimeSpan.FromMilliseconds(40);
    private const double HoverHitTestMinMovePixels = 3.0;

    // Cutting planes state
    private bool _cuttingPlaneMode = false;

    // Callbacks to let the owner update UI state
    private Action<DrawableIfcNode?>? _onNodeClickedCallback;
    private Action? _onVoidClickedCallback;
    private Action<string>? _setTraceTextCallback;

    // Events for typed communication with ViewportController subscribers.
    public event EventHandler<DrawableIfcNodeEventArgs>? NodeClicked;
    public event EventHandler? VoidClicked;

    /// <summary>
    /// Initializes the viewport controller with a HelixViewport3D presentation layer.
    /// Sets up camera, lighting, input handling, and event subscriptions.
    /// </summary>
    /// <param name="viewport">The HelixViewport3D instance from the View.</param>
    /// <param name="building">The Building model to display.</param>
    public void Initialize(HelixViewport3D viewport, Building building)
    {
      // A new load initializes again: the subscriptions of the last one go first.
      Cleanup();
      _viewport = viewport ?? throw new ArgumentNullException(nameof(viewport));
      _building = building ?? throw new ArgumentNullException(nameof(building));

      // Set up camera
      InitializeCamera();

      // Set up lighting
      SetupCameraLight();

      // Subscribe to RayCastManager events
      SubscribeToRayCastEvents();

      // Subscribe to DisplayManager events
      SubscribeToDisplayManagerEvents();

      // Subscribe to building events
      SubscribeToBuildingEvents();
    }

    /// <summary>
    /// Sets callbacks that the ViewportController will invoke when events occur.
    /// </summary>
    public void SetCallbacks(
      Action<DrawableIfcNode?>? onNodeClickedCallback = null,
      Action? onVoidClickedCallback = null,
      Action<string>? setTraceTextCallback = null)
    {
      _onNodeClickedCallback = onNodeClickedCallback;
      _onVoidClickedCallback = onVoidClickedCallback;
      _setTraceTextCallback = setTraceTextCallback;
    }

    /// <summary>
    /// Initializes the camera with fixed rotation point and up direction.
    /// </summary>
    private void InitializeCamera()
    {
      if (_viewport == null || _building == null) return;

      _viewport.CameraController.FixedRotationPointEnabled = true;
      // The rotation pivot starts at the building's bounds centre.
      Point3D newPivot = GeometryProxy.Point3ToPoint3D(_building.Bounds.GetCenter());
      RayCastManager.SetInitialCameraPivot(newPivot);
      // Z is up, which matches model coordinates and not WPF's default Y-up.
      _viewport.Camera.UpDirection = new Vector3D(0, 0, 1);

      // HelixViewport3D can mis-handle wheel zoom when FixedRotationPointEnabled is on; route zoom here,
      // mark handled so core CameraController does not apply a second zoom (with the old LookAtPoint).
      _viewport.PreviewMouseWheel -= OnPreviewMouseWheel;
      _viewport.PreviewMouseWheel += OnPreviewMouseWheel;
      _viewport.CameraChanged -= OnCameraChanged;
      _viewport.CameraChanged += OnCameraChanged;
    }

    /// <summary>
    /// Applies wheel zoom toward/away from the cursor using ray-cast pivot; does not change the camera rotation pivot (middle-drag only).
    /// </summary>
    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (_viewport == null || !_viewport.IsZoomEnabled) return;

      Point mouse = e.GetPosition(_viewport);
      // If no pivot can be resolved under the cursor the event is left unhandled, so the core
      // camera controller applies its own zoom instead.
      if (!RayCastManager.TryResolveCameraPivot(mouse, out Point3D pivot)) return;

      double zoomDelta = ComputeWheelZoomDelta(e, pivot);
      _viewport.CameraController.AddZoomForce(zoomDelta, pivot);
      // Marking the event handled stops the camera controller from applying a second zoom toward
      // the old look-at point.
      e.Handled = true;
    }

    /// <summary>
    /// Computes the camera zoom delta for a wheel event, factoring in scene size and
    /// pivot distance so the feel is consistent across model scales.
    /// </summary>
    private double ComputeWheelZoomDelta(MouseWheelEventArgs e, Point3D pivot)
    {
      double sensitivity = _viewport!.ZoomSensitivity;
      // A zero or negative sensitivity would cancel or reverse the zoom, so fall back to 20, which
      // makes the sensitivity factor exactly 1.
      if (sensitivity <= 0) sensitivity = 20;

      // One wheel notch reports a Delta of 120, so steps counts notches. At the default
      // sensitivity of 20 one notch up gives -0.12 and one notch down gives +0.12, before distance
      // scaling.
      double steps = e.Delta / 120.0;
      double baseDelta = -steps * 0.12 * (sensitivity / 20.0);

      double referenceSpan = GetSceneReferenceSpan();

      // Scale the step by how far the pivot is from the camera relative to the model diagonal.
      // With a 100 m diagonal and a pivot 10 m away the factor is 0.1, so the step is about
      // -0.012. The clamp keeps the factor within 0.05 to 20.
      if (_viewport.Camera is PerspectiveCamera perspectiveCamera && referenceSpan > 1e-6)
      {
        double pivotDistance = (pivot - perspectiveCamera.Position).Length;
        if (pivotDistance > 1e-6)
        {
          double normalizedDistance = pivotDistance / referenceSpan;
          baseDelta *= Math.Clamp(normalizedDistance, 0.05, 20.0);
        }
      }

      return baseDelta;
    }

    private double GetSceneReferenceSpan()
    {
      if (_building == null) return 1.0;

      Bounds3D bounds = _building.Bounds;
      double sizeX = bounds.GetSizeX();
      double sizeY = bounds.GetSizeY();
      double sizeZ = bounds.GetSizeZ();
      // An empty or degenerate building reports zero sizes, so return 1 to avoid a zero span and a
      // division by zero when the distance is normalized.
      if (sizeX <= 0 && sizeY <= 0 && sizeZ <= 0)
        return 1.0;
      // The span is the length of the bounds diagonal. A 3 by 4 by 12 box gives 13.
      return Math.Sqrt(sizeX * sizeX + sizeY * sizeY + sizeZ * sizeZ);
    }

    /// <summary>
    /// Standalone ray-cast pivot update (used by the left-click path).
    /// </summary>
    private static void EnsureCameraPivotAt(Point mousePosition)
    {
      RayCastManager.TryResolveCameraPivot(mousePosition, out _);
    }

    /// <summary>
    /// Sets up the camera light that follows the viewport camera direction.
    /// </summary>
    private void SetupCameraLight()
    {
      if (_viewport == null) return;

      _cameraLight = new DirectionalLight
      {
        Color = Colors.White,
        Direction = new Vector3D(0, 0, -1)
      };

      var light3D = new ModelVisual3D { Content = _cameraLight };
      _viewport.Children.Add(light3D);
    }

    /// <summary>
    /// Called when the camera changes. Updates the camera light direction to match the camera.
    /// </summary>
    private void OnCameraChanged(object? sender, EventArgs e)
    {
      if (_viewport?.Camera is PerspectiveCamera perspectiveCamera && _cameraLight != null)
      {
        // Make a copy so you don't modify the camera's own vector
        var lookDir = perspectiveCamera.LookDirection;
        lookDir.Normalize();
        _cameraLight.Direction = lookDir;
      }
    }

    /// <summary>
    /// Subscribes to RayCastManager events for node selection and hover.
    /// </summary>
    private void SubscribeToRayCastEvents()
    {
      RayCastManager.NodeClicked += HandleRayCastNodeClicked;
      RayCastManager.VoidClicked += HandleRayCastVoidClicked;
      RayCastManager.MouseOverNode += HandleRayCastMouseOverNode;
      RayCastManager.MouseOverVoid += HandleRayCastMouseOverVoid;
    }

    /// <summary>
    /// Subscribes to DisplayManager events and writes their messages to the trace output.
    /// </summary>
    private void SubscribeToDisplayManagerEvents()
    {
      DisplayManager.RequestWriteToTrace += WriteDisplayManagerTrace;
    }

    private static void WriteDisplayManagerTrace(object? sender, Types.EventArgsExtensions.MessageEventArgs args) => System.Diagnostics.Trace.WriteLine(args.Message);

    /// <summary>
    /// Subscribes to building events and the drawable nodes of the building.
    /// </summary>
    private void SubscribeToBuildingEvents()
    {
      if (_building != null)
      {
        // These lambdas cannot be unsubscribed. Calling this again, for example from
        // UpdateBuilding, adds further handlers to the events.
        _building.RequestWriteToTrace += (sender, args) => _setTraceTextCallback?.Invoke(args.Message);
        DisplayManager.SubscribeToDrawableIfcNodeEvnts(_building.Children.OfType<DrawableIfcNode>());
      }
    }

    /// <summary>
    /// Handles node clicked from RayCastManager.
    /// Raises NodeClicked and invokes the node-clicked callback.
    /// </summary>
    private void HandleRayCastNodeClicked(object? sender, DrawableIfcNodeEventArgs args)
    {
      NodeClicked?.Invoke(sender, args);
      _onNodeClickedCallback?.Invoke(args.Node);
    }

    /// <summary>
    /// Handles void (empty space) clicked from RayCastManager.
    /// Raises VoidClicked, invokes the void-clicked callback and notifies DisplayManager.
    /// </summary>
    private void HandleRayCastVoidClicked(object? sender, EventArgs args)
    {
      VoidClicked?.Invoke(sender, args);
      _onVoidClickedCallback?.Invoke();
      DisplayManager.HandleVoidClicked(sender, args);
    }

    /// <summary>
    /// Handles mouse over node from RayCastManager.
    /// </summary>
    private void HandleRayCastMouseOverNode(object? sender, DrawableIfcNodeEventArgs args)
    {
      DisplayManager.HandleMouseOver(sender, args);
    }

    /// <summary>
    /// Handles mouse over void from RayCastManager.
    /// </summary>
    private void HandleRayCastMouseOverVoid(object? sender, EventArgs args)
    {
      DisplayManager.ClearMouseOverNodes(sender, args);
    }

    #region Camera Control Methods

    /// <summary>
    /// Sets the camera to the home view (zoom extents based on building bounds).
    /// </summary>
    public void ViewHome()
    {
      if (_viewport == null || _building == null) return;

      var bounds = _building.Bounds;
      // The camera is reset before fitting so the zoom-extents result does not depend on the
      // previous view orientation.
      _viewport.CameraController?.ResetCamera();
      Rect3D modelBounds = new Rect3D(bounds.Xmin, bounds.Ymin, bounds.Zmin, bounds.GetSizeX(), bounds.GetSizeY(), bounds.GetSizeZ());
      // The 200 is the zoom-extents animation time in milliseconds.
      _viewport.ZoomExtents(modelBounds, 200);
    }

    /// <summary>
    /// Sets the camera to zoom extents for the specified collection of elements.
    /// </summary>
    /// <param name="elements">Elements to fit in view.</param>
    public void ViewElements(List<DrawableIfcNode>? elements)
    {
      if (_viewport == null || elements == null || elements.Count == 0) return;

      List<Bounds3D> listBounds3D = new List<Bounds3D>();
      foreach (var el in elements)
      {
        listBounds3D.Add(el.Bounds);
      }

      // The view is fitted to the union of all element bounds, so elements that are far apart are
      // framed together.
      Bounds3D bounds = Bounds3D.Union(listBounds3D);
      Rect3D modelBounds = new Rect3D(bounds.Xmin, bounds.Ymin, bounds.Zmin, bounds.GetSizeX(), bounds.GetSizeY(), bounds.GetSizeZ());
      _viewport.ZoomExtents(modelBounds, 200);
    }

    #endregion

    #region Mouse Input Handling

    /// <summary>
    /// Handles mouse down events for the viewport (e.g., double-click detection).
    /// </summary>
    public void HandleMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_viewport == null) return;

      if (e.ChangedButton == MouseButton.Middle)
      {
        // Check for double-click with 500ms threshold
        DateTime currentClickTime = DateTime.Now;
        // The first middle click compares against the default DateTime value, so it never counts
        // as a double-click.
        bool isDoubleClick = (currentClickTime - _lastMiddleClickTime).TotalMilliseconds <= 500;

        if (isDoubleClick)
        {
          OnMiddleMouseDoubleClick();
          // Reset timestamp to prevent triple-click detection
          _lastMiddleClickTime = DateTime.MinValue;
        }
        else
        {
          // Store timestamp for future comparison
          _lastMiddleClickTime = currentClickTime;
        }
      }
      else if (e.ChangedButton == MouseButton.Left)
      {
        // The pivot is resolved on press, before any drag, so that a left-drag orbit or pan starts
        // from the point under the cursor.
        EnsureCameraPivotAt(e.GetPosition(_viewport));
        _isLeftMouseDown = true;
        _mousePositionAtLeftDown = e.GetPosition(_viewport);
      }
    }

    /// <summary>
    /// Handles mouse up events for the viewport (left-click selection).
    /// </summary>
    public void HandleMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (_viewport == null) return;

      if (e.ChangedButton == MouseButton.Left)
      {
        _isLeftMouseDown = false;
        // Selection happens only when the button is released at exactly the press position. Any
        // movement counts as a drag, and the hit test then runs without selecting.
        if (_mousePositionAtLeftDown == e.GetPosition(_viewport))
        {
          RayCastManager.MustSelect(true);
        }
        else
        {
          RayCastManager.MustSelect(false);
        }
        RayCastManager.MouseHitTest(e, HitTestEvent.LeftClick);
      }
    }

    /// <summary>
    /// Handles mouse move events (hover detection while no mouse button is pressed).
    /// </summary>
    public void HandleMouseMove(object sender, MouseEventArgs e)
    {
      if (_viewport == null) return;

      // Octree/mesh ray hits only matter while hovering the 3D view with no mouse buttons — not while
      // Middle/Right orbit or pan the camera (every cast was wasting CPU and dispatching don’t-care events).
      if (e.LeftButton == MouseButtonState.Released &&
          e.MiddleButton == MouseButtonState.Released &&
          e.RightButton == MouseButtonState.Released)
      {
        Point mousePositionAtMouseMove = e.GetPosition(_viewport);
        // WPF can raise MouseMove without a real position change. Skip those so the same hover
        // cast does not run twice.
        if (mousePositionAtMouseMove == _lastHoverMousePosition) return;
        _lastHoverMousePosition = mousePositionAtMouseMove;
        _pendingHoverHitTestPosition = mousePositionAtMouseMove;

        // Before the first executed hit test the last position is NaN, so treat the distance as
        // infinite and force an immediate cast.
        double movedFromLastExecuted = double.IsNaN(_lastHoverHitTestExecutedPosition.X)
          ? double.MaxValue
          : (mousePositionAtMouseMove - _lastHoverHitTestExecutedPosition).Length;

        // Moves of 3 pixels or more cast right away and cancel any pending deferred cast. Smaller
        // moves restart the 40 ms timer, so a cast only runs once the pointer has been still for
        // that long.
        if (movedFromLastExecuted >= HoverHitTestMinMovePixels)
        {
          _hoverHitTestTimer?.Stop();
          RunHoverHitTestAt(mousePositionAtMouseMove);
        }
        else
        {
          EnsureHoverHitTestTimer();
          // Stopping and then starting the timer restarts the interval, so continued small jitter
          // keeps postponing the cast.
          _hoverHitTestTimer!.Stop();
          _hoverHitTestTimer.Start();
        }
      }
    }

    private void EnsureHoverHitTestTimer()
    {
      if (_hoverHitTestTimer != null || _viewport == null) return;

      // Background priority lets input and rendering run ahead of the hover cast. The timer is
      // created lazily and only once, then reused.
      _hoverHitTestTimer = new DispatcherTimer(
        HoverHitTestCoalesceInterval,
        DispatcherPriority.Background,
        OnHoverHitTestTimerTick,
        _viewport.Dispatcher);
    }

    private void OnHoverHitTestTimerTick(object? sender, EventArgs e)
    {
      // Stop first so the timer fires only once per pause rather than repeating every interval.
      _hoverHitTestTimer?.Stop();
      if (_viewport == null) return;

      RunHoverHitTestAt(_pendingHoverHitTestPosition);
    }

    private void RunHoverHitTestAt(System.Windows.Point position)
    {
      _lastHoverHitTestExecutedPosition = position;
      RayCastManager.MouseHitTest(position, HitTestEvent.Mouse);
    }

    /// <summary>
    /// Handles middle mouse button double-click - returns the camera to the home view.
    /// </summary>
    private void OnMiddleMouseDoubleClick()
    {
      ViewHome();
    }

    #endregion

    #region Node Highlighting

    /// <summary>
    /// Highlights or resets the specified nodes in the viewport.
    /// </summary>
    /// <param name="nodes">List of nodes to highlight. Pass null to reset all highlights.</param>
    public void HighlightNodes(List<DrawableIfcNode>? nodes)
    {
      DisplayManager.HighlightNodes(nodes);
    }

    #endregion

    #region Cutting Plane Methods

    /// <summary>
    /// Sets the cutting plane mode enabled/disabled.
    /// </summary>
    public void SetCuttingPlaneMode(bool enabled)
    {
      _cuttingPlaneMode = enabled;
    }

    public bool CuttingPlaneMode => _cuttingPlaneMode;

    /// <summary>
    /// Shows cutting planes in the 3D viewport.
    /// </summary>
    public void ShowCuttingPlanes()
    {
      foreach (CuttingPlane plane in ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes)
      {
        // Calling this twice without hiding in between adds the same plane to the model group
        // again.
        ViewModelLocator.HelixViewPortViewModel.ModelGroup.Children.Add(plane);
      }
    }

    /// <summary>
    /// Hides cutting planes from the 3D viewport.
    /// </summary>
    public void HideCuttingPlanes()
    {
      foreach (CuttingPlane plane in ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes)
      {
        ViewModelLocator.HelixViewPortViewModel.ModelGroup.Children.Remove(plane);
      }
    }

    /// <summary>
    /// Deletes a cutting plane at the specified index.
    /// </summary>
    /// <param name="index">The index of the cutting plane to delete.</param>
    public void DeleteCutPlane(int index)
    {
      if (index >= 0 && index < ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes.Count)
      {
        // This only removes the plane from the scene. It stays in CuttingPlanes, and an
        // out-of-range index does nothing.
        ViewModelLocator.HelixViewPortViewModel.ModelGroup.Children.Remove(
          ViewModelLocator.CuttingPlanesViewModel.CuttingPlanes[index]);
      }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Updates the scene to use a different building model.
    /// </summary>
    public void UpdateBuilding(Building building)
    {
      _building = building ?? throw new ArgumentNullException(nameof(building));
      InitializeCamera();
      SubscribeToBuildingEvents();
    }

    /// <summary>
    /// Cleans up event subscriptions when the viewport is disposed.
    /// </summary>
    public void Cleanup()
    {
      if (_viewport != null)
      {
        _viewport.CameraChanged -= OnCameraChanged;
        _viewport.PreviewMouseWheel -= OnPreviewMouseWheel;
      }

      // The RayCastManager and DisplayManager members used here are static, so without these
      // removals a discarded controller would keep receiving events.
      RayCastManager.NodeClicked -= HandleRayCastNodeClicked;
      RayCastManager.VoidClicked -= HandleRayCastVoidClicked;
      RayCastManager.MouseOverNode -= HandleRayCastMouseOverNode;
      RayCastManager.MouseOverVoid -= HandleRayCastMouseOverVoid;
      DisplayManager.RequestWriteToTrace -= WriteDisplayManagerTrace;
    }

    #endregion
  }
}
