using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Model;

/// <summary>
/// Describes the connected transceiver. Fields left null mean the value has not been reported.
/// </summary>
public interface ITransceiver
{
    public Version FirmwareVersion { get; set; }
    public Version ProtocolVersion { get; set; }
    public string FirmwareChecksum { get; set; }
    /// <summary>
    /// Tri-state: null means unknown, which is not the same as false.
    /// </summary>
    public bool? HasGps { get; set; }

    // Set by sync master
    public TimeSpan SyncPrecision { get; set; }

    public bool HasLock { get; set; }

    // time of last GPS sync
    public DateTime? LastGpsSyncTime { get; set; }

    // Set by sync master
    public ISyncMaster SyncMaster { get; set; }

    public double? Voltage { get; set; }
    public double? Amperage { get; set; }
    public double? Wattage { get; set; }

    // Time last reported from this transceiver
    public DateTime Time { get; set; }
    /// <summary>
    /// Time and TimeUpdated are separate, so the age of the reported time can be judged.
    /// </summary>
    public DateTime TimeUpdated { get; set; }

    public Protocol Protocol { get; set; }

    public string NodeId { get; }
}
