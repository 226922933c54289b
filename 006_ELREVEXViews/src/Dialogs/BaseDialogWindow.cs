/*
 * Base dialog window that maps Enter to Save and Escape to Close, with subclasses supplying both
 * handlers.
 */
using System.Windows.Input;

namespace ELREVEX.Views.Dialogs
{
    public abstract class BaseDialogWindow : System.Windows.Window
    {
        public BaseDialogWindow() { }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    // Dropping focus first makes a focused text box commit its lost-focus binding,
                    // so Save sees the latest edit.
                    Keyboard.ClearFocus();
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                    Save();
                    break;
                case Key.Escape:
                    e.Handled = true;
                    Close();
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Called on Enter, after keyboard focus has been cleared.
        /// </summary>
        protected abstract void Save();

        protected abstract void ViewModel_OnRequestClose(object sender, System.EventArgs eventArgs);
    }
}
