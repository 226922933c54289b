/*
 * Handles responses from a Syn2 magnetometer and falls back to Syn1 handling for anything it does
 * not recognise. Each response is validated and passed to the protocol detector first. It is then
 * dispatched by ResponseName to a handler that updates Mag state such as power figures, sample
 * rate and sampling state. Most handlers here delegate to Syn1 methods inherited from the base
 * class.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using Unity;

namespace ELREVEX.Communication.Responders;

public class MagSyn2Responder : MagSyn1Responder, IDeviceResponder
{
    public MagSyn2Responder(IUnityContainer container, IMag mag, IFishGPS fishGps, IGPS boatGps,
        ISyncMaster syncMaster, ITransceiver transceiver, IProtocolDetector protocolDetector)
        : base(container, mag, fishGps, boatGps, syncMaster, transceiver, protocolDetector)
    {
    }

    public override bool HandleResponse(IDeviceRO response)
    {
        // Syn1 handling runs only when the Syn2 dispatch returns false, so no response is handled
        // by both.
        return HandleSyn2Response(response) || HandleSyn1Response(response);
    }

    public bool HandleSyn2Response(IDeviceRO response)
    {
        MagResponseValidator?.Validate(response);
        ProtocolDetector.DetectProtocol(response);

        if (response is MagReadingRO)
        {
            Mag.SamplingDetector.OnReadingReceived(Mag.SampleRate, response.TimeReceived);
        }

        switch (response.ResponseName)
        {
            case nameof(SynReadingRO):
                HandleSynReadingResponse(response as SynReadingRO);
                break;

            case nameof(SynSyncRO):
                HandleSyn2SyncResponse(response as SynSyncRO);
                break;

            case nameof(SynPowerRO):
                HandleSyn2PowerResponse(response as SynPowerRO);
                break;

            case nameof(SynSampleRateRO):
                HandleSyn2SampleRateResponse(response as SynSampleRateRO);
                break;

            case nameof(SynVersionRO):
                HandleSynVersionResponse(response as SynVersionRO);
                break;

            case nameof(Syn2VersionRO):
                HandleSyn2VersionResponse(response as Syn2VersionRO);
                break;

            case nameof(SynStatusRO):
                HandleSyn2StatusRO(response as SynStatusRO);
                break;

            default:
                // Unrecognised names return false, so HandleResponse tries the Syn1 handlers.
                return false;
        }

        return true;
    }

    protected bool HandleSyn2StatusRO(SynStatusRO ro)
    {
        // Status reports from the transceiver's own node are ignored and leave the mag's power
        // figures unchanged.
        if (ro.NodeId == Transceiver.NodeId)
        {
            return false;
        }

        Mag.Voltage = ro.Voltage;
        Mag.Amperage = ro.Current;
        Mag.Wattage = ro.Power;

        return true;
    }

    private void HandleSyn2PowerResponse(SynPowerRO response)
    {
        HandleSyn1PowerResponse(response);
    }

    private void HandleSyn2VersionResponse(Syn2VersionRO rsp)
    {
        base.HandleSyn2VersionResponse(rsp);
    }

    protected void HandleSyn2SyncResponse(SynSyncRO deviceResponseVo)
    {
    }
        
    protected void HandleSyn2SampleRateResponse(SynSampleRateRO rsp)
    {
        // A NaN rate causes the whole response, including its on/off state, to be ignored.
        if (Double.IsNaN(rsp.Rate))
        {
            return;
        }

        // A zero or negative rate keeps the previous ActualSampleRate, but the sampling state is
        // still updated.
        if (rsp.Rate > 0)
        {
            Mag.ActualSampleRate = rsp.Rate;
        }

        // IsOn is compared with true, so a null value counts as Off.
        Mag.SetSamplingState(rsp.IsOn == true ? SamplingState.On : SamplingState.Off);
    }
}
