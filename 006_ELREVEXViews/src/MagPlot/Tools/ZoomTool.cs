/*
 * Zoom variant of MultiTool. It keeps MultiTool's key, wheel and move handling, supplies its own
 * cursor resource and replaces the plain-drag step with X and Y scaling. It also shows its default
 * cursor in more key states.
 */
using System.Windows.Input;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.MagPlot.Tools
{
    public class ZoomTool : MultiTool
    {
        public ZoomTool()
        {
            // Replaces the base single-space path so DefaultCursor builds this tool's cursor from
            // the resource.
            DefaultCursorUri = "Views;component/Shared/Cursors/magnifier.cur";
        }

        public override IMagPlotTool Clone()
        {
            return new ZoomTool
            {
                View = View
            };
        }

        /// <summary>
        /// Scales X by dX with factor 10 and Y by dY with factor 0.02, then redraws. Example:
        /// dragging right 5 and up 3 passes 5 and 3.
        /// </summary>
        protected override void DefaultMouseDrag(MouseEventArgs evArgs, double dX, double dY)
        {
            View.ApplyChangeToScaleX(dX, 10);
            View.ApplyChangeToScaleY(dY, 0.02);
            Model.DrawGraph();
        }

        /// <summary>
        /// Unlike MultiTool, Ctrl keeps the default cursor whether the button is up or down. A
        /// plain press switches to the model's scroll cursor instead of showing the hairline.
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
                //scale y when pressing ctrl key
                {
                    View.Cursor = DefaultCursor;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    View.Cursor = DefaultCursor;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space))
                // scroll with shift or space key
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
