/*
 * Selection tool for the plot: a plain left drag extends a selection highlight, and releasing the
 * button selects the point under the pointer and asks the model to analyse the selection. Drags
 * with modifier keys held use the view's scale and shift operations instead. It builds on
 * MultiTool and overrides its plain-drag step, button handlers, move handling and cursor choice.
 * UpdateCursor reads the current keys and left-button state to pick between the tool's own cursor,
 * a resize cursor and the model's scroll cursor.
 */
using System.Windows;
using System.Windows.Input;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.MagPlot.Tools
{
    public class AnalysisTool : MultiTool, IMagPlotTool
    {
        /// <summary>
        /// Only the view is copied; the View setter also takes the model from that view.
        /// </summary>
        public override IMagPlotTool Clone()
        {
            return new AnalysisTool
            {
                View = View
            };
        }

        public AnalysisTool()
        {
            // Replaces the base single-space path, so DefaultCursor builds its cursor from this
            // resource.
            DefaultCursorUri = "Views;component/Shared/Cursors/funnel.cur";
        }

        /// <summary>
        /// Called by HandleMouseMove for a left drag with no modifier keys. It moves the
        /// highlight's end to the pointer's X, measured from the start set on button down.
        /// </summary>
        protected override void DefaultMouseDrag(MouseEventArgs evArgs, double dX, double dY)
        {
            var pos = evArgs.MouseDevice.GetPosition(View);
            View.ExtendSelectionHighlightTo(pos.X);
        }

        /// <summary>
        /// Unlike the base tool, a highlight drag starts on every press without needing Alt. The
        /// press position becomes the reference for the first move delta.
        /// </summary>
        public override void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateCursor();
            View.LastMousePosition = e.MouseDevice.GetPosition(View);
            View.StartDraggingSelectionHighlight();
        }

        /// <summary>
        /// Unlike the base tool, the series controller is not saved here; the point at the release
        /// X is selected first, then analysis runs.
        /// </summary>
        public override void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(View).X;
            View.SelectPoint(pos);
            UpdateCursor();

            Model.AnalyzeSelected();
        }

        /// <summary>
        /// Acts only while left is held and right is not, and it never marks the event handled.
        /// Example: Ctrl+Shift with dY = 5 calls ApplyChangeToScaleY(5, 0.04). Ctrl alone scales X
        /// by factor 10 and Y by factor 0.02. Shift or Space pans and redraws. Alt alone matches no
        /// branch.
        /// </summary>
        protected override void HandleMouseMove(MouseEventArgs evArgs, double dX, double dY)
        {
            if (evArgs.LeftButton == MouseButtonState.Pressed && evArgs.RightButton != MouseButtonState.Pressed)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    DefaultMouseDrag(evArgs, dX, dY);
                }
                else if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    View.ApplyChangeToScaleY(dY, 0.04);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    View.ApplyChangeToScaleX(dX, 10);
                    View.ApplyChangeToScaleY(dY, 0.02);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space))
                {
                    View.ApplyChangeToShiftX(dX, 1);
                    View.ApplyChangeToShiftY(dY, 1);
                    Model.DrawGraph();
                }
            }
        }

        /// <summary>
        /// The hairline and the tool's default cursor appear only with no modifiers and the button
        /// up. Otherwise the hairline is hidden and a resize or scroll cursor is chosen.
        /// Combinations that match no branch, such as Alt alone, leave the cursor as it was.
        /// </summary>
        public override void UpdateCursor()
        {
            if (Keyboard.Modifiers == ModifierKeys.None && Mouse.LeftButton == MouseButtonState.Released)
            {
                View.ShowHairlineCursor();
                View.Cursor = DefaultCursor;
            }
            else
            {
                View.HideHairlineCursor();
                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Mouse.LeftButton == MouseButtonState.Released)
                {
                    View.Cursor = Cursors.SizeNS;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && Mouse.LeftButton == MouseButtonState.Released)
                {
                    View.Cursor = Cursors.SizeAll;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    View.Cursor = Cursors.SizeAll;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space))
                {
                    View.Cursor = Model.GetScrollCursor();
                }
                else if (Keyboard.Modifiers == ModifierKeys.None && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    View.Cursor = Model.GetScrollCursor();
                }
            }
        }
    }
}
