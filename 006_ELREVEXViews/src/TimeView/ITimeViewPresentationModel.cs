/*
 * Contract for the time view model. It exposes read-only offsets and differences between mag, GPS
 * and survey time, the last sync time and the sync device, along with a multi-port sync monitor
 * and a debug view toggle.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.TimeView;

public interface ITimeViewPresentationModel
{
    ITimeViewWindow View { get; set; }

    IGPS GPS { get; set; }
    IMag Mag { get; set; }
    ISyncMaster SyncMaster { get; set; }
    TimeSpan MagSurveyDifference { get; }
    TimeSpan MagOffset { get; }
    TimeSpan GPSOffset { get; }
    DateTime LastSync { get; }
    TimeSpan MagGpsDiff { get; }
    SyncDevices SyncDevice { get; }
    public bool ShowDebugView { get; set; }
    IMultiPortSyncMonitor MultiPortSyncMonitor { get; }
    ITransceiver Transceiver { get; set; }
}
