/*
 * Merges what several port proxies report about one magnetometer array into a single view. Node
 * lists from each proxy are kept in static state, keyed by proxy id and shared by every instance.
 * From that state it sets online status, the master serial, slot assignment and the main altimeter
 * and depth sensor slots, then raises the node-list event. Readings from each port are merged by
 * reading time in a sorted buffer. They are released on overflow or once a buffered reading has as
 * many sensors of each type as the online nodes have enabled. Time responses feed an
 * IMultiPortSyncMonitor, and DisconnectHandler drops a proxy's entry so its serial no longer
 * counts as online.
 */
using System.Collections.Concurrent;
using ELREVEX.Infrastructure.Buffer;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses.Syn;
using Unity;
using Node = ELREVEX.Infrastructure.Mag.Node;

namespace ELREVEX.Communication.Responders;

public class MultiPortAggregator : IMultiPortAggregator
{
    #region MultiPort variables

    /// <summary>
    /// Static, so all instances and ports share it; each proxy id maps to one serial number, and
    /// the sorted values form the online node list.
    /// </summary>
    protected static ConcurrentDictionary<Guid, string> AggregatedNodeDictionary = new ConcurrentDictionary<Guid, string>();

    /// <summary>
    /// Proxy id treated as the CAN bus master while IsCanBusOnline is set; readings from other
    /// proxies are then discarded.
    /// </summary>
    protected static Guid CanBusMasterProxyId = Guid.Empty;

    protected static bool IsCanBusOnline { get; set; } = false;

    #endregion

    #region Members

    /// <summary>
    /// Capacity handed to ReadingBuffer; MergeReading drains whatever DequeueOverflow yields.
    /// </summary>
    protected const int ReadingBufferSize = 100;

    private readonly IMag Mag;
    protected readonly IMultiPortSyncMonitor MultiPortSyncMonitor;
        
    private readonly IUnityContainer container;

    private List<IDeviceResponder> _responders;

    protected SortedBuffer<MagReadingVO> ReadingBuffer;

    #endregion

    public MultiPortAggregator(IUnityContainer container, IMultiPortSyncMonitor multiPortSyncMonitor, IMag mag)
    {
        // Buffered readings are keyed by ReadingTime, with MergeReading as the combine function,
        // so readings from different ports for the same time can become one reading.
        ReadingBuffer = new SortedBuffer<MagReadingVO>(ReadingBufferSize, mr => mr.ReadingTime, (mr, mr2) => mr.MergeReading(mr2));

        this.container = container;
        this.MultiPortSyncMonitor = multiPortSyncMonitor;
        Mag = mag;

        _responders = new();
    }

