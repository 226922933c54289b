using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ELREVEX.Model;

/// <summary>
/// Tracks, for each node, how far its clock is from the survey clock, for display in the UI.
/// </summary>
public class MultiPortSyncMonitor : DependencyObject, IMultiPortSyncMonitor
{
    public MultiPortSyncMonitor(IEventAggregator eventAggregator, ISyncMaster syncMaster)
    {
        EventAggregator = eventAggregator;
        SyncMaster = syncMaster;
        SyncRecordsDict = new Dictionary<string, TimeSpan>();
        NodeSyncDeltas = new ObservableCollection<NodeSyncDelta>();
        SubscribeToEvents();
    }

    #region IMultiPortSyncMonitor Members

    public IEventAggregator EventAggregator { get; }
    Prism.Events.SubscriptionToken timeResponseSubscriptionToken;
    public ISyncMaster SyncMaster { get; }
    // By design, since we only use this in the UI we don't worry about
    // multi-threaded access. Revisit unless we have a better pattern for this
    public Dictionary<string, TimeSpan> SyncRecordsDict { get; set; }

    public ObservableCollection<NodeSyncDelta> NodeSyncDeltas { get; set; }

    public static readonly DependencyProperty SyncVarianceProperty = DependencyProperty.Register(
        nameof(SyncVariance), typeof(double), typeof(MultiPortSyncMonitor), new PropertyMetadata(0.0));
    public double SyncVariance
    {
        get { return (double)GetValue(SyncVarianceProperty); }
        set { SetValue(SyncVarianceProperty, value); }
    }

    public void SubscribeToEvents()
    {
        // The second argument asks Prism to keep a strong reference, so the handler stays
        // subscribed for the life of this object.
        timeResponseSubscriptionToken = EventAggregator.GetEvent<TimeResponseEvent>().Subscribe(OnTimeResponseReceived, true);
    }

    private void OnTimeResponseReceived(TimeResponseEventArgs evArgs)
    {
        UpdateRecord(evArgs.NodeId, evArgs.TimeReceived, evArgs.DeviceTime);
    }

    /// <summary>
    /// Adds the latest record of device sync status
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="timeReceived">Timestamp at which the packet was received from the device.</param>
    /// <param name="deviceTime">The timestamp value reported by the device.</param>
    public void UpdateRecord(string nodeId, DateTime timeReceived, DateTime deviceTime)
    {
        // The receive time is converted to survey time before the device's own time is subtracted.
        // A positive delta means the device is behind the survey clock.
        var sysTime = SyncMaster.ConvertToSurveyTime(timeReceived);
        TimeSpan delta = sysTime - deviceTime;

        // Each ND should have one record, and this will be updated
        // on every new packet received
        if (!SyncRecordsDict.TryAdd(nodeId, delta))
        {
            SyncRecordsDict[nodeId] = delta;
        }
        UpdateSyncRecordsFromDict();
        
    }

    /// <summary>
    /// Rebuilds the whole observable list on every packet. SyncVariance ends up as the last delta
    /// minus the one before it, in dictionary order. For 10 ms then 25 ms it is 15. With a single
    /// node it is that node's delta, and with no nodes it is 0.
    /// </summary>
    private void UpdateSyncRecordsFromDict()
    {
        NodeSyncDeltas.Clear();
        double runningTotal = 0;
        double prevTotal = 0;
        double variance = 0;
        foreach (var kvp in SyncRecordsDict)
        {
            NodeSyncDeltas.Add(new NodeSyncDelta { NodeId = kvp.Key, Delta = kvp.Value });
            runningTotal += kvp.Value.TotalMilliseconds;
            variance = kvp.Value.TotalMilliseconds - prevTotal;
            prevTotal = kvp.Value.TotalMilliseconds;
        }
        SyncVariance = variance;
    }

    /// <summary>
    /// The node is dropped from the list, and the variance is worked out again without it.
    /// </summary>
    public void SetNullTime(string nodeId)
    {
        SyncRecordsDict.Remove(nodeId);
        UpdateSyncRecordsFromDict();
    }

    #endregion
}
