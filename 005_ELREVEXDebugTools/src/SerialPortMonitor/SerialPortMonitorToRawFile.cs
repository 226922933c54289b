/*
 * Copies one device's received serial data verbatim into a daily log, with no timestamps, no line
 * handling and no sent data. Initialize must run before data arrives, because LogRecdData compares
 * each event's proxy with DeviceDescriptor.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using Prism.Events;
using ELREVEX.Infrastructure.Events;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    public class SerialPortMonitorToRawFile : SerialPortMonitorBase, ISerialPortMonitor
    {

        #region Constructor
        public SerialPortMonitorToRawFile(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            SubscribeToEvents();
            IsLoggingSentData       = false;
            IsLoggingReceivedData   = true;
            // The raw and sent-data flags are fixed here; Initialize passes its own isRaw argument
            // on to the logger but does not change IsRaw.
            IsRaw                   = true;
        }

        #endregion Constructor
        #region Properties
        public IDeviceDescriptor DeviceDescriptor { get; set; }
        #endregion Properties

        #region Methods
        public void Initialize(IDeviceDescriptor deviceDescriptor, bool isRaw)
        {
            DeviceDescriptor = deviceDescriptor;
            LoggerId = Logger.AddDailyDeviceLogger(deviceDescriptor, EventAggregator, isRaw);
        }

        #region Overridable methods
        protected override void LogRecdData(SerialPortDataEventArgs args)
        {
            // If args deviceId does not match, simply quit.
            if (args.ProxyId != DeviceDescriptor.ProxyId)
                return;
            // Write, not WriteLine: chunks are appended exactly as received, so line endings come
            // only from the device.
            Logger.Write(args.StringData, LoggerId);
        }

        /// <summary>
        /// Sent data is still delivered here by its subscription and is ignored.
        /// </summary>
        protected override void LogSentData(SerialPortDataEventArgs args)
        {
        }
        #endregion Overridable methods
        #region IDisposable implementation
        // Use C# destructor syntax for finalization code.
        ~SerialPortMonitorToRawFile()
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
            // These subscriptions use strong references on the publisher thread, so handlers run
            // synchronously with the publisher and the aggregator keeps this instance reachable
            // while it is subscribed.
            EventAggregator
                .GetEvent<SerialPortSentDataEvent>()
                .Subscribe(LogSentData, ThreadOption.PublisherThread, true);
            EventAggregator
                .GetEvent<SerialPortReceivedDataEvent>()
                .Subscribe(LogRecdData, ThreadOption.PublisherThread, true);
        }
        #endregion  IDisposable implementation

        #endregion Methods
    }
}
