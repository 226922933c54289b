/*
 * Handles device responses from a magnetometer array reached over several ports, extending the
 * single-port Syn2 responder. Node lists, time responses and readings go to a shared
 * IMultiPortAggregator. The aggregator decides whether this port's node list and readings count,
 * and merges per-port partial readings before they reach Mag.AddReading. A reading line is parsed
 * against the node in this proxy's slot, so readings count only once Proxy.DeviceDescriptor has a
 * slot and Mag.Structure lists a node there. Any other response type falls through to the base
 * dispatch.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using Unity;

namespace ELREVEX.Communication.Responders;

public class MagSyn2MpResponder : MagSyn2Responder, IDeviceResponder
{
    #region Properties

    /// <summary>
    /// Shared aggregator that decides which port's node list and readings count and that merges
    /// partial readings; it is set once, in the constructor.
    /// </summary>
    protected IMultiPortAggregator MultiPortAggregator { get; }

    #endregion

    public MagSyn2MpResponder(IUnityContainer container, IMag mag, IFishGPS fishGps, IGPS boatGps,
        ISyncMaster syncMaster, ITransceiver transceiver, IMultiPortAggregator multiPortAggregator, IProtocolDetector protocolDetector)
        : base(container, mag, fishGps, boatGps, syncMaster, transceiver, protocolDetector)
    {
        MultiPortAggregator = multiPortAggregator;
    }

    public override bool HandleResponse(IDeviceRO response)
    {
        MagResponseValidator?.Validate(response);

        if (response is MagReadingRO)
        {
            // Every reading response is reported to the sampling detector, with the current sample
            // rate and receive time, before it is dispatched.
            Mag.SamplingDetector.OnReadingReceived(Mag.SampleRate, response.TimeReceived);
        }

        switch (response.ResponseName)
        {
            case nameof(SynNodeListRO):
                HandleMagArrayNodeListResponse(response as SynNodeListRO);
                break;

            case nameof(Syn2TimeRO):
                HandleSyn2TimeResponse(response as Syn2TimeRO);
                break;

            case nameof(SynReadingRO):
                HandleSynReadingResponse(response as SynReadingRO);
                break;

            default:
                // Response types not handled here go to the base dispatch, and its return value is
                // passed on.
                return base.HandleResponse(response);
        }

        return true;
    }

    protected override void HandleSynReadingResponse(SynReadingRO rsp)
    {
        // A proxy without a slot cannot be matched to a node, so its readings are dropped.
        if (Proxy.DeviceDescriptor.SlotId == SlotId.None)
        {
            return;
        }

        // AddMagReading uses PrimaryGps.ReadingID, so PrimaryGps is pointed at the boat GPS before
        // the reading is built.
        PrimaryGps = BoatGps;
            
        // Keeps the reading's time of day but takes the date from the mag time estimate; for
        // example, an estimate dated day D and a reading at 10:15:02 give D at 10:15:02.
        rsp.ReadingTime = SyncMaster.MagTimeEstimate.Date + rsp.ReadingTime.TimeOfDay;
        var mr = new MagReadingVO(false)
        {
            MagReadingTime = rsp.ReadingTime,
            ReadingTime = rsp.ReadingTime,
            GPSTime = SyncMaster.GPSTimeEstimate,
            SystemTime = rsp.TimeReceived,
        };

        // Only the node in this proxy's slot is parsed; if there is no such node yet, the reading
        // is dropped.
        Node node = Mag.Structure.NodeList.FirstOrDefault(n => n.SlotId == Proxy.DeviceDescriptor.SlotId);
        if (node == null)
        {
            return;
        }

        try
        {
            CreateMagReadingFromResponse(ref mr, rsp, node);
        }
        catch (Exception exc)
        {
            // Errors are shown at most once per 10 seconds. A failure is shown if the timer is not
            // running or if 10 s have passed since the last shown failure, and showing it restarts
            // the timer.
            if (!errorTimer.IsRunning || errorTimer.ElapsedMilliseconds >= 10000)  // limit errors, but don't suppress them entirely
            {
                User.Tell(exc.Message, MessageTypes.Error);
                errorTimer.Reset();
                errorTimer.Start();
                // a mag structure change... 
                if (!Mag.IsLogging)
                {
                    // A parse failure may follow a change in the node structure, so node ids are
                    // requested again, but only while not logging.
                    MagCommands.GetMagArrayNodeIds.Execute(null);
                }
            }

            return;
        }

        // A good parse clears the throttle, so the next failure is shown at once.
        errorTimer.Reset();
        // The reading goes through the aggregator, not straight to Mag.
        AddMagReading(mr);
    }
        
    public void CreateMagReadingFromResponse(ref MagReadingVO mr, SynReadingRO rsp, Node node)
    {
        // An empty line leaves mr holding only its times.
        if (string.IsNullOrEmpty(rsp.Line))
        {
            return;
        }

        string[] rspColumns = rsp.Line.Trim().Split(" ");
        // In Base64 format column 1 is decoded as a whole; other formats walk the columns one
        // sensor at a time.
        if (ReadingFormat.Id == MagArrayReadingFormat.Base64Id || rspColumns.Length == 1)
        {
            string base64 = rspColumns[1].Trim();
            ParseMagArrayBase64Line( base64, mr);
        }
        else
        {
            // Column 0 is not read as sensor data. i is passed by ref, so each sensor's parser
            // moves it past the columns it used and the next sensor starts where the last one
            // stopped.
            int i = 1;
            foreach (var sensorType in node.EnabledSensorTypes)
            {
                switch (ReadingFormat.Id)
                {
                    case (MagArrayReadingFormat.NormalId): HandleSynReadingResponse( node.SlotId, sensorType, rspColumns, mr, ref i); break;
                    case (MagArrayReadingFormat.CompactId): ParseMagArrayCompactLine( node.SlotId, sensorType, rspColumns, mr, ref i); break;
                    // Unknown format ids are parsed like the normal format.
                    default: HandleSynReadingResponse( node.SlotId, sensorType, rspColumns, mr, ref i); break;
                }
            }
        }
    }

    protected override void HandleSynReadingResponse(int slotId, SensorType sensorType, string[] rspColumns, MagReadingVO mr,
        ref int i)
    {
        // Once the columns run out, further enabled sensors are skipped and not added to mr, so a
        // short line gives a reading with fewer sensors that alone will not match the aggregator's
        // per-type counts.
        if (i > rspColumns.Length - 1)
        {
            return;
        }
        // The sensor is registered under this node's slot before base parsing fills in its values.
        mr.AddSensor(sensorType, slotId);
        base.HandleSynReadingResponse(slotId, sensorType, rspColumns, mr, ref i);
    }

    public override void HandleMagArrayNodeListResponse(SynNodeListRO rsp)
    {
        // The aggregator returns false when it has emptied the node list; the base handler then
        // processes the emptied list.
        if (!MultiPortAggregator.HandleNodeListResponse(rsp, Proxy))
        {
            base.HandleMagArrayNodeListResponse(rsp);
        }
    }

    protected virtual void HandleSyn2TimeResponse(Syn2TimeRO strvo)
    {
        // Time responses only feed the multi-port sync monitor.
        MultiPortAggregator.HandleSynTimeResponse(strvo, Proxy);
    }

    protected override void AddMagReading(MagReadingVO nodeReading)
    {
        // The aggregator may return none, one or several buffered readings, and each is added in
        // the order returned.
        foreach (var reading in MultiPortAggregator.MergeReading(nodeReading, Proxy))
        {
            Mag.AddReading(reading, PrimaryGps.ReadingID);
        }
    }
}
