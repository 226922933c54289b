/*
 * A horizontal selection band on a parent canvas that the user resizes by right-dragging either
 * edge handle. A right press over a handle records the direction and captures the mouse. Mouse
 * moves then recompute Canvas.Left and Width from the pointer's X in the parent. Releasing the
 * right button frees the capture and raises SelectionResized. While IsDragging is set, outside
 * calls to ChangePosition are ignored so that they do not fight the user's drag; leaving the
 * control clears that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for SelectionIndicator.xaml
    /// </summary>
    public partial class SelectionIndicator : UserControl
    {
        private bool IsDragging;
        /// <summary>
        /// A public delegate field rather than an event; it is raised once when a handle drag ends,
        /// not on every move.
        /// </summary>
        public EventHandler SelectionResized;
        private Direction ResizingDirection = Direction.None;

        public SelectionIndicator()
        {
            InitializeComponent();

            this.PreviewMouseRightButtonUp += SelectionIndicator_PreviewMouseRightButtonUp;
            this.PreviewMouseRightButtonDown += SelectionIndicator_PreviewMouseRightButtonDown;
            this.PreviewMouseMove += SelectionIndicator_PreviewMouseMove;
            this.MouseEnter += SelectionIndicator_MouseEnter;
            this.MouseLeave += SelectionIndicator_MouseLeave;
        }

        /// <summary>
        /// Lets outside code move the band only while no drag is under way. Width is clamped to at
        /// least 1, so a zero or negative width becomes one pixel.
        /// </summary>
        public void ChangePosition(double left, double width)
        {
            if (!this.IsDragging)
            {
                this.SetValue(Canvas.LeftProperty, left);
                this.Width = Math.Max(1, width);
            }
        }

        /// <summary>
        /// Clears IsDragging so ChangePosition works again. ResizingDirection is left untouched
        /// here and is cleared on right-button up.
        /// </summary>
        private void SelectionIndicator_MouseLeave(object sender, MouseEventArgs e)
        {
            Overlay.Stroke = Overlay.Fill;
            this.IsDragging = false;
            this.Cursor = Cursors.Arrow;
        }

        private void SelectionIndicator_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Overlay.Stroke = Brushes.DeepSkyBlue;
            this.Cursor = Cursors.ScrollWE;
        }

        private void SelectionIndicator_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.ScrollWE;
            if (this.ResizingDirection != Direction.None)
            {
                // Releasing capture and raising the event happen only after a handle drag; a plain
                // right click sets no direction and raises nothing.
                e.MouseDevice.Capture(null);
                e.Handled = true;

                // Raised before the direction is cleared, so listeners read the final Left and
                // Width once, when the drag ends.
                this.DispatchResizeEvent();

                this.ResizingDirection = Direction.None;
            }
            this.IsDragging = false;
        }

        private void SelectionIndicator_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement captureElement = null;
            this.Cursor = Cursors.SizeWE;

            if (e.LeftButton == MouseButtonState.Released) /// Left button seems to perversely hijack the event
            {
                // DirectlyOver is compared by reference with each handle. If neither matches, no
                // direction is set and the mouse is not captured.
                if (e.MouseDevice.DirectlyOver == this.SizeHandle_Left)
                {
                    this.ResizingDirection = Direction.Left;
                    captureElement = this.SizeHandle_Left;
                }

                if (e.MouseDevice.DirectlyOver == this.SizeHandle_Right)
                {
                    this.ResizingDirection = Direction.Right;
                    captureElement = this.SizeHandle_Right;
                }

                if (captureElement != null)
                {
                    // Capture goes to this control rather than the handle, so move events keep
                    // arriving here even when the pointer runs past the handle or outside the
                    // band.
                    e.MouseDevice.Capture(this);
                    e.MouseDevice.SetCursor(Cursors.SizeWE);
                    e.Handled = true;
                }

                // Set for any right press while the left button is up, even off the handles. This
                // blocks ChangePosition until right-button up or the mouse leaves.
                this.IsDragging = true;
            }
        }

        private void SelectionIndicator_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Pressed) /// Left button seems to perversely hijack the event
            {
                // X is taken in the parent's coordinates, the same space that Canvas.Left uses.
                double xpos = e.GetPosition(this.VisualParent as IInputElement).X;
                if (this.ResizingDirection == Direction.Right)
                {
                    // Right edge: the left side stays fixed and the width follows the pointer. For
                    // example, left 100 and pointer 160 give width 60, while pointer 90 clamps the
                    // width to 1. The NaN check skips the update when Canvas.Left was never set,
                    // since its default is NaN.
                    double left = (double)this.GetValue(Canvas.LeftProperty);
                    double right = xpos;
                    if (!double.IsNaN(left) && !double.IsNaN(right))
                    {
                        this.Width = Math.Max(1, right - left);
                        e.Handled = true;
                    }
                }

                if (this.ResizingDirection == Direction.Left)
                {
                    // Left edge: the right side is held at the current left plus ActualWidth, and
                    // the left follows the pointer. For example, left 100 and width 60 give right
                    // 160; a pointer at 120 moves left to 120 and the width to 40.
                    double right = (double)this.GetValue(Canvas.LeftProperty) + this.ActualWidth;
                    double left = xpos;
                    if (!double.IsNaN(left) && !double.IsNaN(right))
                    {
                        this.SetValue(Canvas.LeftProperty, left);
                        this.Width = Math.Max(1, right - left);
                        e.Handled = true;
                    }
                }
            }
        }

        private void DispatchResizeEvent()
        {
            // A null field means no handler is attached, so nothing is invoked.
            if (this.SelectionResized != null)
                this.SelectionResized(this, new EventArgs());
        }

        /// <summary>
        /// Shows both size handles when the pointer enters the grid; the leave handler below does
        /// nothing, so the handles are not hidden again.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.SizeHandle_Left.Visibility = Visibility.Visible;
            this.SizeHandle_Right.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
