using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using ELREVEX.Views.Utilities;


namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Guide-grid grip: a box with edge, corner, rotate and pivot handles that
    /// draws a guide grid and maps its geometry into host space.
    /// </summary>
    public partial class GuideGridReticule : UserControl
    {
        /// <summary>
        /// Lower bound in box pixels for width and height during a resize.
        /// </summary>
        private const double MinimumBoxPx = 60;
        private const double defaultLineSpacing = 10;
        private const double defaultTieSpacing = 50;

        private Point _pivotHost;
        private ReticuleHandle _dragHandle;
        private Point _lastPoint;
        private bool _moving;
        private Point _moveLast;
        private int _updateDepth;
        private bool _refreshPending;
        private bool _pivotMoved;

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register(nameof(Angle), typeof(double), typeof(GuideGridReticule),
                new FrameworkPropertyMetadata(0.0, OnLayoutChanged));

        public static readonly DependencyProperty PivotProperty =
            DependencyProperty.Register(nameof(Pivot), typeof(Point), typeof(GuideGridReticule),
                new FrameworkPropertyMetadata(new Point(0, 0), OnLayoutChanged));

        public static readonly DependencyProperty LineSpacingPxProperty =
            DependencyProperty.Register(nameof(LineSpacingPx), typeof(double), typeof(GuideGridReticule),
                new FrameworkPropertyMetadata(defaultLineSpacing, OnLayoutChanged));

        public static readonly DependencyProperty TieSpacingPxProperty =
            DependencyProperty.Register(nameof(TieSpacingPx), typeof(double), typeof(GuideGridReticule),
                new FrameworkPropertyMetadata(defaultTieSpacing, OnLayoutChanged));

        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        public Point Pivot { get { return (Point)GetValue(PivotProperty); } set { SetValue(PivotProperty, value); } }
        public double LineSpacingPx { get { return (double)GetValue(LineSpacingPxProperty); } set { SetValue(LineSpacingPxProperty, value); } }
        public double TieSpacingPx { get { return (double)GetValue(TieSpacingPxProperty); } set { SetValue(TieSpacingPxProperty, value); } }

        public event Action DragCompleted;
        /// <summary>Raised whenever geometry changes during a drag.</summary>
        public event Action GeometryChanged;

        public GuideGridReticule()
        {
            InitializeComponent();
            this.SizeChanged += (s, e) => this.Refresh();
            reticuleRoot.MouseLeftButtonDown += Root_MouseLeftButtonDown;
            reticuleRoot.MouseMove += Root_MouseMove;
            reticuleRoot.MouseLeftButtonUp += Root_MouseLeftButtonUp;
            reticuleRoot.LostMouseCapture += Root_LostMouseCapture;
            this.LostMouseCapture += Handle_LostMouseCapture;
            this.Loaded += (s, e) => this.Refresh();

            // Rotate handle reads as a circular arrow at every angle.
            var rotateEl = System.Linq.Enumerable.FirstOrDefault(
                System.Linq.Enumerable.OfType<FrameworkElement>(reticuleRoot.Children),
                c => (c.Tag as string) == "Rotate");
            if (rotateEl != null)
            {
                try
                {
                    // A missing or unreadable cursor resource falls back to the default cursor
                    // instead of failing construction.
                    Cursor c = CursorUtilities.CreateCursor("/Views;component/GPS/GeoPlot/Resources/Rotate.cur");
                    rotateEl.Cursor = c;
                }
                catch (Exception)
                {
                    // Keep the default cursor.
                }
            }
        }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GuideGridReticule)d).Refresh();
        }

        // ---- Refresh funnel ----. Every mutation of the shared geometry
        // state (Angle, Pivot, size origin) lands here, so the property
        // handlers and the host callbacks share a single resync path.

        public IDisposable DeferRefresh()
        {
            // Scopes nest; only the outermost dispose triggers the pending Refresh.
            _updateDepth++;
            return new RefreshScope(this);
        }

        private void EndDeferredUpdate()
        {
            // Guards against going negative if scopes are ended more often than opened.
            if (_updateDepth > 0)
                _updateDepth--;
            if (_updateDepth == 0 && _refreshPending)
            {
                _refreshPending = false;
                this.Refresh();
            }
        }

        public void Refresh()
        {
            // Inside a DeferRefresh scope the refresh is only recorded; the outermost scope runs
            // it once on dispose.
            if (_updateDepth > 0)
            {
                _refreshPending = true;
                return;
            }

            UpdateHandleCursors();
            Point p = this.Pivot;
            // The pivot handle sits on an unrotated canvas; offsetting by half its size centres it
            // on Pivot.
            Canvas.SetLeft(PivotHandle, p.X - PivotHandleSize / 2);
            Canvas.SetTop(PivotHandle, p.Y - PivotHandleSize / 2);

            // Before the first layout pass ActualWidth is 0, so the explicit Width set by Place or
            // Apply is used instead. NaN or non-positive sizes skip the transform origin and the
            // grid.
            double width = this.ActualWidth > 0 ? this.ActualWidth : this.Width;
            double height = this.ActualHeight > 0 ? this.ActualHeight : this.Height;
            if (width <= 0 || height <= 0)
                return;

            // Root rotation pivots at the rotation pivot.
            reticuleRoot.RenderTransformOrigin = new Point(p.X / width, p.Y / height);

            DrawGuideGrid();
        }

        private bool _interacting;

        /// <summary>True while a drag is in flight. The grid is then drawn with at most
        /// MaxPreviewLinesPerAxis lines per axis.</summary>
        public void SetInteracting(bool value)
        {
            if (_interacting == value) return;
            _interacting = value;
            this.Refresh();
        }

        private const int MaxPreviewLinesPerAxis = 200;

        private void DrawGuideGrid()
        {
            // The holder is cleared even when the grid is then skipped, so stale lines never
            // remain.
            guideLineHolder.Children.Clear();
            if (LineSpacingPx <= 0 || TieSpacingPx <= 0)
                return;

            // Spacings below 3 px are raised to 3 so line counts stay bounded; zero or negative
            // spacing draws no grid at all.
            double lineSpacing = Math.Max(this.LineSpacingPx, 3.0);
            double tieSpacing = Math.Max(this.TieSpacingPx, 3.0);

            if (_interacting)
            {
                // Caps preview lines per axis; a 1000 px wide box with spacing 3 is drawn at 5 px,
                // about 200 lines.
                lineSpacing = Math.Max(lineSpacing, this.ActualWidth / MaxPreviewLinesPerAxis);
                tieSpacing = Math.Max(tieSpacing, this.ActualHeight / MaxPreviewLinesPerAxis);
            }

            PathGeometry geometry = new PathGeometry();
            for (double x = 0; x < this.ActualWidth; x += lineSpacing)
                geometry.AddGeometry(new LineGeometry(new Point(x, 0), new Point(x, this.ActualHeight)));
            for (double y = 0; y < this.ActualHeight; y += tieSpacing)
                geometry.AddGeometry(new LineGeometry(new Point(0, y), new Point(this.ActualWidth, y)));
            // Frozen, so both paths can share one immutable geometry.
            geometry.Freeze();

            // Dark casing first, then the bright accent line, so the grid holds
            // against bright imagery.
            var uie = guideLineHolder.Children;

            Path casing = new Path();
            casing.Stroke = Brushes.Black;
            casing.StrokeThickness = 3.0;
            casing.Opacity = 0.8;
            casing.IsHitTestVisible = false;
            casing.Data = geometry;
            uie.Add(casing);

            Path path = new Path();
            path.Stroke = (Brush)this.FindResource("guideLineBrush");
            path.StrokeThickness = 1.5;
            path.IsHitTestVisible = false;
            path.Data = geometry;
            uie.Add(path);
        }

        // ---- Handle interaction ----

        private void Handle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var h = sender as FrameworkElement;
            if (h == null || !Enum.TryParse(h.Tag as string, out ReticuleHandle handle))
                return;
            _dragHandle = handle;
            // Drag points are taken in the parent's space, the same host space _pivotHost lives
            // in.
            _lastPoint = e.GetPosition(this.Parent as IInputElement);
            h.CaptureMouse();
            SetInteracting(true);
            // Marked handled so the root's move-drag does not also start.
            e.Handled = true;
        }

        private void Handle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragHandle == ReticuleHandle.None || e.LeftButton != MouseButtonState.Pressed)
                return;

            Point curPoint = e.GetPosition(this.Parent as IInputElement);
            // Angle, Pivot and size changes during one move trigger a single Refresh.
            using (this.DeferRefresh())
            {
                switch (_dragHandle)
                {
                    case ReticuleHandle.Rotate:
                        // Angle is measured around the pivot.
                        var cp = e.GetPosition(this);
                        // Angle is the pointer's bearing from the pivot minus the rest handle's
                        // bearing, so the rest position means zero rotation.
                        this.theControl.Angle = AngleFromPivot(cp) - AngleFromPivot(RotateHandleRestPosition());
                        break;
                    case ReticuleHandle.Pivot:
                        MovePivot(curPoint);
                        break;
                    default:
                        // Translate the host-space drag into box-local pixels, then
                        // apply it signed to the edges this handle drives.
                        Scale(_dragHandle, curPoint - _lastPoint, Keyboard.Modifiers);
                        // Only the scale branch consumes _lastPoint; rotate and pivot use absolute
                        // positions.
                        _lastPoint = curPoint;
                        break;
                }
            }
            GeometryChanged?.Invoke();
        }

        private void Handle_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            EndHandleDrag(sender as IInputElement);
        }

        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            EndHandleDrag(null);
        }

        /// <summary>
        /// Ends a handle drag, by release or by lost capture. The drag handle is cleared before
        /// the capture is released, so the LostMouseCapture this raises finds no drag to end.
        /// </summary>
        private void EndHandleDrag(IInputElement captured)
        {
            if (_dragHandle == ReticuleHandle.None)
                return;
            _dragHandle = ReticuleHandle.None;
            captured?.ReleaseMouseCapture();
            SetInteracting(false);
            DragCompleted?.Invoke();
        }

        private double AngleFromPivot(Point p)
        {
            return Math.Atan2(p.Y - Pivot.Y, p.X - Pivot.X) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Rest offset of the rotate handle above the top edge; PivotHandleSize matches the pivot
        /// ellipse's 15 px.
        /// </summary>
        private const double RotateHandleOffset = 32.5, PivotHandleSize = 15;

        private Point RotateHandleRestPosition()
        {
            return new Point(this.ActualWidth / 2, -RotateHandleOffset);
        }

        // ---- Box <-> host-space placement -------------------------------
        //
        // A box-local point q maps to host space as
        //
        //     _pivotHost + M(R(Angle)(q - Pivot))
        //
        // with M the control's render transform and R the rotation by Angle.

        private Matrix InitialPlacementMatrix { get { return base.RenderTransform?.Value ?? Matrix.Identity; } }

        private double HostRotation
        {
            // Rotation angle of the placement matrix, in degrees.
            get
            {
                Matrix m = InitialPlacementMatrix;
                // Rotation angle of the placement matrix, taken from its first row; any scale in
                // it does not change the angle.
                return Math.Atan2(m.M12, m.M11) * 180.0 / Math.PI;
            }
        }

        public Point BoxToHost(Point q)
        {
            Matrix rot = new RotateTransform(Angle).Value;
            Vector delta = rot.Transform(new Vector(q.X - Pivot.X, q.Y - Pivot.Y));
            Vector host = InitialPlacementMatrix.Transform(delta);
            return new Point(_pivotHost.X + host.X, _pivotHost.Y + host.Y);
        }

        /// <summary>Places a box of the given size, unrotated, with the
        /// box-local pivot anchored at the given host point.</summary>
        public void Place(Size size, Point pivotLocal, Point pivotHost)
        {
            // Angle reset to 0 so the box is placed unrotated; the deferral coalesces all setters
            // into one Refresh.
            using (this.DeferRefresh())
            {
                this.Width = size.Width;
                this.Height = size.Height;
                this.theControl.Angle = 0;
                this.Pivot = pivotLocal;
                _pivotHost = pivotHost;
                this.Reposition();
            }
        }

        /// <summary>Host geometry-changed callback: adopts a new box size and host angle,
        /// and shifts the host anchor so that cornerLocal lands on cornerHost. The pivot is
        /// preserved when the user has moved it, else re-centered.</summary>
        public void Apply(Size size, double hostAngle, Point cornerLocal, Point cornerHost)
        {
            using (this.DeferRefresh())
            {
                this.Width = size.Width;
                this.Height = size.Height;
                // A user-placed pivot survives resizes; otherwise it follows the box centre.
                if (!_pivotMoved)
                    this.Pivot = new Point(this.Width / 2, this.Height / 2);
                // Angle is kept relative to the placement matrix's own rotation, so the on-screen
                // angle equals hostAngle however the host rotated the control.
                this.theControl.Angle = hostAngle - HostRotation;
                // Applies the new size, pivot and angle first, then shifts only the anchor by the
                // remaining error, so cornerLocal lands exactly on cornerHost under the new
                // transform.
                _pivotHost += cornerHost - this.BoxToHost(cornerLocal);
                this.Reposition();
            }
        }

        /// <summary>Positions the control so its pivot lands on _pivotHost.</summary>
        private void Reposition()
        {
            // Origin (0,0) keeps the placement matrix about the layout origin, which the Canvas
            // offsets below rely on.
            this.theControl.RenderTransformOrigin = new Point(0, 0);
            // Layout origin = host pivot minus the pivot mapped through the placement matrix.
            Point pinned = InitialPlacementMatrix.Transform(Pivot);
            Canvas.SetLeft(theControl, _pivotHost.X - pinned.X);
            Canvas.SetTop(theControl, _pivotHost.Y - pinned.Y);
            Refresh();
        }

        /// <summary>Box-local delta for a host-space drag delta - the inverse
        /// mapping BoxToHost uses, so grip motion stays 1:1 at any angle.</summary>
        private Vector HostToBox(Vector hostDelta)
        {
            Matrix inv = InitialPlacementMatrix;
            // A singular placement matrix is used as is rather than inverted, so the drag delta
            // then passes through without inversion.
            if (inv.HasInverse) inv.Invert();
            // Inverse order of BoxToHost: undo the placement matrix first, then the rotation.
            return new RotateTransform(-Angle).Value.Transform(inv.Transform(hostDelta));
        }

        /// <summary>Pixel scale math. Shrinking past the minimum is clamped
        /// rather than mirrored. A user-placed pivot keeps its box point;
        /// otherwise it is re-centered and the host anchor follows so the
        /// fixed edge stays in place.</summary>
        private void Scale(ReticuleHandle handle, Vector hostDelta, ModifierKeys modifiers)
        {
            bool fromCenter = (modifiers & ModifierKeys.Control) != 0;
            double factor = fromCenter ? 2.0 : 1.0;

            // Host-space drag -> box-local pixels (1/zoom, rotation-aware).
            Vector tr = HostToBox(hostDelta);
            int sx = HorizontalSide(handle);
            int sy = VerticalSide(handle);

            double oldW = this.Width;
            double oldH = this.Height;
            // Sides are -1, 0 or 1, so dragging Left by tr.X = -20 grows the width by 20; with
            // Ctrl the factor of 2 grows both sides about the center. The result never drops below
            // MinimumBoxPx.
            double newW = sx == 0 ? oldW : Math.Max(MinimumBoxPx, oldW + sx * tr.X * factor);
            double newH = sy == 0 ? oldH : Math.Max(MinimumBoxPx, oldH + sy * tr.Y * factor);
            // When both sizes are clamped and unchanged, return early so the anchor and pivot do
            // not drift.
            if (newW == oldW && newH == oldH)
                return;

            // Grow toward the dragged edge: the opposite edge (or the center,
            // with Ctrl) stays fixed.
            Point pFixed, pNew;
            if (fromCenter)
            {
                pFixed = new Point(oldW / 2, oldH / 2);
                pNew = new Point(newW / 2, newH / 2);
            }
            else
            {
                // A negative side means the left or top edge is dragged, so the right or bottom
                // edge (oldW or oldH) stays fixed; otherwise the origin edge does.
                pFixed = new Point(sx < 0 ? oldW : 0, sy < 0 ? oldH : 0);
                pNew = new Point(sx < 0 ? newW : 0, sy < 0 ? newH : 0);
            }
            // Captured before Width, Height or Pivot change, because BoxToHost reads them and
            // would give the post-resize position.
            Point hostAnchor = this.BoxToHost(pFixed);

            this.Width = newW;
            this.Height = newH;
            if (!_pivotMoved)
                this.Pivot = new Point(newW / 2, newH / 2);
            else
                this.Pivot = new Point(Pivot.X + (pNew.X - pFixed.X), Pivot.Y + (pNew.Y - pFixed.Y));
            if (!_pivotMoved)
                _pivotHost = hostAnchor - BoxVectorToHost(pNew - Pivot);
            Reposition();
        }

        /// <summary>Moves the pivot to a host-space point; the box itself
        /// stays in place.</summary>
        private void MovePivot(Point hostPoint)
        {
            // Moves under 0.01 px in both axes are ignored.
            if (IsSamePoint(hostPoint, _pivotHost))
                return;
            using (this.DeferRefresh())
            {
                // Set before Pivot changes so later Apply and Scale calls keep this pivot instead
                // of re-centering it.
                _pivotMoved = true;
                // Box-local delta, so the pivot moves under the pointer while the box stays still.
                Vector delta = HostToBox(hostPoint - _pivotHost);
                _pivotHost = hostPoint;
                this.Pivot = new Point(Pivot.X + delta.X, Pivot.Y + delta.Y);
                this.Reposition();
            }
        }

        private static bool IsSamePoint(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) < 0.01 && Math.Abs(a.Y - b.Y) < 0.01;
        }

        /// <summary>Programmatic pivot move, mapped through the same transform
        /// the drag uses. Same-point calls do nothing.</summary>
        public void SetPivotHost(Point hostPoint)
        {
            if (IsSamePoint(hostPoint, _pivotHost))
                return;
            this.MovePivot(hostPoint);
        }

        private static int HorizontalSide(ReticuleHandle h)
        {
            switch (h)
            {
                case ReticuleHandle.Left: case ReticuleHandle.TopLeft: case ReticuleHandle.BottomLeft: return -1;
                case ReticuleHandle.Right: case ReticuleHandle.TopRight: case ReticuleHandle.BottomRight: return 1;
                default: return 0;
            }
        }

        private static int VerticalSide(ReticuleHandle h)
        {
            switch (h)
            {
                case ReticuleHandle.Top: case ReticuleHandle.TopLeft: case ReticuleHandle.TopRight: return -1;
                case ReticuleHandle.Bottom: case ReticuleHandle.BottomLeft: case ReticuleHandle.BottomRight: return 1;
                default: return 0;
            }
        }

        /// <summary>Host-space version of a box-local vector.</summary>
        private Vector BoxVectorToHost(Vector v)
        {
            Matrix m = InitialPlacementMatrix;
            return m.Transform(new RotateTransform(Angle).Value.Transform(v));
        }

        public void ResetPivot()
        {
            // Cleared so later resizes re-centre the pivot again.
            _pivotMoved = false;
            _pivotHost = BoxToHost(new Point(Width / 2, Height / 2));
            Pivot = new Point(Width / 2, Height / 2);
            _pivotMoved = false;
            Reposition();
        }

        private void Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A handle drag already in progress takes precedence over moving the whole box.
            if (e.Handled || _dragHandle != ReticuleHandle.None) return;
            _moving = true;
            _moveLast = e.GetPosition(Parent as IInputElement);
            reticuleRoot.CaptureMouse();
            SetInteracting(true);
            e.Handled = true;
        }

        private void Root_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_moving || e.LeftButton != MouseButtonState.Pressed) return;
            Point cur = e.GetPosition(Parent as IInputElement);
            // Moving translates only the host anchor; size, pivot and angle are unchanged.
            _pivotHost += cur - _moveLast;
            _moveLast = cur;
            Reposition();
            GeometryChanged?.Invoke();
        }

        private void Root_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { this.EndMove(); }
        /// <summary>
        /// Lost capture ends the move like a button release, so _moving and the preview mode never
        /// stay set.
        /// </summary>
        private void Root_LostMouseCapture(object sender, MouseEventArgs e) { this.EndMove(); }

        private void EndMove()
        {
            if (!_moving) return;
            _moving = false;
            reticuleRoot.ReleaseMouseCapture();
            SetInteracting(false);
            DragCompleted?.Invoke();
        }

        public Point PivotHost { get { return _pivotHost; } }
        /// <summary>True once the user has placed the pivot - geometry
        /// updates then preserve it instead of re-centering.</summary>
        public bool IsPivotMoved { get { return _pivotMoved; } }

        /// <summary>Picks a resize cursor for each edge and corner handle from its pixel axis
        /// plus the current Angle, in 45-degree buckets (SizeNS/SizeNESW/SizeWE/SizeNWSE).
        /// Opposite edges share a bucket and opposite corners share one.</summary>
        private void UpdateHandleCursors()
        {
            foreach (FrameworkElement child in System.Linq.Enumerable.OfType<FrameworkElement>(reticuleRoot.Children))
            {
                string? name = child.Tag as string;
                if (name == null || !HandleAxisDeg.TryGetValue(name, out double axis))
                    continue;
                // Double modulo keeps axis plus Angle in [0,180) even for negative angles; for
                // example Left (90) at Angle 30 gives 120/45 = 2.67, which rounds to 3 (SizeNWSE),
                // and Top at -30 gives 150, also 3. The final % 4 folds 180 back onto bucket 0.
                int bucket = (int)Math.Round(((axis + Angle) % 180 + 180) % 180 / 45.0) % 4;
                Cursor want;
                switch (bucket)
                {
                    case 0: want = Cursors.SizeNS; break;
                    case 1: want = Cursors.SizeNESW; break;
                    case 2: want = Cursors.SizeWE; break;
                    default: want = Cursors.SizeNWSE; break;
                }
                if (child.Cursor != want) child.Cursor = want;
            }
        }

        // Pixel-axis angle of each handle.
        private static readonly Dictionary<string, double> HandleAxisDeg = new Dictionary<string, double>
        {
            ["Top"] = 0, ["Bottom"] = 0, ["Left"] = 90, ["Right"] = 90,
            ["TopRight"] = 45, ["BottomLeft"] = 45, ["BottomRight"] = 135, ["TopLeft"] = 135,
        };

        public void SetHostAngle(double hostAngle)
        {
            using (DeferRefresh())
            {
                Angle = hostAngle - HostRotation;
            }
        }

        /// <summary>Batches geometry changes so they coalesce into a single
        /// Refresh when the scope is disposed.</summary>
        private sealed class RefreshScope : IDisposable
        {
            private GuideGridReticule _owner;

            public RefreshScope(GuideGridReticule owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // A second Dispose is ignored, so one scope never lowers the depth twice.
                if (_owner == null)
                    return;
                GuideGridReticule owner = _owner;
                _owner = null;
                owner.EndDeferredUpdate();
            }
        }
    }
}
