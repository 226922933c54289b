/*
 * Carries the commands now at the top of the undo and redo stacks; either one is null when that
 * stack is empty.
 */
using System;
using ELREVEX.Model.Annotations;

namespace ELREVEX.Model
{
    public class CommandHistoryChangedEventArgs : EventArgs
    {
        #region Public Properties

        [CanBeNull] public IReversibleCommand CurrentUndoCommand { get; }
        [CanBeNull] public IReversibleCommand CurrentRedoCommand { get; }

        #endregion Public Properties

        #region Constructors

        public CommandHistoryChangedEventArgs(IReversibleCommand currentUndoCommand, IReversibleCommand currentRedoCommand)
        {
            CurrentUndoCommand = currentUndoCommand;
            CurrentRedoCommand = currentRedoCommand;
        }

        #endregion Constructors
    }
}
