/*
 * Setup members shared for time synchronization: sync master, GPS, mag, transceiver and a manual
 * time setting.
 */
using ELREVEX.Model;

namespace ELREVEX.Views.Setup;

public interface ISyncSetupPresentationModel
{
    ISyncMaster SyncMaster { get; set; }
    IGPS GPS { get; set; }
    IMag Mag { get; set; }
    ITransceiver Transceiver { get; }
    bool IsFourPortTxcvr { get; set; }
    void SetTimeManually();
}
