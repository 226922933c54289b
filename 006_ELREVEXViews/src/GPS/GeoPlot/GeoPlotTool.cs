using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Abstract base class for tools like MapPointer, Measuring, ZoomBox, and MapMarker
    /// </summary>
    /// <remarks>
    /// Since this is an abstract class, it is not instantiable.
    /// </remarks>
    public abstract class GeoPlotTool : DependencyObject, IGeoPlotTool
    {
        #region Protected Properties

        /// <summary>
        /// Canvas that hosts the tool's avatar and outline.
        /// </summary>
        protected Canvas ToolLayer { get; set; }
        protected IGeoPlotMultiToolClient View;
        private UserControl avatar;
        protected Shape Outline;
        protected const int DragThresholdPixels = 5;
        /// <summary>
        /// Squared so a caller can compare against a squared distance without a square root: 5 px
        /// gives 25.
        /// </summary>
        protected const int DragThresholdSquared = DragThresholdPixels * DragThresholdPixels;

        /// <summary>
        /// Icon that follows the mouse on the tool layer.
        /// </summary>
        protected UserControl Avatar
        {
            // The setter detaches the old avatar from the tool layer before swapping it in, so the
            // layer never keeps a stale icon. Assigning null just removes the current one.
            get { return avatar; }
            set
            {
                if (avatar is not null)
                    ToolLayer.Children.Remove(avatar);
                avatar = value;
                if (avatar is not null)
                    ToolLayer.Children.Add(Avatar);
            }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Reference to the plot data that is initialized from the presentation model.
        /// </summary>
        public IGeoPlotPresentationModel Model { get; set; }

        /// <summary>
        /// Cursor shown when no modifier key is pressed.
        /// </summary>
        public Cursor DefaultCursor { get; set; }

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPlotTool"/> class.
        /// </summary>
        protected GeoPlotTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model)
        {
            View = view;
            Model = model;
            ToolLayer = view.ToolLayer;
            DefaultCursor = Cursors.Arrow;
            // Clearing here drops the avatar and outline of whatever tool used this shared layer
            // before. Subclasses must therefore set Avatar after this base constructor runs, or
            // their icon is wiped.
            ToolLayer.Children.Clear();
        }

        #endregion
        #region Protected Methods

        protected virtual void StartDragging(Point pos)
        {
            View.IsDraggingPlot = true;
            View.StartDragPosition = pos;
            // Drawing stays off for the whole drag. StopDragging turns it back on, so every start
            // must be paired with a stop.
            Model.DisableDrawing();
        }
        protected virtual void StopDragging(Point pos)
        {
            View.IsDraggingPlot = false;
            Model.EnableDrawing();
        }
        /// <summary>
        /// Handle MapLayerControl_PreviewMouseRightButtonUp events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Handles MapLayerControl_PreviewKeyUp events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift or Ctrl ends a shift or scale drag and hides the icon. UpdateCursor
            // brings the default cursor back on the next key-down or mouse move.
            if (e.Key == Key.LeftShift
                || e.Key == Key.RightShift
                || e.Key == Key.LeftCtrl
                || e.Key == Key.RightCtrl)
            {
                View.IsDraggingPlot = false;
                HideAvatar();
            }

            else if ((e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            || (e.Key == Key.Back && Keyboard.Modifiers == ModifierKeys.Alt))
                Model.Undo();

            else if ((e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control))
                Model.SelectAll();
        }

        /// <summary>
        /// Handle MapLayerControl_PreviewKeyDown events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Handle MapLayerControl_KeyUp events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handle MapLayerControl_KeyDown events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handle MapLayerControl_PreviewMouseWheel events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Handle MapLayerControl_PreviewMouseDown events for near-by translate and scale of the model plot.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press can start a plot drag. Other buttons fall through
            // untouched.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                //Drag anywhere translate, then drag and maybe drop mode...
                if (Keyboard.Modifiers == ModifierKeys.Shift
                    || (Keyboard.Modifiers == ModifierKeys.None && View.StartedDragFarFromMagPath))
                {
                    View.CurrentDragPosition = View.CurrentPoint;
                    View.IsDraggingPlot = true;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && View.StartedDragFarFromMagPath)
                {
                    View.CurrentDragPosition = View.CurrentPoint;
                    View.IsDraggingPlot = true;
                }
            }
        }


        /// <summary>
        /// Handle MapLayerControl_MouseDown events. (tool dependent)
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                StartDragging(e.GetPosition(ToolLayer));
            UpdateCursor();
        }

        /// <summary>
        /// Handle MapLayerControl_PreviewMouseLeftButtonUp events.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging(e.GetPosition(ToolLayer));
        }

        /// <summary>
        /// Handle MapLayerControl_PreviewMouseMove events.
        /// Update the drag outline and the location of the icon.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While dragging, the outline stays anchored at the point where the drag began.
            // Otherwise it starts from the current point.
            Point curr_dragged_position = View.IsDraggingPlot ? View.StartDragPosition : View.CurrentPoint;
            Point now_pos = e.GetPosition(ToolLayer);
            Model.UpdateToolLocation(now_pos);

            // The rubber-band outline appears only for a plain drag. Shift and Ctrl drags shift or
            // scale the plot instead, further below.
            if (View.IsDraggingPlot && e.LeftButton == MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.None)
            {
                HideAvatar();
                UpdateOutline(curr_dragged_position, now_pos);
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
            }

            // The icon follows the pointer only with no modifier held. With Ctrl or Shift,
            // UpdateCursor hides it and shows a system cursor instead.
            if (Avatar is not null && Keyboard.Modifiers == ModifierKeys.None)
            {
                Avatar.SetValue(Canvas.LeftProperty, View.CurrentPoint.X);
                Avatar.SetValue(Canvas.TopProperty, View.CurrentPoint.Y);
                Avatar.Visibility = Visibility.Visible;
            }
            //Both for dragging - finely responsive scale & shift
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released)
            {
                //Scale pan drag doesn't need to be 'from plot'
                if (Keyboard.Modifiers == ModifierKeys.Control && View.StartedDragFarFromMagPath)
                    View.ScaleDragPlot(View.CurrentPoint);

                //Dragging shift from plot for range instance
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space))
                {
                    // In now mode a shift drag does nothing. UpdateCursor shows the No cursor for
                    // the same case.
                    if (!Model.IsNowMode)
                    {
                        View.IsDraggingPlot = true;
                        View.ShiftPlot(View.CurrentPoint);
                    }
                }
            }
            UpdateCursor();
        }

        /// <summary>
        /// Remove icon when mouse leaves.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Avatar is not null)
                Avatar.Visibility = Visibility.Collapsed;
            // Reset on leave, so a drag begun after re-entering is not treated as starting far
            // from the path.
            View.StartedDragFarFromMagPath = false;
        }

        /// <summary>
        /// Reveal icon when mouse enters.
        /// </summary>
        /// <param name="sender">Object instance that this event is attached to.</param>
        /// <param name="e">Arguments associated with this specific event.</param>
        public virtual void ControlLayer_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowAvatar();
        }

        /// <summary>
        /// Update 'hardware' mouse cursor according to key modifiers.
        /// </summary>
        public virtual void UpdateCursor()
        {
            // Combinations such as Ctrl+Shift hit the default case and leave the current cursor
            // unchanged.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Control:
                    View.SetCursor(View.StartedDragFarFromMagPath ? Cursors.SizeAll : View.MarkerCursor);
                    HideAvatar();
                    break;

                case ModifierKeys.Shift:
                    View.SetCursor(Model.IsNowMode ? Cursors.No : Cursors.ScrollAll);
                    HideAvatar();
                    break;

                case ModifierKeys.None:
                    View.SetCursor(DefaultCursor);
                    break;

                default:
                    break;
            }
        }
        protected virtual void CreateAvatar() { }
        /// <summary>
        /// This also turns off hit testing on the whole tool layer, so clicks reach the map beneath
        /// it. ShowAvatar does not turn hit testing back on.
        /// </summary>
        protected virtual void HideAvatar()
        {
            if (Avatar is not null)
                Avatar.Visibility = Visibility.Collapsed;
            ToolLayer.IsHitTestVisible = false;
        }
        protected virtual void ShowAvatar()
        {
            if (Avatar is not null)
                Avatar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Updates canvas control for translation and scale.
        /// </summary>
        protected virtual void UpdateControlOnView(FrameworkElement element, Point start, Point end)
        {
            // The drag is measured in the map's rotated frame, so width and height follow the map
            // angle rather than screen axes.
            RotateTransform rotItem = new(View.Model.MapAngle, 0, 0);
            Point rotStart = rotItem.Transform(start);
            Point rotEnd = rotItem.Transform(end);

            double delOnX = rotEnd.X - rotStart.X;
            double delOnY = rotEnd.Y - rotStart.Y;

            Point transPt = new(0, 0);
            // For a drag going left or up, the render origin moves to the far edge and left or top
            // steps back by the extent. For example, start (100,50), end (60,80), angle 0: dx =
            // -40 gives left 60, width 40 and origin X 1. dy = 30 gives top 50, height 30 and
            // origin Y 0.
            if (delOnX < 0)
                transPt.X = 1;
            if (delOnY < 0)
                transPt.Y = 1;

            element.RenderTransformOrigin = transPt;

            double left = delOnX < 0 ? start.X - Math.Abs(delOnX) : start.X;
            double top = delOnY < 0 ? start.Y - Math.Abs(delOnY) : start.Y;

            element.SetValue(Canvas.LeftProperty, left);
            element.SetValue(Canvas.TopProperty, top);

            element.Width = Math.Abs(delOnX);
            element.Height = Math.Abs(delOnY);
        }

        /// <summary>
        /// Translate and scale a rectangular outline.
        /// </summary>
        protected virtual void UpdateOutline(Point start, Point end)
        {
            RotateTransform rotItem = new(View.Model.MapAngle, 0, 0);
            Point rotStart = rotItem.Transform(start);
            Point rotEnd = rotItem.Transform(end);

            // This creates the rectangle on first use and puts it at start. The left and top
            // computed below then override that position.
            CreateOutline(start);

            double delOnX = rotEnd.X - rotStart.X;
            double delOnY = rotEnd.Y - rotStart.Y;

            // set the transform origin based on which direction you're heading in
            // the origin should always be the anchor point - the start of the drag
            Point transPt = new(0, 0);
            // The origin flips to 1 on an axis with a negative delta, so any scaling keeps the
            // drag's start corner fixed.
            if (delOnX < 0)
                transPt.X = 1;
            if (delOnY < 0)
                transPt.Y = 1;

            Outline.RenderTransformOrigin = transPt;

            // Width and height must stay non-negative, so a reversed drag is expressed as a
            // shifted top-left corner plus an absolute size.
            double left = delOnX < 0 ? start.X - Math.Abs(delOnX) : start.X;
            double top = delOnY < 0 ? start.Y - Math.Abs(delOnY) : start.Y;

            Outline.SetValue(Canvas.LeftProperty, left);
            Outline.SetValue(Canvas.TopProperty, top);

            Outline.Width = Math.Abs(delOnX);
            Outline.Height = Math.Abs(delOnY);
        }
        protected virtual void CreateOutline(Point pos)
        {
            // Only one outline exists per tool. Later calls just reposition it until
            // DestroyOutline clears it.
            if (Outline is null)
            {
                Outline = new Rectangle()
                {
                    Visibility = Visibility.Visible,
                    Stroke = Brushes.White,
                    StrokeThickness = 1,
                    Height = 1,
                    Width = 1,
                    RenderTransform = (Transform)ToolLayer.RenderTransform.Inverse, //because we want to scale and translate
                };

                // Two units dashed and two units gap, in multiples of the stroke thickness, which
                // gives a fine 1 px dash pattern.
                Outline.StrokeDashArray.Add(2);
                Outline.StrokeDashArray.Add(2);

                ToolLayer.Children.Add(Outline);
            }
            PlaceOutline(pos);
        }

        /// <summary>
        /// This assumes Outline already exists. Call it only after CreateOutline.
        /// </summary>
        protected void PlaceOutline(Point pos)
        {
            Outline.SetValue(Canvas.LeftProperty, pos.X);
            Outline.SetValue(Canvas.TopProperty, pos.Y);
        }

        protected virtual void DestroyOutline()
        {
            // Setting Outline to null here makes the next CreateOutline build and attach a fresh
            // rectangle.
            ToolLayer.Children.Remove(Outline);
            Outline = null;
        }

        #endregion

    }
}
