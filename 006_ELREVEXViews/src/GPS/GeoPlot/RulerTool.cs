/*
 * Measures distances on the geo plot by dragging: while only the left button is held and no
 * modifier keys are pressed during a plot drag, each move redraws a line from the drag start to
 * the mouse on ToolLayer and has the model update its ruler measurement. Releasing removes the
 * line and zeroes RulerDistance, and the mouse wheel refreshes the measurement in the middle of a
 * drag. Only one ruler line exists at a time, since every update clears the previous one first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Views.GPS.GeoPlot.Tools;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class RulerTool : GeoPlotTool, IGeoPlotTool
    {
        /// <summary>
        /// Path of the current ruler line on ToolLayer, replaced on each update.
        /// </summary>
        public Path RulerLine;

        public RulerTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
        {
            Avatar = new RulerControl();
            Avatar.SetBinding(UIElement.RenderTransformProperty, View.RotationTransformBinding);
            // Turning hit testing off lets mouse events pass through the drawn ruler line and
            // outline to the layers beneath.
            ToolLayer.IsHitTestVisible = false;
            DefaultCursor = Cursors.Cross;
        }


        public override void ControlLayer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The measurement is refreshed between the drag start and the current point only while
            // a drag is in progress.
            if (View.IsDraggingPlot)
                Model.UpdateRulerMeasurement(View.StartDragPosition, View.CurrentPoint);

            UpdateCursor();
        }

        public override void ControlLayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The base handler runs first; the line and the distance are then cleared if View still
        // reports a plot drag.
        base.ControlLayer_PreviewMouseLeftButtonUp(sender, e);
        if (View.IsDraggingPlot)
        {
            ClearRulerLine();
            Model.RulerDistance = 0;
        }
    }

        public override void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            base.ControlLayer_PreviewMouseMove(sender, e);
            // The outline is removed on every move, and only the ruler line is redrawn for a
            // qualifying drag.
            DestroyOutline();
            // Only a plain left-button drag with no other buttons and no modifier keys measures.
            if (e.LeftButton == MouseButtonState.Pressed &&
                e.RightButton == MouseButtonState.Released &&
                e.MiddleButton == MouseButtonState.Released &&
                View.IsDraggingPlot &&
                Keyboard.Modifiers == ModifierKeys.None)
            {
                UpdateOutline(View.StartDragPosition, View.CurrentPoint);
            }

            UpdateCursor();
        }

        /// <summary>
        /// Builds the dashed white line once, 2 on and 2 off, adds it to ToolLayer, and on later
        /// calls only repositions it.
        /// </summary>
        protected override void CreateOutline(Point pos)
        {
            if (Outline == null)
            {
                var line = new Line
                {
                    Visibility = Visibility.Visible,
                    Stroke = Brushes.White,
                    StrokeThickness = 1,
                    Height = 1,
                    Width = 1
                };
                line.StrokeDashArray.Add(2);
                line.StrokeDashArray.Add(2);
                Outline = line;
                ToolLayer.Children.Add(Outline);
            }

            PlaceOutline(pos);
        }

        protected override void UpdateOutline(Point startPoint, Point pos)
        {
            // Outside a drag the measurement runs from the current point to itself, while the
            // drawn line uses the points passed in.
            var start = View.IsDraggingPlot ? View.StartDragPosition : View.CurrentPoint;
            Model.UpdateRulerMeasurement(start, View.CurrentPoint);
            UpdateRulerLine(startPoint, pos);
        }

        public override void ControlLayer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Entering the control layer clears any ruler line left over from an earlier drag.
            ClearRulerLine();
            UpdateCursor();
        }


        /************************************************************************
        *
        * UpdateRulerLine
        *
        ************************************************************************/

        private void UpdateRulerLine(Point start, Point end)
        {
            // Removing the old path before adding the new one keeps a single ruler line on the
            // layer.
            ClearRulerLine();
            RulerLine = MakeRulerLinePath(start, end);
            ToolLayer.Children.Add(RulerLine);
        }

        /************************************************************************
        *
        * MakeRulerLinePath
        *
        ************************************************************************/

        private Path MakeRulerLinePath(Point start, Point end)
        {
            // One open, unfilled figure with a single stroked segment; disposing the context at
            // the end of the using block finishes the geometry.
            var streamGeometry = new StreamGeometry();

            using (var streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(start, false, false);
                streamGeometryContext.LineTo(end, true, false);
            }

            var path = new Path
            {
                Stroke = Brushes.BlanchedAlmond,
                StrokeThickness = 1,
                Data = streamGeometry
            };

            // Freezing makes the brush and the geometry read-only, so WPF need not track them for
            // changes.
            path.Stroke.Freeze();
            path.Data.Freeze();

            return path;
        }

        /************************************************************************
        *
        * ClearRulerLine
        *
        ************************************************************************/

        public void ClearRulerLine()
        {
            // Does nothing when no line has been drawn yet.
            if (RulerLine != null)
            {
                ToolLayer.Children.Remove(RulerLine);
            }
        }
    }
}
