/*
 * Drives a movable, resizable and rotatable reticule on the geo plot canvas that the user lays
 * over the map to define a guide grid before creating it. Grid spacings are held in metres and
 * turned into pixels through the model's projection each time DrawGuideGrid rebuilds the line
 * path, which happens on load, on resize and on every spacing change. The mouse handlers share
 * StartPosition and DraggedObject: with no dragged handle a move shifts the whole control,
 * otherwise it scales or rotates it, and StartDragging and StopDragging pause and resume the
 * model's drawing around a drag. Enter or the OK and Edit buttons open a dialog seeded with counts
 * derived from the current size, and acceptance runs the add-grid command, records its undo and
 * hides the reticule.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public partial class GuideLineReticule
    {
        /// <summary>
        /// Spacing of the vertical lines in metres; DrawGuideGrid steps by its pixel equivalent,
        /// and the change callback snaps it to a whole number of at least 1.
        /// </summary>
        public static readonly DependencyProperty LineSpacingProperty = DependencyProperty.Register(
            nameof(LineSpacing), typeof(double), typeof(GuideLineReticule),
            new FrameworkPropertyMetadata(defaultLineSpacing, FrameworkPropertyMetadataOptions.None, OnLineSpacingChanged));

        /// <summary>
        /// Spacing of the horizontal ties in metres, snapped and redrawn the same way as
        /// LineSpacing, with a default of 50.
        /// </summary>
        public static readonly DependencyProperty TieSpacingProperty = DependencyProperty.Register(
            nameof(TieSpacing), typeof(double), typeof(GuideLineReticule),
            new FrameworkPropertyMetadata(defaultTieSpacing, FrameworkPropertyMetadataOptions.None, OnTieSpacingChanged));

        /// <summary>
        /// Rotation in degrees, written by the rotate handle and set back to 0 by the R and NumPad0
        /// keys, a double-click on the reticule and Reset.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(GuideLineReticule),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.None,
                OnAngleChanged));

        /// <summary>
        /// Reticule height in metres, refreshed while the scale handle is dragged and rewritten
        /// when EditWithDialog forces two ties.
        /// </summary>
        public static readonly DependencyProperty GeoHeightProperty = DependencyProperty.Register(
            "GeoHeight", typeof(double), typeof(GuideLineReticule), new FrameworkPropertyMetadata(0d,
                FrameworkPropertyMetadataOptions.None, OnGeoHeightChanged));

        /// <summary>
        /// Reticule width in metres, refreshed while the scale handle is dragged and rewritten when
        /// EditWithDialog forces two lines.
        /// </summary>
        public static readonly DependencyProperty GeoWidthProperty = DependencyProperty.Register(
            "GeoWidth", typeof(double), typeof(GuideLineReticule), new FrameworkPropertyMetadata(0d,
                FrameworkPropertyMetadataOptions.None, OnGeoWidthChanged));

        /// <summary>
        /// Last mouse position in the parent canvas's coordinates; each move measures its delta
        /// from here and then stores the new position, so moves add up step by step.
        /// </summary>
        protected Point StartPosition = new Point(0, 0);
        private const double defaultLineSpacing = 10;
        private const double defaultTieSpacing = 50;
        private Style selectedHandleStyle;
        private Style normalHandleStyle;
        private Style hoverHandleStyle;
        private Brush guideLineBrush;
        private double MinGridSpacing = 4;
        protected RotateTransform rotationTransform;

        public Point Start { get; set; }

        public GeoBounds Region { get; set; }

        protected IProjection Projection => Model.Projection;

        protected IGeoPlotPresentationModel Model { get; set; }

        /// <summary>
        /// DrawGuideGrid draws nothing while this is false, which is its default.
        /// </summary>
        public bool ShowLinesAndTies { get; set; }

        public TransformGroup TransFormGroup { get; set; }

        /// <summary>
        /// InitializeComponent has to come before the FindResource lookups and Reset, because the
        /// styles, the brush and reticuleRoot come from the markup it loads; Model is assigned
        /// first since Reset's spacing change reaches DrawGuideGrid, which reads the projection
        /// through it once lines are shown.
        /// </summary>
        public GuideLineReticule(IGeoPlotPresentationModel model)
        {
            Model = model;
            InitializeComponent();
            selectedHandleStyle = (Style)FindResource("selectedHandleStyle");
            normalHandleStyle = (Style)FindResource("normalHandleStyle");
            hoverHandleStyle = (Style)FindResource("hoverHandleStyle");
            guideLineBrush = (Brush)FindResource("guideLineBrush");
            Loaded += GuideLineReticule_Loaded;
            KeyUp += GuideLineReticule_KeyUp;
            Reset();
        }

        /// <summary>
        /// Loaded is the first point where ActualWidth and ActualHeight hold the laid-out size for
        /// the grid; keyboard focus is taken so the KeyUp shortcuts reach this control without a
        /// click.
        /// </summary>
        private void GuideLineReticule_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeHandles();
            DrawGuideGrid(ActualWidth, ActualHeight);
            Keyboard.Focus(this);
        }


        private void InitializeHandles()
        {
        }

        /// <summary>
        /// Gives a handle the normal style and hooks it to the hover, press, release and move
        /// handlers that carry out dragging.
        /// </summary>
        private void InitializeHandle(FrameworkElement handle)
        {
            handle.Style = normalHandleStyle;
            handle.PreviewMouseDown += Handle_OnPreviewMouseDown;
            handle.PreviewMouseUp += Handle_OnPreviewMouseUp;
            handle.MouseLeave += Handle_OnMouseLeave;
            handle.MouseEnter += Handle_OnMouseEnter;
            handle.PreviewMouseMove += handle_PreviewMouseMove;
            handle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Escape, Back and Delete hide the reticule, Enter opens the grid dialog, and R or NumPad0
        /// clear the rotation; other keys are ignored.
        /// </summary>
        private void GuideLineReticule_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.Back:
                case Key.Delete:
                    Cancel();
                    break;
                case Key.Enter:
                    EditWithDialog();
                    break;
                case Key.R:
                case Key.NumPad0:
                    Angle = 0;
                    break;
            }
        }

        private void handle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var handle = sender as FrameworkElement;
            if (handle == null)
            {
                return;
            }

            // Positions are read against the parent, so the control must sit directly in a Canvas
            // for this cast to succeed.
            Point pos = e.GetPosition((Canvas)Parent);

            // Canvas.Top and Canvas.Left read NaN unless set on this control, so the move
            // arithmetic expects whoever placed the reticule to have set both.
            var top = (double)GetValue(Canvas.TopProperty);
            var left = (double)GetValue(Canvas.LeftProperty);
            double dy = pos.Y - StartPosition.Y;
            double dx = pos.X - StartPosition.X;

            // Without a dragged handle, a left-button move over reticuleRoot moves the whole
            // control by the delta: from StartPosition (100, 50) to (110, 45), Left grows by 10
            // and Top drops by 5.
            if (DraggedObject == null)
            {
                if (handle.Name == "reticuleRoot" && e.LeftButton == MouseButtonState.Pressed)
                {
                    var newTop = top + dy;
                    var newLeft = left + dx;
                    SetValue(Canvas.TopProperty, newTop);
                    SetValue(Canvas.LeftProperty, newLeft);
                }

                // StartPosition updates even when nothing moves, so a later drag starts from the
                // latest point instead of jumping.
                StartPosition = pos;
                return;
            }

            // Mapping through the inverse render transform gives the mouse in the reticule's
            // unrotated frame, so the scale handle sizes along the reticule's own axes at any
            // angle.
            Point localPos = RenderTransform.Inverse.Transform(e.GetPosition(reticuleRoot));

            switch (handle.Name)
            {
                case "ScaleHandle":
                    // Size follows the handle but never drops under MinWidth or MinHeight; each
                    // spacing is then capped at the new size in metres so at least one interval
                    // fits.
                    Width = Math.Max(MinWidth, localPos.X);
                    Height = Math.Max(MinHeight, localPos.Y);
                    TieSpacing = Math.Min(Projection.PixelsToMeters(Height), TieSpacing);
                    LineSpacing = Math.Min(Projection.PixelsToMeters(Width), LineSpacing);
                    GeoWidth = Model.Projection.PixelsToMeters(reticuleRoot.ActualWidth);
                    GeoHeight = Model.Projection.PixelsToMeters(reticuleRoot.ActualHeight);

                    DimensionsPanel.Visibility = Visibility.Visible;
                    break;
                case "RotateHandle":
                    // The angle is measured around the control's canvas Top-Left point, with opp
                    // flipped because screen Y grows downward; initialAng points toward
                    // (ActualWidth/2, ActualHeight/2) below that point, so the mouse lying along
                    // that direction gives Angle 0, for a 200 by 100 box initialAng is about
                    // -26.57 and the mouse straight to the right (ang 0) gives Angle -26.57, and
                    // clockwise mouse motion raises Angle.
                    var center = new Point(left, top);
                    var opp = center.Y - pos.Y;
                    var adj = pos.X - center.X;
                    var ang = Math.Atan2(opp, adj).RadToDeg();
                    var initialAng = Math.Atan2(-ActualHeight / 2, ActualWidth / 2).RadToDeg();
                    Angle = initialAng - ang;
                    AngleTextBox.Visibility = Visibility.Visible;
                    break;
            }

            StartPosition = pos;
        }

        private void Handle_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var handle = sender as FrameworkElement;
            handle.Style = hoverHandleStyle;
        }

        private void Handle_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var handle = sender as FrameworkElement;
            // Leaving with the button still down keeps the selected look, but the drag ends either
            // way through StopDragging.
            if (e.LeftButton == MouseButtonState.Pressed)
                handle.Style = selectedHandleStyle;
            else
                handle.Style = normalHandleStyle;
            StopDragging();
        }

        private void Handle_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var handle = sender as FrameworkElement;

            // Uses the same parent-canvas coordinates as the move handler, so the first delta
            // after the press starts at zero.
            var pos = e.GetPosition((Canvas)Parent);

            StartDragging(handle, pos);
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events going to the handle after the pointer
        /// leaves it, and model drawing stays disabled until StopDragging runs.
        /// </summary>
        private void StartDragging(FrameworkElement handle, Point startPosition)
        {
            StartPosition = startPosition;
            DraggedObject = handle;
            DraggedObject.CaptureMouse();
            handle.Style = selectedHandleStyle;
            Model.DisableDrawing();
        }

        /// <summary>
        /// Can run with no dragged handle; it then only hides the angle and dimension readouts and
        /// enables model drawing again, which is why the release and leave events can all call it.
        /// </summary>
        private void StopDragging()
        {
            if (DraggedObject != null)
            {
                DraggedObject.Style = normalHandleStyle;
                DraggedObject.ReleaseMouseCapture();
                DraggedObject = null;
            }

            AngleTextBox.Visibility = Visibility.Hidden;
            DimensionsPanel.Visibility = Visibility.Hidden;

            Model.EnableDrawing();
        }

        /// <summary>
        /// Null means no handle drag is in progress; while set, mouse moves resize or rotate
        /// instead of moving the control.
        /// </summary>
        public FrameworkElement DraggedObject { get; set; }

        private void Handle_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
        }

        private void ReticuleRoot_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
        }

        private void ReticuleRoot_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the reticule clears its rotation.
            if (e.ClickCount == 2)
            {
                Angle = 0;
            }
        }

        /// <summary>
        /// Rebuilds the whole grid as one path: vertical lines from x = 0 stepping by LineSpacing
        /// in pixels while below width, then ties down the height the same way; if 10 m maps to 25
        /// px and width is 100, lines sit at 0, 25, 50 and 75, so the right edge gets none.
        /// </summary>
        private void DrawGuideGrid(double width, double height)
        {
            if (!ShowLinesAndTies)
                return;

            // Clearing first keeps a single path in the holder across the many redraws that resize
            // and spacing changes cause.
            guideLineHolder.Children.Clear();

            var path = new Path
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Stroke = guideLineBrush,
                StrokeThickness = 2,
                Opacity = 0.5,
                Width = width,
            };
            var geometry = new PathGeometry();
            path.Data = geometry;

            // The pixel step is recomputed on each pass from the current projection and
            // LineSpacing, which the change callback holds at 1 or more.
            for (double x = 0; x < width; x += Projection.MetersToPixels(LineSpacing))
            {
                geometry.AddGeometry(
                    new LineGeometry(new Point(x, 0),
                        new Point(x, height)));
            }

            for (double y = 0; y < height; y += Projection.MetersToPixels(TieSpacing))
            {
                geometry.AddGeometry(
                    new LineGeometry(new Point(0, y),
                        new Point(width, y)));
            }

            // Freezing makes the geometry read-only, so WPF need not track it for changes.
            geometry.Freeze();
            guideLineHolder.Children.Add(path);
        }

        #region DependencyProperties

        public double LineSpacing
        {
            get => (double)GetValue(LineSpacingProperty);
            set => SetValue(LineSpacingProperty, value);
        }

        /// <summary>
        /// The static callback casts the owner and hands both values to the virtual instance
        /// method, so derived classes can override the reaction.
        /// </summary>
        private static void OnLineSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GuideLineReticule)d;
            var oldValue = (double)e.OldValue;
            var newValue = owner.LineSpacing;
            owner.OnLineSpacingChanged(oldValue, newValue);
        }

        protected virtual void OnLineSpacingChanged(double oldLineSpacing, double newLineSpacing)
        {
            // Values that are not whole or are below 1 are rounded and raised to at least 1, so
            // 7.6 becomes 8 and 0.3 becomes 1; the assignment re-enters this method with the whole
            // number, which passes the test and draws, and then this call draws again.
            if (newLineSpacing != Math.Round(newLineSpacing) || newLineSpacing < 1)
                LineSpacing = Math.Max(1, Math.Round(newLineSpacing));

            DrawGuideGrid(ActualWidth, ActualHeight);
        }

        public double TieSpacing
        {
            get => (double)GetValue(TieSpacingProperty);
            set => SetValue(TieSpacingProperty, value);
        }

        private static void OnTieSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GuideLineReticule)d;
            var oldValue = (double)e.OldValue;
            var newValue = owner.TieSpacing;
            owner.OnTieSpacingChanged(oldValue, newValue);
        }

        protected virtual void OnTieSpacingChanged(double oldTieSpacing, double newTieSpacing)
        {
            // Same snapping as LineSpacing: 49.2 becomes 49 and -3 becomes 1.
            if (newTieSpacing != Math.Round(newTieSpacing) || newTieSpacing < 1)
                TieSpacing = Math.Max(1, Math.Round(newTieSpacing));

            DrawGuideGrid(ActualWidth, ActualHeight);
        }

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GuideLineReticule)d;
            var oldValue = (double)e.OldValue;
            var newValue = owner.Angle;
            owner.OnAngleChanged(oldValue, newValue);
        }

        protected virtual void OnAngleChanged(double oldAngle, double newAngle)
        {
        }

        public double GeoHeight
        {
            get => (double)GetValue(GeoHeightProperty);
            set => SetValue(GeoHeightProperty, value);
        }

        private static void OnGeoHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GuideLineReticule)d;
            var oldValue = (double)e.OldValue;
            var newValue = owner.GeoHeight;
            owner.OnGeoHeightChanged(oldValue, newValue);
        }

        protected virtual void OnGeoHeightChanged(double oldGeoHeight, double newGeoHeight)
        {
        }

        public double GeoWidth
        {
            get => (double)GetValue(GeoWidthProperty);
            set => SetValue(GeoWidthProperty, value);
        }

        private static void OnGeoWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GuideLineReticule)d;
            var oldValue = (double)e.OldValue;
            var newValue = owner.GeoWidth;
            owner.OnGeoWidthChanged(oldValue, newValue);
        }

        protected virtual void OnGeoWidthChanged(double oldGeoWidth, double newGeoWidth)
        {
        }

        #endregion

        public void Reset()
        {
            // Setting LineSpacing runs its callback and redraws only when the value actually
            // changes; TieSpacing keeps whatever value it has.
            Angle = 0;
            LineSpacing = defaultLineSpacing;
            reticuleRoot.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any size change, including scale-handle drags, redraws the grid for the new actual size.
        /// </summary>
        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawGuideGrid(ActualWidth, ActualHeight);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            EditWithDialog();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            EditWithDialog();
        }

        private void ResetButton_OnClick(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void EditWithDialog()
        {
            // The keyboard handler is detached before the modal dialog opens, and nothing in this
            // method attaches it again.
            KeyUp -= GuideLineReticule_KeyUp;

            GeoPoint geoStart = Model.Projection.ToGeoPoint(Start);
            var geoWidth = Model.Projection.PixelsToMeters(ActualWidth);
            var geoHeight = Model.Projection.PixelsToMeters(ActualHeight);
            // Counts put a line on both edges, so they are intervals plus one: a 93 m wide
            // reticule with 10 m spacing gives round(9.3) + 1 = 10 lines.
            var lineCount = (int)Math.Round(geoWidth / LineSpacing) + 1;
            var tieCount = (int)Math.Round(geoHeight / TieSpacing) + 1;

            // Whatever the screen width is, always test the center by pretending we have a lines down the middle.
            if (lineCount < 2)
            {
                // Reached only when the width rounds to zero intervals, such as 14 m with 50 m
                // spacing; the spacing becomes half the width, and since the setter snaps it,
                // GeoWidth is built from the snapped value read back, giving 7 m spacing and
                // GeoWidth 7.
                lineCount = 2;
                LineSpacing = geoWidth / 2;
                GeoWidth = (lineCount - 1) * LineSpacing;
            }

            if (tieCount < 2)
            {
                // Same forcing for ties, built from the snapped TieSpacing.
                tieCount = 2;
                TieSpacing = geoHeight / 2;
                GeoHeight = (tieCount - 1) * TieSpacing;
            }

            // Negating a MapAngle of 0 gives negative zero, which equals 0 but counts as negative
            // for double.IsNegative, so it is swapped for positive zero before it reaches the
            // dialog.
            var guidelineBearing = -Model.MapAngle;
            if (guidelineBearing == 0 && double.IsNegative(guidelineBearing))
                guidelineBearing = 0;

            var viewModel = new GuideGridDialogViewModel(Model.Measurement, Model);

            var dlg = new GuideGridDialog(viewModel)
            {
                GridName = "Grid",
                Start = geoStart,
                Bearing = guidelineBearing,
                LineSpacing = LineSpacing,
                TieSpacing = TieSpacing,
                LineCount = lineCount,
                TieCount = tieCount
            };

            // ShowDialog blocks until the dialog closes; a cancel leaves the reticule visible and
            // adds nothing.
            dlg.ShowDialog();

            if (dlg.IsCancelled)
                return;

            var gridArgs = dlg.GuideGridArgs;
            // The dialog's bearing is in display terms and is converted to a true bearing at the
            // grid's start point before the grid is created.
            gridArgs.Bearing = Model.Measurement.DisplayToTrueBearing(Model.Projection, gridArgs.Start,
                gridArgs.Bearing);

            AddGuideGrid(gridArgs);
        } // end edit with dialog


        /// <summary>
        /// Only hides the reticule; its position, size, angle and spacings are kept for the next
        /// time it is shown.
        /// </summary>
        public void Cancel()
        {
            Visibility = Visibility.Hidden;
        }


        private void LineSpacingText_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void TieSpacingText_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void AddGuideGrid(GuideGridArgs args)
        {
            // The delete command with the same args is pushed as the undo step, guide lines are
            // switched on so the new grid shows, and the reticule is hidden.
            SurveyCommands.AddGuideGridCommand.Execute(args);
            Model.PushUndoCommand(SurveyCommands.DeleteGuideGridCommand, args);
            Model.ShowGuideLines = true;
            Visibility = Visibility.Hidden;
        }
    } // end class
}
