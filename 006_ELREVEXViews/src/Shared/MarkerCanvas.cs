/*
 * Lets the user drag marker controls placed on this canvas and reports the drag through two
 * events. A left press on an unlocked UserControl that implements IMarkerControl records the
 * marker's Canvas position and the offset from the pointer to its top-left corner, then captures
 * the mouse. Moves with the button held start the drag once the marker would shift more than
 * DragThresholdPixels along the allowed axis, and after that the marker follows the pointer.
 * Releasing the button ends the drag, and the pointer entering the canvas mid-drag cancels it.
 * DragFinished then places or restores the marker, raises OnMarkerDrop and clears the shared drag
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Implements a Canvas that can drag and drop markers
    /// </summary>
    public class MarkerCanvas : Canvas
    {
        /// <summary>
        /// Distance the marker must exceed before a press turns into a drag, so plain clicks do not
        /// shift it.
        /// </summary>
        private const int DragThresholdPixels = 5;
        /// <summary>
        /// Last pointer position relative to this canvas, updated on each drag move and used for
        /// the final placement and the drop point.
        /// </summary>
        protected Point CurrentPosition;
        protected UserControl DraggingMarker;
        private bool _isDragging;

        /// <summary>
        /// True only around CaptureMouse, so any PreviewMouseMove raised while capture is being
        /// taken is ignored.
        /// </summary>
        private bool IsCapturingMouse = false;

        public Canvas TheCanvas => this;

        public DragDirection MarkerDragDirection { get; set; }

        public bool IsDragging
        {
            get { return _isDragging; }
            protected set { _isDragging = value; }
        }

        public event MarkerDragHandler OnMarkerStartDrag;
        public event MarkerDragHandler OnMarkerDrop;

        /// <summary>
        /// The negated pointer position inside the marker at press time. Adding it to a canvas
        /// pointer position gives the marker's top-left corner.
        /// </summary>
        protected Point MouseOffset = new Point(0, 0);
        /// <summary>
        /// (-1,-1) is the sentinel for no recorded press; DidMouseMoveSignificantly returns false
        /// while it holds.
        /// </summary>
        public Point MarkerStartDragPosition { get; set; } = new Point(-1, -1);

        public MarkerCanvas()
        {
            PreviewMouseMove += theCanvas_PreviewMouseMove;
            MouseLeftButtonUp += theCanvas_PreviewMouseLeftButtonUp;
            PreviewMouseLeftButtonDown += theCanvas_PreviewMouseLeftButtonDown;
            MouseEnter += theCanvas_MouseEnter;
        }

        private void theCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                DragFinished(true);
            }
        }

        /// <summary>
        /// Entering the canvas while a drag is still flagged cancels it and puts the marker back at
        /// its start.
        /// </summary>
        private void theCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                DragFinished(true);
            }
        }

        /// <summary>
        /// Runs on every release, even without a drag. Capture, offset, marker reference and cursor
        /// are reset in all cases, but placement and the drop event happen only if a drag had
        /// started.
        /// </summary>
        private void DragFinished(bool cancelled)
        {
            if (IsDragging)
            {
                IsDragging = false;
                if (cancelled)
                {
                    // The start position is the marker's own top-left corner, so it is applied
                    // with a zero offset to put the marker back exactly.
                    SetMarkerPosition(DraggingMarker, MarkerStartDragPosition, new Point(0, 0));
                    RaiseDropMarkerEvent(cancelled: true);
                }
                else
                {
                    SetMarkerPosition(DraggingMarker, CurrentPosition, MouseOffset);
                    RaiseDropMarkerEvent();
                }
            }
            Mouse.Capture(null);
            MouseOffset = new Point(0, 0);
            DraggingMarker = null;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void RaiseDropMarkerEvent(bool cancelled = false)
        {
            if (DraggingMarker == null)
            {
                return;
            }

            // The drop point is the marker's bottom-left corner (see MouseToMarkerPoint), not its
            // top-left.
            Point point = MouseToMarkerPoint(CurrentPosition);
            var evt = new MarkerDragEventArgs(DraggingMarker as IMarkerControl, point, cancelled);
            OnMarkerDrop?.Invoke(this, evt);
        }

        /// <summary>
        /// Only the axes allowed by MarkerDragDirection are written, so a Horizontal drag keeps the
        /// marker's Top and a Vertical one keeps its Left.
        /// </summary>
        private void SetMarkerPosition(UserControl marker, Point mousePosition, Point offset)
        {
            if (marker == null)
            {
                return;
            }
            if (MarkerDragDirection != DragDirection.Vertical)
            {
                Canvas.SetLeft(marker, mousePosition.X + offset.X);
            }
            if (MarkerDragDirection != DragDirection.Horizontal)
            {
                Canvas.SetTop(marker, mousePosition.Y + offset.Y);
            }
        }

        /// <summary>
        /// A non-marker or locked control never starts a drag. Otherwise the marker is selected and
        /// OnMarkerStartDrag receives the top-left position recorded at press.
        /// </summary>
        private void DragStarted()
        {
            if (!(DraggingMarker is IMarkerControl marker))
            {
                return;
            }
            if (marker.IsLocked)
            {
                return;
            }
            IsDragging = true;
            marker.IsSelected = true;
            var evt = new MarkerDragEventArgs(marker, MarkerStartDragPosition, false);
            OnMarkerStartDrag?.Invoke(this, evt);
        }

        private void DragMoved()
        {
            CurrentPosition = Mouse.GetPosition(this);
            SetMarkerPosition(DraggingMarker, CurrentPosition, MouseOffset);
        }

        private void theCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A non-marker source leaves the event unhandled and the cursor visible, so other
            // elements still get the press.
            if (!(e.Source is IMarkerControl marker))
            {
                e.Handled = false;
                Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            if (marker.IsLocked)
            {
                return;
            }
            DraggingMarker = e.Source as UserControl;
            if (DraggingMarker == null)
            {
                return;
            }
            // Canvas.GetLeft and GetTop return NaN when the marker has no Left or Top set.
            MarkerStartDragPosition = new Point(Canvas.GetLeft(DraggingMarker), Canvas.GetTop(DraggingMarker));
            Point relMouse = e.GetPosition(DraggingMarker);
            // For example, pressing 8 px right of and 30 px below the marker's corner gives an
            // offset of (-8,-30).
            MouseOffset = new Point(-1 * relMouse.X, -1 * relMouse.Y);
            IsCapturingMouse = true;
            Cursor = System.Windows.Input.Cursors.None;
            CaptureMouse();
            IsCapturingMouse = false;
            // Left unhandled so the press keeps routing to the marker itself.
            e.Handled = false;
        }

        /// <summary>
        /// Undoes only the offset, adding back the pointer's position inside the marker; unlike
        /// MouseToMarkerPoint it does not involve the height.
        /// </summary>
        public Point MarkerToMousePoint(Point markerPoint)
        {
            Point p = markerPoint;
            p.Offset(-1 * MouseOffset.X, -1 * MouseOffset.Y);
            return p;
        }

        /// <summary>
        /// While a marker is held, the result is its bottom-left corner: mouse (120,40), offset
        /// (-8,-30) and ActualHeight 30 give (112,40). Without a marker only the offset is applied.
        /// </summary>
        public Point MouseToMarkerPoint(Point mousePoint)
        {
            var p = mousePoint;
            if (DraggingMarker == null)
            {
                p.Offset(MouseOffset.X, MouseOffset.Y);
            }
            else
            {
                p.Offset(MouseOffset.X, MouseOffset.Y + DraggingMarker.ActualHeight);
            }
            return p;
        }

        protected bool DidMouseMoveSignificantly(Point currentMousePosition)
        {
            if (MarkerStartDragPosition.Equals(new Point(-1, -1)))
            {
                return false;
            }

            // Compares the marker's would-be top-left with its start position. For example, in
            // Horizontal mode a start X of 100, offset X of -10 and pointer X of 116 give a
            // distance of 6, which exceeds 5, so the drag starts.
            Point markerPosition = new Point(currentMousePosition.X + MouseOffset.X, currentMousePosition.Y + MouseOffset.Y);
            double distance;
            switch (MarkerDragDirection)
            {
                case DragDirection.Horizontal:
                    distance = Math.Abs(MarkerStartDragPosition.X - markerPosition.X);
                    break;
                case DragDirection.Vertical:
                    distance = Math.Abs(MarkerStartDragPosition.Y - markerPosition.Y);
                    break;
                case DragDirection.Both:
                    distance = MarkerStartDragPosition.Distance(markerPosition);
                    break;
                default:
                    // Thrown for any value outside the three DragDirection members.
                    throw new ArgumentOutOfRangeException();
            }

            return distance > DragThresholdPixels;
        }

        private void theCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsCapturingMouse)
            {
                return;
            }
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsDragging &&
                    DidMouseMoveSignificantly(e.GetPosition(TheCanvas)))
                {
                    DragStarted();
                }

                if (IsDragging)
                {
                    DragMoved();
                }
            }
            else
            {
                // With the button not held there is nothing to drag, so the event passes on.
                e.Handled = false;
            }
        }

        private void theCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The pressed marker ends up selected after release, whether or not it was dragged.
            if (DraggingMarker is IMarkerControl marker)
            {
                marker.IsSelected = true;
            }
            DragFinished(false);
            e.Handled = false;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        #region Other
        /// <summary>
        /// Axes a marker may move along, used both for placement and for the drag threshold.
        /// </summary>
        public enum DragDirection
        {
            Horizontal, Vertical, Both
        }

        public delegate void MarkerDragHandler(object sender, MarkerDragEventArgs e);
        #endregion
    }
}
