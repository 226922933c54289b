/*
 * Turns user and program requests into commands for the mag and keeps the enabled state of the
 * command buttons in step with the instrument. Each action is a Prism DelegateCommand. Most
 * handlers pass a name registered in InitCharCommandCodes to LegacySendCommand, or write raw text
 * to the Proxy, and then tell the Proxy how long to wait for a reply or prompt. InitCommands must
 * run after construction and builds everything in order: codes, then commands, then registration,
 * then a first CanExecute refresh. Property changes on the mag and its connection re-query the
 * commands gathered in SamplingCommands and ConnectedCommands. Zeroing the depth sensor runs as a
 * chain of one-shot DispatcherTimer ticks that check the RF state between steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using Prism.Commands;

namespace ELREVEX.Communication.Commanders
{
    /// <summary>
    /// Adds the concrete command set to MagCommanderBase for a mag on the Original protocol.
    /// Handlers, code tables and gates are protected or virtual, so a derived commander can reuse
    /// or replace them, but it can't assume the mag or its connection is set.
    /// </summary>
    public class MagCommander : MagCommanderBase, ICommander
    {
        //dependencies
        protected IGPS Gps;
        /// <summary>
        /// Commands whose CanExecute depends on the connection state; RaiseIsConnectedChanged
        /// re-queries each of them. CreateDelegateCommand adds to this list, and
        /// CreateDelegateCommands replaces it as a whole.
        /// </summary>
        public List<DelegateCommand<object>> ConnectedCommands;
        /// <summary>
        /// Commands whose CanExecute also reads Mag.IsSampling. Only the MagIsNotSampling kind is
        /// added here, and that kind also goes into ConnectedCommands, so every entry here is in
        /// both lists.
        /// </summary>
        public List<DelegateCommand<object>> SamplingCommands;

        //command implementations
        // its only protected so derived classes can use the fields too, however, they can't assume that references to mag and connection will be non-null
        // and if initialized, where initalized
        protected DelegateCommand<object> _autoTuneOffCommand;
        protected DelegateCommand<object> _autoTuneOnCommand;
        protected DelegateCommand<object> _cancelCommand;
        protected DelegateCommand<object> _cancelDepthSensorScaleCommand;
        protected DelegateCommand<object> _changeDepthSensorScaleCommand;
        protected DelegateCommand<object> _decHourCommand;
        protected DelegateCommand<object> _decMinuteCommand;
        protected DelegateCommand<object> _decTuningCommand;
        protected DelegateCommand<object> _environmentTestCommand;
        protected DelegateCommand<object> _getAllStatusInfoCommand;
        protected DelegateCommand<object> _getDepthSensorScaleCommand;
        protected DelegateCommand<object> _getFirmwareChecksumCommand;
        protected DelegateCommand<object> _getSerialNumberCommand;
        protected DelegateCommand<object> _getSingleReadingCommand;
        protected DelegateCommand<object> _getStatusCommand;
        protected DelegateCommand<object> _getTimeCommand;
        protected DelegateCommand<object> _incHourCommand;
        protected DelegateCommand<object> _incMinuteCommand;
        protected DelegateCommand<object> _incTuningCommand;
        protected DelegateCommand<object> _resendLastReadingCommand;
        protected DelegateCommand<object> _resetSecondsCommand;
        protected DelegateCommand<object> _resetTimeCommand;
        protected DelegateCommand<object> _scanSensorsCommand;
        protected DelegateCommand<object> _sendRawMagCommandCommand;
        protected DelegateCommand<object> _setDepthSensorForCurrentDepthCommand;
        protected DelegateCommand<object> _setDepthSensorScaleCommand;
        protected DelegateCommand<object> _setSampleRateCommand;
        protected DelegateCommand<object> _setTimeCommand;
        protected DelegateCommand<object> _setTimeManuallyCommand;
        protected DelegateCommand<object> _startSamplingCommand;
        protected DelegateCommand<object> _stopSamplingCommand;
        protected DelegateCommand<object> _switchToBinaryModeCommand;
        protected DelegateCommand<object> _switchToTextModeCommand;
        protected DelegateCommand<object> _syncTimeCommand;
        protected DelegateCommand<object> _toggleDiagnosticModeCommand;
        protected DelegateCommand<object> _toggleLongDeflectCommand;
        protected DelegateCommand<object> _toggleOverhauserConnectionCommand;
        protected DelegateCommand<object> _togglePowerCommand;
        protected DelegateCommand<object> _toggleRfCommand;
        protected DelegateCommand<object> _turnRfOnCommand;
        protected DelegateCommand<object> _turnRfOffCommand;
        protected DelegateCommand<object> _tuneManuallyCommand;
        protected DelegateCommand<object> _zeroDepthSensorCommand;
        //private
        private DispatcherTimer _zeroDepthTimer;
        /// <summary>
        /// This timer and the zero-depth timer above are created on first use and then kept, each
        /// with a single Tick handler, so a later zeroing reuses them and doesn't stack more
        /// handlers.
        /// </summary>
        private DispatcherTimer _checkRfTimer;
        /// <summary>
        /// Creates both lists here as well as in CreateDelegateCommands, so a property change
        /// raised before InitCommands loops over empty lists instead of null. The connection
        /// handler attaches to the connection object Mag holds at this moment. No handler field
        /// exists yet, so InitCommands must be called before any command is used.
        /// </summary>
        public MagCommander(IMag mag, IGPS gps, ISyncMaster syncMaster, ITransceiver txcvr) : base(mag, syncMaster, txcvr)
        {
            Gps = gps;
            SamplingCommands = new List<DelegateCommand<object>>();
            ConnectedCommands = new List<DelegateCommand<object>>();

            Mag.PropertyChanged += Mag_PropertyChanged;
            Connection.PropertyChanged += MagConnection_PropertyChanged;
            // Marks this commander as speaking the Original mag protocol; what that changes is
            // handled in the base class.
            Protocol = Infrastructure.Mag.Protocols.Original;
        }
        protected override void LoadCommandList()
        {
            // Pairs each MagCommands id with a display name and a command object. The handler
            // fields are read when this runs, so a field that is still null, or is replaced later
            // by CreateDelegateCommands, stays as it was in this list, and the list must be
            // rebuilt after the commands are created. Only the sync-to-GPS entry creates its
            // command inline, with no CanExecute, so it is never disabled and neither refresh list
            // touches it.
            CommandList = new List<CommandListItem>
            {
                new CommandListItem(MagCommands.AutoTuneOff, "AutoTuneOff", _autoTuneOffCommand),
                new CommandListItem(MagCommands.AutoTuneOn, "AutoTuneOn", _autoTuneOnCommand),
                new CommandListItem(MagCommands.CancelCommand, "Cancel", _cancelCommand),
                new CommandListItem(MagCommands.GetTime, "GetTime", _getTimeCommand),
                new CommandListItem(MagCommands.SetSampleRate, "SetSampleRate", _setSampleRateCommand),
                new CommandListItem(MagCommands.SetTime, "SetTime", _setTimeCommand),
                new CommandListItem(MagCommands.SetTimeManually, "SetTimeManually", _setTimeManuallyCommand),
                new CommandListItem(MagCommands.StartSampling, "StartSampling", _startSamplingCommand),
                new CommandListItem(MagCommands.StopSampling, "StopSampling", _stopSamplingCommand),
                new CommandListItem(MagCommands.ToggleLongDeflect, "ToggleLongDeflect", _toggleLongDeflectCommand),
                new CommandListItem(MagCommands.ToggleRf, "ToggleRf", _toggleRfCommand),
                new CommandListItem(MagCommands.TuneManually, "TuneManually", _tuneManuallyCommand),
                new CommandListItem(MagCommands.ZeroDepthSensor, "ZeroDepthSensor", _zeroDepthSensorCommand),
                new CommandListItem(MagCommands.GetAllStatusInfo, "GetAllStatusInfo", _getAllStatusInfoCommand),
                new CommandListItem(MagCommands.GetFirmwareChecksum, "GetFirmwareChecksum", _getFirmwareChecksumCommand),
                new CommandListItem(MagCommands.GetSerialNumber, "GetSerialNumber", _getSerialNumberCommand),
                new CommandListItem(MagCommands.GetStatus, "GetStatus", _getStatusCommand),
                new CommandListItem(MagCommands.TurnRfOff, "TurnRfOff", _turnRfOffCommand),
                new CommandListItem(MagCommands.TurnRfOn, "TurnRfOn", _turnRfOnCommand),
                new CommandListItem(MagCommands.CancelDepthSensorScale, "CancelDepthSensorScale", _cancelDepthSensorScaleCommand),
                new CommandListItem(MagCommands.ChangeDepthSensorScale, "ChangeDepthSensorScale", _changeDepthSensorScaleCommand),
                new CommandListItem(MagCommands.DecHour, "DecHour", _decHourCommand),
                new CommandListItem(MagCommands.DecMinute, "DecMinute", _decMinuteCommand),
                new CommandListItem(MagCommands.DecTuning, "DecTuning", _decTuningCommand),
                new CommandListItem(MagCommands.EnvironmentTest, "EnvironmentTest", _environmentTestCommand),
                new CommandListItem(MagCommands.GetDepthSensorScale, "GetDepthSensorScale", _getDepthSensorScaleCommand),
                new CommandListItem(MagCommands.GetSingleReading, "GetSingleReading", _getSingleReadingCommand),
                new CommandListItem(MagCommands.IncHour, "IncHour", _incHourCommand),
                new CommandListItem(MagCommands.IncMinute, "IncMinute", _incMinuteCommand),
                new CommandListItem(MagCommands.IncTuning, "IncTuning", _incTuningCommand),
                new CommandListItem(MagCommands.ResendLastReading, "ResendLastReading", _resendLastReadingCommand),
                new CommandListItem(MagCommands.ResetSeconds, "ResetSeconds", _resetSecondsCommand),
                new CommandListItem(MagCommands.ResetTime, "ResetTime", _resetTimeCommand),
                new CommandListItem(MagCommands.SetDepthSensorForCurrentDepth, "SetDepthSensorForCurrentDepth", _setDepthSensorForCurrentDepthCommand),
                new CommandListItem(MagCommands.SetDepthSensorScale, "SetDepthSensorScale", _setDepthSensorScaleCommand),
                new CommandListItem(MagCommands.SwitchToBinaryMode, "SwitchToBinaryMode", _switchToBinaryModeCommand),
                new CommandListItem(MagCommands.SwitchToTextMode, "SwitchToTextMode", _switchToTextModeCommand),
                new CommandListItem(MagCommands.SyncToInternalGps, "SyncToInternalGPS", new DelegateCommand<object>(SyncToInternalGPS)),
                new CommandListItem(MagCommands.ToggleDiagnosticMode, "ToggleDiagnosticMode", _toggleDiagnosticModeCommand),
                new CommandListItem(MagCommands.ToggleOverhauser, "ToggleOverhauserConnection", _toggleOverhauserConnectionCommand),
                new CommandListItem(MagCommands.SendText, "SendRawMag", _sendRawMagCommandCommand),
            };
        }
        protected override void UnsubscribeFromEvents()
        {
            // Detaches both handlers the constructor attached. Mag_PropertyChanged calls this when
            // the Proxy is gone, so later changes stop reaching this instance.
            Mag.PropertyChanged -= Mag_PropertyChanged;
            Connection.PropertyChanged -= MagConnection_PropertyChanged;
        }
        protected sealed override IDeviceConnection Connection
        {
            // Reads go straight to Mag.Connection, so the connection always follows the mag
            // object; the setter hands the value to the base class.
            get { return Mag.Connection; }
            set { base.Connection = value; }
        }
        public override void InitCommands()
        {
            // Order matters: commands created in CreateDelegateCommands are added to the refresh
            // lists, and the two Raise calls only reach commands that are already in those lists.
            InitCharCommandCodes();
            CreateDelegateCommands();
            RegisterCommands();
            // Raised once at the end so anything already bound asks each command for CanExecute
            // and starts with the right enabled state.
            RaiseIsSamplingChanged();
            RaiseIsConnectedChanged();
        }
        protected void MagConnection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named IsConnected refreshes ConnectedCommands; every other connection
            // property name is ignored.
            if (e.PropertyName == nameof(Connection.IsConnected))
            {
                RaiseIsConnectedChanged();
            }
        }
        protected void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles sampling on/off and sample-rate changes. It resets how long the Proxy may go
            // without hearing from the mag, then refreshes the commands that depend on sampling.
            if ((e.PropertyName == nameof(Mag.IsSampling)) || (e.PropertyName == nameof(Mag.SampleRate)))
            {
                // proxy can be set to null during unit tests
                if (Proxy == null)
                {
                    UnsubscribeFromEvents();
                    return;
                }

                if (Mag.IsSampling)
                {
                    // While sampling, the limit is one sample period but never less than 3 s. At
                    // 0.1 Hz the limit is 1/0.1 = 10 s; at 1 Hz it is max(1, 3) = 3 s.
                    Proxy.MaxCommunicationDelay = TimeSpan.FromSeconds(Math.Max(1 / Mag.SampleRate, 3));
                }
                else
                {
                    // When the mag is idle, the limit comes from the app setting
                    // Mag.MaxCommunicationDelay, with "1" passed as the default. Convert.ToInt32
                    // reads it as a whole number of seconds.
                    Proxy.MaxCommunicationDelay = TimeSpan.FromSeconds(Convert.ToInt32(Infrastructure.Utils.SafeGetAppSetting("Mag.MaxCommunicationDelay", "1")));
                }
                RaiseIsSamplingChanged();
            }
        }
        protected void RaiseIsConnectedChanged()
        {
            // Calls RaiseCanExecuteChanged on each connection-gated command, so bound controls ask
            // it again whether it can run.
            foreach (var command in ConnectedCommands)
            {
                command.RaiseCanExecuteChanged();
            }
        }
        protected void RaiseIsSamplingChanged()
        {
            // Calls RaiseCanExecuteChanged on the commands that are gated on sampling; these are
            // all in ConnectedCommands too.
            foreach (var command in SamplingCommands)
            {
                command.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Builds a command and picks its gate by a string key. Each recognised key also adds the
        /// command to the refresh lists that match the state its gate reads. Any other string,
        /// including an empty one, gives a command with no CanExecute that is always enabled and
        /// sits in neither list.
        /// </summary>
        public DelegateCommand<object> CreateDelegateCommand(Action<object> implementationMethod, string canExecuteMethod)
        {
            DelegateCommand<object> command;
            if (canExecuteMethod == "MagIsNotSampling")
            {
                // This gate reads both IsSampling and ConnectionStatus, so the command goes into
                // both lists and is re-queried when either one changes.
                command = new DelegateCommand<object>(implementationMethod, CanExecuteIfMagIsNotSampling);
                SamplingCommands.Add(command);
                ConnectedCommands.Add(command);
            }
            else if (canExecuteMethod == "MagIsConnected")
            {
                command = new DelegateCommand<object>(implementationMethod, CanExecuteIfMagIsConnected);
                ConnectedCommands.Add(command);
            }
            else if (canExecuteMethod == "MagIsResponsive")
            {
                command = new DelegateCommand<object>(implementationMethod, CanExecuteIfMagIsResponsive);
                ConnectedCommands.Add(command);
            }
            else if (canExecuteMethod == "AllowAutomaticCommands")
            {
                command = new DelegateCommand<object>(implementationMethod, CanExecuteIfAllowsAutomaticCommands);
                ConnectedCommands.Add(command);
            }
            else
            {
                //no canExecute func - always executes
                command = new DelegateCommand<object>(implementationMethod);
            }
            return command;
        }
        protected virtual void CreateDelegateCommands()
        {
            // Replaces both lists first, so a second call drops the commands from the first call
            // and only the current commands are refreshed.
            SamplingCommands = new List<DelegateCommand<object>>();
            ConnectedCommands = new List<DelegateCommand<object>>();

            _sendRawMagCommandCommand = CreateDelegateCommand(SendText, "");
            _cancelCommand = CreateDelegateCommand(Cancel, "");
            _togglePowerCommand = CreateDelegateCommand(TogglePower, "");
            _getTimeCommand = CreateDelegateCommand(GetTime, "MagIsConnected");
            _scanSensorsCommand = CreateDelegateCommand(ScanSensors, "MagIsConnected");
            // Built directly rather than through CreateDelegateCommand, so Set Time has no gate
            // and is in neither list. SetTime checks the connection itself.
            _setTimeCommand = new DelegateCommand<object>(SetTime);
            _setTimeManuallyCommand = CreateDelegateCommand(SetTimeManually, "MagIsResponsive");
            // The MagIsNotSampling commands here are the single reading, the status query and the
            // depth-scale commands; they are disabled while the mag cycles.
            _getSingleReadingCommand = CreateDelegateCommand(GetSingleReading, "MagIsNotSampling");
            _setSampleRateCommand = CreateDelegateCommand(SetSampleRate, "MagIsConnected");
            _stopSamplingCommand = CreateDelegateCommand(StopSampling, "MagIsConnected");
            _startSamplingCommand = CreateDelegateCommand(StartSampling, "MagIsConnected");
            _zeroDepthSensorCommand = CreateDelegateCommand(ZeroDepthSensor, "MagIsResponsive");
            _setDepthSensorScaleCommand = CreateDelegateCommand(SetDepthSensorScale, "MagIsNotSampling");
            _setDepthSensorForCurrentDepthCommand = CreateDelegateCommand(SetDepthSensorForCurrentDepth, "MagIsNotSampling");
            _getDepthSensorScaleCommand = CreateDelegateCommand(GetDepthSensorScale, "MagIsNotSampling");
            _changeDepthSensorScaleCommand = CreateDelegateCommand(ChangeDepthSensorScale, "MagIsNotSampling");
            _cancelDepthSensorScaleCommand = CreateDelegateCommand(CancelDepthSensorScale, "MagIsNotSampling");
            _getAllStatusInfoCommand = CreateDelegateCommand(GetAllStatus, "MagIsConnected");
            _getStatusCommand = CreateDelegateCommand(GetStatus, "MagIsNotSampling");
            _environmentTestCommand = CreateDelegateCommand(EnvironmentTest, "MagIsConnected");
            _autoTuneOffCommand = CreateDelegateCommand(AutoTuneOff, "MagIsConnected");
            _autoTuneOnCommand = CreateDelegateCommand(AutoTuneOn, "MagIsConnected");
            _tuneManuallyCommand = CreateDelegateCommand(TuneManually, "MagIsConnected");
            _incTuningCommand = CreateDelegateCommand(IncTuning, "MagIsConnected");
            _decTuningCommand = CreateDelegateCommand(DecTuning, "MagIsConnected");
            _toggleRfCommand = CreateDelegateCommand(ToggleRf, "MagIsConnected");
            _toggleOverhauserConnectionCommand = CreateDelegateCommand(ToggleOverhauserConnection, "MagIsConnected");
            _toggleLongDeflectCommand = CreateDelegateCommand(ToggleLongDeflect, "MagIsConnected");
            _incHourCommand = CreateDelegateCommand(IncHour, "MagIsConnected");
            _decHourCommand = CreateDelegateCommand(DecHour, "MagIsConnected");
            _incMinuteCommand = CreateDelegateCommand(IncMinute, "MagIsConnected");
            _decMinuteCommand = CreateDelegateCommand(DecMinute, "MagIsConnected");
            _resetSecondsCommand = CreateDelegateCommand(ResetSeconds, "MagIsConnected");
            _resetTimeCommand = CreateDelegateCommand(ResetTime, "MagIsConnected");
            _resendLastReadingCommand = CreateDelegateCommand(ResendLastReading, "MagIsConnected");
            _getSerialNumberCommand = CreateDelegateCommand(GetSerialNumber, "MagIsConnected");
            _getFirmwareChecksumCommand = CreateDelegateCommand(GetFirmwareChecksum, "MagIsConnected");
            _switchToBinaryModeCommand = CreateDelegateCommand(SwitchToBinaryMode, "MagIsConnected");
            _switchToTextModeCommand = CreateDelegateCommand(SwitchToTextMode, "MagIsConnected");
            _toggleDiagnosticModeCommand = CreateDelegateCommand(ToggleDiagnosticMode, "MagIsConnected");
            _syncTimeCommand = CreateDelegateCommand(SyncTime, "MagIsConnected");
            _turnRfOnCommand = CreateDelegateCommand(TurnRfOn, "MagIsConnected");
            _turnRfOffCommand = CreateDelegateCommand(TurnRfOff, "MagIsConnected");
        }
        protected virtual void InitCharCommandCodes()
        {
            // Maps readable command names to the single characters the mag accepts. TryAdd leaves
            // a name that is already present unchanged, so the first value added for a name wins
            // and a repeat call adds nothing.
            MagCommandCodes.TryAdd("Auto Tuning Off", "y");
            MagCommandCodes.TryAdd("Auto Tuning On", "x");
            MagCommandCodes.TryAdd("Connect/Disconnect Overhauser Sensor", "E");
            MagCommandCodes.TryAdd("Decrement Hour", "H");
            MagCommandCodes.TryAdd("Decrement Minute", "M");
            MagCommandCodes.TryAdd("Decrement Tuning", "<");
            MagCommandCodes.TryAdd("Disable/Enable/Force Long Deflect", "K");
            MagCommandCodes.TryAdd("Enter Tuning Value Manually", "L");
            MagCommandCodes.TryAdd("Toggle Diagnostic Mode", @"\");
            MagCommandCodes.TryAdd("Get Firmware Checksum", "%");
            // The time query is a single space, and "Toggle RF" and "Turn RF Off" below share the
            // code "r".
            MagCommandCodes.TryAdd("Get Time", " ");
            MagCommandCodes.TryAdd("Get Towfish Serial Number", "!");
            MagCommandCodes.TryAdd("Increment Hour", "h");
            MagCommandCodes.TryAdd("Increment Minute", "m");
            MagCommandCodes.TryAdd("Increment Tuning", ">");
            MagCommandCodes.TryAdd("Perform Environment Test", "O");
            MagCommandCodes.TryAdd("Reset Seconds", "w");
            MagCommandCodes.TryAdd("Reset Time", "W");
            MagCommandCodes.TryAdd("Retransmit Last Reading", "G");
            MagCommandCodes.TryAdd("Scan Sensors", "D");
            // These cycle-time names are exactly the strings ConvertSampleRateToCommandText
            // returns, so ConvertSampleRateToCommandCode can look up their codes.
            MagCommandCodes.TryAdd("Set 10-second Cycle Time", "6");
            MagCommandCodes.TryAdd("Set 1-second Cycle Time", "3");
            MagCommandCodes.TryAdd("Set 250ms - Cycle Time", "1");
            MagCommandCodes.TryAdd("Set 3-second Cycle Time", "4");
            MagCommandCodes.TryAdd("Set 500ms - Cycle Time", "2");
            MagCommandCodes.TryAdd("Set 5-second Cycle Time", "5");
            MagCommandCodes.TryAdd("Set Depth Sensor Scale", "P");
            MagCommandCodes.TryAdd("Set Depth Sensor Zero Pressure", "p");
            MagCommandCodes.TryAdd("Set Time", "T");
            MagCommandCodes.TryAdd("Status", "S");
            MagCommandCodes.TryAdd("Stop Cycling", "0");
            MagCommandCodes.TryAdd("Switch to Binary Mode", "@");
            MagCommandCodes.TryAdd("Switch to Text Mode from Binary Mode", "#");
            MagCommandCodes.TryAdd("Sync with internal gps", "g");
            // This code comes from MagCommands rather than a literal. SyncToInternalGPS sends it
            // when the mag has no GPS of its own but the transceiver has one.
            MagCommandCodes.TryAdd("Sync with transceiver", Infrastructure.Commands.MagCommands.TransceiverSyncCode);
            MagCommandCodes.TryAdd("Take Single Reading", "F");
            MagCommandCodes.TryAdd("Toggle RF", "r");
            MagCommandCodes.TryAdd("Turn RF Off", "r");
            MagCommandCodes.TryAdd("Turn RF On", "R");
        }
        protected void TogglePower(object param)
        {
            // Sends a MagCommands constant directly through Send, not by a name from the table
            // above.
            Send(Infrastructure.Commands.MagCommands.TogglePowerCode);
        }

        protected virtual void ScanSensors(object param)
        {
            // A scan while sampling asks the user first. OK stops sampling and then scans; Cancel
            // returns without sending anything.
            if (Mag.IsSampling)
            {
                if(MessageBox.Show("Scanning the sensors will turn off sampling. Ok?", "Command Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    StopSampling();
                }
                else
                {
                    return;
                }
            }
            LegacySendCommand("Scan Sensors");
            // Waits up to 3 s for the mag to answer the scan.
            Proxy.WaitForResponse(TimeSpan.FromSeconds(3));
        }
        /// <summary>
        /// Moves a time forward by the sync master's command delay and then up to the next whole
        /// second. With a 250 ms delay, 12:00:00.400 becomes 12:00:00.650 and then 12:00:01.000. A
        /// time already on a whole second still gets a full 1000 ms added.
        /// </summary>
        protected DateTime AddCommDelay(DateTime time)
        {
            DateTime shiftedTime = time.Add(SyncMaster.SetTimeCommandDelay);
            TimeSpan fillToNextSecond = TimeSpan.FromMilliseconds(1000 - shiftedTime.Millisecond);
            shiftedTime = shiftedTime.Add(fillToNextSecond);
            return shiftedTime;
        }
        protected void SetTime(object dateTime)
        {
            // Using 'as' turns a null or non-DateTime argument into null, and the current UTC time
            // is used in its place.
            DateTime? givenTime = dateTime as DateTime?;
            if (!Connection.IsConnected)
            {
                User.Tell("Mag disconnected.\nCan't set mag clock.");
                return;
            }
            TimeSettingParameter = givenTime ?? DateTime.UtcNow;
            LegacySendCommand("Set Time");
            // The target time may lie ahead of the survey clock, and the prompt wait covers that
            // gap plus 2 s. A target 5 s after SurveyTime waits up to 7 s; a target already past
            // is clamped to 0 and waits 2 s.
            TimeSpan waitTime = TimeSettingParameter.Subtract(SyncMaster.SurveyTime);
            if (waitTime < TimeSpan.Zero)
            {
                waitTime = TimeSpan.Zero;
            }
            Proxy.WaitForPrompt(waitTime + TimeSpan.FromMilliseconds(2000));
        }
        protected void SetTimeManually(object param)
        {
            // An argument that isn't a DateTime is ignored without a message.
            if (!(param is DateTime)) return;
            DateTime givenTime = (DateTime)param;
            if (!Connection.IsConnected)
            {
                User.Tell("Mag disconnected.\nCan't set mag clock.");
                return;
            }
            TimeSettingParameter = givenTime;
            // Switches the sync master to manual mode and turns off its automatic synchronization
            // before sending the time, then waits a fixed 2 s for the prompt.
            SyncMaster.SyncDevice = SyncDevices.Manual;
            SyncMaster.AutoSynchronize = false;
            LegacySendCommand("Set Time");
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(2000));
        }
        protected void GetSingleReading(object param)
        {
            // Sends the single-reading code with no wait; its command is enabled only while the
            // mag isn't sampling.
            LegacySendCommand("Take Single Reading");
        }
        protected void ZeroDepthSensor(object param)
        {
            // A pod array zeroes each pressure node with a "$dzro" line. Any other mag type goes
            // through an RF check first, driven by timers so the UI thread is not blocked.
            if (!Mag.Connection.IsConnected)
            {
                User.Tell("Mag disconnected.\nCan't zero depth sensor");
                return;
            }

            if (Mag.Structure.MagType == MagType.PodArray)
            {
                // Picks the nodes that have at least one enabled pressure sensor and sends one
                // line per node with its serial number. If no node matches, nothing is sent and no
                // message appears.
                foreach (var node in Mag.Structure.NodeList.Where(n => n.Sensors.Any(s => s.Type == SensorType.Pressure && s.IsEnabled)))
                {
                    if (node != null)
                        Send("$dzro," + node.SerialNumber + ",1\r");
                    else User.Tell("Could not find a depth sensor to zero.", MessageTypes.Error);
                }
            }
            else
            {
                if (Mag.IsSampling)
                {
                    MessageBox.Show("Cannot zero depth sensor while sampling.\nTurn off sampling.", "Zero Depth Warning", MessageBoxButton.OK);
                    return;
                }

                // Sets the RF state to unknown before the toggle. CheckRfAndZero later reads
                // whatever value has been set by the time its timer fires.
                Mag.IsRfOn = null;
                ToggleRf();
                // Checks back after AppSettings.CheckRfResponseTimeOut milliseconds instead of
                // waiting here.
                CheckRfAndZeroAfter(AppSettings.CheckRfResponseTimeOut);
            }
        }
        private void TurnRfOffAfter(TimeSpan delay)
        {
            // Acts only when RF is known to be on; a null or false IsRfOn sends nothing.
            if (!(Mag.IsRfOn ?? false)) return;
            Proxy.SendBlocking("r", delay);
            // "D" is the Scan Sensors code from the table above, sent after the RF-off character.
            Proxy.Send("D");
        }
        private void CheckRfAndZeroAfter(int milliseconds)
        {
            // The timer is made once and its handler attached once; later calls only reset the
            // interval and start it again.
            if (_checkRfTimer == null)
            {
                _checkRfTimer = new DispatcherTimer();
                _checkRfTimer.Tick += CheckRfAndZero;
            }

            _checkRfTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            _checkRfTimer.Start();
        }
        private void CheckRfAndZero(object sender, EventArgs args)
        {
            // Stopping first makes the timer one-shot. If RF still isn't known to be on, RF is
            // toggled again and the final step waits one more timeout; otherwise zeroing finishes
            // at once.
            _checkRfTimer?.Stop();
            if (!(Mag.IsRfOn ?? false))
            {
                ToggleRf();
                FinishZeroDepthAfter(AppSettings.CheckRfResponseTimeOut);
            }
            else FinishZeroDepth();
        }
        /// <summary>
        /// Same lazy one-shot timer pattern as CheckRfAndZeroAfter, but it ends in FinishZeroDepth.
        /// </summary>
        protected void FinishZeroDepthAfter(int milliseconds)
        {
            if (_zeroDepthTimer == null)
            {
                _zeroDepthTimer = new DispatcherTimer();
                _zeroDepthTimer.Tick += FinishZeroDepth;
            }

            _zeroDepthTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            _zeroDepthTimer.Start();
        }
        /// <summary>
        /// The optional parameters let this method serve as the timer's Tick handler and also be
        /// called directly. It warns when RF is unknown or off but still sends the zero-pressure
        /// command, then waits up to 300 ms for the prompt.
        /// </summary>
        protected void FinishZeroDepth(object sender = null, EventArgs args = null)
        {
            _zeroDepthTimer?.Stop();
            if (Mag.IsRfOn == null)
                User.Tell("Could not determine power mode. Accuracy may be reduced if in idle mode.", MessageTypes.Error);
            else if (!Mag.IsRfOn.Value)
                User.Tell("Setting Zero Depth in idle power mode. Accuracy may be reduced.", MessageTypes.Error);

            LegacySendCommand("Set Depth Sensor Zero Pressure");
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(300));
        }
        protected void SetDepthSensorScale(object param)
        {
            // Starts the depth-scale dialog on the mag and waits up to 1 s for its prompt; the
            // adjust-constants question is answered by ChangeDepthSensorScale or
            // CancelDepthSensorScale.
            LegacySendCommand("Set Depth Sensor Scale");
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(1000));
        }
        protected void SetDepthSensorForCurrentDepth(object oDepth)
        {
            // Unboxes straight to int, so the argument must be a boxed int; null or another
            // numeric type, such as a double, throws.
            int depth = (int)oDepth;
            // Variable KeelOffset when depth is being set
            Mag.PressureSensorPresetParameter = Mag.Structure.IsGradiometer ? 4 : 7;
            Mag.PressureSensorCurrentDepthParameter = depth;   // user providing actual depth
            LegacySendCommand("Set Depth Sensor Scale");
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(1000));
        }
        protected void GetDepthSensorScale(object param)
        {
            // Do not set the Pressure Scale but get the current pressure/depth-cal. constants
            Mag.CalibratePressureSensorPromptResponse = "N";
            // Sends the same name as SetDepthSensorScale; only the preset prompt answer stored on
            // the mag just above differs.
            LegacySendCommand("Set Depth Sensor Scale");
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(500));
        }
        protected void ChangeDepthSensorScale(object param)
        {
            /*
             * Q: Adjust depth sensor constants?(Y/N)
             * A: Yes to adjust.
             */
            Send("Y");
        }
        protected void CancelDepthSensorScale(object param)
        {
            /*
             * Q: Adjust depth sensor constants?(Y/N)
             * A: No.
             */
            Send("N");
        }
        protected virtual void GetAllStatus(object toggleSampling)
        {
            // Sampling is resumed at the end only if the mag was sampling and the argument is
            // boxed true. A null or non-bool argument counts as false, so the status sweep leaves
            // the mag stopped.
            bool restartSampling = (Mag.IsSampling && (toggleSampling is bool ? (bool)toggleSampling : false));
            // Refuses while another command is still waiting for a prompt, so two sequences never
            // interleave on the line.
            if (Proxy.IsWaitingForPrompt)
            {
                User.Tell("Mag busy.\nTry to get status update later.", MessageTypes.Warning);
                return;
            }
            // Drops queued sends and prefixes cancel codes, so the mag leaves any half-entered
            // dialog before the status sequence begins.
            Proxy.ClearQueue();
            string cancelCodes = "";
            PrefaceWithCancelCodes(ref cancelCodes);
            Proxy.Send(cancelCodes);
            Proxy.SendBlocking("0", TimeSpan.FromMilliseconds(300)); // stop sampling the mag
            Proxy.Send(" "); //time
            Proxy.Send("%"); //firmware checksum
            Proxy.Send("!"); //SN'S
            Proxy.SendBlocking("S", TimeSpan.FromMilliseconds(300));  //status
            Proxy.SendBlocking("D", TimeSpan.FromMilliseconds(300)); //scan sensors..
            Proxy.SendBlocking("$!!!!\r\n", TimeSpan.FromMilliseconds(300));  //original status       
            if (restartSampling)
                Proxy.Send(ConvertSampleRateToCommandCode(Mag.SampleRate));//restart sampling if needed
            // A single 500 ms response wait covers the whole queued sequence.
            Proxy.WaitForResponse(TimeSpan.FromMilliseconds(500));
        }
        protected virtual void GetStatus(object param)
        {
            // Sends the Status code "S"; the 1000 passed here is also used by most of the one-key
            // commands below.
            LegacySendCommand("Status", 1000);
        }
        protected void EnvironmentTest(object param)
        {
            // Sends "O", the environment-test code, through the same path as GetStatus.
            LegacySendCommand("Perform Environment Test", 1000);
        }
        protected void AutoTuneOff(object param)
        {
            // Cancels any open dialog, sends "y" (auto tuning off), queues "S" with a deadline 100
            // ms from now, then waits up to 1 s for the prompt.
            string cancelCodes = "";
            PrefaceWithCancelCodes(ref cancelCodes);
            Proxy.Send(cancelCodes);
            Proxy.Send("y");
            Proxy.SendByDeadline("S", DateTime.UtcNow + TimeSpan.FromMilliseconds(100));
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(1000)); //Note response is long awaited
        }
        protected void AutoTuneOn(object param)
        {
            // Same sequence as AutoTuneOff, with "x" (auto tuning on) in place of "y".
            string cancelCodes = "";
            PrefaceWithCancelCodes(ref cancelCodes);
            Proxy.Send(cancelCodes);
            Proxy.Send("x");
            Proxy.SendByDeadline("S", DateTime.UtcNow + TimeSpan.FromMilliseconds(100));
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(1000));
        }
        protected void TuneManually(object param)
        {
            // Turns auto tuning off with "y" and then, by a 100 ms deadline, sends "L" to open
            // manual tuning entry; the value itself is typed in afterwards.
            string cancelCodes = "";
            PrefaceWithCancelCodes(ref cancelCodes);
            Proxy.Send(cancelCodes);
            Proxy.Send("y");
            Proxy.SendByDeadline("L", DateTime.UtcNow + TimeSpan.FromMilliseconds(100));
            Proxy.WaitForPrompt(TimeSpan.FromMilliseconds(1000));
        }
        protected void IncTuning(object param)
        {
            // Sends ">" to raise the tuning by one step; DecTuning below sends "<".
            LegacySendCommand("Increment Tuning", 1000);
        }
        protected void DecTuning(object param)
        {
            LegacySendCommand("Decrement Tuning", 1000);
        }
        protected void TurnRfOff(object param = null)
        {
            // A TimeSpan argument turns RF off only if it is known to be on, after that delay. Any
            // other argument sends the code "r", the same code ToggleRf uses.
            if (param is TimeSpan)
            {
                TimeSpan delay = (TimeSpan)param;
                TurnRfOffAfter(delay);
            }
            else
            {
                LegacySendCommand("Turn RF Off");
            }
        }
        protected void TurnRfOn(object param = null)
        {
            // Sends "R", the only RF code in the table that is not shared.
            LegacySendCommand("Turn RF On");
        }
        protected void ToggleRf(object param = null)
        {
            // A TimeSpan, or an int in milliseconds (for example 500 becomes 0.5 s), only turns RF
            // off, and only when it is known to be on. With no delay, "r" is sent through
            // LegacySendCommandLine.
            if (param is TimeSpan)
            {
                TimeSpan delay = (TimeSpan)param;
                TurnRfOffAfter(delay);
            }
            else if (param is int)
            {
                int delay = (int)param;
                TurnRfOffAfter(TimeSpan.FromMilliseconds(delay));
            }
            else LegacySendCommandLine("r", "Toggle RF or off", 1000, true);
        }
        protected void ToggleOverhauserConnection(object param)
        {
            // Sends "E", which toggles the Overhauser sensor connection.
            LegacySendCommand("Connect/Disconnect Overhauser Sensor", 1000);
        }
        protected void ToggleLongDeflect(object param)
        {
            // Sends "K"; the mag's reply says which long-deflect mode is now active.
            LegacySendCommand("Disable/Enable/Force Long Deflect", 1000);
        }
        /* time cmd stuff*/
        protected void IncHour(object param)
        {
            // The clock commands from here down to ResetTime step the mag clock one unit per call
            // with the characters h, H, m, M, w and W; they don't touch TimeSettingParameter or
            // the sync master.
            LegacySendCommand("Increment Hour", 1000);
        }
        protected void DecHour(object param)
        {
            LegacySendCommand("Decrement Hour", 1000);
        }
        protected void IncMinute(object param)
        {
            LegacySendCommand("Increment Minute", 1000);
        }
        protected void DecMinute(object param)
        {
            LegacySendCommand("Decrement Minute", 1000);
        }
        protected void ResetSeconds(object param)
        {
            LegacySendCommand("Reset Seconds", 1000);
        }
        protected void ResetTime(object param)
        {
            LegacySendCommand("Reset Time", 1000);
        }
        protected void ResendLastReading(object param)
        {
            // Sends "G", which asks the mag to repeat its last reading.
            LegacySendCommand("Retransmit Last Reading", 1000);
        }
        protected void GetSerialNumber(object param)
        {
            LegacySendCommand("Get Towfish Serial Number", 1000);
        }
        protected void GetFirmwareChecksum(object param)
        {
            LegacySendCommand("Get Firmware Checksum", 1000);
        }
        protected void SwitchToBinaryMode(object param)
        {
            // Sends "@". Switching back from binary needs "#" through SwitchToTextMode.
            LegacySendCommand("Switch to Binary Mode", 1000);
        }
        protected void SwitchToTextMode(object param)
        {
            LegacySendCommand("Switch to Text Mode from Binary Mode", 1000);
        }
        protected void ToggleDiagnosticMode(object param)
        {
            // Sends the backslash code, which switches diagnostic mode on or off.
            LegacySendCommand("Toggle Diagnostic Mode", 1000);
        }
        //canExecute functions
        protected bool CanExecuteIfAllowsAutomaticCommands<T>(T param)
        {
            // Uses the connected gate and also requires the mag structure's AllowAutomaticCommands
            // flag; a change to that flag alone does not trigger a refresh in this class.
            return CanExecuteIfMagIsConnected(param) && Mag.Structure.AllowAutomaticCommands;
        }
        protected bool CanExecuteIfMagIsConnected<T>(T o) // can't send commands to Mag unless connected and not awaiting a response
        {
            if (Mag == null || Proxy == null) return false;
            if (Proxy.IsWaitingForPrompt) return false;
            // NoResponse still counts as connected here, so these commands remain enabled when the
            // mag is silent but the link is up.
            return ((Connection.ConnectionStatus == DeviceConnectionStatus.Connected) || (Connection.ConnectionStatus == DeviceConnectionStatus.NoResponse));
        }
        protected bool CanExecuteIfMagIsResponsive<T>(T o)
        {
            if (Mag == null || Proxy == null) return false;
            if (Proxy.IsWaitingForPrompt) return false;
            // Stricter than the connected gate: only a fully Connected status passes, so
            // NoResponse disables these commands.
            return (Connection.ConnectionStatus == DeviceConnectionStatus.Connected);
        }
        protected bool CanExecuteIfMagIsNotSampling<T>(T o)
        {
            // other commands than start and stop are disabled  while sampling as the byte prefect sequences required don't transfer well
            if (Mag == null) return false;
            if (Proxy.IsWaitingForPrompt) return false;
            // Accepts any connection status except Disconnected, NoResponse included, and only
            // while the mag isn't sampling.
            return (!Mag.IsSampling) && (Connection.ConnectionStatus != DeviceConnectionStatus.Disconnected);
        }
        protected override void StartSampling(object param)
        {
            // A null argument means logging is wanted. The flag is stored on the mag so
            // IsOkayToSample and any later restart can read it.
            bool isLoggingWanted = ((bool?)param).GetValueOrDefault(true);
            Mag.IsLoggingWanted = isLoggingWanted;
            StartSampling();
        }
        protected override void StartSampling()
        {
            // While a prompt is awaited, nothing is sent. The user is warned only when sampling
            // isn't already on, so a repeat request during sampling is ignored without a message.
            if (Proxy.IsWaitingForPrompt)
            {
                if (Mag.SamplingState != SamplingState.On)
                {
                    User.Tell("Bob is waiting for a prompt from the mag.\n Try again later.", MessageTypes.Warning);
                }
                return;
            }
            if (!IsOkayToSample(Mag.IsLoggingWanted))
            {
                // A failed precondition also sends Stop Cycling and marks sampling Off, so the mag
                // is not left in a half-started state.
                StopSampling();
                return;
            }
            string sampleCmdText = ConvertSampleRateToCommandText(Mag.SampleRate);
            LegacySendCommand(sampleCmdText);
            // A Starting state is kept as it is. Otherwise the state is set to Starting.
            if (Mag.SamplingState != SamplingState.Starting)
                Mag.SetSamplingState(SamplingState.Starting);
            // The response wait is a little over one cycle, but at least 3.5 s. At 0.1 Hz, step =
            // 10 s and the wait is 10.2 s; at 1 Hz, step = 1 s and the wait is 3.5 s.
            double step = 1 / Mag.SampleRate;
            //we've got to wait till it times out and responds with prompt
            // set at a bit more than one cycle
            TimeSpan maxWaitDelayAllowed = TimeSpan.FromSeconds(step > 3.5 ? step + 0.2 : 3.5);
            Proxy.WaitForResponse(maxWaitDelayAllowed);
        }
        protected bool IsOkayToSample(bool isLoggingWanted)
        {
            // Checks run in order, and the first failure stops the rest: connection, survey-time
            // year, node configuration, then GPS.
            if (Mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                User.Tell("Mag is disconnected. Can't start sampling");
                return false;
            }
            if (SyncMaster.SurveyTime.Year < 1900)
            {
                MessageBox.Show("Cannot log times earlier than the year 1900.\n Check time sync and year setting.", "Date Time Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (!Mag.Structure.NodeList.IsValid())
            {
                MessageBox.Show("Can't start sampling, the configuration is not valid.", "Configuration Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Asks only when logging is wanted, the external GPS is disconnected and the structure
            // has no internal GPS. A null answer from User.Ask counts as no.
            if ((!Gps.Connection.IsConnected) && (!Mag.Structure.HasInternalGPS) && isLoggingWanted)
            {
                return User.Ask(Question.LogWithoutGps).GetValueOrDefault();
            }
            return true;
        }
        protected string ConvertSampleRateToCommandCode(double dRate)
        {
            // If the text has no entry in MagCommandCodes, TryGetValue leaves the code null and
            // null is returned.
            MagCommandCodes.TryGetValue(ConvertSampleRateToCommandText(dRate), out var code);
            return code;
        }
        protected string ConvertSampleRateToCommandText(double dRate)
        {
            string commandText;

            // The rate is scaled by 10 and rounded with Convert.ToInt32, which rounds halves to
            // even. So 0.1 Hz maps to 1 (10-second), 2 Hz to 20 (500 ms) and 4 Hz to 40 (250 ms).
            // Unlisted rates such as 0.5 Hz (5), and 0.25 Hz (2.5 rounded to 2, which gives
            // 5-second), follow the same table.
            switch (Convert.ToInt32(dRate * 10))
            {
                case 1:
                    commandText = "Set 10-second Cycle Time";
                    break;
                case 2:
                    commandText = "Set 5-second Cycle Time";
                    break;
                case 3:
                    commandText = "Set 3-second Cycle Time";
                    break;
                case 10:
                    commandText = "Set 1-second Cycle Time";
                    break;
                case 20:
                    commandText = "Set 500ms - Cycle Time";
                    break;
                case 40:
                    commandText = "Set 250ms - Cycle Time";
                    break;
                // Any rate not in the table falls back to the 1-second cycle.
                default:
                    commandText = "Set 1-second Cycle Time";
                    break;
            }
            return commandText;
        }
        protected override void StopSampling()
        {
            // Sends "0", the Stop Cycling code.
            LegacySendCommand("Stop Cycling");
            // The state is set to Off right away, without waiting for the mag to confirm.
            Mag.SetSamplingState(SamplingState.Off);
            //we've got to wait till it times out and responds with prompt
            Proxy.WaitForResponse(TimeSpan.FromMilliseconds(2000));
        }
        protected override void StopSampling(object param)
        {
            // Clears the logging flag first, so a later StartSampling() that reuses the stored
            // flag won't log unless asked again.
            Mag.IsLoggingWanted = false;
            StopSampling();
        }
        protected virtual void SetSampleRate(object oRate)
        {
            // The argument is turned into text and parsed with the current culture; when parsing
            // fails, the rate is left unchanged and a message box is shown.
            if (Double.TryParse(oRate.ToString(), out double sampleRate))
            {
                Mag.SampleRate = sampleRate;
                if (Mag.IsSampling)
                {
                    //Restart sampling
                    StartSampling(Mag.IsLogging);
                }
            }
            else
            {
                MessageBox.Show("Invalid Sample Rate");
            }
        }
        protected void SyncToInternalGPS(object param)
        {
            // There are three outcomes: the mag's own GPS sync, a sync through the transceiver's
            // GPS, or a message when neither has a GPS.
            if (!Connection.IsConnected)
            {
                User.Tell("Mag disconnected.\n Can't sync internal GPS");
                return;
            }
            if (Mag.Structure.Has(SensorType.GPS))
            {
                // Only this branch records the sync source and the sync time on the mag and the
                // sync master; the transceiver branch below leaves both unchanged.
                LegacySendCommand("Sync with internal gps", 1000);
                Mag.LastSyncDevice = SyncDevices.IntegratedGPS;
                SyncMaster.TimeSynchronized = DateTime.UtcNow;
            }
            else if (Txcvr.HasGps == true)
            {
                User.Tell("Syncing Mag with transceiver.", MessageTypes.Confirmation);
                LegacySendCommand("Sync with transceiver", 1000);
            }
            else User.Tell("No integrated GPS.");
        }
        void ICommander.Ping()
        {
            // Explicit interface members pass straight through to the base class's Ping and
            // time-setting members.
            Ping();
        }

        DateTime ICommander.TimeSettingParameter
        {
            // Exposes the target time that SetTime and SetTimeManually store before sending "T".
            get { return TimeSettingParameter; }
            set { TimeSettingParameter = value; }
        }

        TimeSpan ICommander.TimeSettingOffset
        {
            // Read-only through the interface; its value comes from the base class.
            get { return TimeSettingOffset; }
        }
    }
}
