using System.Collections.ObjectModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Contract for keeping magnetometer, GPS and PC clocks in step. The offsets below are measured
/// against the PC's Windows time, so each estimate depends on the system clock.
/// </summary>
public interface ISyncMaster
{
    // log of machines connected to through pipe over the time
    ObservableCollection<SyncDevices> AvailableSyncDevices { get; set; }

    // time when mag time was synchronized
    DateTime TimeSynchronized { get; set; }

    // used to check if time is within some allowable error for sync
    TimeSpan SyncTolerance { get; set; }

    /// <summary>
    /// Means the mag clock has been set. It is separate from GPS lock and from agreement with the
    /// sync device.
    /// </summary>
    bool IsMagSynchronized { get; }

    /// <summary>
    /// Null when no magnetometer is attached, so callers must check before use.
    /// </summary>
    IMag? Mag { get; set; }

    /// <summary>
    /// Null when no GPS is attached.
    /// </summary>
    IGPS? Gps { get; set; }

    bool IsGpsSynchronized { get; }   // whether mag has GPS lock

    bool AreMagAndSyncDeviceSynchronized { get; }   // whether mag time agrees with syncDevice time

    bool AutoSynchronize { get; set; }

    /// <summary>
    /// Not nullable, unlike Mag and Gps, so a value is always expected here.
    /// </summary>
    SyncDevices SyncDevice { get; set; }  // source of time for synchronization

    SyncDevices AutoCorrectDevice { get; set; }  // used for automated Sync Rule

    // the difference between the main pc Windows Time and the magnetometer time
    TimeSpan MagTimeOffset { get; }

    // the difference between the main pc Windows Time and the magnetometer gps time
    TimeSpan GPSTimeOffset { get; }

    // the difference between the main pc Windows Time and the time to be used in survey
    TimeSpan SurveyTimeOffset { get; }

    // GPS time estimated from system clock
    DateTime GPSTimeEstimate { get; }

    // Mag time estimated from system clock
    DateTime MagTimeEstimate { get; }

    /// <summary>
    /// Survey time is system time shifted by SurveyTimeOffset.
    /// </summary>
    DateTime SurveyTime { get; }

    bool AutoSelectSyncDevice { get; set; }

    TimeSpan SetTimeCommandDelay { get; set; }

    TimeSpan SyncLatency { get; set; }

    DateTime SessionStart { get; set; }
    /// <summary>
    /// The argument is typed as object, so the caller and the implementation must agree on its
    /// runtime type.
    /// </summary>
    void Synchronize(object syncMagArgs);
    DateTime ConvertToGpsTime(DateTime systemTime);
    DateTime ConvertToMagTime(DateTime systemTime);
    DateTime ConvertToSurveyTime(DateTime systemTime);

    // set time from a mag reading to a full date
    DateTime AddDateToReadingTime(DateTime readingTime);

    // convert a mag time to a system time.
    DateTime ConvertFromMagToSystemTime(DateTime magTime);

    // convert a mag time to mag gps time
    DateTime ConvertFromMagToGpsTime(DateTime magTime);

     /// <summary>
     /// Called when the Windows clock changes, because every offset is measured against it.
     /// </summary>
     void OnWindowsTimeChanged(EventArgs args);

     void OnMagTimeResponseReceived();

     ITransceiver? Transceiver { get; set; }

     /// <summary>
     /// Takes the last reading, so a GPS sync decision rests on the latest reported mag state.
     /// </summary>
     bool CanGpsSync(MagReadingVO lastReading);

     void UpdateAvailableSyncDevices();
}
