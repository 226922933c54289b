using System;
using System.Windows.Input;

namespace ELREVEX.Model
{
    /// <summary>
    /// This subclass is used to manoeuvre edits to a settings collection e.g EngineSetting, HydrophoneConfig, UserSetting
    /// These settings provide sufficient info to create a table-entity but they need to be cloned before use 
    /// by FileLogger, else will be stepping on each others' toes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ReversibleUpdateCommand<T> : IReversibleCommand, ICommand where T : class, ICloneable
    {
        public ReversibleUpdateCommand(Action<T> editAction, CommandScopes scope, string uiName)
        {
            EditAction = editAction;
            CommandScope = scope;
            UiName = uiName;
        }
        public string UiName { get; }
        public bool IsDone { get; set; }
        public CommandScopes CommandScope { get; set; }

        public event EventHandler CanExecuteChanged;

        public Action<T> EditAction { get; set; }


        public T OldParameter { get; set; }
        public T NewParameter { get; set; }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Arguments of any other type are ignored without an error.
            if (parameter is not ReversibleEditCommandArgs<T> args)
            {
                return;
            }

            // Old and new values are cloned so later changes to the caller's objects cannot alter
            // what undo and redo apply.
            var newCommand = new ReversibleUpdateCommand<T>(EditAction, CommandScope, UiName) { OldParameter = args.Old.Clone() as T, 
                                                                                                NewParameter = args.New.Clone() as T };
            newCommand.EditAction(newCommand.NewParameter);
            newCommand.IsDone = true;

            // The command is recorded only after the edit has been applied.
            CommandHistory.Add(newCommand);
        }

        public void Undo()
        {
            EditAction(OldParameter);
            IsDone = false;
        }

        public void Redo()
        {
            EditAction(NewParameter);
            IsDone = true;
        }
    }

    /// <summary>
    ///     The old and new values passed to a ReversibleUpdateCommand.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ReversibleEditCommandArgs<T>
    {
        public ReversibleEditCommandArgs(T old, T @new)
        {
            Old = old;
            New = @new;
        }

        public T Old { get; set; }
        public T New { get; set; }
    }
}
