/*
 * Drives an interactive terminal view for one serial device chosen from those registered in the
 * Unity container. It listens on the event aggregator for sent data, received data and port
 * messages, and writes the entries for the selected device to the view. When the terminal is
 * two-way it sends keystrokes back through ProxyCommands.SendText. The selected LoggedDevice
 * filters most handlers. SetLoggedDeviceOptions rebuilds the option list and picks a selection on
 * device type changes, survey reloads and connection changes. OnLoggedDeviceChanged then copies
 * the chosen descriptor, title and log file name into the model, and a device warning is shown
 * until later traffic clears it after seven seconds.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.DeviceConnection;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Events.MagStructureEvents;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using Prism.Events;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Unity;
using SPI = ELREVEX.Infrastructure.Properties;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    public class SerialPortMonitorPresentationModel : SerialPortMonitorBase, ISerialPortMonitorPresentationModel
    {
        #region Constants & Data Members
        /// <summary>
        /// Static, so the multiport flag set by OnStructureChanged in any instance is shared by
        /// every instance and read by SetLoggedDeviceOptions when trimming Mag descriptors.
        /// </summary>
        private static bool _isMultiportMag = false;
        #endregion Constants & Data Members

        #region Member Data Definitions
        /// <summary>
        /// Used only to resolve every registered IDeviceDescriptor when the device option list is
        /// rebuilt.
        /// </summary>
        private readonly IUnityContainer _container;
        #endregion Member Data Definitions

        #region Constructors
        public SerialPortMonitorPresentationModel(IUnityContainer container, IEventAggregator eventAggregator,
                                                  ISerialPortMonitorView view)
            : base(eventAggregator)
        {
            _container      = container;
            View            = view;
            View.Model      = this;
            // A write-protected default makes the terminal read-only, and SendKeyStroke then drops
            // all input.
            IsTwoWay        = !SPI.UserSettings.Default.TerminalDefaultIsWriteProtected;
            SubscribeToEvents();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set from the selected option in OnLoggedDeviceChanged; SendToDevice and LogFileChanged
        /// read it, so a device must have been selected before either runs.
        /// </summary>
        protected IDeviceDescriptor DeviceDescriptor { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Send text to port.
        /// </summary>
        public void SendKeyStroke(string s)
        {
            if (IsTwoWay)
                SendToDevice(s);
        }

        private void SendToDevice(string s)
        {
            ProxyCommands
                .SendText
                .Execute(new SendTextArgs(DeviceDescriptor, s));

        }

        /// <summary>
        /// Publishes the text as a log message for the selected proxy instead of writing to the
        /// view directly; this model's own LogMsgSent subscription then appends it to the view.
        /// </summary>
        public void SendToLog(string s)
        {
            if (IsRaw)
                return;
            var args = new SerialPortDataEventArgs()
            {
                ProxyId     = LoggedDevice.ProxyId,
                DeviceType  = DeviceType,
                EventTime   = DateTime.UtcNow,
                StringData  = s
            };
            EventAggregator
                .GetEvent<SerialPortLogMsgSentEvent>()
                .Publish(args);
        }

        public void SetLogFilename(string logFileName)
        {
            // The bound property shows only the file name, while the logger is given the full
            // path.
            LogFileName = Path.GetFileName(logFileName);
            Logger.ChangeDailyLogFilePath(LoggedDevice.DeviceDescriptor, logFileName);
        }

        public string GetNextTestLogFilename()
        {
            try
            {
                // Finds the highest number in parentheses among today's test logs for the selected
                // device and returns the next one. Example: files numbered (01) and (03) give
                // testChars 3, then 4, returned as (04); with no matching files the result is
                // (01).
                var testChars = 0;
                // The display name is escaped for matching but inserted unescaped into the
                // returned name; the date is UTC. The pattern is not anchored, so it matches
                // inside the full paths that GetFiles returns.
                var regEx = new Regex($@"Test{Regex.Escape(LoggedDevice.DisplayName)}{DateTime.UtcNow:yyyy-MM-dd}\((\d*)\)\.log");
                var paths = Directory.GetFiles(AppPath.GetLogFolder());
                foreach (var path in paths)
                {
                    var match = regEx.Match(path);
                    if (match.Success)
                    {
                        // \d* can match an empty group, as in a name ending "().log", and
                        // int.Parse then throws into the catch below.
                        var fileNumber = int.Parse(match.Groups[1].Value);
                        testChars = System.Math.Max(testChars, fileNumber);
                    }
                }
                testChars++;
                return $"Test{LoggedDevice.DisplayName}{DateTime.UtcNow:yyyy-MM-dd}({testChars:00}).log";
            }
            catch (System.Exception)
            {
                // Any failure, such as a missing log folder or an unparsable number, yields the
                // base name with no number and no .log extension.
                return $"Test{LoggedDevice.DisplayName}{DateTime.UtcNow:yyyy-MM-dd}";
            }

        }

        #region DependencyProperties
        public string LogFileName
        {
            get { return (string)GetValue(LogFileNameProperty); }
            set { SetValue(LogFileNameProperty, value); }
        }

        /// <summary>
        /// Defaults to "Log" until a device is selected or a log file change arrives.
        /// </summary>
        public static readonly DependencyProperty LogFileNameProperty =
            DependencyProperty.Register("LogFileName", typeof(string), typeof(SerialPortMonitorPresentationModel), 
                new FrameworkPropertyMetadata("Log", OnLogFileNameChanged));

        /// <summary>
        /// Routes the static WPF change callback to the instance hook, which is empty here and can
        /// be overridden.
        /// </summary>
        private static void OnLogFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialPortMonitorPresentationModel)d).OnLogFileNameChanged(e);
        }

        protected virtual void OnLogFileNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion DependencyProperties
        #region IMMWindow implementation
        public ISerialPortMonitorView View { get; set; }
        public Window WindowView { get; private set; }
        public void ShowInWindow()
        {
            // Each call wraps View in a new window and replaces WindowView; SetTitle does nothing
            // until this has run.
            var view = new SerialPortMonitorWindow { Content = View };
            this.WindowView = view;
            this.WindowView.Show();
        }

        public string Title { get; set; }
        #endregion IMMWindow implementation

        #region IWarning
        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        public static readonly DependencyProperty WarningMessageProperty =
            DependencyProperty.Register("WarningMessage", typeof(string), typeof(SerialPortMonitorPresentationModel), 
                new FrameworkPropertyMetadata(""));
        #endregion IWarning
        #endregion Properties

        #region Protected methods
        protected void SubscribeToEvents()
        {
            EventAggregator
                .GetEvent<SerialPortSentDataEvent>()
                .Subscribe(LogSentData, ThreadOption.UIThread, false);
            EventAggregator
                .GetEvent<SerialPortReceivedDataEvent>()
                .Subscribe(LogRecdData, ThreadOption.UIThread, false);
            EventAggregator
                .GetEvent<SerialPortMsgEvent>()
                .Subscribe(LogPortMsg, ThreadOption.UIThread, false);
            // Log message and log file subscriptions are also held weakly (last argument false),
            // like the ones above.
            EventAggregator
                .GetEvent<SerialPortLogMsgSentEvent>()
                .Subscribe(LogMsgSent, ThreadOption.UIThread, false);
            EventAggregator
                .GetEvent<SerialPortLogFileChangedEvent>()
                .Subscribe(LogFileChanged, ThreadOption.UIThread, false);
            // Only warnings of type SerialPortError reach OnPortWarningReceived, which then
            // filters by device.
            EventAggregator
                .GetEvent<WarningEvent>()
                .Subscribe(OnPortWarningReceived, ThreadOption.UIThread, false,
                    args => args.MessageType == MessageTypes.SerialPortError);
            // Uses Prism's default options, so this handler and the connection handler run on the
            // publishing thread, not the UI thread.
            EventAggregator
                .GetEvent<ReloadSurveyEvent>()
                .Subscribe(OnSurveyReloaded);
            EventAggregator
                .GetEvent<MagStructureChangedEvent>()
                .Subscribe(OnStructureChanged, ThreadOption.UIThread);
            EventAggregator
                .GetEvent<DeviceConnectionChangedEvent>()
                .Subscribe(OnDeviceConnectionChanged);
        }

        private void OnStructureChanged(MagStructureChangedEventArgs args)
        {
            try
            {
                // If the structure is null this throws; the exception goes to the console and the
                // previous flag is kept.
                _isMultiportMag = args.CurrentMagStructure.IsMultiport;
            }
            catch (System.Exception e)
            {

                System.Console.WriteLine(e);
            }
        }

        private void OnSurveyReloaded(ReloadSurveyEventArgs args)
        {
            // Rebuilds the device options only for the after-load notification.
            if (args.IsAfterLoad)
                SetLoggedDeviceOptions(DeviceType);
        }

        private void LogFileChanged(SerialPortDataEventArgs args)
        {
            // Accepts only a change for this model's device type and selected proxy; StringData
            // carries the new log file path, of which only the file name is shown.
            if (args.DeviceType != DeviceType)
                return;
            if (args.ProxyId != DeviceDescriptor.ProxyId)
                return;
            LogFileName = Path.GetFileName(args.StringData);
        }

        private void LogMsgSent(SerialPortDataEventArgs args)
        {
            if (args.ProxyId != LoggedDevice.ProxyId)
                return;
            // Raw mode shows device data only, so local log messages are suppressed; the CRLF is
            // added here because SendToLog does not add one.
            if (IsRaw)
                return;
            string s = args.StringData;
            View.LogSentData("", s+CRLF);
        }
        #endregion Protected methods

        #region IDisposable implementation
        /// <summary>
        /// Unsubscribing happens only when the finalizer runs; the subscriptions are held weakly,
        /// so a dropped model can be collected.
        /// </summary>
        ~SerialPortMonitorPresentationModel() // finalizer
        {
            UnsubscribeFromEvents();
        }

        protected void UnsubscribeFromEvents()
        {
            EventAggregator
                .GetEvent<SerialPortSentDataEvent>()
                .Unsubscribe(LogSentData);
            EventAggregator
                .GetEvent<SerialPortReceivedDataEvent>()
                .Unsubscribe(LogRecdData);
            EventAggregator
                .GetEvent<SerialPortMsgEvent>()
                .Unsubscribe(LogPortMsg);
            EventAggregator
                .GetEvent<SerialPortLogMsgSentEvent>()
                .Unsubscribe(LogMsgSent);
            EventAggregator
                .GetEvent<SerialPortLogFileChangedEvent>()
                .Unsubscribe(LogFileChanged);
            EventAggregator
                .GetEvent<WarningEvent>()
                .Unsubscribe(OnPortWarningReceived);
            EventAggregator
                .GetEvent<ReloadSurveyEvent>()
                .Unsubscribe(OnSurveyReloaded);
            EventAggregator
                .GetEvent<DeviceConnectionChangedEvent>()
                .Unsubscribe(OnDeviceConnectionChanged);
        }

        private void OnDeviceConnectionChanged(DeviceConnectionChangedEventArgs args)
        {
            if (DeviceType != args.DeviceDescriptor.DeviceType)
                return;
            SetLoggedDeviceOptions(args.DeviceDescriptor.DeviceType);
        }
        #endregion IDisposable implementation

        #region IWarning implementation
        /// <summary>
        /// Starts at MinValue, so the first MaybeClearWarningMessage call always clears.
        /// </summary>
        protected System.DateTime TimeOfLastWarning = DateTime.MinValue;

        public void OnPortWarningReceived(WarningEventArgs wArgs)
        {
            // Shown only when the warning carries the same descriptor as the selected device; the
            // local time is prefixed and recorded for MaybeClearWarningMessage.
            if (((wArgs as SerialPortWarningEventArgs)?._deviceDescriptor == LoggedDevice.DeviceDescriptor))
            {
                TimeOfLastWarning = DateTime.Now;
                WarningMessage = DateTime.Now.ToString("HH:mm:ss ") + wArgs.Message;
            }
        }
        #endregion IWarning implementation

        #region Logging methods
        private const string CRLF     = "\r\n";
        private const char LF         = '\n';
        private const char CR         = '\r';

        /// <summary>
        /// Appends the received text, line by line, to the log view.
        /// If NOT logging raw data, logs a timestamp on each new line.
        /// </summary>
        protected override void LogRecdData(SerialPortDataEventArgs args)
        {
            if (!IsLoggingReceivedData)
                return;
            if (args.ProxyId != LoggedDevice.ProxyId)
                return;
            // A leading LF is dropped and the chunk is split on CR, with each piece then losing
            // its own leading LF, so CR and CRLF both end lines while a lone LF inside a piece is
            // kept. Example: "\nA\r\nB" gives "A" and "\nB", written as "A\r\n" and "B". The last
            // piece gets no terminator; a chunk ending in CR leaves an empty last piece that is
            // still passed with its timestamp.
            var lines = args.StringData.TrimStart(LF).Split(CR);
            for (var i = 0; i < lines.Count(); i++)
            {
                var traceText = lines[i].TrimStart(LF);
                var lineTerminator = i == lines.Length - 1 ? "" : CRLF;
                traceText += lineTerminator;
                var timestamp = IsRaw ? "" : $"{args.EventTime:HH:mm:ss.fff} {args.DeviceType}{FromPrefix} ";
                View.LogRecdData(timestamp, traceText);
            }
            // Any received traffic for the selected device may clear a warning older than seven
            // seconds.
            MaybeClearWarningMessage();
        }

        /// <summary>
        /// Logs messages from the port, with a timestamp.
        /// </summary>
        protected void LogPortMsg(SerialPortDataEventArgs args)
        {
            // Port messages are gated on the sent-data switch, not the received one, and are never
            // shown in raw mode.
            if (!IsLoggingSentData)
                return;
            if (args.ProxyId != LoggedDevice.ProxyId)
                return;
            if (IsRaw)
                return;
            var s = args.StringData;
            var timestamp = $"{args.EventTime:HH:mm:ss.fff} {FromPortPrefix} ";
            View.LogRecdData(timestamp, s + CRLF);
            MaybeClearWarningMessage();
        }

        protected override void LogSentData(SerialPortDataEventArgs args)
        {
            if (!IsLoggingSentData)
                return;
            if (args.ProxyId != LoggedDevice.ProxyId)
                return;
            string s = args.StringData;
            // Unlike LogMsgSent, no CRLF is appended; the text is passed to the view as sent.
            string timestamp = IsRaw ? "" : $"{args.EventTime:HH:mm:ss.fff} {args.DeviceType}{ToPrefix} ";
            View.LogSentData(timestamp, s);
            MaybeClearWarningMessage();
        }

        private void MaybeClearWarningMessage()
        {
            // Local time is used on both sides, matching OnPortWarningReceived. Example: a warning
            // at 10:00:00 survives traffic at 10:00:05 and is cleared by traffic at 10:00:08.
            if (DateTime.Now - TimeOfLastWarning > 
                System.TimeSpan.FromSeconds(7))
                WarningMessage = "";
 
        }
        #endregion

        #region BombBung
        protected override void OnDeviceTypeChanged(DeviceType oldDeviceType, DeviceType newDeviceType)
        {
            // Each device type change rebuilds the selectable devices for the new type.
            SetLoggedDeviceOptions(newDeviceType);
        }

        protected override void OnLoggedDeviceChanged(LoggedDeviceOptionVM oldLoggedDevice, 
            LoggedDeviceOptionVM newLoggedDevice)
        {
            // A null selection keeps the previous descriptor, title and file name.
            if (newLoggedDevice == null)
                return;
            // DeviceDescriptor must follow the selection because SendToDevice and LogFileChanged
            // use it.
            DeviceDescriptor = newLoggedDevice.DeviceDescriptor;
            SetTitle();
            LogFileName = Path.GetFileName(Logger.GetLogFilePath(LoggedDevice.DeviceDescriptor));
        }

        protected void SetLoggedDeviceOptions(DeviceType deviceType)
        {
            // Every registered descriptor of the requested type becomes a candidate, in the order
            // ResolveAll returns them.
            var deviceDescriptors    = _container
                .ResolveAll<IDeviceDescriptor>()
                .Where(di => di.DeviceType == deviceType)
                .ToList();
            // A single-port structure offers only the first Mag descriptor, even when several are
            // registered.
            if (deviceType == DeviceType.Mag && 
                !_isMultiportMag && 
                deviceDescriptors.Count() > 1)
            {
                deviceDescriptors = new List<IDeviceDescriptor>() { deviceDescriptors.First() };
            }
             // Captured before the list is cleared so a multi-device rebuild can keep the same
             // proxy selected; Guid.Empty means nothing was selected.
             var existingSelectedDevice = LoggedDevice?.DeviceDescriptor?.ProxyId ?? System.Guid.Empty;

            LoggedDeviceOptions.Clear();

            if (deviceDescriptors.Any())
                foreach (var deviceDescriptor in deviceDescriptors)
                    AddLoggedDeviceOption(deviceDescriptor);
            // A single option is always selected. With several, the prior proxy is kept if it is
            // still present, the first option is used when nothing was selected, and a null option
            // is used when the prior proxy is gone; with none, LoggedDevice is left as it was.
            // Example: proxies A and B with A selected keeps A, while B alone selects B.
            if (LoggedDeviceOptions.Count == 1)
            {
                LoggedDevice = LoggedDeviceOptions[0];
                return;
            }

            if (LoggedDeviceOptions.Count > 1)
            {
                if (existingSelectedDevice == System.Guid.Empty)
                {
                    LoggedDevice = LoggedDeviceOptions[0];
                    return;
                }
                var newSelectedDevice = LoggedDeviceOptions
                    .FirstOrDefault(ld => ld.DeviceDescriptor?.ProxyId == existingSelectedDevice);
                if ( newSelectedDevice == null)
                {
                    LoggedDevice = LoggedDeviceOptionVM.NullOption();
                    return;
                }
                LoggedDevice = newSelectedDevice;
            }
        }

        private void AddLoggedDeviceOption(IDeviceDescriptor deviceDescriptor, bool isConnected = true)
        {
            var portName = string.Empty;
            // The display name is the port name plus the slot in parentheses, so port COM3 with
            // slot 2 gives "COM3 (2)"; with neither, the descriptor's Name is used.
            if (!string.IsNullOrEmpty(deviceDescriptor.PortName))
                portName = deviceDescriptor.PortName;
            var displayName = portName;
            // A slot name equal to SlotId.ToString(SlotId.None) is left out of the display name.
            if (!string.IsNullOrEmpty(deviceDescriptor.SlotName) && deviceDescriptor.SlotName != SlotId.ToString(SlotId.None))
                displayName += " (" + deviceDescriptor.SlotName + ")";
            if (string.IsNullOrEmpty(displayName))
                displayName = deviceDescriptor.Name;

            LoggedDeviceOptions.Add(new LoggedDeviceOptionVM()
            {
                DeviceDescriptor = deviceDescriptor,
                DisplayName = displayName,
                IsConnected = isConnected
            });
        }

        private void SetTitle()
        {
            // Only a window created by ShowInWindow gets a title.
            if (WindowView != null)
                WindowView.Title = LoggedDevice.DisplayName + " Terminal Window";
        }

        #endregion BombBung

    }
}
