/*
 * View for the error monitor with a message and its type. Update methods refresh the display for a
 * new time error or warning, and show methods open each list.
 */
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Views.Error
{
    public interface IErrorMonitorView
    {
        IErrorMonitorPresentationModel Model { get; set; }
        string Message { get; set; }
        MessageTypes MessageType { get; set; }

        void UpdateNewTimeError();
        void UpdateNewWarning();
        void Show();
        void ShowWarnings();
        void ShowTimeErrors();
    }
}
