/*
 * Turns raw serial port text into response objects and routes them to responders through a
 * dispatcher. Setting SerialPort moves the DataReceived and Error handlers from the old port to
 * the new one. Incoming text is parsed, the results are queued, and a drain of the queue is
 * scheduled on Dispatcher; the raw text is also published as a SerialPortReceivedDataEvent. Port
 * errors are republished as WarningEvents. Dispatcher and DeviceDescriptor must be set before data
 * arrives, because the receive path uses both.
 */
using System;
using System.Collections.Concurrent;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Parsing;
using ELREVEX.Communication.Responders;
using ELREVEX.SerialCom;
using System.Collections.Generic;
using Unity;
using ELREVEX.Parsing.Responses;
using System.Windows.Threading;


namespace ELREVEX.Communication
{
    public class DeviceReader : IDeviceReader
    {
        protected IUnityContainer Container;
        protected IEventAggregator EventAggregator;
        protected ConcurrentQueue<IDeviceRO> ResponseQueue { get; set; }
        public Guid ProxyId { get; set; }
        public IDeviceDescriptor DeviceDescriptor { get;  set; }
        public IDeviceResponder Responder { get; set; }

        public IDeviceResponder TxcvrResponder { get; set; }
        public IParser Parser { get; set; }
        private ISerialPort _serialPort;
        public ISerialPort SerialPort
        {
            get => _serialPort;
            set
            {
                // Unsubscribing from the previous port first stops a replaced port from still
                // delivering data or errors into this reader.
                if (_serialPort != null)
                {
                    SerialPort.DataReceived -= OnSerialPortDataReceived;
                    SerialPort.Error -= OnSerialPortError;
                }

                _serialPort = value;
                if (_serialPort != null)
                {
                    _serialPort.DataReceived += OnSerialPortDataReceived;
                    _serialPort.Error += OnSerialPortError;
                }

            }
        }


        public DeviceReader(IUnityContainer container, IEventAggregator eventAggregator, IParser parser)
        {
            EventAggregator = eventAggregator;
            Container = container;
            Parser = parser;
            // The queue is concurrent because enqueueing happens in the receive path while
            // draining runs later through the Dispatcher.
            ResponseQueue = new ConcurrentQueue<IDeviceRO>();
        }

        public void ProcessInput(string receivedData, DateTime timeReceived)
        {
            var responseObjects = Parser.Parse(timeReceived, receivedData);
            EnqueueResponses(responseObjects);
        }

        public void EnqueueResponses(IEnumerable<IDeviceRO> responses)
        {
            foreach (var response in responses)
            {
                ResponseQueue.Enqueue(response);
            }

            // One drain is scheduled for each batch, even an empty one. A drain that runs after an
            // earlier one has emptied the queue simply finds nothing to do.
            Dispatcher.BeginInvoke(ProcessResponseQueue);
        }


        protected virtual void ProcessResponseQueue()
        {
            while (!ResponseQueue.IsEmpty)
            {
                // TryDequeue can fail when another drain took the item first; the loop then checks
                // IsEmpty again.
                if (!ResponseQueue.TryDequeue(out var response)) continue;
                try
                {
                    // The transceiver responder gets the first chance: the device responder sees a
                    // response only when TxcvrResponder is null or returns false. Exceptions from
                    // either responder are caught, so one response cannot stop the rest of the
                    // drain.
                    if (!(TxcvrResponder?.HandleResponse(response) ?? false))
                        Responder?.HandleResponse(response);
                }
                catch (Exception)
                {
                }
            }
        }

        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Handles serial port errors by publishing a WarningEvent with SerialPortWarningEventArgs
        /// </summary>
        /// <param name="sender">sender is a port</param>
        /// <param name="eventArgs">eventArgs is <see cref="ErrorEventArgs"/> contains the SerialError </param>
        private void OnSerialPortError(object sender, EventArgs eventArgs)
        {
            if (sender is not ISerialPort port) return;
            if (eventArgs is not ErrorEventArgs comArgs) return;

            var args = new SerialPortWarningEventArgs(comArgs.Message, MessageTypes.SerialPortError, DeviceDescriptor, port.PortName, comArgs.SerialError);
            EventAggregator.GetEvent<WarningEvent>().Publish(args);
        }

        /// <summary>
        /// Occurs when serial port has data for us.
        /// Parse the data and notify the subscribers
        /// </summary>
        private void OnSerialPortDataReceived(object sender, EventArgs evArgs)
        {
            if (evArgs is not DataEventArgs data) return;
            // Parsing and queueing happen before the raw-text event is published.
            ProcessInput(data.Data, data.TimeReceived); 
            NotifyDataReceived(data.Data, data.TimeReceived);
        }

        private void NotifyDataReceived(string receivedData, DateTime timeReceived)
        {
            // DeviceDescriptor must be non-null here, or reading its DeviceType throws
            // NullReferenceException.
            var e = new SerialPortDataEventArgs()
            {
                ProxyId = ProxyId,
                DeviceType = DeviceDescriptor.DeviceType,
                StringData = receivedData,
                EventTime = timeReceived
            };

            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Publish(e);
        }
    }
}
