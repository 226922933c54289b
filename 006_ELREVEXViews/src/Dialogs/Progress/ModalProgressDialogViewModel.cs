/*
 * Defines a view model class with an empty constructor and no members.
 */
using System;

namespace ELREVEX.Views.Dialogs.Progress
{
    public class ModalProgressDialogViewModel
    {
        public ModalProgressDialogViewModel()
        {
            
        }
    }
}
