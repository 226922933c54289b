/*
 * Declares per-node TimeSpan records keyed by node id, updated from a receive time and a device
 * time, alongside observable node sync deltas.
 */
using System.Collections.ObjectModel;

namespace ELREVEX.Model;

public interface IMultiPortSyncMonitor
{
    Dictionary<string, TimeSpan> SyncRecordsDict { get; set; }
    ObservableCollection<NodeSyncDelta> NodeSyncDeltas { get; set; }

    void UpdateRecord(string nodeId, DateTime timeReceived, DateTime deviceTime);
    void SetNullTime(string nodeId);

}
