/*
 * Draws map markers as pooled MarkerControl flags on a canvas, placed by the plot's projection.
 * The presentation model comes from DataContext, so it must be set before drawing; Projection, the
 * marker list, the visibility rules and the bounds all come from it. DrawAll first returns every
 * pooled control and clears the canvas. It then rebuilds one control for each marker that is
 * visible, has a location and lies inside the plot bounds. Each control's SelectedMarker is bound
 * two-way to the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ELREVEX.Views.Shared;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class GeoMarkerCanvas : MarkerCanvas, IGeoMarkerCanvas
    {
        /// <summary>
        /// Pool of marker controls. DisuseAll hands controls back to the pool and GetMarker takes
        /// one out, so a full redraw reuses controls instead of creating new ones.
        /// </summary>
        protected MarkerFactory<MarkerControl> MarkerFactory;

        public GeoMarkerCanvas()
        {
            MarkerFactory = new MarkerFactory<MarkerControl>();
        }

        #region Dependency properties
        /// <summary>
        /// Binding passed to each flag marker when it is set up. The default is an empty Binding.
        /// </summary>
        public static readonly DependencyProperty LabelTransformBindingProperty = DependencyProperty.Register(
            nameof(LabelTransformBinding), 
            typeof(Binding), 
            typeof(GeoMarkerCanvas),
            new FrameworkPropertyMetadata(new Binding(), OnLabelTransformBindingChanged));

        public Binding LabelTransformBinding
        {
            get => (Binding)GetValue(LabelTransformBindingProperty);
            set => SetValue(LabelTransformBindingProperty, value);
        }
        static void OnLabelTransformBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (GeoMarkerCanvas)d;
            ctrl.OnLabelTransformBindingChanged((Binding)e.OldValue, ctrl.LabelTransformBinding);
        }
        protected virtual void OnLabelTransformBindingChanged(Binding oldLabelTransformBinding, Binding newLabelTransformBinding)
        {
        }
        #endregion

        public IProjection Projection => Model.Projection;
        /// <summary>
        /// Reads and writes DataContext directly. A DataContext of another type fails the cast on
        /// first use.
        /// </summary>
        public IGeoPlotPresentationModel Model
        {
            get => (IGeoPlotPresentationModel)DataContext;
            set => DataContext = value;
        }

        public void DrawAll() {

            MarkerFactory.DisuseAll();

            // remove all items from canvas
            Children.Clear();

            // Markers are drawn only when ShowMarkers is exactly true; null counts as hidden.
            if (Model.ShowMarkers != true) return;

            foreach (MarkerVO marker in Model.MarkerList) {

                if (Model.ViewSelectionModel.IsMarkerGroupVisible(marker.GroupID) == false) {
                    continue;
                }

                // A snap-to-path marker with no valid location takes the fish position at its
                // time. The value is written back onto the marker object, so later redraws reuse
                // it.
                if (marker.Location == null || !marker.Location.IsValid()) {
                    if (marker.SnapToPath) {
                        marker.Location = Model.GetFishPositionAtTime(marker.Time);
                    }
                }

                // A marker still without a location, or one outside PlotBounds, is skipped and
                // gets no control.
                if (marker?.Location == null) continue;
                if (!Model.PlotBounds.Contains(marker.Location)) continue;

                MarkerControl markerControl = DrawMarkerAtGeoPosition(marker, marker.Location);
                // An Id of -1 gives the name "GeoMarker_Unsaved". An Id of 42 gives "GeoMarker42".
                string id = marker.Id == -1 ? "_Unsaved" : $"{marker.Id}";
                markerControl.Name = $"GeoMarker{id}";
            }
        }

         private void BindToSelectedMarker(MarkerControl mc) {

            if (mc == null) return;

            // Two-way, so that selecting a marker control updates the model's SelectedMarker and a
            // change in the model is reflected back on the control.
            Binding b = new Binding("SelectedMarker") {
                Source = Model,
                Mode = BindingMode.TwoWay
            };

            mc.SetBinding(MarkerControl.SelectedMarkerProperty, b);
        }

        public MarkerControl DrawMarkerAtGeoPosition(MarkerVO marker, GeoPoint point)
        {
            Point plotPoint = Projection.ToPoint(point);
            return DrawMarkerAtPoint(marker, plotPoint);
        }

        private MarkerControl DrawMarkerAtPoint(MarkerVO marker, Point plotPoint) {

            var mc = MarkerFactory.GetMarker();
            // Pooled controls keep their state from earlier use, so Reset runs before the new
            // marker is assigned.
            mc.Reset();
            mc.Marker = marker;
            BindToSelectedMarker(mc);

            if (!marker.SnapToPath) {
        
                mc = (MarkerControl)MarkerFactory.SetFlagProperties(mc, plotPoint, height: 25, LabelTransformBinding);
                mc.FlagSize = 2;
           }

            // A locked marker without a payload (Guid.Empty) is drawn as a 7 px item centred on
            // the point; every other marker is set up as a 25 px flag.
            if (marker.IsLocked && marker.PayloadId == Guid.Empty) {
                mc = (MarkerControl)CreateLockedMarkerControl(mc, plotPoint, height: 7);
            } else {
                mc = (MarkerControl)MarkerFactory.SetFlagProperties(mc, plotPoint, height: 25, LabelTransformBinding);
                mc.FlagSize = 2;
            }

            Children.Add(mc);

            return mc;
        }

        private UserControl CreateLockedMarkerControl(UserControl ctrl,Point plotPoint,double height) {

            ctrl.Height = height;
            ctrl.SnapsToDevicePixels = false;
            ctrl.RenderTransformOrigin = new Point(.5, .5);

            // Top is shifted up by half the height so the control is centred vertically on the
            // point. For height 7 at Y=100, Top is 96.5.
            ctrl.SetValue(Canvas.TopProperty, plotPoint.Y - height / 2);
            ctrl.SetValue(Canvas.LeftProperty, plotPoint.X);

            return ctrl;
        }

        /// <summary>
        /// Same reset as the first step of DrawAll, but without redrawing.
        /// </summary>
        public void Clear() {
            MarkerFactory.DisuseAll();
            Children.Clear();
        }
    }
}
