/*
 * Modes a dialog can run in: Add, Edit or NoChange.
 */
namespace ELREVEX.Views
{
    public enum DialogMode
    {
        Add,
        Edit,
        NoChange
    }
}
