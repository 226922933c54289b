/*
 * Routes user-facing questions, warnings, time errors and message boxes through static entry
 * points. Warnings and time errors are published on the Prism event aggregator that Initialize
 * stores, so Initialize must run before Tell or ReportTimeError. Warnings are also written to the
 * log under the alert category. Questions pass shush and throttle checks before reaching the modal
 * dialog. The GPS question's throttle delay follows the user setting through a PropertyChanged
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Properties;
using Prism.Events;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Handles all user-facing errors, messages and warnings
    /// </summary>
    public class User
    {
        private static UserSettings _settings = UserSettings.Default;

        public static IEventAggregator EventAggregator;

        /// <summary>
        /// Returns the question's default answer without showing anything when the question is
        /// shushed or throttled. Otherwise it returns the dialog's result and stamps LastTimeShown
        /// in UTC after the dialog closes.
        /// </summary>
        public static bool? Ask(Question q)
        {
            if (q.IsShushed) return q.DefaultAnswer;
            // The comparison with true means a null result counts as not throttled.
            if (q.IsThrottled() == true) return q.DefaultAnswer;

            // Would have shown, at this point.
            var ret = ModalMessageBox.Ask(q);
            q.LastTimeShown = DateTime.UtcNow;

            return ret;
        }


		/// <summary>
		/// Helper function for treating user-facing messages, directs message to various locations, brings up message boxes,
		/// sends messages to a daily log file, etc.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="isOnlyCounted"></param>
		public static void Tell(string msg, bool isOnlyCounted = false)
        {
            // This overload always reports the message as a warning.
            User.Tell(msg, MessageTypes.Warning, isOnlyCounted);
        }
        /// <summary>
        /// Shows a modal message box that refers to a help topic.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        /// <param name="helpId"></param>
        public static void ShowHelpfulMessage(string msg, string title, string helpId)
        {
            ModalMessageBox.Show(msg, title, helpId);
        }

        public static void Tell(string msg, MessageTypes messageType, bool isOnlyCounted = false)
        {
            EventAggregator.GetEvent<WarningEvent>().Publish(new WarningEventArgs(msg, messageType, isOnlyCounted));
            Logger.WriteLine($"{DateTime.UtcNow}|| {messageType.Name}: {msg}", LogCategory.Alert);
        }

        public static void ReportTimeError(DateTime time, TimeErrorFlag errorFlag, TimeSpan elapsedT, DeviceType dev,
            string errorMsg = null)
        {
            EventAggregator.GetEvent<ReadingTimeErrorEvent>().Publish(new ReadingTimeErrorEventArgs(time, dev, errorFlag, elapsedT, errorMsg));
        }

        public static void ShowMessageBox(string text, string caption)
        {
            // Invoke runs the lambda on the UI thread and blocks the caller until the box closes.
            // The loop uses the first active window as owner. If none is active, the last window
            // enumerated is used. The main window is used only when there are no windows.
            Application.Current.Dispatcher.Invoke((Action) (() =>
            {
                Window W = Application.Current.MainWindow;
                foreach (Window w in Application.Current.Windows)
                {
                    W = w;
                    if (w.IsActive) break;
                }
                System.Windows.MessageBox.Show(W, text, caption);
            }));
        }

        /// <summary>
        /// Uses the same owner choice. The result is assigned inside the synchronous Invoke, so it
        /// is set before it is returned.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            MessageBoxResult result = MessageBoxResult.None;

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Window W1 = Application.Current.MainWindow;
                foreach (Window w in Application.Current.Windows)
                {
                    W1 = w;
                    if (w.IsActive) break;
                }
                result = System.Windows.MessageBox.Show(W1, text, caption, button);
            }));
            return result;
        }

        /// <summary>
        /// Copies the current delay immediately, so the GPS question is correct before any setting
        /// changes. Each call adds another PropertyChanged handler.
        /// </summary>
        public static void Initialize(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;

            _settings.PropertyChanged += _settings_PropertyChanged;

            Question.LogWithoutGps.ThrottleDelay = _settings.SampleWithoutGpsWarningDelay;
        }

        private static void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the GPS warning delay is mirrored; other setting changes are ignored.
            if (e.PropertyName == nameof(UserSettings.SampleWithoutGpsWarningDelay))
            {
                Question.LogWithoutGps.ThrottleDelay = _settings.SampleWithoutGpsWarningDelay;
            }
        }
    }
}
