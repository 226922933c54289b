/*
 * Minimal view contract for sending diagnostics; callers can only show it.
 */
namespace ELREVEX.Views.Dialogs.SendDiagnostics
{
    public interface ISendDiagnosticsView
    {
        void Show();
    }
}
