/*
 * Keeps one undo stack and one redo stack in static fields, so every instance and every static
 * caller shares a single history. Instances exist only to hook ReloadSurveyEvent and empty both
 * stacks after a survey loads. Each change to the stacks raises UndoRedoHistoryChangedEvent with
 * the new tops.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Prism.Events;

namespace ELREVEX.Model
{
    public class CommandHistory
    {
        private readonly IEventAggregator _eventAggregator;

        public CommandHistory(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ReloadSurveyEvent>()
                .Subscribe(ResetHistory, ThreadOption.UIThread);
        }

        private void ResetHistory(ReloadSurveyEventArgs reloadSurveyEventArgs)
        {
            // Both stacks are cleared so that commands bound to the previous survey cannot be
            // undone against the new one.
            if (reloadSurveyEventArgs.IsAfterLoad)
            {
                _undoCommands.Clear();
                _redoCommands.Clear();
                OnHistoryChanged();
            }
        }

        // ReSharper disable once InconsistentNaming
        private static Stack<IReversibleCommand> _undoCommands = new();

        // ReSharper disable once InconsistentNaming
        private static Stack<IReversibleCommand> _redoCommands = new();

        /// <summary>
        /// A new command empties the redo stack: after undoing A and then adding B, A can no longer
        /// be redone.
        /// </summary>
        public static void Add(IReversibleCommand command)
        {
            _undoCommands.Push(command);
            _redoCommands.Clear();
            OnHistoryChanged();
        }

        public static void UndoLast(CommandScopes scope)
        {
            // An empty undo stack makes this a silent no-op with no event. A popped command moves
            // to the redo stack, so a later RedoLast can replay it.
            if (!_undoCommands.TryPop(out var currentUndo)) return;
            currentUndo?.Undo();
            _redoCommands.Push(currentUndo);
            OnHistoryChanged();
        }

        public static void RedoLast(CommandScopes scope)
        {
            if (!_redoCommands.TryPop(out var currentRedo)) return;
            currentRedo?.Redo();
            _undoCommands.Push(currentRedo);
            OnHistoryChanged();
        }
        
        public delegate void HistoryChangedEventHandler(CommandHistoryChangedEventArgs eventArgs);

        public static event HistoryChangedEventHandler UndoRedoHistoryChangedEvent;

        /// <summary>
        /// A null top means that stack is empty, so listeners can disable the matching undo or redo
        /// action.
        /// </summary>
        private static void OnHistoryChanged()
        {
            var undoCommand = _undoCommands.TryPeek(out var u) ? u : null;
            var redoCommand = _redoCommands.TryPeek(out var r) ? r : null;
            UndoRedoHistoryChangedEvent?.Invoke(new CommandHistoryChangedEventArgs(undoCommand, redoCommand));
        }

    }
}
