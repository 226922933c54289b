/*
 * Model for the error monitor. It keeps reading-time errors and warnings in observable lists,
 * along with an error count, the time of the last error and the highest unread severity. Its
 * methods reset the tally and the unread count, clear warnings, and show either list.
 */
using ELREVEX.Infrastructure.Events.Errors;
using System;
using System.Collections.ObjectModel;

namespace ELREVEX.Views.Error
{
    public interface IErrorMonitorPresentationModel
    {
        IErrorMonitorView View { get; set; }
        int ReadingTimeErrorCount { get; set; }
        DateTime TimeLastErrorReceived { get; set; }
        ObservableCollection<ReadingTimeErrorEventArgs> ReadingTimeErrors { get; set; }
        ObservableCollection<WarningEventArgs> Warnings { get; set; }

        int MaxSeverityUnread { get; set; }

        void ResetErrorRateTally();
        void ClearWarnings();
        void ResetUnreadWarningCount();
        void ShowTimeErrors();
        void ShowWarnings();
        void Show();
    }
}
