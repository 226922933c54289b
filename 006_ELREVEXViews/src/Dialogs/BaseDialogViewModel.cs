/*
 * Base view model for dialogs, which must expose a close-request event.
 */
using System;

namespace ELREVEX.Views.Dialogs
{
    public abstract class BaseDialogViewModel : BaseViewModel
    {
        protected BaseDialogViewModel() { }

        public abstract event EventHandler OnRequestClose;
    }
}
