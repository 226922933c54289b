/*
 * Base tool that turns mouse and keyboard events on a plot view into calls on the view and its
 * presentation model. Setting View also sets Model from it. MouseMove derives deltas from
 * LastMousePosition and hands them to the overridable HandleMouseMove. The button, key and wheel
 * handlers refresh the cursor through UpdateCursor. MouseLeave stores (-1, -1), and the next
 * MouseMove treats that as having no previous position.
 */
using System.Windows;
using System.Windows.Input;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.MagPlot.Tools
{
    public class MagPlotTool : IMagPlotTool
    {
        private IMagPlotToolClient view;

        public IMagPlotPresentationModelBase Model { get; set; }

        public IMagPlotToolClient View
        {
            get => view;
            set
            {
                view = value;
                // A null view yields a null model; the handlers dereference both without checks.
                Model = view?.Model;
            }
        }

        public virtual IMagPlotTool Clone()
        {
            // Returns a MultiTool rather than a MagPlotTool for the same view.
            return new MultiTool(View);
        }

        /// <summary>
        /// A single space is neither null nor empty, so DefaultCursor passes it to CreateCursor
        /// instead of returning Arrow.
        /// </summary>
        protected string DefaultCursorUri = " ";

        #region Mouse

        public MagPlotTool(IMagPlotToolClient view)
        {
        }

        public MagPlotTool()
        {
        }

        public void PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(View).X;
            View.SelectPoint(pos);
            View.ContextMenuPosition = e.GetPosition(View);
            UpdateCursor();
        }

        public virtual void PreviewKeyUp(object sender, KeyEventArgs e)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Alt+press starts a highlight drag from the recorded position; any other press hides the
        /// highlight.
        /// </summary>
        public virtual void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateCursor();
            View.LastMousePosition = e.MouseDevice.GetPosition(View);

            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
               View.StartDraggingSelectionHighlight();
            }
            else
            {
                View.HideSelectionHighlight();
            }
        }

        public virtual void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateCursor();
        }

       
        public virtual void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {   
            UpdateCursor();
            // Marked handled so the wheel does not travel further along the event route; the base
            // tool neither scales nor scrolls.
            e.Handled = true;
            return;
        }

        public void MouseEnter(object sender, MouseEventArgs evArgs)
        {
            UpdateCursor();
            // Focus moves to the view on entry so it receives key events without a click.
            Keyboard.Focus(View);
            if (evArgs.LeftButton == MouseButtonState.Pressed && evArgs.RightButton != MouseButtonState.Pressed)
            {
                View.ShowHairlineCursor();
                View.MoveHairlineCursor(evArgs);
            }
        }

        public virtual void MouseMove(object sender, MouseEventArgs evArgs)
        {
            // -1 is MouseLeave's marker; taking the current position makes the first deltas zero.
            if (View.LastMousePosition.X == -1)
            {
                view.LastMousePosition = evArgs.GetPosition(View);
            }

            var curMousePos = evArgs.MouseDevice.GetPosition(View);
            var dX = curMousePos.X - View.LastMousePosition.X;
            // Y is reversed so upward motion is positive: moving from (100, 200) to (110, 190)
            // gives dX = 10, dY = 10.
            var dY = View.LastMousePosition.Y - curMousePos.Y;

            UpdateCursor();
            // Stored before HandleMouseMove so the next move measures from here.
            View.LastMousePosition = curMousePos;

            HandleMouseMove(evArgs, dX, dY);
        }

        protected virtual void HandleMouseMove(MouseEventArgs evArgs, double dX, double dY)
        {
            View.MoveHairlineCursor(evArgs);
        }

        public void MouseLeave(object sender, MouseEventArgs evArgs)
        {
            UpdateCursor();
            View.LastMousePosition = new Point(-1, -1);
        }

        public virtual void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(View).X;
            View.SelectPoint(pos);
            UpdateCursor();

            // Every left release saves the series controller.
            Model.SeriesController.SaveToDb();
        }

        #endregion

        public virtual void UpdateCursor()
        {
            if (Keyboard.Modifiers == ModifierKeys.None && Mouse.LeftButton == MouseButtonState.Released)  
            {  //no selection - show hairline cursor
                View.ShowHairlineCursor();
            }
            else
            {
                View.HideHairlineCursor();  //selection section mode - dont show hairline cursor
            }
        }
        /// <summary>
        /// A new cursor is built through CreateCursor on each read.
        /// </summary>
        public virtual Cursor DefaultCursor => !string.IsNullOrEmpty(DefaultCursorUri) ? CursorUtilities.CreateCursor(DefaultCursorUri) : Cursors.Arrow;
    }
}
