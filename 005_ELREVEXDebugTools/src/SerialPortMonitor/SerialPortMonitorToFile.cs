/*
 * Writes one device's serial traffic to a daily log file through Logger, rebuilding received
 * chunks into whole lines. Nothing is written until Initialize has set the descriptor, the raw
 * flag and the logger id. After that, received chunks build up in UnfinishedLine. That text is
 * written when a chunk ends in CR or LF, when the gap since the previous chunk exceeds
 * AppSettings.AcceptableMillisecondsBetweenChars, or before any sent data or port message, so the
 * file keeps the order of the traffic. In raw mode lines carry no timestamp or prefix, and port
 * messages are dropped.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using Prism.Events;
using ELREVEX.Infrastructure.Events;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    public class SerialPortMonitorToFile : SerialPortMonitorBase, ISerialPortMonitor
    {
        #region Protected members
        /// <summary>
        /// Set only by Initialize; every logging handler returns early while it is false.
        /// </summary>
        protected bool IsInitialized { get; set; }
        /// <summary>
        /// UTC time of the previous received chunk, used to measure the gap that ends a pending
        /// line.
        /// </summary>
        protected DateTime LastTimeLoggedReceivedData;
        /// <summary>
        /// Event time of the first chunk in the pending line; the written line is stamped with it
        /// rather than with the time it completed.
        /// </summary>
        protected DateTime UnfinishedLineEventTime;
        protected string UnfinishedLine = "";
        #endregion Protected members

        #region Constructor
        public SerialPortMonitorToFile(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            SubscribeToEvents();
            // Both directions start on; Initialize turns sent logging off for raw files.
            IsLoggingSentData       = true;
            IsLoggingReceivedData   = true;
            LastTimeLoggedReceivedData = DateTime.UtcNow;
        }

        #endregion Constructor
        #region Properties

        public ELREVEX.Infrastructure.IDeviceDescriptor DeviceDescriptor { get; protected set; }

        #endregion Properties

        #region IDisposable implementation
        // Use C# destructor syntax for finalization code.
        ~SerialPortMonitorToFile()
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
        }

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
        }
        #endregion  IDisposable implementation

        #region Methods
        protected void LogPortMsg(SerialPortDataEventArgs args)
        {
            if (!IsLoggingSentData)
                return;
            if (!IsInitialized)
                return;
            if (IsRaw)
                return;
            if (args.ProxyId != DeviceDescriptor.ProxyId)
                return;
            // A pending received line is written first to keep the order; here it is labelled with
            // the descriptor's ToString rather than its Name.
            if (!string.IsNullOrEmpty(UnfinishedLine))
            {
                Logger.WriteLine(UnfinishedLineEventTime.ToString("HH:mm:ss.fff") + " " +
                                DeviceDescriptor?.ToString() +
                                FromPrefix +
                                UnfinishedLine, LoggerId);
                UnfinishedLine = "";
            }

            Logger.WriteLine(args.EventTime.ToString("HH:mm:ss.fff") + " " + FromPortPrefix + args.StringData, LoggerId);
        }

        protected override void LogRecdData(SerialPortDataEventArgs args)
        {
            if (!IsLoggingReceivedData)
                return;
            if (!IsInitialized)
                return;
            if (args.ProxyId != DeviceDescriptor.ProxyId)
                return;
            // Example, if the limit were 50 ms: chunk "AB" then "C\r" 10 ms later writes "ABC"
            // once, stamped with the time of "AB"; if "C\r" came 80 ms later, "AB" is written
            // alone first and "C" becomes its own line.
            var timeSinceLastLog = DateTime.UtcNow - LastTimeLoggedReceivedData;
            bool startNewLine = timeSinceLastLog.TotalMilliseconds > 
                ELREVEX.Infrastructure.AppSettings.AcceptableMillisecondsBetweenChars;
            bool lastCharOfLine = args.StringData.EndsWith("\r") || args.StringData.EndsWith("\n");
            // CR and LF are stripped from both ends, so a chunk of only "\r\n" adds no text but
            // still ends the pending line.
            var trimmedString = args.StringData.Trim('\r', '\n');
            if (startNewLine && !string.IsNullOrEmpty(UnfinishedLine))
            {
                Logger.WriteLine(IsRaw
                    ? UnfinishedLine
                    : UnfinishedLineEventTime.ToString("HH:mm:ss.fff") + " " +
                    DeviceDescriptor.Name +
                    FromPrefix +
                    UnfinishedLine, LoggerId);
                UnfinishedLine = "";
            }

            // Only the first chunk of a line sets its timestamp.
            if (string.IsNullOrEmpty(UnfinishedLine))
                UnfinishedLineEventTime = args.EventTime;


            // terminates on CR or LF
            UnfinishedLine += trimmedString;


            if (lastCharOfLine)
            {
                Logger.WriteLine(IsRaw
                    ? UnfinishedLine
                    : UnfinishedLineEventTime.ToString("HH:mm:ss.fff") + " " +
                      DeviceDescriptor.Name +
                      FromPrefix +
                      UnfinishedLine, LoggerId);
                UnfinishedLine = "";
            }
            // capture the time for checking next time
            LastTimeLoggedReceivedData = DateTime.UtcNow;
        }
        
        protected override void LogSentData(SerialPortDataEventArgs args)
        {
            if (!IsLoggingSentData)
                return;
            if (!IsInitialized)
                return;
            // If args deviceId does not match, simply quit.
            if (args.ProxyId != DeviceDescriptor.ProxyId)
                return;
            // The pending received text is written first so the sent line follows it in the file.
            if (!string.IsNullOrEmpty(UnfinishedLine))
            {
                Logger.WriteLine(IsRaw
                    ? UnfinishedLine
                    : UnfinishedLineEventTime.ToString("HH:mm:ss.fff") + " " +
                      DeviceDescriptor.Name +
                      FromPrefix +
                      UnfinishedLine, LoggerId);
                UnfinishedLine = "";
            }

            Logger.WriteLine(IsRaw
                ? args.StringData
                : args.EventTime.ToString("HH:mm:ss.fff") + " " +
                  DeviceDescriptor.Name +
                  ToPrefix +
                  args.StringData, LoggerId);
        }

        public void Initialize(IDeviceDescriptor deviceDescriptor, bool isRaw)
        {
            DeviceDescriptor = deviceDescriptor;
            IsRaw           = isRaw;
            // Raw files log received data only.
            if (isRaw)
                IsLoggingSentData   = false;
            IsInitialized   = true;
            // The logger is always registered with false as its raw argument; this class does the
            // line formatting itself.
            LoggerId        = Logger.AddDailyDeviceLogger(deviceDescriptor, EventAggregator, false); 

        }
        #endregion Methods
    }
}
