/*
 * Wraps one serial-like port for one device: it picks commanders, responders and parser templates
 * from an Api, sends text through the port, and tracks whether the device is still answering.
 * Build order matters: SetDeviceConnection, SetDeviceDescriptor (which creates both timers) and
 * DeviceReader must be in place before port changes, sends or waits, because those paths
 * dereference the connection, descriptor and timers. Liveness comes from two DispatcherTimers: a
 * periodic test timer that pings the device when nothing has arrived for one interval, and a
 * one-shot response timer that flags a timeout when nothing arrived since a wait began.
 * Received-data events, filtered by this proxy's Id, refresh the last-receive time, and
 * UpdateDeviceConnection turns all of this into the connection's status and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ELREVEX.Communication.Commanders;
using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Connection;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing;
using ELREVEX.SerialCom;
using Prism.Events;
using Unity;

namespace ELREVEX.Communication
{
    public class DeviceProxy : IDeviceProxy 
    {
        protected DispatcherTimer Dispatcher;
        protected IEventAggregator EventAggregator;
        private readonly IMultiPortAggregator _multiPortAggregator;
        protected IUnityContainer Container;
        protected SerialPortType SerialPortType;

        /// <summary>
        /// Main and transceiver commanders are swapped only through SetCommander/SetTxcvrCommander,
        /// which release the old one and substitute a NullCommander for null.
        /// </summary>
        private ICommander _commander;
        private IDeviceDescriptor _deviceDescriptor;

        private ISerialPort _serialPort;
        protected DispatcherTimer WaitForResponseTimer;

        private bool _isWaitingForResponse;

        public Guid Id { get; } = Guid.NewGuid();

        protected DispatcherTimer TestConnectionTimer;
        protected bool TimedOut = false;
        /// <summary>
        /// Moment the current response wait started; the response timer's tick compares it with the
        /// last receive time to decide whether the device went silent.
        /// </summary>
        protected DateTime WaitStartTime = DateTime.MinValue;
        /// <summary>
        /// Latest deadline any WaitForResponse call has asked for; it is never reset, so a later
        /// call only changes the timer interval if it reaches past this point.
        /// </summary>
        protected DateTime WaitingForResponseDeadline = DateTime.MinValue;

        private IDeviceReader _deviceReader;
        private ICommander _txcvrCommander;

        /// <summary>
        /// Default of 60 seconds, replaced in SetDeviceDescriptor by the per-device-type app
        /// setting.
        /// </summary>
        private TimeSpan _maxCommunicationDelay = TimeSpan.FromSeconds(60);
        private DateTime _timeLastCommunicationReceived = DateTime.MinValue;

        public DeviceProxy(IUnityContainer container, 
            IEventAggregator eventAggregator, IMultiPortAggregator multiPortAggregator)
        {
            AccessMode = DeviceProxyAccessMode.ReadWrite;
            Container = container;
            EventAggregator = eventAggregator;
            _multiPortAggregator = multiPortAggregator;
            IgnoreDevicePrompts = false;
            IsWaitingForResponse = false;
            Dispatcher = new DispatcherTimer();

            // The handler runs on the UI thread, the same thread the DispatcherTimers tick on, so
            // the timing fields are read and written from one thread.
            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Subscribe(OnSerialPortReceivedData, ThreadOption.UIThread,
                keepSubscriberReferenceAlive: true);
        }

        /// <summary>
        /// Releases commanders, event subscription, timer handlers and the port when the proxy is
        /// finalized; closing errors are logged rather than thrown.
        /// </summary>
        ~DeviceProxy()
        {
            Disable();
            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Unsubscribe(OnSerialPortReceivedData);
            if (TestConnectionTimer != null)
            {
                TestConnectionTimer.Stop();
                TestConnectionTimer.Tick -= TestConnectionTimer_Tick;
            }
            if (WaitForResponseTimer != null)
            {
                WaitForResponseTimer.Stop();
                WaitForResponseTimer.Tick -= WaitForResponseTimer_Tick;
            }
            try
            {
                SerialPort?.ClosePort();
                NotifyPortMsg("Closed", DateTime.UtcNow);
            }
            catch (Exception e)
            {
                Infrastructure.Logging.Logger.WriteLine("Error occurred closing SerialPort in DeviceProxy destructor.\n" + e.Message,
                    Infrastructure.Logging.LogCategory.Error);
            }
        }

        /// <summary>
        /// Marks the device disconnected and clears its slot so views drop it, then replaces both
        /// commanders with NullCommanders after releasing their resources.
        /// </summary>
        public void Disable()
        {
            DeviceConnection.ConnectionStatus = DeviceConnectionStatus.Disconnected;
            DeviceDescriptor.SlotId = Infrastructure.Mag.SlotId.None;
            Commander?.ReleaseResources();
            SetCommander(null);
            TxcvrCommander?.ReleaseResources();
            SetTxcvrCommander(null);
        }

        /// <summary>
        /// Resolves the commander and responder registered under the Api's names and loads its
        /// non-transceiver templates; a null Api breaks into an attached debugger and changes
        /// nothing.
        /// </summary>
        public void SetApi(Api api)
        {
            if (api == null)
            {
                System.Diagnostics.Debugger.Break();
                return; 
            }
            SetCommander(Container.Resolve<ICommander>(api.CommanderName));
            SetResponder(Container.Resolve<IDeviceResponder>(api.ResponderName));
            SetTemplates(api.Templates);
        }

        /// <summary>
        /// A null transceiver Api swaps in a NullCommander but leaves the transceiver responder and
        /// templates as they were.
        /// </summary>
        public void SetTxcvrApi(Api txcvrApi)
        {
            if (txcvrApi == null)
            {
                SetTxcvrCommander(null);
                return; 
            }
            SetTxcvrCommander(Container.Resolve<ICommander>(txcvrApi.CommanderName));
            SetTxcvrResponder(Container.Resolve<IDeviceResponder>(txcvrApi.ResponderName));
            SetTxcvrTemplates(txcvrApi.Templates);
        }

        /// <summary>
        /// The responder gets a back-reference to this proxy, so DeviceReader must already be set
        /// or this throws.
        /// </summary>
        public void SetResponder(IDeviceResponder responder)
        {
            DeviceReader.Responder = responder;
            DeviceReader.Responder.Proxy = this;
        }

        public void SetTemplates(List<Template> templates)
        {
            List<Template> ourTemplates = new List<Template>(templates);
            // Only templates whose protocol is not for the transceiver are replaced, so
            // main-device and transceiver templates can be swapped independently; the incoming
            // list is copied first.
            DeviceReader.Parser.ReplaceTemplates(t => t.Protocol.IsForTxcvr == false, ourTemplates); 
        }

        public void SetTxcvrResponder(IDeviceResponder responder)
        {
            DeviceReader.TxcvrResponder = responder;
            DeviceReader.TxcvrResponder.Proxy = this;
        }

        public void SetTxcvrTemplates(List<Template> templates )
        {
            // Replaces only the transceiver-protocol templates, leaving the main device's
            // templates in the parser.
            DeviceReader.Parser.ReplaceTemplates(t => t.Protocol.IsForTxcvr == true, templates); 
        }

        public IDeviceDescriptor DeviceDescriptor
        {
            get => _deviceDescriptor;
            // Before switching descriptors, the old one's ProxyId is reset to Guid.Empty so it no
            // longer counts as owned by this proxy in SendText and DoesDeviceMatch.
            private set
            {
               if (_deviceDescriptor != null)
                {
                    _deviceDescriptor.ProxyId = Guid.Empty;
                }
                _deviceDescriptor = value;
            }
        }

        public void  SetDeviceDescriptor(IDeviceDescriptor devDesc)
        {
            DeviceDescriptor = devDesc;
            DeviceDescriptor.ProxyId = Id;

            // The delay is read from the app setting "<DeviceType>.MaxCommunicationDelay" in whole
            // seconds, defaulting to 1; a non-numeric value makes Convert.ToInt32 throw.
            int secs = Convert.ToInt32(Utils.SafeGetAppSetting(DeviceDescriptor.DeviceType + ".MaxCommunicationDelay", "1"));
            MaxCommunicationDelay = TimeSpan.FromSeconds(secs);
            // Both timers are created here, so WaitForResponse, StopWaiting, Send and
            // TestConnection only work after a descriptor has been set.
            CreateWaitForResponseTimer();
            CreateTestConnectionTimer();
        }

        public string GetRegistrationName()
        {
            return DeviceDescriptor?.GetRegistrationName();
        }

        public void SetDeviceConnection(IDeviceConnection devCon )
        {
            // The connection is handed the descriptor current at this moment; a later
            // SetDeviceDescriptor does not update it.
            DeviceConnection = devCon;
            DeviceConnection.DeviceDescriptor = DeviceDescriptor;
        }

        public IDeviceConnection DeviceConnection { get; private set; } 

        public ICommander Commander => _commander;

        /// <summary>
        /// Assigning the same instance is a no-op, so its resources are not released and its
        /// commands are not reinitialized.
        /// </summary>
        public void SetCommander(ICommander commander)
        {
            if (_commander == commander) return;

            if (_commander != null)
            {
                _commander.ReleaseResources();
            }
            // A null argument becomes a NullCommander, so after the first call Commander is never
            // null and callers can call Ping without checking.
            _commander = commander ?? new NullCommander();
            _commander.InitCommands();
            _commander.Proxy = this;
        }

        public ICommander TxcvrCommander => _txcvrCommander;

        public void SetTxcvrCommander(ICommander txCommander)
        {
            if (_txcvrCommander == txCommander) return;

            if (_txcvrCommander != null)
            {
                _txcvrCommander?.ReleaseResources();
            }
            _txcvrCommander = txCommander ?? new NullCommander();
            _txcvrCommander.InitCommands();
            _txcvrCommander.Proxy = this;
        }

        public bool IsPortOpen => SerialPort != null && SerialPort.IsOpen;

        public ISerialPort SerialPort
        {
            get => _serialPort;
            // Switching ports detaches and closes the old port, hands the new one to the
            // DeviceReader, and reopens the new port only if the old one was open; an open failure
            // is shown to the user, not thrown.
            set
            {
                var wasOpen = IsPortOpen;
                if (_serialPort != null)
                {
                    
                    _serialPort.DataSent -= SerialPort_DataSent;
                    _serialPort.ClosePort();
                }
                _serialPort = value;
                if (_serialPort != null)
                {
                    _serialPort.DataSent += SerialPort_DataSent;
                }
                if (DeviceReader != null)
                {
                    DeviceReader.SerialPort = _serialPort;
                }

                if (wasOpen && _serialPort != null)
                {  // it was already open so try to open the new one
                    try
                    {
                        _serialPort.OpenPort();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Could not open connection. \n" + e.Message);
                    }
                }
                // Requires DeviceConnection and DeviceDescriptor to be set, since the status
                // update reads both.
                UpdateDeviceConnection();

            }
        }

        public DeviceProxyAccessMode AccessMode { get; set; }
        
        /// <summary>
        /// Ignores arguments of the wrong type or meant for another proxy, then builds a new port
        /// through SerialPortFactory for the chosen port type and this proxy's Id.
        /// </summary>
        public void SetSerialPort(object param)
        {
            if (!(param is SetSerialPortArgs args)) return;
            if (!DoesDeviceMatch(args.DeviceDescriptor)) return;

            SerialPortType = args.SelectedPortType;
            SerialPort = SerialPortFactory.GetSerialPort(Container, SerialPortType, DeviceDescriptor, Id);
            UpdateDeviceConnection(); 
        }

        public void SendText(SendTextArgs args)
        {
            // Text is sent when the target descriptor is null (broadcast), owned by this proxy, or
            // of the same device type and owned by no proxy (ProxyId Guid.Empty).
            if (args.DeviceDescriptor == null  // deliver messages for prompts that are meant for all our proxies 
                || args.DeviceDescriptor.ProxyId == Id ||
                (args.DeviceDescriptor.DeviceType == DeviceDescriptor.DeviceType && args.DeviceDescriptor.ProxyId == Guid.Empty))
            {
                SendNow(args.Text);
            }
        }

        /// <summary>
        /// A null descriptor matches every proxy; otherwise both device type and owning proxy Id
        /// must equal this proxy's.
        /// </summary>
        private bool DoesDeviceMatch(IDeviceDescriptor devDesc)
        {
            if (devDesc == null) return true;

            if (devDesc.DeviceType == _deviceDescriptor.DeviceType && devDesc.ProxyId == Id) return true;

            return false;
        }

        public bool CanSetSerialPortFromSettings(object param)
        {
            return true;
        }

        public IDeviceReader DeviceReader
        {
            get => _deviceReader;
            // The reader is stamped with this proxy's Id and the descriptor current at assignment
            // time; assigning the reader before SetDeviceDescriptor leaves it holding null.
            set
            {
                _deviceReader = value;
                if (_deviceReader != null)
                {
                    _deviceReader.ProxyId = Id;
                    _deviceReader.DeviceDescriptor = DeviceDescriptor;
                }
            }
        }

        public bool IgnoreDevicePrompts { get; set; }  // false when we are sending commands that replicate a certain device/command set to the selected serial port. Set IsWaitingForResponse appropriately.

        // when IsWaitingForResponse is true, and we havent' received anything from the mag since the sent command, we assume it is dead (unplugged, off, etc) 
        public bool IsWaitingForResponse 
        {
            get => _isWaitingForResponse; 
            // Clearing the response wait also clears the prompt wait, but setting it true leaves
            // IsWaitingForPrompt as it was.
            set
            {
                _isWaitingForResponse = value;
                if (!_isWaitingForResponse)
                {
                    IsWaitingForPrompt = false;
                }
            }                
        }
        public bool IsWaitingForPrompt { get; set; } // Some commands are waiting for a prompt (usually a single ascii char) that can pop up any time. More stringent timeout criteria needed. 
        
        public void WaitForResponse(TimeSpan waitInterval) // wait up to this amount of time fore a response to the last command sent to this proxy
            // if a shorter wait is active, change the new timer to the shorter duration.
        {
            WaitForResponseTimer.Stop();
            IsWaitingForResponse = true;
            // The timer interval is replaced only when the new deadline is later than the stored
            // one; otherwise the timer restarts from now with its previous interval. Example:
            // stored deadline now+10s and interval 10s, a call with 5s leaves the interval at 10s
            // and restarts it.
            if (WaitingForResponseDeadline < (DateTime.UtcNow + waitInterval))
            {
                WaitingForResponseDeadline = (DateTime.UtcNow + waitInterval);
                WaitForResponseTimer.Interval = waitInterval;
            }
            WaitStartTime = DateTime.UtcNow;
            WaitForResponseTimer.Start();
        }

        public void WaitForPrompt(TimeSpan waitInterval) // wait up to this amount of time fore a response to the last command sent to this proxy
        {
            WaitForResponseTimer.Stop();
            IsWaitingForPrompt = true;
            // IsWaitingForPrompt is set before WaitForResponse so it survives, since
            // WaitForResponse only sets IsWaitingForResponse to true.
            WaitForResponse(waitInterval);
        }

        /// <summary>
        /// Acts as a one-shot: the timer stops on its first tick, ends both waits, and flags a
        /// timeout only if nothing was received since the wait started.
        /// </summary>
        private void WaitForResponseTimer_Tick(object sender, EventArgs e)
        {
            WaitForResponseTimer.Stop();
            IsWaitingForResponse = false;
            IsWaitingForPrompt = false;

            if (TimeLastCommunicationReceived < WaitStartTime)
            { // we have stopped hearing from the device (it appears to be offline)
                TimedOut = true;
            }
            UpdateDeviceConnection();
        }

        private void CreateWaitForResponseTimer()
        {
            if (WaitForResponseTimer == null)
            {
                WaitForResponseTimer = new DispatcherTimer();
                WaitForResponseTimer.Tick += WaitForResponseTimer_Tick;
            }
            WaitForResponseTimer.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Changing the delay restarts the test timer with the new period, creating the timer if
        /// needed; setting the same value leaves the timer running as it is.
        /// </summary>
        public TimeSpan MaxCommunicationDelay
        {
            get => _maxCommunicationDelay;
            set
            {
                if (_maxCommunicationDelay != value)
                {
                    _maxCommunicationDelay = value;
                    if (TestConnectionTimer == null)
                    {
                        CreateTestConnectionTimer();
                    }
                    TestConnectionTimer.Stop();
                    TestConnectionTimer.Interval = TimeSpan.FromMilliseconds(_maxCommunicationDelay.TotalMilliseconds);
                    TestConnectionTimer.Start();
                }
            }
        }

        public DateTime TimeLastCommunicationReceived
        {
            get => _timeLastCommunicationReceived;
            set
            {
                _timeLastCommunicationReceived = value;
            }
        }

        /// <summary>
        /// A closed port, ignored prompts or WriteOnly mode never count as timed out. ReadOnly
        /// recomputes TimedOut from silence length, e.g. a 5 s delay with 7 s since the last
        /// receive gives true. ReadWrite returns the flag set by the response timer and cleared on
        /// data or Connect.
        /// </summary>
        public bool IsTimedOutWaitingForResponse()
        {
            if (!IsPortOpen || IgnoreDevicePrompts)
            {
               return false;
            }
            switch (AccessMode)
            {
                case DeviceProxyAccessMode.WriteOnly:
                    return false;
                case DeviceProxyAccessMode.ReadOnly:
                    var elapsedTime = DateTime.UtcNow.Subtract(TimeLastCommunicationReceived);
                    TimedOut = (elapsedTime > MaxCommunicationDelay);
                    break;
            }

            return TimedOut;
        }

        public void TestConnection(object param)  // if the serial port is open, but haven't received data from a prompt in a while, send one 
        {                                         // to verify that the device is still there and functioning.
            if (!(param is IDeviceDescriptor devDesc)) return;
            if (Commander == null) return;
            if (!DoesDeviceMatch(devDesc)) return;

            // A ping goes out only when prompts are honoured, no wait is pending, a real port type
            // is selected and the connection reports connected.
            if (!IgnoreDevicePrompts
                && !IsWaitingForResponse   
                && SerialPort != null && SerialPortType != SerialPortType.None
                && DeviceConnection.IsConnected)
            {
                var compareTo = DateTime.UtcNow.Subtract(TestConnectionTimer.Interval);

                // Pings only if nothing has arrived for at least one test-timer period; e.g. with
                // a 5 s interval and the last receive 6 s ago, the device is pinged.
                if (TimeLastCommunicationReceived <= compareTo)
                {
                    Commander.Ping();
                }

            }
            // Runs only for a matching descriptor, so it also refreshes the status even when no
            // ping was sent.
            UpdateDeviceConnection();
        }

        private void CreateTestConnectionTimer()
        {
            if (TestConnectionTimer == null)
            {
                TestConnectionTimer = new DispatcherTimer();
                TestConnectionTimer.Tick += TestConnectionTimer_Tick;
            }
            // Sets the period from MaxCommunicationDelay and starts the timer; if it already
            // exists, only the period is reset before starting.
            ResetTestConnectionTimerInterval();
            TestConnectionTimer.Start();
        }

        private void ResetTestConnectionTimerInterval()
        {
            TestConnectionTimer.Interval = TimeSpan.FromSeconds(MaxCommunicationDelay.TotalSeconds);
        }

        private void TestConnectionTimer_Tick(object sender, EventArgs e)
        {
            // Stopping around the test restarts the full period afterwards, so the next test comes
            // one interval after this one finishes.
            TestConnectionTimer.Stop();
            TestConnection(DeviceDescriptor);
            TestConnectionTimer.Start();
        }

        public void Disconnect(object param)
        {
            if (!(param is IDeviceDescriptor devDesc)) return;
            if (!DoesDeviceMatch(devDesc)) return;

            SerialPort?.ClosePort();
            NotifyPortMsg("Closed", DateTime.UtcNow);
            DeviceConnection.ConnectionStatus = DeviceConnectionStatus.Disconnected;
            // Clearing the slot happens before the aggregator is told, and the final status is
            // recomputed from the now-closed port.
            DeviceDescriptor.SlotId = Infrastructure.Mag.SlotId.None; // tell viewmodels to remove this device from their lists/displays.
            _multiPortAggregator.DisconnectHandler(Id);
            UpdateDeviceConnection();
        }

        public void Connect(object param)
        {
            if (!(param is IDeviceDescriptor devDesc)) return;
            if (!DoesDeviceMatch(devDesc)) return;
            TimedOut = false;
            if (SerialPort == null)
            {
                SerialPortType = SerialPortType.None;
            }
            else if (SerialPort.OpenPort())
            {
                // The last receive time is set to the open moment so the fresh connection is not
                // judged silent before the device has had a chance to speak.
                TimeLastCommunicationReceived = DateTime.UtcNow;
                string connectMsg = $"Opened {SerialPort.PortName}";
                if (SerialPort is COMPort com)
                {
                    connectMsg += $" Baud: {com.BaudRate}";
                }
                NotifyPortMsg(connectMsg, DateTime.UtcNow);
            }
            else
            {
                // No message is shown when the port has no name; in both failure branches
                // SerialPortType becomes None, which later blocks pings in TestConnection.
                if (!string.IsNullOrEmpty(SerialPort.PortName))
                {
                    MessageBox.Show($"Could not open device on {SerialPort.PortName}.");
                }
                SerialPortType = SerialPortType.None;
            }

            // Any earlier wait is cancelled before a new 11 s wait starts, so the new deadline and
            // interval are the ones applied.
            StopWaiting();
            TestConnection(DeviceDescriptor);
            WaitForResponse(TimeSpan.FromSeconds(11)); // give OPUS a chance to open the port 
            UpdateDeviceConnection();
        }

        public void ClearQueue()
        {
            if (SerialPort != null)
            {
                SerialPort.ClearQueue();
            }
        }

        public bool SendNow(string msg)
        {
            return Send(msg, true);
        }

        public bool Send(string msg)
        {
            return Send(msg, false);
        }

        public void SendBlocking(string msg, TimeSpan blockTimeout)
        {
            // The send starts now and may block up to the given timeout in milliseconds.
            SerialPort?.Send(msg, DateTime.UtcNow, blockTimeout.TotalMilliseconds);
        }

        public void SendByDeadline(string msg, DateTime deadline)
        {
            // Sends with the given deadline and no blocking time.
            SerialPort?.Send(msg, deadline, 0.0);
        }
        /// <summary>
        /// Sends param using the .NET SerialPort.Write method, which does not guarantee output of the entire parameter. 
        /// The user must check the value of BytesToWrite. 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool SendParameter(string param)
        {
            if (SerialPort == null)
            {
                return false;
            }
            SerialPort.SendParameter(param);
            return true;
        }

        /// <summary>
        /// This method is for sending parameters - like database names, flight numbers, etc. which may not go out in their entirety. In that
        /// case, we want to send the prompt as soon as the buffer is empty. So we need a method that both waits for the buffer to be empty
        /// AND waits for the specified deadline. These wait states are exclusive. So the actual deadline calculated in the Send method 
        /// (in 'DataSent' event handler) is no less than 'deadline' and no more that some 'shortAmount of time' after the buffer is empty.     
        /// </summary>
        /// <param name="deadline"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool SendLastCharBy(DateTime deadline, string param)
        {
            bool success = false;
            if (!string.IsNullOrEmpty(param))
            {
                // The test timer is paused during the send and restarted afterwards, so the
                // silence check restarts its period after each parameter; an empty parameter sends
                // nothing and returns false.
                TestConnectionTimer.Stop();
                if (SerialPort != null)
                {
                    SerialPort.SendParameterBy(deadline, param);
                    success = true;
                }
                TestConnectionTimer.Start();
            }
            return success;
        }

        private void UpdateDeviceConnection()
        {
            DeviceConnection.SelectedPortType = this.SerialPortType;
            UpdateDeviceDescriptor();

            // Status priority is NoResponse first, then Connected for an open port, then
            // Disconnected.
            if (IsTimedOutWaitingForResponse()) 
            {
                DeviceConnection.ConnectionStatus = DeviceConnectionStatus.NoResponse;
            }
            else if (IsPortOpen)
            {
                DeviceConnection.ConnectionStatus = DeviceConnectionStatus.Connected;
            }
            else if (!IsPortOpen)
            {
                DeviceConnection.ConnectionStatus = DeviceConnectionStatus.Disconnected;
            }

            // Only a COM port shows the port name; other port types show their type name.
            DeviceConnection.ConnectionName = DeviceConnection.SelectedPortType == SerialPortType.COM && SerialPort != null ? SerialPort.PortName : 
                DeviceConnection.SelectedPortType.ToString();
        }

        private void UpdateDeviceDescriptor()
        {
            // The descriptor's port name is emptied when no port is assigned.
            DeviceDescriptor.PortName = SerialPort != null ? SerialPort.PortName : string.Empty;
        }

        /// <summary>
        /// Stops the response timer between clearing the two flags, so no tick can fire while the
        /// waits are being reset.
        /// </summary>
        private void StopWaiting()
        {
            IsWaitingForPrompt = false;
            WaitForResponseTimer.Stop();
            IsWaitingForResponse = false;
        }

        protected bool Send(string msg, bool immediate)
        {
            bool success = false;
            // Null or empty text, or no port, returns false without touching the test timer.
            if (string.IsNullOrEmpty(msg) || SerialPort == null) return success;

            // Pausing and restarting the test timer around each send means pings are only
            // considered one full period after the last send.
            TestConnectionTimer.Stop();
            if (immediate)
            {
                success = SerialPort.SendNow(msg);
            }
            else
            {
                success = SerialPort.Send(msg);
            }
            TestConnectionTimer.Start();
            return success;
        }

        private void OnSerialPortReceivedData(SerialPortDataEventArgs evArgs)
        {
            // Every proxy gets every received-data event, so events for other proxy Ids are
            // dropped here.
            if (evArgs.ProxyId != Id) return;
            TimeLastCommunicationReceived = DateTime.UtcNow;
            // Any data clears a timeout, so the next status update can return from NoResponse to
            // Connected.
            TimedOut = false;
            UpdateDeviceConnection();
        }

        /// <summary>
        /// Only DataEventArgs carry the sent text and time; other argument types are ignored.
        /// </summary>
        private void SerialPort_DataSent(object sender, EventArgs args)
        {
            if (args is DataEventArgs ev)
            {
                NotifyDataSent(ev.Data, ev.TimeReceived);
            }
        }

        /// <summary>
        /// Echoes sent text on SerialPortSentDataEvent, tagged with this proxy's Id and device type
        /// so listeners can filter.
        /// </summary>
        private void NotifyDataSent(string msg, DateTime eventTime)
        {
            var evArgs = new SerialPortDataEventArgs
            {
                StringData = msg,
                ProxyId = Id,
                DeviceType = DeviceDescriptor.DeviceType,
                EventTime = eventTime
            };
            EventAggregator.GetEvent<SerialPortSentDataEvent>()
                .Publish(evArgs);
        }

        /// <summary>
        /// Port status messages such as "Closed" or "Opened ..." go out on SerialPortMsgEvent with
        /// the same tagging as sent data.
        /// </summary>
        private void NotifyPortMsg(string msg, DateTime eventTime)
        {
            var evArgs = new SerialPortDataEventArgs
            {
                StringData = msg,
                ProxyId = Id,
                DeviceType = DeviceDescriptor.DeviceType,
                EventTime = eventTime
            };
            EventAggregator.GetEvent<SerialPortMsgEvent>()
                .Publish(evArgs);
        }
    }

    /// <summary>
    /// Contract the device proxy factory and controllers use to build, configure and drive a proxy;
    /// the region below holds the building steps.
    /// </summary>
    public interface IDeviceProxy
    {
        public Guid Id { get; }
        public IDeviceDescriptor DeviceDescriptor { get; }
        public IDeviceConnection DeviceConnection { get; }
        public ISerialPort SerialPort { get; set; }
        public ICommander Commander { get; }
        public ICommander TxcvrCommander { get; }
        public IDeviceReader DeviceReader { get; set; }
        public bool IgnoreDevicePrompts { get; set; }
        public DeviceProxyAccessMode AccessMode { get; set; }
        public TimeSpan MaxCommunicationDelay { get; set; }
        public bool IsWaitingForPrompt { get; set; }

        public void Disable();
        public bool CanSetSerialPortFromSettings(object param);
        public void SetSerialPort(object param);
        public void SendText(SendTextArgs args);
        public void SendBlocking(string msg, TimeSpan blockTimeout);
        public void SendByDeadline(string msg, DateTime deadline);
        public bool Send(string s);
        public bool SendNow(string msg);
        public bool SendLastCharBy(DateTime deadline, string msg);
        public bool SendParameter(string param);
        public void ClearQueue();
        public void Connect(object param);
        public void Disconnect(object param);
        public void WaitForResponse(TimeSpan waitInterval);
        public void WaitForPrompt(TimeSpan waitInterval);
        public void TestConnection(object param);

        DateTime TimeLastCommunicationReceived { get; set; }
        bool IsWaitingForResponse { get; set; }

        #region DeviceProxy building
        void SetDeviceConnection(IDeviceConnection devCon);
        string GetRegistrationName();
        void SetCommander(ICommander commander);
        void SetTxcvrCommander(ICommander txCommander);
        void SetDeviceDescriptor(IDeviceDescriptor devDesc);
        void SetTxcvrApi(Api txcvrApi);
        void SetTxcvrResponder(IDeviceResponder responder);
        void SetTxcvrTemplates(List<Template> templates);
        void SetTemplates(List<Template> newTemplates);
        void SetResponder(IDeviceResponder responder);
        void SetApi(Api api);
        #endregion DeviceProxy building
    }

    /// <summary>
    /// Chooses how IsTimedOutWaitingForResponse judges silence: ReadOnly by elapsed time, WriteOnly
    /// never, ReadWrite by the response-timer flag.
    /// </summary>
    public enum DeviceProxyAccessMode
    {
        ReadWrite,
        ReadOnly,
        WriteOnly
    }

    /// <summary>
    /// Creates proxies by device type or from a descriptor, and unregisters the commands of all
    /// proxies.
    /// </summary>
    internal interface IDeviceProxyFactory
    {
        IDeviceProxy CreateDeviceProxy(DeviceType deviceType);
        void UnregisterAllProxyCommands();
        IDeviceProxy BuildDeviceProxy(IDeviceDescriptor devDescriptor);
    }
}
