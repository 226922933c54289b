/*
 * Extends the transceiver responder for responses from a Syn network. Any Syn response from a node
 * other than "0" is refused before protocol detection, and the rest are dispatched by
 * ResponseName. The handlers copy GPS, power, time and firmware values onto Transceiver, and time
 * responses onto Mag as well. This switch has no TxcvrTimePromptRO case, so a time prompt returns
 * false here and gets no reply.
 */
using ELREVEX.DataAccess;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Responses.Transceiver;

namespace ELREVEX.Communication.Responders
{
    public class TxcvrSynResponder(ISyncMaster syncMaster, ITransceiver transceiver, IMag mag, IProtocolDetector protocolDetector) : TxcvrResponder(syncMaster, transceiver, mag, protocolDetector), IDeviceResponder
    {

        public override bool HandleResponse(IDeviceRO ro)
        {
            // Filtering first keeps responses from other nodes out of protocol detection.
            if (ro is SynRO synRo && synRo.NodeId != "0") return false;
            ProtocolDetector.DetectProtocol(ro);

            bool handled;
            switch (ro.ResponseName)
            {
                // Names are matched as strings, and each case casts with as, so a response of a
                // mismatched type reaches its handler as null.
                case "SynPowerRO":
                    handled = HandleSynPowerResponse(ro as SynPowerRO);
                    break;
                case "SynPowerAndGpsStatusRO":
                    handled = HandleSynPowerAndGpsStatus(ro as SynPowerAndGpsStatusRO);
                    break;
                case "Syn2TimeRO":
                    handled = HandleSyn2TimeRO(ro as Syn2TimeRO);
                    break;
                case "SynTimeRO":
                    handled = HandleSynTimeRO(ro as SynTimeRO);
                    break;
                case "SynTxcvrGpsStatusRO":
                    handled = HandleSynTxcvrGpsStatusRO(ro as SynTxcvrGpsStatusRO);
                    break;
                case "SynStatusRO":
                    handled = HandleSynTxcvrStatusRO(ro as SynStatusRO);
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

        /// <summary>
        /// One response updates both GPS and power state; SyncPrecision arrives in milliseconds.
        /// </summary>
        bool HandleSynPowerAndGpsStatus(SynPowerAndGpsStatusRO ro)
        {
            Transceiver.HasGps = ro.HasGps;
            Transceiver.HasLock = ro.HasLock;
            Transceiver.SyncPrecision = TimeSpan.FromMilliseconds(ro.SyncPrecision);
            Transceiver.LastGpsSyncTime = ro.TimeReceived;
            Transceiver.Voltage = ro.Voltage;
            Transceiver.Amperage = ro.Current;
            Transceiver.Wattage = ro.Power;

            return true;
        }

        bool HandleSynPowerResponse(SynPowerRO ro)
        {
            // SynPowerRO is reported as not handled and changes no state.
            return false;
        }

        protected bool HandleSynTxcvrStatusRO(SynStatusRO ro)
        {
            if (ro.NodeId != "0") return false;

            // Only the power values change; the GPS fields are left as they were.
            Transceiver.Voltage = ro.Voltage;
            Transceiver.Amperage = ro.Current;
            Transceiver.Wattage = ro.Power;

            return true;
        }

        protected bool HandleSynTxcvrGpsStatusRO(SynTxcvrGpsStatusRO ro)
        {
            Transceiver.HasGps = ro.HasGps;
            Transceiver.HasLock = ro.IsLocked;
            // SyncPrecision is converted from milliseconds, and IsLocked becomes HasLock.
            Transceiver.SyncPrecision = TimeSpan.FromMilliseconds(ro.SyncPrecision);
            Transceiver.LastGpsSyncTime = ro.TimeReceived;
            return true;
        }

        protected bool HandleSynTimeRO(SynTimeRO ro)
        {
            // The same time and receive stamp are copied to both Transceiver and Mag.
            Transceiver.Time = ro.Time;
            Transceiver.TimeUpdated = ro.TimeReceived;
            Mag.MagTimeUpdated = ro.TimeReceived;
            Mag.MagTime = ro.Time;
            return true;
        }

        protected bool HandleSyn2TimeRO(Syn2TimeRO ro)
        {
            // Syn2TimeRO is handled as a SynTimeRO, so both types update the same fields.
            HandleSynTimeRO(ro);
            return true;
        }

    }
}
