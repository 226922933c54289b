/*
 * A WPF ICommand that works as a template: Execute copies its actions, scope and name into a new
 * instance bound to the parameter, runs the do action and records that copy in CommandHistory.
 * Each execution is therefore undone and redone on its own.
 */
using System;
using System.Windows.Input;

namespace ELREVEX.Model
{
    public class ReversibleAddDeleteCommand<T> : IReversibleCommand, ICommand
    {
        public Action<T> DoAction { get; set; }
        public T Parameter { get; set; }
        public Action<T> UndoAction { get; set; }
        public string UiName { get; }

        public ReversibleAddDeleteCommand(Action<T> addAction, Action<T> undoAction, CommandScopes scope, string uiName)
        {
            DoAction = addAction;
            UndoAction = undoAction;
            CommandScope = scope;
            UiName = uiName;
        }

        public bool CanExecute(object parameter)
        {
            return true; //There are NO CAN EXECUTE - what do we want to do when we can't? Bad UI often.
        }

        public void Execute(object parameter)
        {
            // A null parameter does nothing and records nothing; a parameter that is not a T
            // throws InvalidCastException at the cast.
            if (parameter == null)
                return;

            var command = new ReversibleAddDeleteCommand<T>(DoAction, UndoAction, CommandScope, UiName)
            {
                Parameter = (T) parameter
            };

            command.DoAction(command.Parameter);
            command.IsDone = true;
            CommandHistory.Add(command);
        }

        /// <summary>
        /// Undo and Redo reuse the Parameter stored at Execute time, so a recorded command always
        /// replays against the same object.
        /// </summary>
        public void Undo()
        {
            UndoAction(Parameter);
            IsDone = false;
        }

        public void Redo()
        {
            DoAction(Parameter);
            IsDone = true;
        }

        public event EventHandler CanExecuteChanged;
        public bool IsDone { get; set; }

        public CommandScopes CommandScope { get; set; }
    }
}
