/*
 * Draws the fish track on a canvas as frozen WPF Path shapes, with coordinates converted by the
 * plot projection that comes from the DataContext presentation model. Callers choose a drawing
 * mode: a path clipped to the plot size, one path per survey line, a path over an index range with
 * an optional direction arrow, or dotted points. The DrawOverFishPath overloads clear the canvas
 * first and so replace what was there. BoundedDraw, InLineDraw and DrawPointsOverFishPath add on
 * top of the existing children. Geometry building is left to GeoPlotDrawing; this class handles
 * placement, clearing and the end arrow.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELREVEX.Views.GPS.GeoPlot {
    public class GeoPathLayer : Canvas, IGeoPathLayer
    {
        /// <summary>
        /// Both come from DataContext, which must be an IGeoPlotPresentationModel before any draw
        /// call.
        /// </summary>
        public IProjection Projection => Model.Projection;
        public IGeoPlotPresentationModel Model
        {
            get => (IGeoPlotPresentationModel)DataContext;
            set => DataContext = value;
        }

        #region Dependency properties

        public static readonly DependencyProperty PathPenProperty = DependencyProperty.Register(
            nameof(PathPen),
            typeof(Pen), 
            typeof(GeoPathLayer), 
            new FrameworkPropertyMetadata(null, OnPathPenChanged));

        public Pen PathPen {
            get => (Pen)GetValue(PathPenProperty);
            set => SetValue(PathPenProperty, value);
        }

        static void OnPathPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var ctrl = (GeoPathLayer)d;
            ctrl.OnPathPenChanged((Pen)e.OldValue, ctrl.PathPen);
        }

        protected virtual void OnPathPenChanged(Pen oldPathPen, Pen newPathPen) {
         }

        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register(
            nameof(IsShowing),
            typeof(bool?), 
            typeof(GeoPathLayer), 
            new FrameworkPropertyMetadata(true, OnIsShowingChanged));
        public bool? IsShowing {
            get => (bool?)GetValue(IsShowingProperty);
            set => SetValue(IsShowingProperty, value);
        }

        static void OnIsShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var ctrl = (GeoPathLayer)d;
            ctrl.OnIsShowingChanged((bool?)e.OldValue, ctrl.IsShowing);
        }

        protected virtual void OnIsShowingChanged(bool? oldIsShowing, bool? newIsShowing) {
        }

        #endregion
  

        private readonly Pen CablePen = new Pen(new SolidColorBrush(Colors.Yellow), 2);
        public Pen EndArrowPen { get; set; } 
        /// <summary>
        /// Picks which geo point of a GeoPlotPoint BoundedDraw uses. The fish-path methods pass
        /// FishGeoPoint explicitly.
        /// </summary>
        public GeoPlotPointSelector GetGeoPoint { get; set; }

     
        private void AddPath(Path thePath) {
            thePath.SnapsToDevicePixels = false;
            // Freezing makes the geometry read-only, so WPF can render it without tracking
            // changes. Callers must not change Data after adding the path.
            thePath.Data.Freeze();
            Children.Add(thePath);
        }


        public void Clear() {
            Children.Clear();
        }

        /// <summary>
        /// A null list returns a new Path that is not added to the canvas. Otherwise the path is
        /// clipped to the view's PlotWidth and PlotHeight and then added.
        /// </summary>
        public Path BoundedDraw(List<GeoPlotPoint> plotPoints) {

            if (plotPoints == null) {
                return new Path();
            }

            Path path = GeoPlotDrawing.BuildClippedPath(Projection, plotPoints, Model.View.PlotWidth, Model.View.PlotHeight,
                PathPen, GetGeoPoint);

            AddPath(path);

            return path;
        }

        public void InLineDraw(List<GeoPlotPoint> plotPoints, List<SurveyLineVO> lines) {

            if (plotPoints == null) return;

            // With no survey lines the whole track is drawn clipped. Otherwise each line's segment
            // is drawn from the cached points, between the indices found for the line's start and
            // end times.
            if (lines.Count == 0) {
                BoundedDraw(plotPoints);
            } else {

                foreach (SurveyLineVO line in lines) {

                    int startIndex = Model.Cache.FindPointIndexAtTime(line.Start);
                    int endIndex = Model.Cache.FindPointIndexAtTime(line.End);

                    Path path = GeoPlotDrawing.BuildFishPath(Projection, Model.Cache.Points, startIndex, endIndex, PathPen);

                    AddPath(path);
                }
            }
   
        }

        public Path DrawOverFishPath(int startIndex, int endIndex)
        {
            return DrawOverFishPath(startIndex, endIndex, Model.Cache.Points);
        }

        public Path DrawOverFishPath(int startIndex, int endIndex, List<GeoPlotPoint> points) {

            // Clears first, so this call replaces both the path and any earlier arrow.
            Children.Clear();

            // An empty or missing list, or a zero-length range (startIndex equal to endIndex),
            // yields an empty path that is not added to the canvas.
            if (points == null || !points.Any() || startIndex == endIndex) return GeoPlotDrawing.CreateEmptyPath();

            Path path = GeoPlotDrawing.BuildFishPath(Projection, points, startIndex, endIndex, PathPen);

            AddPath(path);

            // The direction arrow is added only outside "now" mode and only when EndArrowPen has
            // been set.
            if (!Model.IsNowMode && EndArrowPen != null) {
                Path arrow = BuildEndArrow(points, endIndex, EndArrowPen, p => p.FishGeoPoint);
                AddPath(arrow);
            }

            return path;
        }

        /// <summary>
        /// Like the index overload, but the path starts at rawStart and ends at rawEnd instead of
        /// at stored points. endIndex must be a valid index into points, because it is used for the
        /// arrow.
        /// </summary>
        public Path DrawOverFishPath(Point rawStart, int startIndex, int endIndex, List<GeoPlotPoint> points, Point rawEnd) {

            Children.Clear();

            if (points == null) return GeoPlotDrawing.CreateEmptyPath();

            if (!points.Any()) return GeoPlotDrawing.CreateEmptyPath();

            Path theResult = GeoPlotDrawing.BuildPath(Projection, points, rawStart, rawEnd, startIndex, endIndex,
                   PathPen, p => p.FishGeoPoint);

            AddPath(theResult);

            if (!Model.IsNowMode && EndArrowPen != null) {

                Point lastPointAdjusted = Projection.ToPoint(points[endIndex].FishGeoPoint);
                Point lastRawPoint = rawEnd;

                // When the projected last point equals rawEnd, the arrow would point along a
                // zero-length segment, and Atan2(0, 0) gives a meaningless angle of 0. Stepping
                // back one index gives a real direction.
                if (lastPointAdjusted.X == lastRawPoint.X && lastPointAdjusted.Y == lastRawPoint.Y) {
                    //if adjusted last is the same as the raw end, step back one index
                    if (endIndex > 0) lastPointAdjusted = Projection.ToPoint(points[endIndex - 1].FishGeoPoint);
                }

                Path arrow = BuildEndArrow(lastPointAdjusted, lastRawPoint, EndArrowPen);
                AddPath(arrow);
            }

            return theResult;
        }

        /// <summary>
        /// Unlike the DrawOverFishPath overloads, this doesn't clear the canvas, so the dots layer
        /// over whatever is already drawn.
        /// </summary>
        public Path DrawPointsOverFishPath(int startIndex, int endIndex, List<GeoPlotPoint> points) {

            if (points == null || !points.Any() || startIndex == endIndex) return GeoPlotDrawing.CreateEmptyPath();

            Path path = GeoPlotDrawing.BuildDottedPath(Projection, points, startIndex, endIndex, PathPen,
                p => p.FishGeoPoint);

            AddPath(path);

            return path;
        }

        private Path BuildEndArrow(List<GeoPlotPoint> geoPlotPoints, int endIndex, Pen strokePen, GeoPlotPointSelector getGeoPoint) {

            // Needs at least two points and an endIndex of at least 2. Smaller end indices give an
            // empty path, so no arrow appears near the very start of the track.
            if (geoPlotPoints == null  || geoPlotPoints.Count < 2 || endIndex < 2) return GeoPlotDrawing.CreateEmptyPath();
           
            Point p1 = Projection.ToPoint(getGeoPoint(geoPlotPoints[endIndex - 1]));
            Point p2 = Projection.ToPoint(getGeoPoint(geoPlotPoints[endIndex]));

            return BuildEndArrow(p1, p2, strokePen);
        }

        /// <summary>
        /// Builds a small arrowhead at the origin and rotates and moves it so that its tip sits on
        /// p2, pointing from p1 towards p2.
        /// </summary>
        private static Path BuildEndArrow(Point p1, Point p2, Pen strokePen) {
        
            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext context = streamGeometry.Open();

            double xDif = p2.X - p1.X;
            // The angle of travel in screen space, where Y grows downward. Moving right gives 0,
            // and moving down gives +π/2.
            double rads = Math.Atan2(p2.Y - p1.Y, xDif);
         
            double arrowSize = 8;
            double hw = arrowSize / 2;

            // A chevron with arms at (-4,4) and (4,4) meeting at the tip (0,0), plus a shaft from
            // the tip to (0,8). Unrotated, it points up (-Y).
            var p = new Point(-hw, hw);
            context.BeginFigure(p, false, false);

            p = new Point(0, 0);
            context.LineTo(p, true, true);
             p = new Point(hw, hw);
            context.LineTo(p, true, true);

            p = new Point(0, 0);
            context.BeginFigure(p, false, false);
            p = new Point(0, arrowSize);
             context.LineTo(p, true, true);

            var path = GeoPlotDrawing.CreatePath(streamGeometry, ref context, strokePen);

            path.IsHitTestVisible = false;
            path.Focusable = false;
            // Rotation is about the local origin, which is the tip, so the tip stays on p2 after
            // translation.
            path.RenderTransformOrigin = new Point(0, 0);

            var tg = new TransformGroup();
            // The extra 90° turns the up-pointing arrow to the travel direction. For travel to the
            // right (0 rad), the 90° turn maps the shaft (0,8) to (-8,0), trailing behind the tip,
            // and the arms to (-4,-4) and (-4,4).
            tg.Children.Add(new RotateTransform(rads.RadToDeg() + 90));
            tg.Children.Add(new TranslateTransform(p2.X, p2.Y));

            path.RenderTransform = tg;

            path.Name = "EndArrow";
            path.SnapsToDevicePixels = false;
  
            return path;
        }
    }
}
