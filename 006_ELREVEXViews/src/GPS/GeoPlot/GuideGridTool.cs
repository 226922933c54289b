/*
 * Lets the user place a new guide grid by dragging out an outline on the plot, or edit an existing
 * grid, and commits the result as a survey command. A mouse-down starts an outline, mouse moves
 * resize it, and releasing it swaps the outline for an uncommitted GuideGridControl whose edit
 * session is started with no grid. BeginEdit instead attaches an existing control and starts the
 * session with a copy of the grid. Each session is made by the factory and reports back through
 * CommitRequested and Closed. Both paths end in EndEdit, which releases the session and removes
 * controls that were never committed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Geo plot tool for managing guide grid place/edit.
    /// </summary>
    public class GuideGridTool
        : GeoPlotTool, IGeoPlotTool
    {
        /// <summary>
        /// Builds one edit session per attached control; a null factory is rejected in the
        /// constructor.
        /// </summary>
        readonly IGuideGridEditSessionFactory _sessionFactory;
        /// <summary>
        /// The control being placed or edited; null means no edit is in progress, which is what
        /// IsEditingGrid and most input handlers test.
        /// </summary>
        GuideGridControl _activeControl;
        IGuideGridEditSession _session;
        /// <summary>
        /// Copy of the grid as it was before editing. It stays null while a newly dragged grid is
        /// being placed, and OnCommitRequested uses that to choose between update and add.
        /// </summary>
        GuideGridVO _editingGrid;
        /// <summary>
        /// Callback run once by CancelDrag if it is set, then cleared.
        /// </summary>
        Action _restoreOldGrid;

        /// <summary>
        /// Tool constructor.
        /// </summary>
        /// <param name="view">Associated view.</param>
        public GuideGridTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model)
            : this(view, model, new GuideGridEditSessionFactory())
        {
        }

        public GuideGridTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model, IGuideGridEditSessionFactory sessionFactory)
            : base(view, model)
        {
            _sessionFactory = sessionFactory ?? throw new ArgumentNullException(nameof(sessionFactory));
            // Starts the tool with an empty layer so no leftover outline or avatar is on it.
            ToolLayer.Children.Clear();
            DefaultCursor = CursorUtilities.CreateCursor("/Views;component/Shared/Cursors/Grid.cur");
        }

        /// <summary>
        /// True if in edit mode.
        /// </summary>
        public bool IsEditingGrid => _activeControl != null;

        /// <summary>
        /// Null whenever no control is attached, so callers check before using it.
        /// </summary>
        GuideGridReticule ActiveReticule => _activeControl?.Reticule;

        /// <summary>
        /// Create tool layer avatar control.
        /// </summary>
        protected override void CreateAvatar()
        {
            // A grid id of -1 marks the control as not yet committed; EndEdit removes such
            // controls instead of redrawing.
            GuideGridControl control = new GuideGridControl(-1);
            ToolLayer.Children.Add(control);
            AttachControl(control);
        }

        void AttachControl(GuideGridControl control)
        {
            // Any earlier control and session are released first, so only one session is ever
            // subscribed.
            EndEdit();
            _activeControl = control;
            _session = _sessionFactory.Create(Model, control);
            _session.CommitRequested += OnCommitRequested;
            _session.Closed += OnSessionClosed;
            control.BeginEdit();

            // Must catch mouse events
            ToolLayer.IsHitTestVisible = true;
        }

        /// <summary>
        /// Begin editing a grid.
        /// </summary>
        /// <param name="grid">Plot grid to edit.</param>
        public void BeginEdit(GuideGridControl control, GuideGridVO grid)
        {
            if (grid == null || grid == GuideGridVO.NullGrid)
                return;

            bool wasEditing = _activeControl != null;
            EndEdit(false);

            AttachControl(control);
            _editingGrid = (GuideGridVO)grid.Clone();

            if (wasEditing)
            {
                // Grid was previously completed, so redraw before showing active control.
                Model.RefreshAndDraw();
            }

            // Sets the reticule to the inverse of the layer's transform so the layer's transform
            // leaves it unchanged. If the layer transform has no usable inverse, identity is used.
            ActiveReticule.RenderTransform = ((ToolLayer.RenderTransform as GeneralTransform)?.Inverse as Transform) ?? Transform.Identity;
            ActiveReticule.Visibility = Visibility.Visible;

            // Must catch mouse events
            ToolLayer.IsHitTestVisible = true;
            // The session works in display bearings, so it gets a converted copy while
            // _editingGrid keeps the true bearing.
            _session.Start(ToDisplayGrid(grid));
        }

        /// <summary>
        /// Copies the grid with its true bearing converted to a display bearing for the current
        /// projection, measured at the grid's start point.
        /// </summary>
        private GuideGridVO ToDisplayGrid(GuideGridVO grid)
        {
            return new GuideGridArgs(grid)
            {
                Bearing = Model.Measurement.TrueToDisplayBearing(Model.Projection, grid.Start, grid.Bearing)
            };
        }

        /// <summary>
        /// Turns the session's result into a command. The bearing is converted back to true before
        /// anything is stored.
        /// </summary>
        void OnCommitRequested(GuideGridArgs args)
        {
            // Captured before EndEdit, which clears _editingGrid.
            var oldInfo = _editingGrid;
            args.Bearing = Model.Measurement.DisplayToTrueBearing(Model.Projection, args.Start, args.Bearing);
            EndEdit(true);

            if (oldInfo != null)
            {
                // Update grid
                var newInfo = new GuideGridVO(args)
                {
                    Id = oldInfo.Id
                };
                // Keeps the old id and passes both old and new values, so the reversible command
                // can undo the change.
                SurveyCommands.ReversibleUpdateGuideGridCommand.Execute(
                    new ReversibleEditCommandArgs<GuideGridVO>(oldInfo, newInfo));
            }
            else
            {
                // Store grid
                SurveyCommands.AddGuideGridCommand.Execute(args);
                // A new grid is undone by deleting it with the same arguments.
                Model.PushUndoCommand(SurveyCommands.DeleteGuideGridCommand, args);
            }

            Model.ShowGuideLines = true;
        }

        void OnSessionClosed()
        {
            EndEdit();
        }

        /// <summary>
        /// Ends the current edit, if any; calling it with no active control does nothing.
        /// </summary>
        void EndEdit(bool redraw = true)
        {
            var active = _activeControl;
            if (active == null)
                return;

            // Clears the field first so a nested EndEdit call returns early.
            _activeControl = null;
            var session = _session;
            _session = null;
            if (session != null)
            {
                // Handlers are removed before Dispose so later session events no longer reach this
                // tool.
                session.CommitRequested -= OnCommitRequested;
                session.Closed -= OnSessionClosed;
                session.Dispose();
            }

            active.EndEdit();
            if (active.GridId == -1)
            {
                // Not yet committed, so remove it.
                (active.Parent as Panel)?.Children.Remove(active);
            }

            _editingGrid = null;

            Avatar = null;
            // Only committed grids need a redraw; an uncommitted control has already been taken
            // off its panel.
            if (redraw && active.GridId != -1)
            {
                Model.RefreshAndDraw();
            }
        }

        /// <summary>
        /// With a live session, cancelling goes through the session; otherwise the edit is ended
        /// directly.
        /// </summary>
        void CancelEdit()
        {
            if (_session != null)
                _session.Cancel();
            else
                EndEdit();
        }

        /// <summary>
        /// Abandons a drag in progress: it cancels any edit, removes the avatar and outline, clears
        /// the drag flag and turns drawing back on.
        /// </summary>
        void CancelDrag()
        {
            CancelEdit();
            HideAvatar();
            Avatar = null;
            DestroyOutline();

            View.IsDraggingPlot = false;
            Model.EnableDrawing();

            // The callback is taken and the field cleared before it runs, so it runs at most once.
            Action restoreOldGrid = _restoreOldGrid;
            _restoreOldGrid = null;
            _editingGrid = null;

            restoreOldGrid?.Invoke();
        }


        /// <summary>
        /// Turns a finished drag into a new grid. The grid is placed only when no modifier is held,
        /// the release is not on a visible reticule, and the outline is at least 20×20. Otherwise
        /// the drag ends and no grid is placed.
        /// </summary>
        protected override void StopDragging(Point pos)
        {
            try
            {
                base.StopDragging(pos);

                // Must release all modifier keys for edit to go in
                if (Keyboard.Modifiers != ModifierKeys.None)
                    return;

                GuideGridReticule reticule = ActiveReticule;
                if (reticule != null && reticule.Visibility == Visibility.Visible && reticule.IsMouseOver)
                    return;

                if (Outline == null)
                    return;

                if (Outline.ActualWidth < 20 || Outline.ActualHeight < 20)
                    return;

                Point start = View.StartDragPosition;
                Point end = pos;

                UpdateOutline(start, end);
                CreateAvatar();
                GuideGridReticule control = ActiveReticule;
                control.RenderTransformOrigin = Outline.RenderTransformOrigin;
                control.RenderTransform = Outline.RenderTransform.Clone();

                Size actualSize = new(Outline.ActualWidth, Outline.ActualHeight);
                Point halfSize = new(actualSize.Width / 2, actualSize.Height / 2);
                // Places the reticule at the outline's centre, converted into tool layer
                // coordinates. For a 100×60 outline the half size is (50, 30).
                control.Place(actualSize, halfSize, Outline.TransformToVisual(ToolLayer).Transform(halfSize));

                control.Visibility = Visibility.Visible;
                ToolLayer.IsHitTestVisible = true;

                ToolLayer.Children.Remove(Outline);
                Outline = null;

                // A null grid starts the session for a new grid, so _editingGrid stays null and
                // the commit adds it.
                _session.Start(null);
            }
            catch (Exception)
            {
            }
        }

        public override void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While dragging, the outline runs from the drag anchor; otherwise it starts at the
            // current point.
            Point start = View.IsDraggingPlot ? View.StartDragPosition : View.CurrentPoint;
            Point end = e.GetPosition(ToolLayer);

            // The outline is rebuilt on each move and is only redrawn during a plain left drag
            // with no active control.
            DestroyOutline();

            if (View.IsDraggingPlot && e.LeftButton == MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (_activeControl == null)
                {
                    // Outline the new grid being defined.
                    UpdateOutline(start, end);
                }
            }
            else if (e.LeftButton != MouseButtonState.Released || Keyboard.Modifiers != ModifierKeys.None)
            {
                // Moves with a button held or a modifier down are left to the base tool.
                base.ControlLayer_PreviewMouseMove(sender, e);
            }

            UpdateCursor();
        }

        public override void ControlLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            base.ControlLayer_PreviewMouseDown(sender, e);

            var reticule = ActiveReticule;
            // A new outline starts only when nothing is being edited, no modifier is held and the
            // click is not on a visible reticule.
            if (_activeControl == null && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (reticule == null || reticule.Visibility == Visibility.Collapsed || !reticule.IsMouseOver)
                {
                    HideAvatar();
                    var origin = e.GetPosition(ToolLayer);
                    StartDragging(origin);
                    CreateOutline(origin);
                }
            }
        }

        public override void ControlLayer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels an active edit, and the key is marked handled so the base tool does
            // not also act on it.
            if (e.Key == Key.Escape && _activeControl != null)
            {
                CancelEdit();
                e.Handled = true;
                return;
            }

            base.ControlLayer_PreviewKeyDown(sender, e);

            // If we are dragging, drawing an outline but not initially editing, and a modifier is pressed, cancel drag.
            if (_activeControl == null && IsModifierKey(e.Key))
                CancelDrag();
        }

        public override void ControlLayer_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            base.ControlLayer_PreviewKeyUp(sender, e);

            if (IsModifierKey(e.Key) && Mouse.LeftButton == MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Released the last modifier key while dragging - reset the anchor and continue
                StartDragging(Mouse.GetPosition(ToolLayer));
            }
        }

        public override void ControlLayer_MouseLeave(object sender, MouseEventArgs e)
        {
            // Drawing is turned back on when the pointer leaves, so a drag that leaves the layer
            // does not keep it off.
            Model.EnableDrawing();
        }

        public override void ControlLayer_MouseEnter(object sender, MouseEventArgs e)
        {
            // Gives keyboard focus to the reticule so it receives key input while the pointer is
            // over the layer.
            Keyboard.Focus(ActiveReticule);
        }

        protected override void HideAvatar()
        {
            // While a control is attached its avatar stays visible.
            if (_activeControl == null)
                base.HideAvatar();
        }

        public override void UpdateCursor()
        {
            GuideGridReticule reticule = ActiveReticule;
            // The grid cursor shows only when no modifier is held and no reticule is visible;
            // otherwise the arrow is used.
            if (Keyboard.Modifiers == ModifierKeys.None && (reticule == null || reticule.Visibility == Visibility.Collapsed))
            {
                View.SetCursor(DefaultCursor);
            }
            else
            {
                View.SetCursor(Cursors.Arrow);
            }

            base.UpdateCursor();
        }

        protected override void UpdateOutline(Point startPoint, Point pos)
        {
            base.UpdateOutline(startPoint, pos);

            // The ruler measures from the drag anchor, or the current point when not dragging, to
            // the current point, whatever start point was passed in.
            Point start = View.IsDraggingPlot ? View.StartDragPosition : View.CurrentPoint;
            Model.UpdateRulerMeasurement(start, View.CurrentPoint);
        }

        static bool IsModifierKey(Key key)
        {
            // Only Ctrl and Shift count as modifiers here; Alt and other keys return false.
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftShift:
                case Key.RightShift:
                    return true;
                default:
                    return false;
            }
        }
    }
}
