/*
 * Drives the static CommandHistory through reversible commands whose delegates record each value
 * they apply. The recorded list therefore shows the apply, undo and redo calls in order. A command
 * registered into a shared static command, or a handler added to the history event, is removed
 * again in finally, because that state outlives the test.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Xunit;

namespace ELREVEX.Tests.Model;

/// <summary>
/// CommandHistory keeps one static history; the test classes run one after another (TestSettings).
/// </summary>
public class UndoRedoTests
{
    /// <summary>
    /// An edit sent through the static command that ModelController registers a
    /// ReversibleUpdateCommand into is applied, undone and redone.
    /// </summary>
    [Fact]
    public void LaybackEdit_ThroughReversibleCommand_UndoesAndRedoes()
    {
        var applied = new List<double>();
        var command = new ReversibleUpdateCommand<LaybackChangeVO>(lbc => applied.Add(lbc.Distance), CommandScopes.Marker, "Update Layback");
        // Registering links this command to the static SurveyCommands command so that Execute
        // below reaches it. It is unregistered in finally so later tests do not run it.
        SurveyCommands.ReversibleUpdateLaybackChangeCommand.RegisterCommand(command);
        try
        {
            var before = new LaybackChangeVO(DateTime.UtcNow, 10, 0);
            var after = new LaybackChangeVO(before.ChangeTime, 25, 0);
            // Executing applies the after value (25), undo applies the before value (10), and redo
            // applies the after value again.
            SurveyCommands.ReversibleUpdateLaybackChangeCommand.Execute(new ReversibleEditCommandArgs<LaybackChangeVO>(before, after));

            CommandHistory.UndoLast(CommandScopes.Marker);
            CommandHistory.RedoLast(CommandScopes.Marker);

            Assert.Equal(new[] { 25.0, 10.0, 25.0 }, applied);
        }
        finally
        {
            SurveyCommands.ReversibleUpdateLaybackChangeCommand.UnregisterCommand(command);
        }
    }

    [Fact]
    public void UpdateCommand_KeepsClones_SoLaterChangesToTheCallersObjectsDoNotLeakIntoHistory()
    {
        var applied = new List<double>();
        var template = new ReversibleUpdateCommand<LaybackChangeVO>(lbc => applied.Add(lbc.Distance), CommandScopes.Marker, "Update Layback");
        var before = new LaybackChangeVO(DateTime.UtcNow, 10, 0);
        var after = new LaybackChangeVO(before.ChangeTime, 25, 0);

        template.Execute(new ReversibleEditCommandArgs<LaybackChangeVO>(before, after));
        // Changing the caller's object after Execute must not change what undo applies: undo still
        // applies 10, not 99.
        before.Distance = 99;
        CommandHistory.UndoLast(CommandScopes.Marker);

        Assert.Equal(new[] { 25.0, 10.0 }, applied);
    }

    [Fact]
    public void AddDeleteCommand_UndoRunsTheOppositeAction_AndNullIsNotRecorded()
    {
        var markers = new List<string>();
        // Execute adds the item and records the command, and undo calls the remove delegate.
        var add = new ReversibleAddDeleteCommand<string>(markers.Add, m => markers.Remove(m), CommandScopes.Marker, "Add Marker");
        CommandHistoryChangedEventArgs last = null;
        CommandHistory.HistoryChangedEventHandler handler = e => last = e;
        CommandHistory.UndoRedoHistoryChangedEvent += handler;
        try
        {
            add.Execute("M1");
            Assert.Equal(new[] { "M1" }, markers);
            Assert.NotNull(last.CurrentUndoCommand);
            Assert.Null(last.CurrentRedoCommand);

            last = null;
            // A null item is neither applied nor recorded, so no history event fires. Because it
            // is never added, markers is empty after a single undo.
            add.Execute(null);
            Assert.Null(last);

            CommandHistory.UndoLast(CommandScopes.Marker);
            Assert.Empty(markers);
            // Once undone, the command sits on the redo side.
            Assert.NotNull(last.CurrentRedoCommand);
        }
        finally
        {
            CommandHistory.UndoRedoHistoryChangedEvent -= handler;
        }
    }

    [Fact]
    public void NewCommand_ClearsRedo_SoRedoDoesNothing()
    {
        var values = new List<string>();
        var add = new ReversibleAddDeleteCommand<string>(values.Add, v => values.Remove(v), CommandScopes.Guideline, "Add");

        add.Execute("A");
        CommandHistory.UndoLast(CommandScopes.Guideline);
        // Executing B after undoing A clears the redo entry, so RedoLast finds nothing and A is
        // not added back.
        add.Execute("B");
        CommandHistory.RedoLast(CommandScopes.Guideline);

        Assert.Equal(new[] { "B" }, values);
    }
}
