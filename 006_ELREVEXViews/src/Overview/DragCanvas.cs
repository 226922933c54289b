using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// A canvas whose children marked CanBeDragged follow the mouse while the left button is held. The child being
    /// dragged is ElementBeingDragged, so owners can leave it alone meanwhile. A child is kept inside the canvas,
    /// and moves up and down only when its Canvas.Top is set.
    /// </summary>
    public class DragCanvas : Canvas
    {
        public static readonly DependencyProperty CanBeDraggedProperty = DependencyProperty.RegisterAttached(
            "CanBeDragged", typeof(bool), typeof(DragCanvas), new UIPropertyMetadata(false));

        public static bool GetCanBeDragged(UIElement element)
        {
            return element != null && (bool)element.GetValue(CanBeDraggedProperty);
        }

        public static void SetCanBeDragged(UIElement element, bool value)
        {
            element?.SetValue(CanBeDraggedProperty, value);
        }

        private Point origCursorLocation;
        private double origLeft;
        private double origTop;

        /// <summary>
        /// The child under the mouse while a drag lasts; null otherwise.
        /// </summary>
        public UIElement ElementBeingDragged { get; private set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ElementBeingDragged = null;

            var child = FindChild(e.OriginalSource as DependencyObject);
            if (child == null || !GetCanBeDragged(child))
                return;

            origCursorLocation = e.GetPosition(this);
            origLeft = GetNumber(child, LeftProperty);
            origTop = GetNumber(child, TopProperty);
            ElementBeingDragged = child;
            CaptureMouse();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var element = ElementBeingDragged;
            if (element == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            var cursor = e.GetPosition(this);
            var size = element.RenderSize;
            var left = origLeft + (cursor.X - origCursorLocation.X);
            left = Math.Max(0, Math.Min(left, ActualWidth - size.Width));
            SetLeft(element, left);
            if (!double.IsNaN(GetTop(element)))
            {
                var top = origTop + (cursor.Y - origCursorLocation.Y);
                top = Math.Max(0, Math.Min(top, ActualHeight - size.Height));
                SetTop(element, top);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            EndDrag();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            ElementBeingDragged = null;
        }

        private void EndDrag()
        {
            if (ElementBeingDragged == null)
                return;
            ElementBeingDragged = null;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        /// <summary>
        /// The direct child of this canvas that holds the element hit, if any.
        /// </summary>
        private UIElement FindChild(DependencyObject hit)
        {
            while (hit != null)
            {
                if (hit is UIElement element && Children.Contains(element))
                    return element;
                hit = hit is Visual || hit is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            }
            return null;
        }

        private static double GetNumber(UIElement element, DependencyProperty property)
        {
            var value = (double)element.GetValue(property);
            return double.IsNaN(value) ? 0 : value;
        }
    }
}
