/*
 * Collects warnings and reading-time errors published on the Prism event aggregator and exposes
 * them to a WPF error monitor view as bindable collections, counters and dependency properties.
 * The constructor reads limits from app settings, wires the view to this model and subscribes the
 * handlers on the UI thread. OnWarning merges repeated messages into one list entry, tallies
 * checksum errors and unread warnings by severity, then hands the warning to a filter that decides
 * whether to show it in the visible view or in a fading popup beside the shell window.
 * OnReadingTimeError merges similar time errors and keeps a running per-minute error rate that
 * ResetErrorRateTally restarts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Extensions;
using ELREVEX.Model;
using Prism.Events;
using Unity;
using Window = System.Windows.Window;

namespace ELREVEX.Views.Error
{
    public class ErrorMonitorPresentationModel : DependencyObject, IErrorMonitorPresentationModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in the constructor and used both to subscribe handlers and to obtain the fading
        /// popup instance.
        /// </summary>
        protected IEventAggregator EventAggregator;
        private ISyncMaster _SyncMaster;
        /// <summary>
        /// Upper count of recent warnings checked by ItsTooManyWarnings; read from the
        /// Error.MaxWarnings setting with a fallback of 4.
        /// </summary>
        protected int MaxWarnings;

        /// <summary>
        /// Supplies the device currently open in the terminal view, whose serial port warnings are
        /// not popped up.
        /// </summary>
        protected IViewSelectionModel viewSelectionModel;

        private IGPS _gps;
        private IMag _mag;
        private ISurvey _survey;

        /// <summary>
        /// Each of these per-kind timestamps starts at DateTime.MinValue so the first serial error
        /// of that kind always passes the five second throttle in IsOkToShowMessage.
        /// </summary>
        protected DateTime FrameErrorReportedAt = DateTime.MinValue;

        protected TimeSpan MaxWarningInterval;
        /// <summary>
        /// Minimum gap between two popups for the same kind of serial port error, whatever device
        /// raised them.
        /// </summary>
        protected TimeSpan SerialPortReportInterval = TimeSpan.FromSeconds(5);

        protected DateTime OverrunErrorReportedAt = DateTime.MinValue;

        protected DateTime RxParityErrorReportedAt = DateTime.MinValue;

        protected DateTime RxOverErrorReportedAt = DateTime.MinValue;
        /// <summary>
        /// Lock handed to WPF for both observable collections so bindings can read them while they
        /// change.
        /// </summary>
        private object _syncLock = new object();
        /// <summary>
        /// Tolerance used by IsReadingTimeErrorSimilar when comparing the reading time and the
        /// report time of two errors.
        /// </summary>
        private TimeSpan TimeErrorMinimumInterval { get; set; } = TimeSpan.FromMinutes(20);

        public ErrorMonitorPresentationModel(IUnityContainer container, IEventAggregator eventAggregator,
            IErrorMonitorView view, IViewSelectionModel viewSelectionModel, ISurvey survey, IMag mag, IGPS gps,
            ISyncMaster syncmaster)
        {
            Survey = survey;
            Mag = mag;
            Gps = gps;
            SyncMaster = syncmaster;
            ReadingTimeErrors = new ObservableCollection<ReadingTimeErrorEventArgs>();
            // Registers the collection and its lock with WPF binding so the view can enumerate it
            // while another thread changes it, as long as that thread holds the same lock.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ReadingTimeErrors, _syncLock);
            Warnings = new ObservableCollection<WarningEventArgs>();
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Warnings, _syncLock);
            // bool.Parse throws FormatException if the setting holds anything other than a true or
            // false string, so a bad value stops construction.
            AutoShow = bool.Parse(Utils.SafeGetAppSetting("Error.AutoShow", "false"));
            // TryParse writes straight into the field; on failure the ternary restores the
            // fallback of 4 because a failed TryParse leaves the field at 0.
            MaxWarnings = int.TryParse(Utils.SafeGetAppSetting("Error.MaxWarnings", "4"), out MaxWarnings)
                ? MaxWarnings
                : 4;
            // Same pattern as MaxWarnings, except the fallback when parsing fails is five seconds.
            MaxWarningInterval = TimeSpan.TryParse(Utils.SafeGetAppSetting("Error.MaxWarningInterval", "5"),
                out MaxWarningInterval)
                ? MaxWarningInterval
                : TimeSpan.FromSeconds(5);
            Container = container;
            this.viewSelectionModel = viewSelectionModel;
            View = view;
            // The view gets its reference back to this model here, so the view must exist before
            // any of the handlers below can call into it.
            View.Model = this;
            EventAggregator = eventAggregator;

            // ThreadOption.UIThread makes Prism marshal each handler to the dispatcher, which the
            // handlers rely on because they update dependency properties and call the view.
            EventAggregator.GetEvent<ReadingTimeErrorEvent>().Subscribe(OnReadingTimeError,
                ThreadOption.UIThread);

            EventAggregator.GetEvent<WarningEvent>().Subscribe(OnWarning, ThreadOption.UIThread);
            EventAggregator.GetEvent<UserReadWarningEvent>().Subscribe(OnUserReadWarning, ThreadOption.UIThread);
        }

        /// <summary>
        /// Adds one to the checksum tally. OnWarning does the same thing for CheckSumError
        /// warnings.
        /// </summary>
        private void OnCheckSumWarning(WarningEventArgs obj)
        {
            CheckSumErrorCount++;
        }

        public ISyncMaster SyncMaster
        {
            get => _SyncMaster;
            set
            {
                if (_SyncMaster != value)
                {
                    _SyncMaster = value;
                    // Raises PropertyChanged through an extension that takes the property as an
                    // expression. It is only raised when a different instance is assigned.
                    this.OnPropertyChanged(PropertyChanged, () => SyncMaster);
                }
            }
        }

        public IGPS Gps
        {
            get => _gps;
            set
            {
                if (_gps != value)
                {
                    _gps = value;
                    this.OnPropertyChanged(PropertyChanged, () => Gps);
                }
            }
        }

        public IMag Mag
        {
            get => _mag;
            set
            {
                if (_mag != value)
                {
                    _mag = value;
                    this.OnPropertyChanged(PropertyChanged, () => Mag);
                }
            }
        }

        public ISurvey Survey
        {
            get => _survey;
            set
            {
                if (_survey != value)
                {
                    _survey = value;
                    this.OnPropertyChanged(PropertyChanged, () => Survey);
                }
            }
        }

        /// <summary>
        /// Counts one warning as read. Only warnings with severity above zero are counted down,
        /// matching OnWarning, which only counts those up. The count never drops below zero.
        /// </summary>
        private void OnUserReadWarning(WarningEventArgs args)
        {
            if (args.MessageType.Severity > 0 && UnreadWarningsCount > 0)
            {
                UnreadWarningsCount--;
            }
        }

        private IUnityContainer Container { get; set; }

        /// <summary>
        /// Clears all unread state at once, and the change to zero also clears ShowWarning through
        /// the UnreadWarningsCount callback. MaxSeverityUnread must return to 0 so the next warning
        /// of any positive severity becomes the new highest.
        /// </summary>
        public void ResetUnreadWarningCount()
        {
            UnreadWarningsCount = 0;
            MaxSeverityUnread = 0;
            UnreadMessageType = MessageTypes.Information;
        }

        public ObservableCollection<ReadingTimeErrorEventArgs> ReadingTimeErrors { get; set; }

        public ObservableCollection<WarningEventArgs> Warnings { get; set; }

        public IErrorMonitorView View { get; set; }


        /// <summary>
        /// Empties the warning list and the checksum tally but leaves the unread counters as they
        /// are.
        /// </summary>
        public void ClearWarnings()
        {
            Warnings.Clear();
            CheckSumErrorCount = 0;
        }

        /// <summary>
        /// Starts a fresh rate window: both error counters go to zero and ErrorRateStartTime moves
        /// to now, so the next OnReadingTimeError divides by time elapsed since this call.
        /// </summary>
        public void ResetErrorRateTally()
        {
            ReadingTimeErrors.Clear();
            ReadingTimeErrorCount = 0;
            ErrorCountSinceReset = 0;
            ErrorRateStartTime = DateTime.UtcNow;
            ErrorRate = 0;
        }

        public DateTime ErrorRateStartTime
        {
            get => (DateTime)GetValue(ErrorRateStartTimeProperty);
            set => SetValue(ErrorRateStartTimeProperty, value);
        }

        /// <summary>
        /// The default DateTime.UtcNow is evaluated once when the static field initializes, so
        /// before the first reset every instance measures its rate from that moment and not from
        /// its own construction.
        /// </summary>
        public static readonly DependencyProperty ErrorRateStartTimeProperty =
            DependencyProperty.Register("ErrorRateStartTime",
                typeof(DateTime),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(DateTime.UtcNow, OnErrorRateStartTimeChanged));

        private static void OnErrorRateStartTimeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ErrorMonitorPresentationModel)d).OnErrorRateStartTimeChanged(e);
        }

        protected virtual void OnErrorRateStartTimeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unsubscribes the reading-time and warning handlers when the object is finalized; the
        /// null-conditional guards against an object whose constructor failed before
        /// EventAggregator was set.
        /// </summary>
        ~ErrorMonitorPresentationModel()
        {
            EventAggregator?.GetEvent<ReadingTimeErrorEvent>().Unsubscribe(OnReadingTimeError);
            EventAggregator?.GetEvent<WarningEvent>().Unsubscribe(OnWarning);
        }


        public void ShowWarnings()
        {
            View.ShowWarnings();
        }

        /// <summary>
        /// Unread warnings are cleared before the view opens because showing the view means the
        /// user now sees them.
        /// </summary>
        public void Show()
        {
            ResetUnreadWarningCount();
            View.Show();
        }

        public void ShowTimeErrors()
        {
            View.ShowTimeErrors();
        }

        /// <summary>
        /// Time errors never enter the warning list and checksum errors are only counted, but every
        /// warning, whatever its type, still goes to the popup filter at the end.
        /// </summary>
        public void OnWarning(WarningEventArgs warning)
        {
            // Recreates the list if it has been set to null through the public setter. A new list
            // made here is not registered for collection synchronization.
            if (Warnings == null)
            {
                Warnings = new ObservableCollection<WarningEventArgs>();
            }

            if (warning.MessageType != MessageTypes.TimeError)
            {
                if (warning.MessageType == MessageTypes.CheckSumError)
                {
                    CheckSumErrorCount++;
                }
                else
                {
                    // Repeats collapse into one entry only when they match the last message. For
                    // example, messages A, A, B, A leave three entries, and the first has a Count
                    // one higher than before.
                    if (Warnings.LastOrDefault()?.Message == warning.Message)
                    {
                        // The incoming args replace the old last entry, so the stored entry
                        // carries the newest time and type along with the running count.
                        warning.Count = Warnings.Last().Count + 1;
                        Warnings[Warnings.Count - 1] = warning;
                    }
                    else
                    {
                        Warnings.Add(warning);
                    }

                    View.UpdateNewWarning();
                    // Severity zero warnings are listed but do not count as unread. Among the
                    // unread ones, the type with the highest severity so far is kept, and a later
                    // warning of equal severity does not replace it.
                    if (warning.MessageType.Severity > 0)
                    {
                        UnreadWarningsCount++;

                        if (MaxSeverityUnread < warning.MessageType.Severity)
                        {
                            MaxSeverityUnread = warning.MessageType.Severity;
                            UnreadMessageType = warning.MessageType;
                        }
                    }
                }
            }

            if (IsOkToShowMessage(warning))
            {
                DisplayMessage(warning);
            }
        }

        /// <summary>
        /// Decides whether a warning may pop up. Warnings marked as only counted never do. Serial
        /// port warnings from the device open in the terminal view are suppressed, and four serial
        /// error kinds are throttled. Any other warning passes.
        /// </summary>
        private bool IsOkToShowMessage(WarningEventArgs args)
        {
            if (args.IsOnlyCounted)
            {
                return false;
            }

            if (args is SerialPortWarningEventArgs serialPortWarning)
            {
                var descriptor = serialPortWarning._deviceDescriptor;

                if (descriptor == viewSelectionModel.SelectedTerminalDevice)
                {
                    return false;
                }

                if (serialPortWarning.SerialError == SerialError.RXOver)
                {
                    // Each throttled error kind has its own timestamp shared across devices. For
                    // example, with a 5 s interval, RXOver at 0 s is shown, at 3 s is suppressed
                    // and does not move the timestamp, and at 6 s is shown again. Serial error
                    // kinds other than these four pass unthrottled.
                    if (DateTime.Now - RxOverErrorReportedAt < SerialPortReportInterval)
                    {
                        return false;
                    }

                    RxOverErrorReportedAt = DateTime.Now;
                }
                else if (serialPortWarning.SerialError == SerialError.Frame)
                {
                    if (DateTime.Now - FrameErrorReportedAt < SerialPortReportInterval)
                    {
                        return false;
                    }

                    FrameErrorReportedAt = DateTime.Now;
                }
                else if (serialPortWarning.SerialError == SerialError.Overrun)
                {
                    if (DateTime.Now - OverrunErrorReportedAt < SerialPortReportInterval)
                    {
                        return false;
                    }

                    OverrunErrorReportedAt = DateTime.Now;
                }
                else if (serialPortWarning.SerialError == SerialError.RXParity)
                {
                    if (DateTime.Now - RxParityErrorReportedAt < SerialPortReportInterval)
                    {
                        return false;
                    }

                    RxParityErrorReportedAt = DateTime.Now;
                }
            }

            return true;
        }

        /// <summary>
        /// True when there are at least MaxWarnings entries and the entry MaxWarnings back from the
        /// end is older than MaxWarningInterval. For example, with 4 and 6 entries it inspects
        /// Warnings[2]. The age is measured against UtcNow.
        /// </summary>
        private bool ItsTooManyWarnings(WarningEventArgs args)
        {
            return Warnings.Count >= MaxWarnings &&
                   DateTime.UtcNow - Warnings[Warnings.Count - MaxWarnings].Time > MaxWarningInterval;
        }

        /// <summary>
        /// When the monitor view is visible the message goes into it and the unread state is
        /// cleared, because the user is looking at it. Otherwise a fading popup is used instead.
        /// </summary>
        private void DisplayMessage(WarningEventArgs args)
        {
            // The cast assumes the view is a UserControl; any other implementation makes the
            // as-cast null and IsVisible throws.
            if ((View as System.Windows.Controls.UserControl).IsVisible)
            {
                View.Message = args.Message;
                View.MessageType = args.MessageType;
                ResetUnreadWarningCount();
                View.Show();
            }
            else
            {
                ShowFadingMessage(args);
            }
        }

        /// <summary>
        /// Anchors the popup to the top-right of a host window. Windows whose type name contains
        /// Shell or GPSWindowView are preferred, then the single active window, then the
        /// application's main window.
        /// </summary>
        private void ShowFadingMessage(WarningEventArgs args)
        {
            // find parent window of view
            Window parent = System.Windows.Application.Current.Windows.OfType<Window>()
                .Where(w => w.GetType().ToString().Contains("Shell") ||
                            w.GetType().ToString().Contains("GPSWindowView")).FirstOrDefault();

            if (parent == null)
            {
                // SingleOrDefault throws if more than one window reports IsActive, and parent
                // stays null if there is no main window either.
                parent = System.Windows.Application.Current.Windows.OfType<Window>()
                    .SingleOrDefault(x => x.IsActive) ?? System.Windows.Application.Current.MainWindow;
            }

            // create new window
            FadingMessageBox fadingMessageBox =
                FadingMessageBox.GetInstance(EventAggregator);
            fadingMessageBox.Name = "FadingMessageWindow";
            fadingMessageBox.Message = args.Message;
            fadingMessageBox.MessageType = args.MessageType;
            fadingMessageBox.WindowStartupLocation = WindowStartupLocation.Manual;
            // Placed 20 pixels below the host's top edge. If the host found is itself the popup
            // window, it keeps the same top so it does not drift down on each call.
            fadingMessageBox.Top =
                parent.Name == "FadingMessageWindow" ? parent.Top : parent.Top + 20;
            fadingMessageBox.ShowActivated = false;
            // If Show throws, the popup is left where it is without being positioned or restarted.
            try
            {
                fadingMessageBox.Show();
            }
            catch (Exception e)
            {
                return;
            }

            // Left is set after Show because ActualWidth is only known once the window has been
            // laid out. The popup's right edge then lines up with the host's right edge.
            fadingMessageBox.Left = parent.Left + parent.ActualWidth - fadingMessageBox.ActualWidth;

            // Restores full opacity and restarts the fade, so a popup already fading out shows the
            // new message at full strength.
            fadingMessageBox.Opacity = 1;
            fadingMessageBox.ResetFader();
        }

        /// <summary>
        /// Two errors count as the same when device type and error type match and both their
        /// reading times and their report times pass VirtuallyEquals with the 20 minute tolerance.
        /// A null on either side never matches.
        /// </summary>
        public bool IsReadingTimeErrorSimilar(ReadingTimeErrorEventArgs a, ReadingTimeErrorEventArgs b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return
                a.DeviceType == b.DeviceType &&
                a.ErrorType == b.ErrorType &&
                a.ReadingTime.VirtuallyEquals(b.ReadingTime, TimeErrorMinimumInterval) &&
                a.Time.VirtuallyEquals(b.Time, TimeErrorMinimumInterval);
        }


        public void OnReadingTimeError(ReadingTimeErrorEventArgs args)
        {
            // Only the last entry is compared, so a different error in between starts a new entry
            // even if an older one would have matched.
            if (ReadingTimeErrors.Count == 0 || !IsReadingTimeErrorSimilar(args, ReadingTimeErrors.LastOrDefault()))
            {
                ReadingTimeErrors.Add(args);
            }
            else
            {
                // The new args replace the last entry and carry its count plus one, as OnWarning
                // does for repeated messages.
                args.Count = ReadingTimeErrors.Last().Count + 1;
                ReadingTimeErrors[ReadingTimeErrors.Count - 1] = args;
            }

            View.UpdateNewTimeError();
            ReadingTimeErrorCount++;
            ErrorCountSinceReset++;
            TimeLastErrorReceived = DateTime.UtcNow;
            // Minutes since ErrorRateStartTime, which ResetErrorRateTally sets or, before any
            // reset, the static default.
            var elapased = (DateTime.UtcNow - ErrorRateStartTime).TotalMinutes;
            // During the first minute the rate is the raw count, which avoids dividing by a
            // fraction near zero. After that it is errors per minute. For example, 30 errors after
            // 10 minutes gives 3.0, and 5 errors after 30 seconds gives 5.
            ErrorRate = elapased < 1 ? ReadingTimeErrorCount : ReadingTimeErrorCount / elapased;
        }


        public int UnreadWarningsCount
        {
            get => (int)GetValue(UnreadWarningsCountProperty);
            set => SetValue(UnreadWarningsCountProperty, value);
        }

        public static readonly DependencyProperty UnreadWarningsCountProperty =
            DependencyProperty.Register("UnreadWarningsCount",
                typeof(int),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0, OnUnreadWarningsCountChanged));

        private static void OnUnreadWarningsCountChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ErrorMonitorPresentationModel target = (ErrorMonitorPresentationModel)d;
            int oldUnreadWarningsCount = (int)e.OldValue;
            int newUnreadWarningsCount = target.UnreadWarningsCount;
            target.OnUnreadWarningsCountChanged(oldUnreadWarningsCount, newUnreadWarningsCount);
        }

        /// <summary>
        /// Keeps ShowWarning in step with the unread count. WPF calls this only when the value
        /// really changes, so setting 0 while it is already 0 does nothing.
        /// </summary>
        protected virtual void OnUnreadWarningsCountChanged(int oldUnreadWarningsCount,
            int newUnreadWarningsCount)
        {
            ShowWarning = newUnreadWarningsCount > 0;
        }

        public bool ShowWarning
        {
            get => (bool)GetValue(ShowWarningProperty);
            set => SetValue(ShowWarningProperty, value);
        }

        public static readonly DependencyProperty ShowWarningProperty =
            DependencyProperty.Register("ShowWarning",
                typeof(bool),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(false, OnShowWarningChanged));

        private static void OnShowWarningChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ErrorMonitorPresentationModel target = (ErrorMonitorPresentationModel)d;
            bool oldShowWarning = (bool)e.OldValue;
            bool newShowWarning = target.ShowWarning;
            target.OnShowWarningChanged(oldShowWarning, newShowWarning);
        }

        protected virtual void OnShowWarningChanged(bool oldShowWarning, bool newShowWarning)
        {
        }

        /// <summary>
        /// Highest severity among unread warnings. OnWarning raises it and ResetUnreadWarningCount
        /// sets it back to 0.
        /// </summary>
        public int MaxSeverityUnread
        {
            get => (int)GetValue(MaxSeverityUnreadProperty);
            set => SetValue(MaxSeverityUnreadProperty, value);
        }

        public static readonly DependencyProperty MaxSeverityUnreadProperty =
            DependencyProperty.Register("MaxSeverityUnread",
                typeof(int),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0, OnMaxUnreadSeverityChanged));

        private static void OnMaxUnreadSeverityChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ErrorMonitorPresentationModel target = (ErrorMonitorPresentationModel)d;
            int oldMaxUnreadSeverity = (int)e.OldValue;
            int newMaxUnreadSeverity = target.MaxSeverityUnread;
            target.OnMaxUnreadSeverityChanged(oldMaxUnreadSeverity, newMaxUnreadSeverity);
        }

        protected virtual void OnMaxUnreadSeverityChanged(int oldMaxUnreadSeverity, int newMaxUnreadSeverity)
        {
        }


        /// <summary>
        /// Message type that gave MaxSeverityUnread its current value, or Information after a
        /// reset.
        /// </summary>
        public MessageTypes UnreadMessageType
        {
            get => (MessageTypes)GetValue(UnreadMessageTypeProperty);
            set => SetValue(UnreadMessageTypeProperty, value);
        }

        public static readonly DependencyProperty UnreadMessageTypeProperty =
            DependencyProperty.Register("UnreadMessageType",
                typeof(MessageTypes),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(MessageTypes.Information, OnUnreadMessageTypeChanged));

        private static void OnUnreadMessageTypeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ErrorMonitorPresentationModel target = (ErrorMonitorPresentationModel)d;
            MessageTypes oldUnreadMessageType = (MessageTypes)e.OldValue;
            MessageTypes newUnreadMessageType = target.UnreadMessageType;
            target.OnUnreadMessageTypeChanged(oldUnreadMessageType, newUnreadMessageType);
        }

        protected virtual void OnUnreadMessageTypeChanged(MessageTypes oldUnreadMessageType,
            MessageTypes newUnreadMessageType)
        {
        }

        /// <summary>
        /// Incremented alongside ReadingTimeErrorCount and cleared by the same reset, so both hold
        /// the same number unless set from outside.
        /// </summary>
        public int ErrorCountSinceReset
        {
            get => (int)GetValue(ErrorCountSinceResetProperty);
            set => SetValue(ErrorCountSinceResetProperty, value);
        }

        public static readonly DependencyProperty ErrorCountSinceResetProperty =
            DependencyProperty.Register("ErrorCountSinceReset",
                typeof(int),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0, OnErrorCountSinceResetChanged));

        private static void OnErrorCountSinceResetChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ErrorMonitorPresentationModel)d).OnErrorCountSinceResetChanged(e);
        }

        protected virtual void OnErrorCountSinceResetChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public double ErrorRate
        {
            get => (double)GetValue(ErrorRateProperty);
            set => SetValue(ErrorRateProperty, value);
        }

        public static readonly DependencyProperty ErrorRateProperty =
            DependencyProperty.Register("ErrorRate",
                typeof(double),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0D, OnErrorRateChanged));

        private static void OnErrorRateChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ErrorMonitorPresentationModel)d).OnErrorRateChanged(e);
        }

        protected virtual void OnErrorRateChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// UTC time of the most recent reading-time error. It stays at DateTime.MinValue until the
        /// first one arrives.
        /// </summary>
        public DateTime TimeLastErrorReceived
        {
            get => (DateTime)GetValue(TimeLastErrorReceivedProperty);
            set => SetValue(TimeLastErrorReceivedProperty, value);
        }

        public static readonly DependencyProperty TimeLastErrorReceivedProperty =
            DependencyProperty.Register("TimeLastErrorReceived",
                typeof(DateTime),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(DateTime.MinValue, OnTimeLastErrorReceivedChanged));

        private static void OnTimeLastErrorReceivedChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ErrorMonitorPresentationModel)d).OnTimeLastErrorReceivedChanged(e);
        }

        protected virtual void OnTimeLastErrorReceivedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public int ReadingTimeErrorCount
        {
            get => (int)GetValue(ReadingTimeErrorCountProperty);
            set => SetValue(ReadingTimeErrorCountProperty, value);
        }

        public static readonly DependencyProperty ReadingTimeErrorCountProperty =
            DependencyProperty.Register("ReadingTimeErrorCount",
                typeof(int),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0, OnReadingTimeErrorCountChanged));

        private static void OnReadingTimeErrorCountChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ErrorMonitorPresentationModel)d).OnReadingTimeErrorCountChanged(e);
        }

        protected virtual void OnReadingTimeErrorCountChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Raised by OnWarning and OnCheckSumWarning and cleared by ClearWarnings. Checksum
        /// warnings never enter the Warnings list.
        /// </summary>
        public int CheckSumErrorCount
        {
            get => (int)GetValue(CheckSumErrorCountProperty);
            set => SetValue(CheckSumErrorCountProperty, value);
        }

        public static readonly DependencyProperty CheckSumErrorCountProperty =
            DependencyProperty.Register("CheckSumErrorCount",
                typeof(int),
                typeof(ErrorMonitorPresentationModel),
                new FrameworkPropertyMetadata(0, OnCheckSumErrorCountChanged));

        private static void OnCheckSumErrorCountChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ErrorMonitorPresentationModel target = (ErrorMonitorPresentationModel)d;
            int oldCheckSumErrorCount = (int)e.OldValue;
            int newCheckSumErrorCount = target.CheckSumErrorCount;
            target.OnCheckSumErrorCountChanged(oldCheckSumErrorCount, newCheckSumErrorCount);
        }

        protected virtual void OnCheckSumErrorCountChanged(int oldCheckSumErrorCount, int newCheckSumErrorCount)
        {
        }


        /// <summary>
        /// Loaded from the Error.AutoShow setting in the constructor.
        /// </summary>
        public bool AutoShow { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
