/*
 * Draws the start and end markers of survey lines on a canvas and handles making and editing lines
 * with the mouse. The presentation model is the DataContext, and its Projection converts between
 * canvas points and geo points. Markers come from a MarkerFactory, which is reset whenever the
 * canvas is redrawn. A new line is made in two steps. Add calls StartNewLine when the model's
 * IsCreatingNewLine flag is off, and FinishNewLine when it is on. Between the two calls,
 * NewSurveyLine, NewLineStartMarker and SelectionPath hold the pending line, its marker and its
 * yellow highlight. Dropping an existing marker moves that end of its line through
 * UpdateSurveyLineCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;

namespace ELREVEX.Views.GPS.GeoPlot {
    /// <summary>
    /// Canvas showing the start and end markers of survey lines.
    /// </summary>
    public class LineMarkerCanvas : MarkerCanvas, ILineMarkerView
    {
        #region Fields
        /// <summary>
        /// Reused marker controls: DisuseAll returns them all to the factory before the canvas
        /// children are cleared.
        /// </summary>
        protected readonly MarkerFactory<LineMarkerControl> LineMarkerFactory;
        protected Brush SelectionBrush;
        public Pen SelectionPen;
        protected Path SelectionPath;


        public LineMarkerControl NewLineStartMarker;
        protected GeoPlotPoint NewLineStartPoint;
        protected SurveyLineVO NewSurveyLine;
        #endregion

        #region Props

        public IProjection Projection => Model.Projection;
        public IGeoPlotPresentationModel Model
        {
            get => (IGeoPlotPresentationModel) DataContext;
            set => DataContext = value;
        }
        #endregion

        #region Init
        public LineMarkerCanvas()
        {
            LineMarkerFactory = new MarkerFactory<LineMarkerControl>();
            // A semi-transparent yellow (alpha 80 of 255). Freezing the brush and the pen makes
            // them immutable, so they can be shared by every highlight path.
            SelectionBrush = new SolidColorBrush(Color.FromArgb(80, 255, 255, 0));
            SelectionBrush.Freeze();
            SelectionPen = new Pen(SelectionBrush, 7);
            SelectionPen.Freeze();
            // Marker drags raised by the MarkerCanvas base end in MarkerDropped, which saves the
            // moved end.
            OnMarkerDrop += MarkerDropped;
        }
        #endregion

        #region IStandardMarkerSurface

        public void Add(Point point)
        {
            if (Model.IsCreatingNewLine)
                FinishNewLine(point);
            else
                StartNewLine(point);
        }

        public void Clear()
        {
            // The factory is reset along with Children, so that the markers it hands out next are
            // not still attached to the canvas.
            LineMarkerFactory.DisuseAll();
            Children.Clear();
        }

        public void DrawAll()
        {
            LineMarkerFactory.DisuseAll();
            Children.Clear();
            // Nothing is redrawn unless ShowLineMarkers is true, so hiding markers leaves the
            // canvas empty.
            if (Model.ShowLineMarkers == true)
            {
                foreach (var line in Model.SurveyLine.SurveyLines)
                {
                    DrawMarkerAtTime(line, true);
                    DrawMarkerAtTime(line, false);
                }

                // Children were just cleared, so the pending new line's start marker has to be
                // drawn again.
                if (Model.IsCreatingNewLine) DrawNewLineMarker();
            }
        }

        private void DrawMarkerAtTime(SurveyLineVO srvyLine, bool isStart)
        {
            var time = isStart ? srvyLine.StartPosition : srvyLine.EndPosition;
            // A line with no start or end position gets no marker for that end.
            if (time != null) DrawMarkerAtGeoPosition(srvyLine, time, isStart);
        }

        #endregion

        #region Label TransformBinding

        public Binding LabelTransformBinding {
            get { return (Binding) GetValue(LabelTransformBindingProperty); }
            set { SetValue(LabelTransformBindingProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TransformBinding.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelTransformBindingProperty =
            DependencyProperty.Register("LabelTransformBinding", typeof(Binding),
                                        typeof(LineMarkerCanvas),
                                        new FrameworkPropertyMetadata(new Binding(),
                                                                      FrameworkPropertyMetadataOptions.None,
                                                                      OnLabelTransformBindingChanged));

        /// <summary>
        /// The static callback passes the old and new Binding to a virtual hook, which does nothing
        /// here and can be overridden.
        /// </summary>
        private static void OnLabelTransformBindingChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var lt = (LineMarkerCanvas) d;
            lt.OnLabelTransformBindingChanged ( (Binding) e.OldValue, lt.LabelTransformBinding );
        }

        protected virtual void OnLabelTransformBindingChanged(Binding oldLabelTransformBinding, Binding newLabelTransformBinding) { }

        #endregion

        #region Marker Manipulation

        /// <summary>
        /// Marker to mark time
        /// </summary>
        /// <param name="surveyLine"></param>
        /// <param name="point"></param>
        /// <param name="isStart"></param>
        /// <returns></returns>
        private LineMarkerControl DrawMarkerAtGeoPosition(SurveyLineVO surveyLine, GeoPoint point, bool isStart) {
            // The geo point is projected to canvas coordinates, and a reused marker is then placed
            // there with the label binding shared by all markers.
            var pointHit = Projection.ToPoint(point);
            var marker = LineMarkerFactory.GetMarker();

            marker.IsStart = isStart;
            marker.SurveyLine = surveyLine;
            marker = (LineMarkerControl)LineMarkerFactory.SetFlagProperties(marker, pointHit, 25, LabelTransformBinding);
            Children.Add(marker);
            return marker;
        }
        #endregion

        #region NewSurveyLines
        /// <summary>
        /// Start a new survey line at the start time.
        /// </summary>
        /// <param name="pointHit"></param>
        public void StartNewLine(Point pointHit)
        {
            // The creating flag is set before the nearest-point check. If no point is found, this
            // flag is cleared again, so the next click starts a new line; during a drag it stays
            // until the release, so the message is not repeated on every move.
            Model.IsCreatingNewLine = true;
            var geo = Projection.ToGeoPoint(pointHit);
            var pt = Model.UndecimatedCache.FindPointNearestTo(geo);
            if (pt == null)
            {
                User.Tell("Can't find point to start line on.", false);
                if (!Model.IsDraggingNewLine)
                    Model.IsCreatingNewLine = false;
                return;
            }

            // When dragging, the mouse is captured and drawing is turned off until FinishNewLine
            // or CancelNewLine releases and re-enables them.
            if (Model.IsDraggingNewLine)
            {
                Model.CaptureMouse();
                Model.DisableDrawing();
            }

            NewSurveyLine = new SurveyLineVO();
            // Start and end are the same reading time until FinishNewLine sets the end.
            NewSurveyLine.SetRange(pt.ReadingTime, pt.ReadingTime);
            NewSurveyLine.LineName = "New Line";

            NewLineStartMarker = DrawMarkerAtGeoPosition(NewSurveyLine, pt, true);
            NewLineStartPoint = pt;
        }
        
        /// <summary>
        /// Finish the new line on this time, and edit it.
        /// </summary>
        /// <param name="pointHit"></param>
        /// <returns></returns>
        public Point FinishNewLine(Point pointHit)
        {
            // The flags are cleared and the capture released first, so every return below leaves
            // the model out of line-creation mode.
            Model.IsDraggingNewLine = false;
            Model.IsCreatingNewLine = false;

            Model.ReleaseMouseCapture();

            // A null NewSurveyLine means StartNewLine found no point, so there is nothing to
            // finish.
            if (NewSurveyLine == null) return pointHit;
            var geo = Projection.ToGeoPoint(pointHit);

            // If no point is found, the new line is cancelled.
            var pt = Model.UndecimatedCache.FindPointNearestTo(geo);
            if (pt == null)
            {
                CancelNewLine();
                return pointHit;
            }

            // Ending on the start reading would give a zero-length line, so it is cancelled
            // instead.
            if (NewSurveyLine.Start == pt.ReadingTime)
            {
                CancelNewLine();
                return pointHit;
            }

            // The end may fall before the start; DrawHighlightOverRange orders the two times
            // itself.
            NewSurveyLine.SetRange(NewSurveyLine.Start, pt.ReadingTime);
            NewSurveyLine.LineName = "";

            DrawHighlightOverRange(NewSurveyLine.Start, NewSurveyLine.End);
            ViewCommands.ShowChangeSurveyLineDialogCommand.Execute(NewSurveyLine);

            // An Id still at -1 after the edit dialog is taken to mean the line was not saved, so
            // the pending line is dropped.
            if (NewSurveyLine.Id == -1)
            {
                CancelNewLine();
                return pointHit;
            }
            NewSurveyLine = null;
            Model.EnableDrawing();
            DrawAll();
            return pointHit;
        }
        public void CancelNewLine()
        {
            NewSurveyLine = null;
            Model.IsDraggingNewLine = false;
            Model.IsCreatingNewLine = false;
            // Undoes everything StartNewLine and FinishNewLine may have set, so it can be called
            // at any stage, then redraws all markers.
            Model.EnableDrawing();
            Model.ReleaseMouseCapture();
            ClearSelection();
            NewLineStartPoint = null;

            if (NewLineStartMarker != null)
            {
                Children.Remove(NewLineStartMarker);
                NewLineStartMarker = null;
            }

            DrawAll();
        }
        /// <summary>
        /// Clear the line selection.
        /// </summary>
        public void ClearSelection() {
            // Removes the highlight from the canvas; SelectionPath keeps the reference, and the
            // next highlight removes it again before drawing.
            if (SelectionPath != null)
                Children.Remove(SelectionPath);
        }
        /// <summary>
        /// After a marker has been dropped.
        /// </summary>
        private void MarkerDropped(object sender, MarkerDragEventArgs e) {
            if (!e.Cancelled) {
                var slMarker = (LineMarkerControl)e.Marker;
                // The drop position is mapped to the nearest reading time. The line is cloned, so
                // the shown line is not changed before the command runs.
                var pt = Model.UndecimatedCache.FindTimeNearPoint(Projection.ToGeoPoint(e.Position));
                var srvLine = slMarker.SurveyLine.Clone();
                // The end that was not dragged is kept. For example, dragging the start marker of
                // a line from 10:00 to 10:20 sets the range to (10:20, 10:20).
                var notPt = (slMarker.IsStart) ? srvLine.End : srvLine.Start;
                srvLine.SetRange(notPt, pt);
                SurveyCommands.UpdateSurveyLineCommand.Execute(srvLine);
            }
            // Whether or not the drop was cancelled, drawing is turned back on and the range and
            // markers are redrawn.
            Model.EnableDrawing();
            Model.DrawSelectedRange();
            DrawAll();
        }


        /// <summary>
        /// Draw the start marker for a new line.
        /// </summary>
        public void DrawNewLineMarker () {
            if(Model.IsCreatingNewLine && NewSurveyLine != null)
            {
                // The marker is placed at the reading found for the line's start time.
                var pt = Model.UndecimatedCache.FindPointAtTime(NewSurveyLine.Start);
                DrawMarkerAtGeoPosition(NewSurveyLine, pt, true);
            }
        }

        /// <summary>
        /// With mouse down and moving, we can draw the sections as we go.
        /// </summary>
        public void ExtendHighlightToTime(DateTime endTime) {
            // Does nothing unless a new-line start marker with a survey line exists, that is,
            // unless StartNewLine succeeded.
            if (NewLineStartMarker?.SurveyLine == null) return;

            DrawHighlightOverRange(NewLineStartMarker.SurveyLine.Start, endTime);
        }

        public void DrawHighlightOverRange(DateTime pStartTime, DateTime pEndTime) {
            // Only one highlight is kept at a time: the old path is removed before a new one is
            // built.
            if (SelectionPath != null)
                Children.Remove(SelectionPath);

            DateTime startTime = pStartTime;
            DateTime endTime = pEndTime;

            // Times are swapped so the path always runs forward in time; an end at 09:50 with a
            // start at 10:00 becomes 09:50 to 10:00.
            if (pStartTime > pEndTime) {
                startTime = pEndTime;
                endTime = pStartTime;
            }



            var startPoint = Projection.ToPoint(Model.UndecimatedCache.FindPointAtTime(startTime)?.FishGeoPoint);
            var endPoint = Projection.ToPoint(Model.UndecimatedCache.FindPointAtTime(endTime)?.FishGeoPoint);

            // The start index must match the start time, while the end index may fall at or before
            // the end time, so the path stays within the range.
            var iStart = Model.UndecimatedCache.FindPointIndexAtTime(startTime);
            var iEnd = Model.UndecimatedCache.FindPointIndexAtTimeOrEarlier(endTime);

            // The path follows the FishGeoPoint of each cached reading between the two indices and
            // is drawn with the shared selection pen.
            SelectionPath = GeoPlotDrawing.BuildPath(
                Projection,
                Model.UndecimatedCache.Points,
                startPoint,
                endPoint,
                iStart,
                iEnd,
                SelectionPen, gp => gp.FishGeoPoint);

            SelectionPath.SnapsToDevicePixels = false;
            Children.Add(SelectionPath);
        }
        #endregion


    }
}
