/*
 * Pans the content with a middle-button drag and zooms it with the wheel, by putting a
 * translate-then-scale transform group on the Content element. Polyline strokes stay about one
 * unit wide on screen at any zoom. The mouse down, move and up handlers share _mouseDown and
 * _lastMousePosition. The wheel handler updates _currentZoom, which both panning and AddPolyLine
 * divide by.
 */
using BIMModule.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BIMModule.Controls
{
    /// <summary>
    /// Interaktionslogik für BIMModuleCanvas.xaml
    /// </summary>
    public partial class BIMModuleCanvas : Grid
    {
        private TranslateTransform _pan = new TranslateTransform();
        private ScaleTransform _zoom = new ScaleTransform();
        private TransformGroup _transformGroup = new TransformGroup();
        private Point _lastMousePosition;
        private bool _mouseDown;
        private double _currentZoom = 1;
        private double _zoomFactor = 0.2;
        public BIMModuleCanvas()
        {
            InitializeComponent();
            _transformGroup.Children.Add(_pan);
            _transformGroup.Children.Add(_zoom);
            // The pan is applied before the scale, so pan offsets are in unscaled content units.
            Content.RenderTransform = _transformGroup;
            // ActualWidth and ActualHeight are still 0 before layout, so the origin is (0,0), and
            // the wheel math relies on scaling about the content's top-left.
            Content.RenderTransformOrigin = new Point(ActualWidth / 2, ActualHeight / 2);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Middle)
            {
                _mouseDown = true;
                _lastMousePosition = e.GetPosition(this);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing any button ends the drag.
            _mouseDown = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_mouseDown)
            {
                var currentPosition = e.GetPosition(this);
                double deltaX = currentPosition.X - _lastMousePosition.X;
                double deltaY = currentPosition.Y - _lastMousePosition.Y;

                // The mouse delta is in screen units, but the pan is scaled afterwards, so
                // dividing by the zoom keeps the content under the cursor.
                _pan.X += deltaX / _currentZoom;
                _pan.Y += deltaY / _currentZoom;

                _lastMousePosition = currentPosition;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each notch scales by ×1.2 or ×0.8, because _zoom.ScaleX equals _currentZoom; for
            // example, 1 becomes 1.2, and 2 becomes 2.4.
            double zoomFactor = e.Delta > 0 ? _zoom.ScaleX + _zoomFactor * _currentZoom : _zoom.ScaleX - _zoomFactor * _currentZoom;

            // A step leaving 0.05–5 is ignored; for example, 0.06 × 0.8 = 0.048 is rejected.
            if (zoomFactor < 0.05 || zoomFactor > 5)
                return;

            var scale = zoomFactor / _currentZoom;

            Point posptr = e.GetPosition(this);
            Point posChangedByScale = new Point(posptr.X * scale, posptr.Y * scale);
            Vector deltaVec = posptr - posChangedByScale;

            _zoom.ScaleX = zoomFactor;
            _zoom.ScaleY = zoomFactor;

            // The screen position equals (point + pan) · zoom, so adding s/z′ − s/z keeps the
            // cursor's point fixed; for example, zooming from 1 to 1.2 at x=120 gives
            // (120−144)/1.2 = −20.
            _pan.X += deltaVec.X / zoomFactor; // no idea, just works. don't ask me for the calculation behind
            _pan.Y += deltaVec.Y / zoomFactor;

            // Every child must be a Polyline, or the cast throws.
            foreach (Polyline polyline in this.Content.Children)
            {
                polyline.StrokeThickness = 1 / zoomFactor;
            }

            _currentZoom = zoomFactor;
        }

        internal void ClearContent()
        {
            this.Content.Children.Clear();
        }

        internal void RemoveUIElement(UIElement element)
        {
            this.Content.Children.Remove(element);
        }

        internal void AddPolyLine(Polyline polyline)
        {
            // The current zoom is applied so that new lines match existing ones.
            polyline.StrokeThickness = 1 / _currentZoom;
            this.Content.Children.Add(polyline);
        }
    }
}
