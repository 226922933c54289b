/*
 * Shared one-character control strings and composite commands for talking to magnetometers and mag
 * arrays. Every command is a LoggedCompositeCommand named with nameof, so its log line uses the
 * field name, and renaming a field changes that text. Because the fields are static, every module
 * that registers a child command with one of them, or executes it, works with the same instance.
 * Under Prism's CompositeCommand, executing one runs every registered child, and it can execute
 * only when every registered child can.
 */
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    public static class MagCommands
    {
        /// <summary>
        /// Each code is a string of exactly one character built from the given char value, so it
        /// can be sent or compared as a whole string.
        /// </summary>
        public static string NoOpCode = new string((char) 0, 1);
        public static string CancelCode = new string((char) 24, 1);
        public static string TogglePowerCode = new string((char) 15, 1);
        public static string TransceiverSyncCode = new string((char) 20, 1);

        /// <summary>
        /// Mag-array master, node discovery and sensor configuration commands; ConfigureSensors has
        /// a matching ConfigureSensorCommandArgs type with a node id and a sensor flag.
        /// </summary>
        public static CompositeCommand SyncToInternalGps = new LoggedCompositeCommand(nameof(SyncToInternalGps));
        public static CompositeCommand ClearMagArrayMaster = new LoggedCompositeCommand(nameof(ClearMagArrayMaster));
        public static CompositeCommand ConfigureSensors = new LoggedCompositeCommand(nameof(ConfigureSensors));
        public static CompositeCommand DisableAllAltimeters = new LoggedCompositeCommand(nameof(DisableAllAltimeters));
        public static CompositeCommand GetMagArrayMaster = new LoggedCompositeCommand(nameof(GetMagArrayMaster));
        public static CompositeCommand GetMagArrayNodeIds = new LoggedCompositeCommand(nameof(GetMagArrayNodeIds));
        /// <summary>
        /// Node power commands: a status query and separate off, on and reset commands, each a
        /// distinct instance with its own children.
        /// </summary>
        public static CompositeCommand GetNodePowerStatus = new LoggedCompositeCommand(nameof(GetNodePowerStatus));
        public static CompositeCommand ResetMagArrayNode = new LoggedCompositeCommand(nameof(ResetMagArrayNode));
        public static CompositeCommand SetAllToMaster = new LoggedCompositeCommand(nameof(SetAllToMaster));
        public static CompositeCommand SetDataStringFormat = new LoggedCompositeCommand(nameof(SetDataStringFormat));
        public static CompositeCommand SetMagArrayMaster = new LoggedCompositeCommand(nameof(SetMagArrayMaster));
        public static CompositeCommand SetMainAltimeter = new LoggedCompositeCommand(nameof(SetMainAltimeter));
        public static CompositeCommand SyncNodes = new LoggedCompositeCommand(nameof(SyncNodes));
        public static CompositeCommand SetNodePowerOff = new LoggedCompositeCommand(nameof(SetNodePowerOff));
        public static CompositeCommand SetNodePowerOn = new LoggedCompositeCommand(nameof(SetNodePowerOn));
        public static CompositeCommand SetNodePowerReset = new LoggedCompositeCommand(nameof(SetNodePowerReset));
        /// <summary>
        /// Terminator status and switching for the mag array, kept as separate on and off commands
        /// rather than a toggle.
        /// </summary>
        public static CompositeCommand GetMagArrayTerminatorStatus = new LoggedCompositeCommand(nameof(GetMagArrayTerminatorStatus));
        public static CompositeCommand SetNodeTerminatorOn = new LoggedCompositeCommand(nameof(SetNodeTerminatorOn));
        public static CompositeCommand SetNodeTerminatorOff = new LoggedCompositeCommand(nameof(SetNodeTerminatorOff));
        /// <summary>
        /// Sampling control; StopSampling and StartSampling are separate instances, so a module
        /// listening for one does not receive the other.
        /// </summary>
        public static CompositeCommand SetSampleRate = new LoggedCompositeCommand(nameof(SetSampleRate));
        public static CompositeCommand StopSampling = new LoggedCompositeCommand(nameof(StopSampling));
        public static CompositeCommand StartSampling = new LoggedCompositeCommand(nameof(StartSampling));
        /// <summary>
        /// CancelCommand is a composite command and is separate from the CancelCode string above.
        /// </summary>
        public static CompositeCommand CancelCommand = new LoggedCompositeCommand(nameof(CancelCommand));
        /// <summary>
        /// Depth sensor commands for setting, reading, changing, cancelling and zeroing the sensor
        /// scale.
        /// </summary>
        public static CompositeCommand SetDepthSensorScale = new LoggedCompositeCommand(nameof(SetDepthSensorScale));
        public static CompositeCommand SetDepthSensorForCurrentDepth = new LoggedCompositeCommand(nameof(SetDepthSensorForCurrentDepth));
        public static CompositeCommand GetDepthSensorScale = new LoggedCompositeCommand(nameof(GetDepthSensorScale));
        public static CompositeCommand ChangeDepthSensorScale = new LoggedCompositeCommand(nameof(ChangeDepthSensorScale));
        public static CompositeCommand CancelDepthSensorScale = new LoggedCompositeCommand(nameof(CancelDepthSensorScale));
        public static CompositeCommand ZeroDepthSensor = new LoggedCompositeCommand(nameof(ZeroDepthSensor));
        /// <summary>
        /// Tuning commands; automatic tuning has explicit on and off commands, while manual tuning
        /// steps up or down one command at a time.
        /// </summary>
        public static CompositeCommand AutoTuneOff = new LoggedCompositeCommand(nameof(AutoTuneOff));
        public static CompositeCommand AutoTuneOn = new LoggedCompositeCommand(nameof(AutoTuneOn));
        public static CompositeCommand TuneManually = new LoggedCompositeCommand(nameof(TuneManually));
        public static CompositeCommand IncTuning = new LoggedCompositeCommand(nameof(IncTuning));
        public static CompositeCommand DecTuning = new LoggedCompositeCommand(nameof(DecTuning));
        /// <summary>
        /// ToggleLongDeflect and SynchronizeMag each stand alone; SynchronizeMag is a different
        /// instance from SyncNodes and SyncToInternalGps.
        /// </summary>
        public static CompositeCommand ToggleLongDeflect = new LoggedCompositeCommand(nameof(ToggleLongDeflect));
        public static CompositeCommand SynchronizeMag = new LoggedCompositeCommand(nameof(SynchronizeMag));
        /// <summary>
        /// Clock commands, from whole get and set down to single-step hour and minute changes and a
        /// seconds reset.
        /// </summary>
        public static CompositeCommand GetTime = new LoggedCompositeCommand(nameof(GetTime));
        public static CompositeCommand SetTime = new LoggedCompositeCommand(nameof(SetTime));
        public static CompositeCommand SetTimeManually = new LoggedCompositeCommand(nameof(SetTimeManually));
        public static CompositeCommand IncHour = new LoggedCompositeCommand(nameof(IncHour));
        public static CompositeCommand DecHour = new LoggedCompositeCommand(nameof(DecHour));
        public static CompositeCommand IncMinute = new LoggedCompositeCommand(nameof(IncMinute));
        public static CompositeCommand DecMinute = new LoggedCompositeCommand(nameof(DecMinute));
        public static CompositeCommand ResetSeconds = new LoggedCompositeCommand(nameof(ResetSeconds));
        public static CompositeCommand ResetTime = new LoggedCompositeCommand(nameof(ResetTime));
        /// <summary>
        /// Query commands for status, readings, serial number and firmware checksum, plus an
        /// environment test.
        /// </summary>
        public static CompositeCommand GetAllStatusInfo = new LoggedCompositeCommand(nameof(GetAllStatusInfo));
        public static CompositeCommand ResendLastReading = new LoggedCompositeCommand(nameof(ResendLastReading));
        public static CompositeCommand GetSingleReading = new LoggedCompositeCommand(nameof(GetSingleReading));
        public static CompositeCommand GetSerialNumber = new LoggedCompositeCommand(nameof(GetSerialNumber));
        public static CompositeCommand GetFirmwareChecksum = new LoggedCompositeCommand(nameof(GetFirmwareChecksum));
        public static CompositeCommand GetStatus = new LoggedCompositeCommand(nameof(GetStatus));
        public static CompositeCommand EnvironmentTest = new LoggedCompositeCommand(nameof(EnvironmentTest));
        /// <summary>
        /// Mode switches; binary and text modes have one command each, while diagnostic mode has
        /// only a toggle.
        /// </summary>
        public static CompositeCommand SwitchToBinaryMode = new LoggedCompositeCommand(nameof(SwitchToBinaryMode));
        public static CompositeCommand SwitchToTextMode = new LoggedCompositeCommand(nameof(SwitchToTextMode));
        public static CompositeCommand ToggleDiagnosticMode = new LoggedCompositeCommand(nameof(ToggleDiagnosticMode));
        /// <summary>
        /// RF control offers both a toggle and explicit off and on commands, so children may be
        /// registered on any of the three.
        /// </summary>
        public static CompositeCommand ToggleRf = new LoggedCompositeCommand(nameof(ToggleRf));
        public static CompositeCommand TurnRfOff = new LoggedCompositeCommand(nameof(TurnRfOff));
        public static CompositeCommand TurnRfOn = new LoggedCompositeCommand(nameof(TurnRfOn));
        public static CompositeCommand ToggleOverhauser = new LoggedCompositeCommand(nameof(ToggleOverhauser));
        /// <summary>
        /// SendText here is a different instance from ProxyCommands.SendText, though both log the
        /// same name.
        /// </summary>
        public static CompositeCommand SendText = new LoggedCompositeCommand(nameof(SendText));
        /// <summary>
        /// Sending behaviour settings: the interval between sends and what to do when an echo fails
        /// or times out.
        /// </summary>
        public static CompositeCommand SetSendInterval = new LoggedCompositeCommand(nameof(SetSendInterval));
        public static CompositeCommand SetCancelIfEchoFailed = new LoggedCompositeCommand(nameof(SetCancelIfEchoFailed));
        public static CompositeCommand SetResendIfEchoTimedOut = new LoggedCompositeCommand(nameof(SetResendIfEchoTimedOut));
    }
}
