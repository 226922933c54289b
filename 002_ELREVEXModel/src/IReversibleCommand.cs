/*
 * Extends ICommand with undo and redo, a display name, scope and done state.
 */
using System.Windows.Input;

namespace ELREVEX.Model;
public interface IReversibleCommand : ICommand
{
    string UiName { get; }
    CommandScopes CommandScope { get; set; }
    bool IsDone { get; set; }
    void Undo();
    void Redo();
}
