/*
 * Declares what a device commander provides. The general contract covers sending text, pinging,
 * holding a proxy and protocol, and time-setting values. The second contract covers node-level
 * commands on a mag array.
 */
namespace ELREVEX.Communication.Commanders;

using System;

using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Mag;

public interface ICommander
{
    void SendText(string text);
    void Ping();
    IDeviceProxy Proxy { get; set; }
    Protocol Protocol { get; }
    DateTime TimeSettingParameter { get; set; }
    TimeSpan TimeSettingOffset { get; }

    /// <summary>
    /// In TxcvrCommander, InitCommands registers the command table and ReleaseResources calls
    /// UnregisterCommands, so the two bracket a commander's working life.
    /// </summary>
    void InitCommands();
    void UnregisterCommands();
    void ReleaseResources();
}

public interface ISynapseProtocolCommander
{
    void SetDataStringFormat(MagArrayReadingFormat format);
    void SetMainAltimeter(string mainAltimeterNodeId);
    void DisableAllAltimeters();
    void ConfigureSensors(ConfigureSensorCommandArgs args);
    void RescueModule();
    void SyncNodes();
    void ResetMagArrayNode(string id);
    void TurnOffNodeLed(string id);
    void TurnOnNodeLed(string id);
    void ClearMagArrayMaster(string id);
    void GetMagArrayMaster(string nothing);
    void GetMagArraySerialNumbers(string obj);
    void GetMagArrayTerminatorStatus(string serialNumber);
}
