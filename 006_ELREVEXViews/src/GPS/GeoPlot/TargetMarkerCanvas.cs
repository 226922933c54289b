using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <inheritdoc cref="MarkerCanvas" />
    /// <summary>
    /// This is the visual representation of the TargetVo model object. It shows a target marker at the indicated
    /// time and position.
    /// </summary>
    public class TargetMarkerCanvas : MarkerCanvas, ITargetMarkerView
    {
        protected Brush SelectionBrush;
        public Pen SelectionPen;
        protected Path SelectionPath;

        protected MarkerFactory<TargetMarkerControl> TargetMarkerFactory;

        #region CONSTRUCTORS

        /// <summary>
        /// Create a new instance of the control.
        /// </summary>
        public TargetMarkerCanvas()
        {
            // The marker factory needs to exist outside InitializeComponent so that we can Clear this view.
            TargetMarkerFactory = new MarkerFactory<TargetMarkerControl>();
            // The yellow highlight is 80 of 255 alpha so the track under it stays visible; frozen
            // brush and pen can be shared and not change later.
            SelectionBrush = new SolidColorBrush(Color.FromArgb(80, 255, 255, 0));
            SelectionBrush.Freeze();
            SelectionPen = new Pen(SelectionBrush, 7);
            SelectionPen.Freeze();
            OnMarkerDrop += MarkerDropped;
        }

        #endregion

        #region Binding Properties

        public bool IsDraggingNewLine
        {
            get => Model.IsDraggingNewLine;
            set => Model.IsDraggingNewLine = value;
        }

        public IProjection Projection => Model.Projection;

        public new IGeoPlotPresentationModel Model
        {
            get => (IGeoPlotPresentationModel)DataContext;
            set => DataContext = value;
        }

        #endregion

        public void Clear()
        {
            TargetMarkerFactory.DisuseAll();
            Children.Clear();
        }

        public void DrawAll()
        {
            // Without the target marker licence feature nothing is cleared or drawn, so any
            // markers already on the canvas stay.
            if (!Model.Licence.HasPermission(LicenceFeature.TargetMarkers))
            {
                return;
            }

            // Markers are returned to the factory before the children are removed, so every redraw
            // reuses them rather than adding to the old set.
            TargetMarkerFactory.DisuseAll();
            Children.Clear();

            if (Model.ShowTargets == true)
                foreach (var target in Model.Target.Targets)
                {
                    DrawTargetMarkerAtTime(target);
                }
        }

        /// <summary>
        /// Draw marker at time, determining where to draw it from the positions around it if it is not explicitly specified
        /// </summary>
        /// <param name="target"></param>
        private void DrawTargetMarkerAtTime(TargetVO target)
        {
            if (target.Location == null)
            {
                // The computed location is written back to the target, so later redraws reuse it
                // instead of looking it up by time again.
                target.Location = Model.Gps.GPSReadings.GetFishLocation(target.TargetTime);
            }

            DrawMarkerAtGeoPosition(target, target.Location);
        }

        private TargetMarkerControl DrawMarkerAtGeoPosition(TargetVO target, GeoPoint point)
        {
            var screenPoint = Projection.ToPoint(point);

            var newMarker = TargetMarkerFactory.GetMarker();
            // The marker holds a clone, so a drag changes only the marker's copy until the update
            // command carries it back.
            newMarker.TargetVo = target.Clone();
            newMarker.ShowTargetName = Model.ShowTargetNames;

            // The factory may hand back a different control, so the returned one is what gets
            // positioned and added.
            newMarker = (TargetMarkerControl)
                TargetMarkerFactory.SetFlagProperties(newMarker, screenPoint, 22, LabelTransformBinding);

            // so that it can be rotated about at its center
            newMarker.RenderTransformOrigin = new Point(0.5, 0.5);

            // store coordinates
            newMarker.SetValue(Canvas.LeftProperty, screenPoint.X);
            newMarker.SetValue(Canvas.TopProperty, screenPoint.Y);

            // draw marker to canvas
            Children.Add(newMarker);

            return newMarker;
        }

        public void ClearSelection()
        {
            if (SelectionPath != null)
                Children.Remove(SelectionPath);
        }

        #region Dependency Properties / CLR Properties

        public static readonly DependencyProperty LabelTransformBindingProperty =
            DependencyProperty.Register("LabelTransformBinding", typeof(Binding), typeof(TargetMarkerCanvas),
                new FrameworkPropertyMetadata(new Binding(), OnLabelTransformBindingChanged));

        public Binding LabelTransformBinding
        {
            get => (Binding)GetValue(LabelTransformBindingProperty);
            set => SetValue(LabelTransformBindingProperty, value);
        }

        private static void OnLabelTransformBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (TargetMarkerCanvas)d;
            var oldLabelTransformBinding = (Binding)e.OldValue;
            var newLabelTransformBinding = canvas.LabelTransformBinding;
            canvas.OnLabelTransformBindingChanged(oldLabelTransformBinding, newLabelTransformBinding);
        }

        protected virtual void OnLabelTransformBindingChanged(Binding oldLabelTransformBinding,
            Binding newLabelTransformBinding)
        {
        }

        #endregion


        private void MarkerDropped(object sender, MarkerDragEventArgs e)
        {
            if (!e.Cancelled)
            {
                // Find the geoPoint where we dropped
                var marker = (TargetMarkerControl)e.Marker;
                // The drop position is turned into a geographic point and then into the nearest
                // time from the undecimated cache, so the target snaps to a recorded reading.
                var time = Model.UndecimatedCache.FindTimeNearPoint(Projection.ToGeoPoint(e.Position));

                // Shift the target's range so that it starts at the drop time
                var target = marker.TargetVo;
                // Start and end move by the same delta, keeping the target's duration; a 10 second
                // target dropped 1 minute later still lasts 10 seconds.
                var delta = time - target.Start;
                var range = new DateRange(target.Start.Add(delta), target.End.Add(delta));
                target.SetRange(range.Start, range.End);

                // Fire a change request.
                UpdateTargetCommand.Execute(target);

                // Make this the selected marker
                SelectTargetCommand.Execute(target);
            }

            // Runs on cancelled drops too, so drawing is re-enabled and the markers redrawn from
            // the model in both cases.
            Model.EnableDrawing();
            DrawAll();
        }
    }
}
