/*
 * Answers transceiver responses. Each response first goes to the protocol detector, and then its
 * ResponseName selects a handler. A time prompt is answered with the current time, sent at a
 * moment set by the SyncMaster settings. Version responses store the firmware version, and in the
 * Syn cases also the checksum, on Transceiver. Unknown names return false.
 */
using ELREVEX.Communication;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Help;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Responses.Transceiver;

namespace ELREVEX.Communication.Responders
{
    public class TxcvrResponder(ISyncMaster syncMaster, ITransceiver transceiver, IMag mag, IProtocolDetector protocolDetector) : ResponderBase, IDeviceResponder
    {

        public ISyncMaster SyncMaster { get; set; } = syncMaster;
        public ITransceiver Transceiver { get; set; } = transceiver;
        public IMag Mag { get; set; } = mag;

        protected IProtocolDetector ProtocolDetector { get; set; } = protocolDetector;

        /// <summary>
        /// Warns only when the transceiver's protocol differs from oldProtocol and is not
        /// compatible with the mag's protocol.
        /// </summary>
        protected void CheckProtocol(Protocol oldProtocol)
        {
            if (oldProtocol != Transceiver.Protocol && !Api.IsCompatible(Mag.Structure.Protocol, Transceiver.Protocol))
            {
                User.ShowHelpfulMessage("Check the transceiver status and mag type.\r\n" +
                    "The detected transceiver is not compatible with the current mag type.\r\n",
                 "Incompatible transceiver-mag combo?",
                    HelpId.MagTxcvrCompatibility);
            }
        }

        public override bool HandleResponse(IDeviceRO ro)
        {
            // Runs for every response, including those that no case handles.
            ProtocolDetector.DetectProtocol(ro);

            bool handled;
            switch (ro.ResponseName)
            {

                case "TxcvrTimePromptRO":
                    handled = HandleTimePrompt();
                    break;
                case "Syn2VersionRO":
                    handled = HandleSyn2VersionRO(ro as Syn2VersionRO);
                    break;
                case "SynVersionRO":
                    handled = HandleSynVersionRO(ro as SynVersionRO);
                    break;
                case "TxcvrVersionRO":
                    handled = HandleTxcvrVersionRO(ro as TxcvrVersionRO);
                    break;
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        protected bool HandleTimePrompt()
        {
            // The time is sent as twelve digits: two-digit year, month, day, hour, minute and
            // second.
            SendSyncParameter((t) => t.ToString("yyMMddHHmmss"));
            return true;
        }

        protected void SendSyncParameter(Func<DateTime, string> formatFunc)
        {
            DateTime sendTime = DateTime.UtcNow + Proxy.Commander.TimeSettingOffset;

            // When the transceiver is the sync device, the string is sent at once; otherwise the
            // send is timed against SurveyTime.
            if (SyncMaster.SyncDevice == SyncDevices.Transceiver)
            {
                Proxy.SendParameter(formatFunc(sendTime));
            }
            else
            {
                sendTime = sendTime.Add(SyncMaster.SetTimeCommandDelay);
                // After SetTimeCommandDelay is added, the time moves up to the next whole second:
                // at .250 it gains 750 ms, and at .000 it gains a full second.
                TimeSpan toRoundFiveSecond = TimeSpan.FromMilliseconds(1000 - sendTime.Millisecond);
                sendTime = sendTime.Add(toRoundFiveSecond);
                TimeSpan timeUntil = sendTime.Subtract(SyncMaster.SurveyTime);
                string formattedTime = formatFunc(sendTime);
                // A negative gap is clamped to zero.
                if (timeUntil < TimeSpan.Zero)
                {
                    timeUntil = TimeSpan.Zero;
                }
                // The last character is due timeUntil from now, made earlier by the port's send
                // interval and the sync latency: with 2 s, 10 ms and 50 ms, it is due 1.94 s from
                // now.
                DateTime sendCharTime = DateTime.UtcNow + timeUntil - Proxy.SerialPort.SendInterval - SyncMaster.SyncLatency;
                Proxy.SendLastCharBy(sendCharTime, formattedTime);
            }
            // Set in both branches to the time this method finishes.
            SyncMaster.TimeSynchronized = DateTime.UtcNow;
        }

        public bool HandleTxcvrVersionRO(TxcvrVersionRO rsp)
        {
            Transceiver.FirmwareVersion = rsp.Version;
            return true;
        }

        protected bool HandleSynVersionRO(SynVersionRO rsp)
        {
            // Only node 0 is accepted; a null response also returns false, because null differs
            // from "0".
            if (rsp?.NodeId != "0") return false;

            Transceiver.FirmwareVersion = rsp.FirmwareVersion;
            Transceiver.FirmwareChecksum = rsp.FirmwareChecksum;
            return true;
        }

        protected bool HandleSyn2VersionRO(Syn2VersionRO rsp)
        {
            if (rsp?.NodeId != "0") return false;

            Transceiver.FirmwareVersion = rsp.FirmwareVersion;
            Transceiver.FirmwareChecksum = rsp.FirmwareChecksum;
            return true;
        }
    }
}
