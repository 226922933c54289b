/*
 * Routes each decoded magnetometer response to a handler that updates the shared Mag, Transceiver
 * and GPS models, answers a device prompt, or tells the user. HandleResponse is the entry point.
 * It validates each response and shows it to the protocol detector and, for readings, the sampling
 * detector, then dispatches on the response name and falls back to HandlePrompts for names it does
 * not list. Reading handlers drop data unless Mag is sampling; otherwise they build a
 * MagReadingVO, pair it with the current PrimaryGps ReadingID and push it into Mag. PrimaryGps and
 * WaitingForZeroPressureDoneTimer carry state from one response to the next, so prompts and their
 * later replies must reach the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Help;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Gps;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using Unity;

namespace ELREVEX.Communication.Responders
{
    /// <summary>
    /// Responses are handled one at a time through HandleResponse, and the protected handlers below
    /// are its targets. Several handlers are virtual, so a derived responder can change how time,
    /// cycling and sample-interval replies are applied.
    /// </summary>
    public class MagResponder : ResponderBase, IDeviceResponder
    {
        protected IGPS BoatGps;
        protected IFishGPS FishGps;
        protected IMag Mag;
        /// <summary>
        /// This is the GPS whose ReadingID is stored with each mag reading. The constructor sets
        /// it, and the SeaQuest, SeaSpy gradient and Explorer gradient reading handlers reassign
        /// it, so a later LongReadingRO uses whichever GPS was chosen last.
        /// </summary>
        protected IGPSBase PrimaryGps;
        protected ISyncMaster SyncMaster;
        protected ITransceiver Transceiver;

        /// <summary>
        /// It is built from the mag in the constructor and is called through a null-conditional in
        /// HandleResponse, so a null validator skips validation instead of throwing.
        /// </summary>
        protected MagResponseValidator MagResponseValidator;
        protected IProtocolDetector ProtocolDetector;

        public MagResponder(IUnityContainer container, 
            IMag mag, 
            IFishGPS fishGps, 
            IGPS boatGps, 
            ISyncMaster syncMaster,
            ITransceiver transceiver,
            IProtocolDetector protocolDetector)
        {
            Transceiver = transceiver;
            SyncMaster = syncMaster;
            ProtocolDetector = protocolDetector;
            Mag = mag;

            BoatGps = boatGps;
            FishGps = fishGps;
            // A mag without an internal GPS takes positions from the boat GPS, and one with an
            // internal GPS takes them from the fish GPS.
            PrimaryGps = !mag.Structure.HasInternalGPS ? BoatGps : FishGps;

            MagResponseValidator = new MagResponseValidator(mag);
        }

        /// <summary>
        /// Defaults to Full. Nothing in the shown handlers reads or changes it.
        /// </summary>
        protected MagArrayReadingFormat ReadingFormat { get; set; } = MagArrayReadingFormat.Full;

        /// <summary>
        /// Acts as a flag between HandleZeroPressurePrompt, which starts it, and
        /// HandleZeroPressureDoneResponse, which checks IsEnabled and stops it. No Tick handler is
        /// attached here. Being a DispatcherTimer, it is tied to the dispatcher of the thread that
        /// builds the responder.
        /// </summary>
        protected DispatcherTimer WaitingForZeroPressureDoneTimer = new DispatcherTimer();


        /// <summary>
        /// Returns true when a listed response was handled or when HandlePrompts accepted it. It
        /// returns false only for an unlisted name that HandlePrompts rejects, and that case is
        /// logged as a warning.
        /// </summary>
        public override bool HandleResponse(IDeviceRO response)
        {
            // Validation and protocol detection run for every response, including unknown ones,
            // before any handler sees it.
            MagResponseValidator?.Validate(response);

            ProtocolDetector.DetectProtocol(response);
            
            // The sampling detector is given the configured Mag.SampleRate and the arrival time
            // before the reading handler runs, whether or not the handler later drops the reading.
            if(response is MagReadingRO)
            {
                Mag.SamplingDetector.OnReadingReceived(Mag.SampleRate, response.TimeReceived);
            }

            // Dispatch compares strings, so a response type whose ResponseName does not exactly
            // match one of these labels falls through to the default branch.
            switch(response.ResponseName)
            {
                case "AutotuningRO"                     : HandleAutotuningResponse(response as AutotuningRO); break;
                case "AutoTuningStatusRO"               : HandleAutoTuningStatusResponse(response as AutoTuningStatusRO); break;
                case "CouldNotFindTowfishRO"            : User.Tell("Transceiver could not find tow fish. Check cable between fish and transceiver.");break;
                case "CyclingRO"                        : HandleCyclingResponse(response as CyclingRO); break;
                case "EnvironmentTestRO"                : HandleEnvironmentTestResponse(response as EnvironmentTestRO); break;
                case "ExplorerGradReadingRO"            : HandleExplorerGradReadingResponse(response as ExplorerGradReadingRO); break;
                case "ExplorerScanSensorsRO"            : HandleExplorerScanSensorResponse(response as ExplorerScanSensorsRO); break;
                case "FirmwareChecksumRO"               : HandleFirmwareChecksumResponse(response as FirmwareChecksumRO); break;
                case "IncrementDecrementTuningRO"       : HandleIncrementDecrementTuningResponse(response as IncrementDecrementTuningRO); break;
                case "LongDeflectRO"                    : HandleLongDeflectResponse(response as LongDeflectRO); break;
                case "LongDeflectStatusRO"              : HandleLongDeflectStatusResponse(response as LongDeflectStatusRO); break;
                case "LongReadingRO"                    : HandleLongReadingResponse(response as LongReadingRO); break;
                case "OverhauserSensorRO"               : HandleOverhauserSensorResponse(response as OverhauserSensorRO); break;
                case "PowerStatusVO"                    : HandlePowerStatusResponse(response as PowerStatusVO); break;
                case "PressureSensorCurrentSettingsRO"  : HandlePressureSensorCurrentSettingsRO(response as PressureSensorCurrentSettingsRO); break;
                // Unlike the other cases, this is a direct cast, so an object of another type
                // throws InvalidCastException here instead of arriving at the handler as null.
                case "PressureSensorGainConfirmationRO" : HandleCalibratePressureSensorGainResponse((PressureSensorGainConfirmationRO)response); break;
                case "ResponseChecksumErrorVO"          : User.Tell("Checksum error. Check line for noise.", MessageTypes.CheckSumError, true); break;
                case "SampleIntervalRO"                 : HandleSampleIntervalResponse(response as SampleIntervalRO); break;
                case "ScanSensorsRO"                    : HandleScanSensorResponse(response as ScanSensorsRO); break;
                // Both SeaQuest reading names share one handler. The as cast yields null for any
                // object that is not a SeaQuestReadingRO.
                case "SeaQuest2ReadingRO"               : HandleSeaQuestReadingResponse(response as SeaQuestReadingRO); break;
                case "SeaQuestLeakWarningRO"            : HandleSeaQuestLeakWarningResponse(response); break; // for some reason this has to be called w/o casting to a SeaQuestLeakWarningRO
                case "SeaQuestReadingRO"                : HandleSeaQuestReadingResponse(response as SeaQuestReadingRO); break;
                case "SeaQuestScanSensorsRO"            : HandleSeaQuestScanSensorResponse(response as SeaQuestScanSensorsRO); break;
                case "SeaSpyGradReadingRO"              : HandleSeaSpyGradReadingResponse(response as SeaSpyGradReadingRO); break;
                case "TextFromBinaryRO"                 : HandleTextFromBinaryResponse(response as TextFromBinaryRO); break;
                case "MagTimeRO"                        : HandleExplorerTimeResponse(response as MagTimeRO); break;
                case "ToggleRfRO"                       : HandleToggleRfResponse(response as ToggleRfRO); break;
                case "TowFishSerialNumberRO"            : HandleTowFishSerialNumberResponse(response as TowFishSerialNumberRO); break;
                case "TransceiverStatusRO"              : HandleTransceiverStatusResponse(response as TransceiverStatusRO); break;
                // Transceiver time goes straight to HandleTimeResponse, while MagTimeRO goes
                // through HandleExplorerTimeResponse, which also requests version info.
                case "TransceiverTimeRO"                : HandleTimeResponse(response as ITimeRO); break;
                case "TuningRO"                         : HandleTuningResponse(response as TuningRO); break;
                case "TuningValueStatusRO"              : HandleTuningValueStatusResponse(response as TuningValueStatusRO); break;
                case "TxcvrPositionRO"                  : HandleTxcvrPositionResponse(response as TxcvrPositionRO); break;
                case "UnitNumberStatusRO"               : HandleUnitNumberStatusResponse(response as UnitNumberStatusRO); break;
                // The null-conditional passes a null message to User.Tell when the object is not a
                // WarningRO.
                case "WarningRO"                        : User.Tell((response as WarningRO)?.Message); break;
                case "ZeroPressureDoneRO"               : HandleZeroPressureDoneResponse(response as ZeroPressureDoneRO); break;
                case "ZeroPressureRO"                   : HandleZeroPressureResponse(response as ZeroPressureRO); break;
                case "NodeVersionRO"                    : HandleNodeVersionResponse(response as NodeVersionRO); break;
                case "TxcvrVersionRO"                   : HandleTxcvrVersionResponse(response as TxcvrVersionRO); break;
                case "SynVersionRO"                     : HandleSynTxcvrVersionResponse(response as SynVersionRO); break;
                case "Syn2VersionRO"                    : HandleSynTxcvrVersionResponse(response as Syn2VersionRO); break;
                default:
                    // HandlePrompts also returns true when prompts are ignored or none is awaited,
                    // so in those states an unknown name is accepted silently and never logged.
                    if(HandlePrompts(response))
                        return true;

                    Logger.WriteLine("Unexpected mag response \"" + response.ResponseName + "\"", LogCategory.Warning);
                    return false;
                // This case only breaks, so an unrecognized response still reaches
                // CheckSamplingState and returns true without a warning.
                case "UnrecognizedResponseRO":
                    break;
            }

            // This runs after every listed case, but not after a response consumed by
            // HandlePrompts or rejected in the default branch.
            Mag.CheckSamplingState();
            return true;
        }

        /// <summary>
        /// Public and null-tolerant. It stores the time first and then asks for version info, so
        /// the time is recorded even if the command fails.
        /// </summary>
        public void HandleExplorerTimeResponse (MagTimeRO response)
        {
            if (response == null)
                return;

            HandleTimeResponse(response);

            TxcvrCommands.GetVersionInfo.Execute(null);
        }

        protected void HandleNodeVersionResponse(NodeVersionRO response)
        {
        }
        
        protected void HandleSynTxcvrVersionResponse(SynVersionRO rsp)
        {
        }

        protected void HandleTxcvrVersionResponse(TxcvrVersionRO response)
        {
        }

        /// <summary>
        /// The caller passes the protocol held before detection. A message appears only when
        /// detection changed the transceiver protocol and Api.IsCompatible rejects the pair with
        /// the mag structure's protocol.
        /// </summary>
        protected void CheckProtocol(Protocol oldProtocol)
        {
            if(oldProtocol == Transceiver.Protocol || Api.IsCompatible(Mag.Structure.Protocol, Transceiver.Protocol))
                return;
            
            User.ShowHelpfulMessage("Check the transceiver status and mag type.\r\n" +
                                    "The detected transceiver is not compatible with the current mag type.\r\n",
                "Incompatible transceiver-mag combo?", HelpId.MagTxcvrCompatibility);
        }

        private void HandleSeaQuestLeakWarningResponse(IDeviceRO response)
        {
            // A direct cast, so a response of any other type throws here.
            var rsp = (SeaQuestLeakWarningRO)response;
            Mag.LeakSensor = 9;
            User.Tell(rsp.Message, MessageTypes.Error);
        }

        /// <summary>
        /// The maximum displayable value is stored on every prompt, but a reply is sent only when
        /// the stored answer is "Y".
        /// </summary>
        protected void HandleSeaQuestCalibratePressureSensorMenuPrompt(SeaQuestPressureSensorMenuPromptVO cpsvo)
        {
            Mag.PressureSensorMaximum = cpsvo.MaxDisplayable;
            if (Mag.CalibratePressureSensorPromptResponse == "Y")
            {
                // The flag is reset before sending, so a repeated menu prompt is not answered with
                // the preset a second time.
                Mag.CalibratePressureSensorPromptResponse = "N";
                Proxy.SendParameter(Mag.PressureSensorPresetParameter.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Answers a prompt the device is waiting on. It returns true without acting when prompts
        /// are ignored or none is awaited, true after answering a known prompt, and false for any
        /// other name while a prompt is awaited.
        /// </summary>
        protected bool HandlePrompts(IDeviceRO deviceRO)
        {
            if (Proxy.IgnoreDevicePrompts)
                return true;

            if(!Proxy.IsWaitingForPrompt)
                return true;

            switch (deviceRO.ResponseName)
            {
                case "ExplorerTimePromptRO"                  : HandleExplorerTimePrompt(); break;
                case "PressureSensorChangeGainPromptVO"      : HandlePressureSensorChangeGainPrompt(); break;
                case "PressureSensorCurrentDepthPromptVO"    : HandlePressureSensorCurrentDepthPrompt(); break;
                case "PressureSensorMenuPromptVO"            : HandlePressureSensorMenuPrompt(); break;
                case "SeaQuestPressureSensorMenuPromptVO"    : HandleSeaQuestCalibratePressureSensorMenuPrompt(deviceRO as SeaQuestPressureSensorMenuPromptVO); break;
                case "TuningPromptRO"                        : HandleTuningPrompt(); break;
                case "ZeroPressurePromptRO"                  : HandleZeroPressurePrompt(); break;
                default:
                    return false;
            }

            // The waiting flag is cleared only after a known prompt has been handled. Because of
            // this, one expected prompt gets one answer, and an unknown response leaves the flag
            // set.
            Proxy.IsWaitingForPrompt = false;
            return true;
        }

        protected void HandleZeroPressurePrompt()
        {
            // The timer is started before "y" is sent, so it is already enabled by the time the
            // done reply is processed.
            if (Mag.Structure.MagType == MagType.SeaQuest || Mag.Structure.MagType == MagType.SeaQuest2)
            {
                // The timer is started only for the SeaQuest mags, which answer "Done".
                // HandleZeroPressureDoneResponse ignores a done reply unless this timer is still
                // running, which gives the device 14 seconds to reply.
                var zeroPressureDoneResponseTimeout = TimeSpan.FromSeconds(14);
                WaitingForZeroPressureDoneTimer.Interval = zeroPressureDoneResponseTimeout;
                WaitingForZeroPressureDoneTimer.Start();
            }

            // Every mag type gets the same "y" answer, whatever type the check above found.
            Proxy.SendParameter("y");
        }

        protected void HandleTuningPrompt()
        {
            // The invariant culture keeps the decimal separator a point whatever the PC's locale
            // is.
            Proxy.SendParameter(Mag.ManualTuningParameter.ToString(CultureInfo.InvariantCulture));
        }

        protected void HandlePressureSensorMenuPrompt()
        {
            Proxy.SendParameter(Mag.PressureSensorPresetParameter.ToString(CultureInfo.InvariantCulture));
        }

        protected void HandlePressureSensorCurrentDepthPrompt()
        {
            // The "0000" format pads to four digits, so a depth parameter of 12 is sent as "0012".
            Proxy.SendParameter(Mag.PressureSensorCurrentDepthParameter.ToString("0000"));
        }

        protected void HandleExplorerTimePrompt()
        {
            // The day of year is padded to three digits and followed by two-digit year, hours,
            // minutes and seconds. Day 5 therefore starts the string with "005", and the whole
            // string is 3 + 8 = 11 characters.
            SendSyncParameter(t => t.DayOfYear.ToString("000") +
                                   t.ToString("yyHHmmss"));
        }

        /// <summary>
        /// Builds the time parameter with formatFunc and sends it. When the computer is the sync
        /// source it is sent at once. Otherwise the send is timed so that its last character lands
        /// at the top of a second, counted against SyncMaster.SurveyTime.
        /// </summary>
        protected void SendSyncParameter(Func<DateTime, string> formatFunc)
        {
            // The commander's TimeSettingOffset shifts the time given to the device away from the
            // current UTC time.
            var desiredTime = DateTime.UtcNow +
                                Proxy.Commander.TimeSettingOffset;

            if (SyncMaster.SyncDevice == SyncDevices.Computer)
            {
                Proxy.SendParameter(formatFunc(desiredTime));
            }
            else
            {
                desiredTime = desiredTime.Add(SyncMaster.SetTimeCommandDelay); // start the 'x' at that point in time
                // This rounds up to the next whole second. A time ending .300 gets 700 ms added,
                // and one ending exactly .000 gets a full 1000 ms, so the target is always
                // strictly later.
                var remainderOfSecond = TimeSpan.FromMilliseconds(1000 - desiredTime.Millisecond);
                desiredTime = desiredTime.Add(remainderOfSecond); // ...and skip to the beginning of the second

                // This is how far the target second lies beyond the survey clock. A negative
                // result is clamped to zero below, so the send is never scheduled in the past
                // relative to now.
                var timeToWait = desiredTime.Subtract(SyncMaster.SurveyTime);

                var parameter = formatFunc(desiredTime);
                if (timeToWait < TimeSpan.Zero)
                    timeToWait = TimeSpan.Zero;

                // fires 'x' character after our estimate of the top of the second
                var sendTime = DateTime.UtcNow + timeToWait - Proxy.SerialPort.SendInterval - SyncMaster.SyncLatency;
                // The serial send interval and sync latency are subtracted, so the send starts
                // early enough for the last character to arrive at the target second.
                Proxy.SendLastCharBy(sendTime, parameter);
            }

            // Set in both branches after the send call returns. It records when the sync was
            // issued, not when the device applied it.
            SyncMaster.TimeSynchronized = DateTime.UtcNow;
        }

        /// <summary>
        /// Sends whatever answer is stored, normally "Y" or "N", and then resets it to "N", so a
        /// later gain prompt declines unless the answer is set again.
        /// </summary>
        protected void HandlePressureSensorChangeGainPrompt()
        {
            if (Proxy.IgnoreDevicePrompts) return;

            Proxy.SendParameter(
                Mag.CalibratePressureSensorPromptResponse);

            Mag.CalibratePressureSensorPromptResponse = "N";
        }

        /// <summary>
        /// Copies the five pressure settings onto Mag, the same way
        /// HandlePressureSensorCurrentSettingsRO does.
        /// </summary>
        protected void HandleConfirmCalibratePressureSensorResponse(PressureSensorCurrentSettingsRO cpsvo)
        {
            Mag.PressurePreset = cpsvo.SetFor;
            Mag.PressureZeroLevel = cpsvo.ZeroLevel;
            Mag.PressureSensorGain = cpsvo.Gain;
            Mag.PressureResolution = cpsvo.Resolution;
            Mag.PressureSensorMaximum = cpsvo.MaxDisplayable;
        }

        protected void HandlePressureSensorCurrentSettingsRO(PressureSensorCurrentSettingsRO cpsvo)
        {
            Mag.PressurePreset = cpsvo.SetFor;
            Mag.PressureZeroLevel = cpsvo.ZeroLevel;
            Mag.PressureSensorGain = cpsvo.Gain;
            Mag.PressureResolution = cpsvo.Resolution;
            Mag.PressureSensorMaximum = cpsvo.MaxDisplayable;
        }


        protected void HandleCalibratePressureSensorGainResponse(PressureSensorGainConfirmationRO cpscpvo)
        {
            Mag.PressureSensorGain = cpscpvo.Gain;
        }

        protected void HandleToggleRfResponse(ToggleRfRO trfvo)
        {
            Mag.IsRfOn = trfvo.RF;
        }

        /// <summary>
        /// Power off is reported with the Error message type and power on with the Confirmation
        /// message type.
        /// </summary>
        protected void HandlePowerStatusResponse(PowerStatusVO psvo)
        {
            if (psvo.IsPowerOn)
                User.Tell(
                    "Power is ON", MessageTypes.Confirmation);
            else
                User.Tell("Power is OFF", MessageTypes.Error);
        }

        protected void HandleZeroPressureResponse(ZeroPressureRO zpvo)
        {
            Mag.PressureZeroLevel = zpvo.PressureZeroLevel;
            Mag.PressureSensorZeroedTime = DateTime.UtcNow;

            // SeaQuest mags finish zeroing in HandleZeroPressureDoneResponse, so here only
            // the zero level and time are recorded.
            if (Mag.Structure.MagType == MagType.SeaQuest ||
                Mag.Structure.MagType == MagType.SeaQuest2)
            {
                return;
            }

            // Non-SeaQuest mags finish zeroing here. All status is refreshed first, and then the
            // user is told based on the RF state.
            MagCommands.GetAllStatusInfo.Execute(null);

            if (Mag.IsRfOn == false)
            {
                User.Tell(
                    "Depth sensor was set to zero while in idle power mode. Accuracy may be reduced", MessageTypes.Warning);
            }
            else
            {
                User.Tell(
                    "Depth sensor set to zero.", MessageTypes.Confirmation);
                // With RF on, the user is told zeroing succeeded and RF is turned off after
                // AppSettings.TurnRfOffDelay, which is passed here as it stands.
                MagCommands.TurnRfOff.Execute(AppSettings.TurnRfOffDelay);
            }
        }

        protected void HandleZeroPressureDoneResponse(ZeroPressureDoneRO zpvo)
        {
            // A done reply counts only while the timer is enabled. Stopping it means a duplicate
            // done reply is ignored.
            if (WaitingForZeroPressureDoneTimer.IsEnabled)
                WaitingForZeroPressureDoneTimer.Stop();
            else
                return;

            // Only SeaQuest mags start the timer, so other types reach this branch only if
            // the timer was started some other way.
            if (Mag.Structure.MagType != MagType.SeaQuest &&
                Mag.Structure.MagType != MagType.SeaQuest2)
            {
                User.Tell("Depth sensor set to zero.", MessageTypes.Confirmation);
                return;
            }

            // In idle power mode the user is warned and all status is refreshed. With RF on, the
            // RF is turned off instead, and no status refresh is issued here.
            if (Mag.IsRfOn == false)
            {
                User.Tell(
                    "Depth sensor set to zero while in idle power mode. Accuracy may be reduced", MessageTypes.Warning);
                MagCommands.GetAllStatusInfo.Execute(null);
            }
            else
            {
                User.Tell(
                    "Depth sensor set to zero.", MessageTypes.Confirmation);
                // Here the delay is treated as milliseconds and converted to a TimeSpan before the
                // command runs.
                MagCommands.TurnRfOff.Execute(TimeSpan.FromMilliseconds(AppSettings.TurnRfOffDelay));
            }
        }

        protected void HandleTextFromBinaryResponse(TextFromBinaryRO tfbvo)
        {
            // UnitNumber is also written from TowFishSerialNumberRO and UnitNumberStatusRO, so the
            // last of these to arrive wins.
            Mag.UnitNumber = tfbvo.UnitNumber;
        }

        protected void HandleFirmwareChecksumResponse(FirmwareChecksumRO fcvo)
        {
            Mag.FirmwareChecksum = fcvo.Checksum;
        }

        protected void HandleTowFishSerialNumberResponse(TowFishSerialNumberRO tfsnvo)
        {
            Mag.UnitNumber = tfsnvo.UnitNumber;
        }

        protected void HandleLongDeflectResponse(LongDeflectRO ldvo)
        {
            Mag.LongDeflect = ldvo.LongDeflect;
        }

        protected void HandleOverhauserSensorResponse(OverhauserSensorRO osvo)
        {
            Mag.OverhauserSensor = osvo.OverhauserSensor;
        }

        /// <summary>
        /// An increment or decrement reply updates both the step number and the tuning value, which
        /// it takes from the reported magnetic field.
        /// </summary>
        protected void HandleIncrementDecrementTuningResponse(IncrementDecrementTuningRO idvo)
        {
            Mag.StepNumber = idvo.StepNumber;
            Mag.TuningValue = idvo.MagneticField;
        }

        protected void HandleAutotuningResponse(AutotuningRO atvo)
        {
            Mag.AutoTuning = atvo.Autotuning;
        }

        protected void HandleTuningResponse(TuningRO tvo)
        {
            Mag.TuningValue = tvo.MagneticField;
        }

        protected void HandleEnvironmentTestResponse(EnvironmentTestRO etvo)
        {
            Mag.ErrorCode = etvo.ErrorCode;
            Mag.AmpTest = etvo.AmpTest;
        }

        /// <summary>
        /// Stores both the local receipt time and the device-reported time, so the two can be
        /// compared later.
        /// </summary>
        protected virtual void HandleTimeResponse(ITimeRO trvo)
        {
            Mag.MagTimeUpdated = trvo.TimeReceived;
            Mag.MagTime = trvo.Time;
        }

        protected void HandleLongDeflectStatusResponse(LongDeflectStatusRO stvo)
        {
            Mag.LongDeflect = stvo.LongDeflect;
            // Only Disabled and ForcedOn produce a warning. Any other setting is stored silently.
            if (Mag.LongDeflect == LongDeflectSetting.Disabled)
            {
                User.Tell("Long deflect is disabled.",
                    MessageTypes.Warning);
            }
            if (Mag.LongDeflect == LongDeflectSetting.ForcedOn)
            {
                User.Tell("Long deflect is forced on.",
                    MessageTypes.Warning);
            }
        }

        protected void HandleTuningValueStatusResponse(TuningValueStatusRO stvo)
        {
            Mag.TuningValue = stvo.TuningValue;
        }

        protected void HandleAutoTuningStatusResponse(AutoTuningStatusRO stvo)
        {
            Mag.AutoTuning = stvo.AutoTuning;
        }

        protected void HandleUnitNumberStatusResponse(UnitNumberStatusRO stvo)
        {
            Mag.UnitNumber = stvo.UnitNumber;
        }

        protected void HandleSeaQuestScanSensorResponse(SeaQuestScanSensorsRO sssvo)
        {
            Mag.Depth = sssvo.Depth;
        }

        protected void HandleExplorerScanSensorResponse(ExplorerScanSensorsRO xssvo)
        {
            Mag.Voltage = xssvo.Voltage;
            Mag.SignalStrength = xssvo.SignalStrength;
            Mag.LeakSensor = xssvo.Leak;
            Mag.SensorTemperature = xssvo.Temperature;
            Mag.Depth = xssvo.Depth;
        }

        /// <summary>
        /// The power values are applied first through HandleScanSensorResponse. The GPS flags are
        /// set afterwards, so they override the false values that the TxcvrNull path writes.
        /// </summary>
        protected void HandleTransceiverStatusResponse(TransceiverStatusRO ssvo)
        {
            HandleScanSensorResponse(ssvo);

            // HasLock and HasTransceiverGps are compared to true, so a false or missing value
            // falls through to the next branch.
            if (ssvo.HasLock == true)
            {
                Transceiver.HasLock = true;
                Transceiver.HasGps = true;

                // A missing sync precision becomes 0 ms. The receipt time of this status is
                // recorded as the last GPS sync.
                Transceiver.SyncPrecision = TimeSpan.FromMilliseconds(ssvo.SyncPrecision ?? 0);
                Transceiver.LastGpsSyncTime = ssvo.TimeReceived;
            }
            else if (ssvo.HasTransceiverGps == true)
            {
                Transceiver.HasGps = true;
                Transceiver.HasLock = false;
            }
            else
            {
                Transceiver.HasGps = false;
                Transceiver.HasLock = false;
            }
        }

        protected void HandleScanSensorResponse(ScanSensorsRO ssvo)
        {
            // Under the TxcvrNull protocol, voltage, amperage and wattage are applied to the mag
            // and the transceiver is marked as having no GPS or lock. Under any other protocol
            // they belong to the transceiver.
            if (Transceiver.Protocol == Protocols.TxcvrNull)
            {
                Mag.Voltage = ssvo.Voltage;
                Mag.Amperage = ssvo.Amperage;
                Mag.Wattage = ssvo.Wattage;

                Transceiver.HasGps = false;
                Transceiver.HasLock = false;
            }
            else
            {
                Transceiver.Voltage = ssvo.Voltage;
                Transceiver.Amperage = ssvo.Amperage;
                Transceiver.Wattage = ssvo.Wattage;
            }
        }

        protected void HandleLongReadingResponse(LongReadingRO rsp)
        {
            // Readings that arrive while the mag is not sampling are dropped before any model is
            // touched.
            if (Mag.IsSampling == false)
                return;

            // The reading time gets its year from SyncMaster.MagTimeEstimate through
            // ReplaceYearFrom. Its GPS time is converted from the local receipt time.
            var reading =
                new MagReadingVO(rsp.ReadingTime.ReplaceYearFrom(SyncMaster.MagTimeEstimate))
                {
                    GPSTime = SyncMaster.ConvertToGpsTime(rsp.TimeReceived)
                };

            CreateMagReadingFromResponse(ref reading, rsp);
            // The reading is added before UpdateProperties runs, and it is paired with the
            // ReadingID of PrimaryGps as it stands now.
            Mag.AddReading(reading, PrimaryGps.ReadingID);
            Mag.UpdateProperties(reading);
        }

        public void CreateMagReadingFromResponse(ref MagReadingVO mr, LongReadingRO rsp)
        {
            mr.SetMagField(SlotId.Default, rsp.MagneticField);
            mr.SignalStrength = rsp.SignalStrength;
            mr.SetDepth(SlotId.Default, rsp.Depth);
            // A long reading is stored with a fixed 999 as the altitude signal strength for the
            // default slot.
            mr.SetAltitude(SlotId.Default, rsp.Altitude, 999);
            mr.LeakSensor = rsp.LeakSensor;
            mr.MeasurementTime = rsp.MeasurementTime;
            mr.SignalQuality = rsp.SignalQuality;
            mr.WeakSignal = rsp.WeakSignal;
            mr.PoorReading = rsp.PoorReading;
            mr.InstrumentMistuned = rsp.InstrumentMistuned;
            mr.GradientCondition = rsp.GradientCondition;
            mr.SystemTime = rsp.TimeReceived; // see eIRC Section 9.2.10.2 - "receipt time"           
        }

        protected void HandleTxcvrPositionResponse(TxcvrPositionRO rsp)
        {
            var gpsReading =
                new GPSGGAReadingVO
                {
                    ReadingTime = rsp.Time,
                    Latitude = rsp.Latitude,
                    Longitude = rsp.Longitude,
                    FishLatitude = rsp.Latitude, //these cant be calculated here as they occur later. But actual fish position is given in the binary 'S' response.
                    FishLongitude = rsp.Longitude,
                    FixQuality = 1,
                    SatelliteCount = rsp.SatelliteCount,
                    SystemTime = rsp.TimeReceived, // see eIRC Section 9.2.9.1, pp 38 - "required to respond at its receipt time"
                    HorizontalDilution = rsp.Hdop
                };

            BoatGps.AddReading(gpsReading);
        }

        protected void HandleSeaQuestReadingResponse(SeaQuestReadingRO rsp)
        {
            if (Mag.IsSampling == false)
                return;

            // PrimaryGps is recomputed from the mag structure on each reading, which undoes a
            // BoatGps choice made by the gradient reading handlers.
            PrimaryGps = !Mag.Structure.HasInternalGPS ? BoatGps : FishGps;
            var reading =
                new MagReadingVO(rsp.ReadingTime.ReplaceYearFrom(SyncMaster.MagTimeEstimate));
            CreateMagReadingFromResponse(ref reading, rsp);

            // With an internal GPS, the position carried in the reading becomes a fish GPS fix
            // that shares the mag reading's time.
            if(Mag.Structure.HasInternalGPS)
            {
                GPSGGAReadingVO gpsReading =
                    new GPSGGAReadingVO{
                        ReadingTime = reading.ReadingTime,
                        Latitude = rsp.Latitude,
                        Longitude = rsp.Longitude,
                        //these cant be calculated here as they occur later. But actual fish position is given in the binary 'S' response.
                        FishLatitude = rsp.Latitude, 
                        FishLongitude = rsp.Longitude,
                        SystemTime = rsp.TimeReceived
                    };
                // The packed code is split into fix quality and satellite count. For example, 108
                // gives quality 1 with 8 satellites.
                DecodeFixQuality(
                    rsp.FixQuality, out var fixQuality, out var satelliteCount);
                gpsReading.FixQuality = fixQuality;
                gpsReading.SatelliteCount = satelliteCount;
                // The fix is added before the mag reading, so the mag reading is paired with
                // FishGps.ReadingID as it stands after this fix was added.
                FishGps.AddReading(gpsReading);
                Mag.AddReading(reading, FishGps.ReadingID);
            }
            else
            {
                Mag.AddReading(reading, PrimaryGps.ReadingID);
            }
            Mag.UpdateProperties(reading);
        }

        public void CreateMagReadingFromResponse(ref MagReadingVO magReading, SeaQuestReadingRO rsp)
        {
            // A SeaQuest reading carries no single total field, so MagneticField is NaN. The
            // per-sensor fields below hold the values.
            magReading.MagneticField = Double.NaN;
            
            // The overall strength is the weakest signal among the sensors fitted in the mag
            // structure.
            magReading.SignalStrength = CalcMinStrength(
                Mag.Structure.SensorList, rsp);
            
            magReading.MeasurementTime = 0;
            // The reading is flagged when any of the four sensors reports a gradient condition.
            magReading.GradientCondition = rsp.PortGradientCondition ||
                                           rsp.StarboardGradientCondition ||
                                           rsp.VerticalGradientCondition ||
                                           rsp.AftGradientCondition;
            magReading.SetDepth(rsp.Depth);
            magReading.SetAltitude(SlotId.Default, rsp.Altitude, rsp.AltitudeSignalStrength);
            magReading.PortField = rsp.PortField;
            magReading.StarboardField = rsp.StarboardField;
            magReading.AftField = rsp.AftField;
            magReading.VerticalField = rsp.VerticalField;
            magReading.PortMeasurementTime = rsp.PortMeasurementTime;
            magReading.StarboardMeasurementTime = rsp.StarboardMeasurementTime;
            magReading.AftMeasurementTime = rsp.AftMeasurementTime;
            magReading.VerticalMeasurementTime = rsp.VerticalMeasurementTime;
            magReading.PortSignalStrength = rsp.PortSignalStrength;
            magReading.StarboardSignalStrength = rsp.StarboardSignalStrength;
            magReading.AftSignalStrength = rsp.AftSignalStrength;
            magReading.VerticalSignalStrength = rsp.VerticalSignalStrength;
            magReading.PortGradientCondition = rsp.PortGradientCondition;
            magReading.StarboardGradientCondition = rsp.StarboardGradientCondition;
            magReading.AftGradientCondition = rsp.AftGradientCondition;
            magReading.VerticalGradientCondition = rsp.VerticalGradientCondition;
            magReading.Pitch = rsp.Pitch;
            magReading.Roll = rsp.Roll;
            magReading.Heading = rsp.Heading;
            // The GPS time comes from the sync master's current estimate, not from converting this
            // response's receipt time.
            magReading.GPSTime = SyncMaster.GPSTimeEstimate;
            magReading.SystemTime = rsp.TimeReceived;// see eIRC Section 9.2.10.2 - "receipt time"    
        }

        protected void HandleSeaSpyGradReadingResponse(SeaSpyGradReadingRO rsp)
        {
            if (Mag.IsSampling == false)
                return;

            // Gradient readings from this mag are always paired with the boat GPS.
            PrimaryGps = BoatGps;

            var reading = new MagReadingVO(rsp.ReadingTime.ReplaceYearFrom(SyncMaster.MagTimeEstimate));
            // In a horizontal gradient layout, the first sensor is stored as Port and the second
            // as Starboard. Otherwise the first is stored as Center and the second as Forward.
            if (Mag.Structure.HasHorizontalGradient)
            {
                reading.GetMag(GradiometerSensors.Port).Field = rsp.MagneticField;
                reading.GetMag(GradiometerSensors.Port).SignalStrength = rsp.SignalStrength;
                reading.GetMag(GradiometerSensors.Port).MeasurementTimeSpan = rsp.MeasurementTime;
                reading.GetMag(GradiometerSensors.Port).GradientCondition = rsp.GradientCondition;
                reading.GetDepth(GradiometerSensors.Port).Depth = rsp.Depth;
                reading.GetAltimeter(GradiometerSensors.Port).Altitude = rsp.Altitude;
                // In this response the second sensor's values arrive in the Aft fields. A
                // horizontal layout stores them as starboard, and otherwise they are stored as
                // aft.
                reading.GetMag(GradiometerSensors.Starboard).Field = rsp.AftField;
                reading.GetMag(GradiometerSensors.Starboard).MeasurementTimeSpan = rsp.AftMeasurementTime;
                reading.GetMag(GradiometerSensors.Starboard).SignalStrength = rsp.AftSignalStrength;
                reading.GetMag(GradiometerSensors.Starboard).GradientCondition = rsp.AftGradientCondition;
                reading.GetDepth(GradiometerSensors.Starboard).Depth = rsp.Depth2;
                reading.GetAltimeter(GradiometerSensors.Starboard).Altitude = rsp.Altitude2;
            }
            else
            {
                reading.GetMag(GradiometerSensors.Center).Field = rsp.MagneticField;
                reading.GetMag(GradiometerSensors.Center).SignalStrength = rsp.SignalStrength;
                reading.GetMag(GradiometerSensors.Center).MeasurementTimeSpan = rsp.MeasurementTime;
                reading.GetMag(GradiometerSensors.Center).GradientCondition = rsp.GradientCondition;
                // Only the non-horizontal branch copies the Weak and Poor flags, so a horizontal
                // reading leaves them at whatever MagReadingVO starts with.
                reading.GetMag(GradiometerSensors.Center).Weak = rsp.WeakSignal;
                reading.GetMag(GradiometerSensors.Center).Poor = rsp.PoorReading;
                reading.GetDepth(GradiometerSensors.Center).Depth = rsp.Depth;
                reading.GetAltimeter(GradiometerSensors.Center).Altitude = rsp.Altitude;
                reading.GetMag(GradiometerSensors.Forward).GradientCondition = rsp.AftGradientCondition;
                reading.GetMag(GradiometerSensors.Forward).Field = rsp.AftField;
                reading.GetMag(GradiometerSensors.Forward).MeasurementTimeSpan = rsp.AftMeasurementTime;
                reading.GetMag(GradiometerSensors.Forward).SignalStrength = rsp.AftSignalStrength;
                reading.GetMag(GradiometerSensors.Forward).Weak = rsp.AltWeakSignal;
                reading.GetMag(GradiometerSensors.Forward).Poor = rsp.AltPoorReading;
                reading.GetDepth(GradiometerSensors.Forward).Depth = rsp.Depth2;
                reading.GetAltimeter(GradiometerSensors.Forward).Altitude = rsp.Altitude2;
            }

            // The GPS time is the sync master's estimate at the moment of handling.
            reading.GPSTime = SyncMaster.GPSTimeEstimate;
            reading.SystemTime = rsp.TimeReceived;// see eIRC Section 9.2.10.2 - "receipt time"    

            Mag.AddReading(reading, PrimaryGps.ReadingID);
            Mag.UpdateProperties(reading);
        }

        protected void HandleExplorerGradReadingResponse(ExplorerGradReadingRO rsp)
        {
            if (Mag.IsSampling == false)
                return;

            // Always the boat GPS, as in the SeaSpy gradient handler.
            PrimaryGps = BoatGps;
            var reading =
                new MagReadingVO(rsp.ReadingTime.ReplaceYearFrom(SyncMaster.MagTimeEstimate))
                {
                    GPSTime = SyncMaster.GPSTimeEstimate
                };

            CreateMagReadingFromResponse(ref reading, rsp);
            Mag.AddReading(reading, PrimaryGps.ReadingID);
            Mag.UpdateProperties(reading);
        }

        public void CreateMagReadingFromResponse(ref MagReadingVO mr, ExplorerGradReadingRO rsp)
        {
            mr.PortField = rsp.PortField;
            mr.PortSignalStrength = rsp.PortSignalStrength;
            mr.PortMeasurementTime = rsp.PortMeasurementTime;
            mr.PortDepth = rsp.PortDepth;

            mr.StarboardField = rsp.StarboardField;
            mr.StarboardMeasurementTime = rsp.StarboardMeasurementTime;
            mr.StarboardSignalStrength = rsp.StarboardSignalStrength;
            mr.StarboardDepth = rsp.StarboardDepth;

            // The higher leak value of the two sensors is kept. Port 0 with starboard 3 stores 3.
            mr.LeakSensor = Math.Max(rsp.PortLeak, rsp.StarboardLeak);
            mr.SystemTime = rsp.TimeReceived; // see eIRC Section 9.2.10.2 - "receipt time"    
        }

        /// <summary>
        /// Divides by 100 and truncates, so the hundreds part is the fix quality and the remainder
        /// is the satellite count. A code of 212 gives quality 2 and 12 satellites.
        /// </summary>
        protected void DecodeFixQuality(int code, out int fixQuality, out int satelliteCount)
        {
            fixQuality = Convert.ToInt32(Math.Truncate((double)code / 100));
            satelliteCount = code - fixQuality * 100;
        }

        /// <summary>
        /// Starts at Int32.MaxValue and lowers the result once for each sensor position present in
        /// the list. With Port at 80 and Starboard at 65 fitted, it returns 65.
        /// </summary>
        protected int CalcMinStrength(List<Sensor> sensors, SeaQuestReadingRO rsp)
        {
            int minStrength = Int32.MaxValue;
            
            // An empty sensor list returns 0. A non-empty list with none of the four positions
            // returns Int32.MaxValue unchanged.
            if(sensors.Count == 0)
                return 0;
            
            if(sensors.Any(s=>s.IsMagAt(GradiometerSensors.Port)))
                minStrength = Math.Min(minStrength, rsp.PortSignalStrength);

            if(sensors.Any(s=>s.IsMagAt(GradiometerSensors.Starboard)))
                minStrength = Math.Min(minStrength, rsp.StarboardSignalStrength);

            if(sensors.Any(s=>s.IsMagAt(GradiometerSensors.Vertical)))
                minStrength = Math.Min(minStrength, rsp.VerticalSignalStrength);

            // An aft sensor takes its strength from the Aft field of the response.
            if(sensors.Any(s=>s.IsMagAt(GradiometerSensors.Forward)))
                minStrength = Math.Min(minStrength, rsp.AftSignalStrength);

            return minStrength;
        }

        protected virtual void HandleCyclingResponse(CyclingRO crvo)
        {
            if (crvo.IsOn)
            {
                // The timeout comes from an app setting, with "5000" passed as the fallback.
                // int.Parse throws if the stored value is not an integer.
                var firstSampleTimeout = int.Parse(Utils.SafeGetAppSetting("Mag.FirstSampleTimeout.Milliseconds", "5000"));
                // While cycling is on, the proxy is told to wait up to that long for a first
                // response.
                Proxy.WaitForResponse(TimeSpan.FromMilliseconds(firstSampleTimeout));
            }
            else
            {
                Mag.SetSamplingState(SamplingState.Off);
            }
            
            // A non-zero rate marks the mag as sampling even when cycling is off, which undoes the
            // Off state set just above. A rate of 0 changes nothing.
            if (crvo.SampleRate != 0)
            {
                Mag.ActualSampleRate = crvo.SampleRate;
                // Any state is raised to On.
                Mag.SetSamplingState(SamplingState.On);
            }
        }

        /// <summary>
        /// Converts the reported interval in seconds to samples per second. Common intervals are
        /// matched exactly, so 0.3 gives 3 rather than 1/0.3. Any other interval uses the
        /// reciprocal, so 2.0 gives 0.5.
        /// </summary>
        protected virtual void HandleSampleIntervalResponse(SampleIntervalRO sirvo)
        {
            // An interval of 0 leaves both the rate and the sampling state as they were.
            if (sirvo.SampleInterval != 0)
            {
                if (sirvo.SampleInterval == 0.25)
                {
                    Mag.ActualSampleRate = 4;
                }
                else if (sirvo.SampleInterval == 0.5)
                {
                    Mag.ActualSampleRate = 2;
                }
                else if (sirvo.SampleInterval == 0.3)
                {
                    Mag.ActualSampleRate = 3;
                }
                else if (sirvo.SampleInterval == 0.2)
                {
                    Mag.ActualSampleRate = 5;
                }
                else if (sirvo.SampleInterval == 0.1)
                {
                    Mag.ActualSampleRate = 10;
                }
                else
                {
                    Mag.ActualSampleRate = (1 / sirvo.SampleInterval);
                }
                Mag.SetSamplingState(SamplingState.On);
            }
        }
    }
}
