/*
 * Default plot tool that maps key releases, wheel turns and left-button drags onto view and model
 * operations. With no modifier, a left drag only moves the hairline. Alt+drag extends the
 * selection highlight, Ctrl+drag scales Y, Ctrl+Shift+drag scales Y with a larger factor, and
 * Shift or Space pans. Key releases delete, restore, select all or add a marker. UpdateCursor
 * checks the same modifier cases to choose the cursor.
 */
using System.Windows;
using System.Windows.Input;
using ELREVEX.Views.MagPlot.Tools;

namespace ELREVEX.Views.MagPlot.Tools
{
    public class MultiTool : MagPlotTool, IMagPlotTool
    {
        public override IMagPlotTool Clone()
        {
            return new MultiTool(View);
        }

        public MultiTool(IMagPlotToolClient view)
        {
            View = view;
            Model = View?.Model;
        }

        public MultiTool()
        {
        }


        #region Keyboard

        /// <summary>
        /// Default implementation:
        /// Delete - hide highlighted points incl. start and end marker, even the selection highlight if hightlight is visible and has points inside
        /// Ctrl + z - undo hide highlighted points 
        /// </summary>
        /// <param name="e"></param>
        public override void PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete || e.Key == Key.Back) // Delete or Backspace
            {
                // Deletion needs a drag start greater than 0; the highlight is hidden either way.
                if (View.DragStartPosition > 0) 
                {
                    View.DeleteHighlighted();              
                }
                View.HideSelectionHighlight();
            }
            else if (e.Key == Key.Z && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))    // Ctrl+shift+Z
            {
                // Modifiers must equal the exact combination, so Ctrl+Shift+Z cannot fall into the
                // Ctrl-only branch below.
                Model.UnhideAll();
                View.HideSelectionHighlight();
            }
            else if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)  //Ctrl+Z undelete, unhide
            {
                // A Wait cursor is shown during the undo. With a highlight visible, only the
                // highlighted points are restored; otherwise Model.UndoDelete runs. UpdateCursor
                // at the end can replace Hand, for example with SizeNS while Ctrl is still held.
                View.Cursor = Cursors.Wait;
                if (View.IsSelectionHighlighted())
                {
                    View.UndeleteHighlighted();
                }
                else
                {
                    Model.UndoDelete();            
                }
                View.Cursor = Cursors.Hand;
                View.HideSelectionHighlight();
            }
            else if (e.Key == Key.Space)
            {
                (Model as MagPlotPresentationModel)?.InstantAddMarkerAtEnd();
                // The as-cast makes Space do nothing for other model types. Handled keeps the key
                // from going further.
                e.Handled = true;
            }
            else if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Model.SelectAll();
            }
            // Runs after every key release, including keys that match no branch.
            UpdateCursor();
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Ctrl+Shift and Ctrl both scale Y by Delta with factor 0.0005; one standard notch passes
        /// Delta 120. Shift shifts X by a factor of 1/20 and redraws. With no modifier, X shifts by
        /// 1/30 and no DrawGraph call follows.
        /// </summary>
        public override void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            UpdateCursor();
            if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                View.ApplyChangeToScaleY(e.Delta, 0.0005);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                View.ApplyChangeToScaleY(e.Delta, 0.0005);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {   
                View.ApplyChangeToShiftX(e.Delta, (double)1/20);
                Model.DrawGraph();
            }
            else
            {
                View.ApplyChangeToShiftX(e.Delta, (double)1/30);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Overridable plain-drag step: pans X and Y by the raw deltas at factor 1, then redraws.
        /// </summary>
        protected virtual void DefaultMouseDrag(MouseEventArgs evArgs, double dX, double dY)
        {
            View.ApplyChangeToShiftX(dX, 1);
            View.ApplyChangeToShiftY(dY, 1);
            Model.DrawGraph();
        }

        protected override void HandleMouseMove(MouseEventArgs evArgs, double dX, double dY)
        {
            // The first pass manages the highlight: Alt+drag extends it to the pointer's X, and a
            // left drag without Alt hides any visible highlight.
            if (evArgs.LeftButton == MouseButtonState.Pressed && evArgs.RightButton != MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                var pos = evArgs.MouseDevice.GetPosition(View);
                View.ExtendSelectionHighlightTo(pos.X);
            }
            else if (evArgs.LeftButton == MouseButtonState.Pressed && Keyboard.Modifiers != ModifierKeys.Alt && View.IsSelectionHighlighted())
            {
                View.HideSelectionHighlight();
            }

            // The second pass scales or pans. With Alt alone and Space up, no branch matches, so
            // Alt+drag only moves the highlight.
            if (evArgs.LeftButton == MouseButtonState.Pressed && evArgs.RightButton != MouseButtonState.Pressed)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    View.MoveHairlineCursor(evArgs);
                }
                else if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl)|| Keyboard.IsKeyDown(Key.RightCtrl)))
                {   
                    // This branch tests physical keys, so it also matches with Alt held as well.
                    // Unlike the Ctrl branch, it does not call DrawGraph.
                    View.ApplyChangeToScaleY(dY, 0.04);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    View.ApplyChangeToScaleY(dY, 0.01);
                    Model.DrawGraph();
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space))
                {
                    View.ApplyChangeToShiftX(dX, 1);
                    View.ApplyChangeToShiftY(dY, 1);
                    Model.DrawGraph();
                }
            }
            // Every move is marked handled, whichever branch ran.
            evArgs.Handled = true;
        }

        #endregion

        /// <summary>
        /// The hairline is shown only with no modifiers and the button up. A plain press shows it
        /// again instead of changing the cursor. Combinations that match no branch leave the cursor
        /// unchanged.
        /// </summary>
        public override void UpdateCursor()
        {
            if (Keyboard.Modifiers == ModifierKeys.None && Mouse.LeftButton == MouseButtonState.Released) 
            {  //no selection - show hairline cursor
                View.ShowHairlineCursor();
            }
            else
            {
                View.HideHairlineCursor(); //selection section mode - dont show hairline cursor

                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Mouse.LeftButton == MouseButtonState.Released)
                {
                    View.Cursor = Cursors.SizeNS;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && Mouse.LeftButton == MouseButtonState.Released)  //scale y when pressing ctrl key
                {
                    View.Cursor = Cursors.SizeNS; // cursor version for scale -> zoom
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    View.Cursor = Cursors.SizeNS;// cursor version for scale -> zoom
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.IsKeyDown(Key.Space)) // scroll with shift or space key
                {
                    View.Cursor = Model.GetScrollCursor();
                }
                else if (Keyboard.Modifiers == ModifierKeys.None && Mouse.LeftButton == MouseButtonState.Pressed)  
                {
                    View.ShowHairlineCursor();// scroll when pressing mouse down - show hairline cursor instead
                }
            } 
        }
    }
}