    public List<MagReadingVO> MergeReading(MagReadingVO magReading, IDeviceProxy proxy)
    {
        List<MagReadingVO> ret = new List<MagReadingVO>();

        var id = proxy.Id;

        // While a CAN bus master is set, only that proxy's readings are buffered, and other
        // proxies get an empty list.
        if (IsCanBusOnline && CanBusMasterProxyId != id)
        {
            return ret;
        }

        ReadingBuffer.MergeItem(magReading);

        MagReadingVO mr;
        // Overflow readings are released first, whether they are complete or not.
        while (ReadingBuffer.DequeueOverflow(out mr))
        {
            ret.Add(mr);
        }

        // A complete reading has one entry per online node with that sensor type enabled, and
        // these four counts define it.
        int magCount = Mag.Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Mag));
        int altCount = Mag.Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Altimeter));
        int depthCount = Mag.Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Pressure));
        int tiltCount = Mag.Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Tilt));

        Func<MagReadingVO, bool> searchCondition = mr => 
            mr.Mags.Count == magCount
            && mr.Altimeters.Count == altCount
            && mr.DepthSensors.Count == depthCount
            && mr.TiltSensors.Count == tiltCount;

        // Everything up to and including the last complete reading is released, along with any
        // incomplete readings before it. For example, a buffer of [partial, complete, partial]
        // gives lastIndex 1, so two readings leave and the trailing partial one waits. With no
        // complete reading, lastIndex is -1 and nothing is removed.
        int lastIndex = FindIndexOfLast(searchCondition, ReadingBuffer);
        int numberOfItemsToRemove = lastIndex + 1;

        for (int i = 0; i < numberOfItemsToRemove; ++i)
        {
            ret.Add(ReadingBuffer.RemoveFirst());
        }

        return ret;
    }
    private int FindIndexOfLast(Func<MagReadingVO, bool> searchCondition, SortedBuffer<MagReadingVO> bufferedReadings)
    {
        int lastIndex = -1;

        int i = 0;
        // Walks the whole buffer in enumeration order and keeps the index of the last match, or -1
        // if nothing matches.
        foreach (var item in bufferedReadings)
        {
            if (searchCondition(item))
            {
                lastIndex = i;
            }

            i++;
        }

        return lastIndex;
    }
        
    public bool HandleSyn2NodeListRO(SynNodeListRO rsp, IDeviceProxy proxy)
    {
        // An empty id list is reported as handled without touching any state.
        if (rsp.Ids.Count == 0)
        {
            return true;
        }

        Guid proxyId = proxy.Id;

        if (rsp.Ids.Count > 1)
        {
            CanBusMasterProxyId = proxyId;
            IsCanBusOnline = true;
        }

        if (CanBusMasterProxyId == proxyId)
        {
            CanBusMasterProxyId = Guid.Empty;
            IsCanBusOnline = false;
        }

        // While the CAN bus flag is set, the response lists are emptied in place, and returning
        // false makes the caller process the emptied response itself instead of aggregating.
        if (IsCanBusOnline)
        {
            rsp.Ids.Clear();
            rsp.InstalledSensorFlags.Clear();
            rsp.EnabledSensorFlags.Clear();
            return false;
        }

        AggregateNodeListResponse(rsp, proxy);

        return true;
    }
    private void AggregateNodeListResponse(SynNodeListRO rsp, IDeviceProxy proxy)
    {
        Guid proxyId = proxy.Id;


        // The first id in the response is taken as this proxy's master node.
        string masterIdFromResponse = rsp.Ids[0];

        AggregatedNodeDictionary.TryGetValue(proxyId, out string oldMasterId);

        // When this proxy reports a different master, its old entry is removed and the old master
        // node is taken out of its slot.
        if (masterIdFromResponse != oldMasterId && oldMasterId != string.Empty)
        {
            AggregatedNodeDictionary.TryRemove(new KeyValuePair<Guid, string>(proxyId, oldMasterId));

            var n = Mag.Structure.NodeList.FirstOrDefault(node => node.SerialNumber == oldMasterId);
            if (n != null)
            {
                n.Slot = null;
            }
        }

        // Every id is written to the same proxy key, so one value remains per proxy.
        foreach (string rspId in rsp.Ids)
        {
            AggregatedNodeDictionary.AddOrUpdate(proxyId, val => rspId, (key, oldVal) => rspId);
        }

        Mag.Structure.NodeList.UpdateNodes(rsp.Ids, rsp.InstalledSensorFlags, rsp.EnabledSensorFlags);

        var masterNode = Mag.Structure.NodeList.FirstOrDefault(node => node.SerialNumber == masterIdFromResponse);
        if (masterNode != null)
        {
            // The master node takes this proxy's slot when the proxy has a slot and the node sits
            // in a different one; a slot id not found in the frame leaves the node unchanged.
            if (proxy?.DeviceDescriptor.SlotId != SlotId.None && proxy?.DeviceDescriptor.SlotId != masterNode.SlotId)
            {
                var slot = Mag.Structure.Frame.Slots.FirstOrDefault(s => s.Id == proxy.DeviceDescriptor.SlotId);
                if (slot != null)
                {
                    masterNode.Slot = slot;
                }
            }
        }

        // Ordered serials from all proxies; the first becomes the array's master node. The list is
        // never empty here, because this proxy's entry was just written.
        List<string> serialNumbers = AggregatedNodeDictionary.Values.Order().ToList();
        Mag.Structure.NodeList.UpdateNodeOnlineStatus(serialNumbers);
        Mag.Structure.NodeList.SetMasterNode(serialNumbers[0]);
        Mag.Structure.UpdateSensorListFromOnlineNodes();

        // Main sensor positions are reset to their defaults, then corrected below if they point at
        // a slot without that enabled sensor.
        Mag.SetDefaultMainSensorPositions();

        if (!Mag.Structure.HasEnabled(Mag.MainAltimeterSlotId, SensorType.Altimeter))
        {
            // If the main altimeter slot has no enabled altimeter, it moves to the first node
            // found with one. The main depth sensor follows to that slot when it has an enabled
            // pressure sensor, and with no match the old slots stay.
            int? newAltSlot = Mag.Structure.NodeList.FirstWith(SensorType.Altimeter, true)?.SlotId;
            Mag.MainAltimeterSlotId = newAltSlot ?? Mag.MainAltimeterSlotId;
            Mag.MainDepthSensorSlotId = (int?)Mag.Structure.SensorList.FirstOrDefault(s => s.Type == SensorType.Pressure && s.IsEnabled && s.SlotId == newAltSlot)?.SlotId ?? Mag.MainDepthSensorSlotId;
        }

        if (!Mag.Structure.HasEnabled(Mag.MainDepthSensorSlotId, SensorType.Pressure))
        {
            // The same fallback for depth alone; it runs after the altimeter step, so it sees any
            // depth slot set there.
            int? newDepthSlot = Mag.Structure.NodeList.FirstWith(SensorType.Pressure, true)?.SlotId;
            Mag.MainDepthSensorSlotId = newDepthSlot ?? Mag.MainDepthSensorSlotId;
        }

        // Listeners are told of the change only after all the updates above.
        Mag.RaiseOnNodeListChanged();
    }

    public bool HandleNodeListResponse(SynNodeListRO rsp, IDeviceProxy proxy)
    {
        return HandleSyn2NodeListRO(rsp, proxy);
    }

    public void HandleSynTimeResponse(Syn2TimeRO stro, IDeviceProxy proxy)
    {
        var proxyId = proxy.Id;
        // Records the node id, local receive time and node-reported time for sync monitoring.
        MultiPortSyncMonitor.UpdateRecord(stro.NodeId, stro.TimeReceived, stro.Time);

        ClearNonMasterNodeTimes(stro, proxyId);
    }
    private void ClearNonMasterNodeTimes(Syn2TimeRO response, Guid proxyId)
    {
        // Only the CAN bus master's time responses clear times: every other node in the structure
        // gets a null time, so only the responding node keeps one.
        if (IsCanBusOnline && CanBusMasterProxyId == proxyId)
        {
            foreach (var node in Mag.Structure.NodeList.Where(n => n.SerialNumber != response.NodeId))
            {
                MultiPortSyncMonitor.SetNullTime(node.SerialNumber);
            }
        }
    }

    public void DisconnectHandler(Guid deviceId)
    {
        // The proxy's serial leaves the shared dictionary, so the next aggregated node list no
        // longer marks it online.
        AggregatedNodeDictionary.TryRemove(deviceId, out _);
    }
}
