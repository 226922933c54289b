/*
 * Sends transceiver commands through a device proxy and exposes them as a table keyed by
 * TxcvrCommands. LoadCommandList builds the table, InitCommands registers it through the inherited
 * RegisterCommands, and ReleaseResources unregisters it. Handlers either call
 * LegacySendCommandLine or send raw codes with Proxy.SendBlocking, which waits a fixed time after
 * each code. Subclasses replace the table and override the virtual GetTxcvrVersion.
 */
namespace ELREVEX.Communication.Commanders;

#pragma warning disable
using System;
using System.Collections.Generic;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;

public class TxcvrCommander : CommanderBase, ICommander
{
    public TxcvrCommander(ISyncMaster syncMaster)
    {
        SyncMaster = syncMaster;
    }

    #region ICommander members
    public ISyncMaster SyncMaster { get; }

    public override void InitCommands()
    {
        RegisterCommands();
    }

    public override void ReleaseResources()
    {
        UnregisterCommands();
    }

    /// <summary>
    /// Each entry pairs a TxcvrCommands key with a display name and a handler. The version entry
    /// uses the virtual GetTxcvrVersion, so an override changes what it sends.
    /// </summary>
    protected override void LoadCommandList()
    {
        CommandList = new List<CommandListItem>
        {
            new CommandListItem(TxcvrCommands.GetAllStatusInfo, "GetAllStatusInfo", GetAllStatusInfo),
            new CommandListItem(TxcvrCommands.GetTime, "GetTime ", GetTime),
            new CommandListItem(TxcvrCommands.GetTxcvrStatus, "GetTxcvrStatus", GetTxcvrStatus),
            new CommandListItem(TxcvrCommands.GetVersionInfo, "GetTxcvrVersionInfo", GetTxcvrVersion),
            new CommandListItem(TxcvrCommands.SetPowerOff, "SetPowerOff", SetPowerOff),
            new CommandListItem(TxcvrCommands.SetPowerOn, "SetPowerOn", SetPowerOn),
            new CommandListItem(TxcvrCommands.SetTime, "SetTime ", SetTime),
            new CommandListItem(TxcvrCommands.TogglePower, "TogglePower", TogglePower)
        };
    }

    private void SetTime(object dateTime)
    {
        // A null Connection makes this comparison false, so the command goes ahead. Only an
        // explicit disconnected state stops it, after telling the user.
        if (Connection?.IsConnected == false)
        {
            User.Tell("Mag disconnected.\nCan't set mag clock.");
            return;
        }

        // A null or non-DateTime argument falls back to the current UTC time; for example, passing
        // a string sets the clock to now.
        TimeSettingParameter = (dateTime as DateTime?) ?? DateTime.UtcNow;

        LegacySendCommandLine("T", "Set Time", 1000);

        // The prompt wait is the gap from SurveyTime to the target, clamped at zero, plus 2 s. A
        // target 3 s after SurveyTime waits 5 s, and a target in the past waits 2 s.
        var delay = TimeSettingParameter.Subtract(SyncMaster.SurveyTime);
        if (delay < TimeSpan.Zero) 
            delay = TimeSpan.Zero;

        Proxy.WaitForPrompt(delay + TimeSpan.FromMilliseconds(2000));
    }

    private void GetTime(object param)
    {
        LegacySendCommandLine(" ", "Get Time", 1000);
    }

    private void GetVersionInfo(object param)
    {
        LegacySendCommandLine("%", "Get Version Info", 1000);
    }

    private void TogglePower(object param)
    {
        LegacySendCommandLine(OriginalTogglePowerCode, "Toggle Power", 1000);
    }

    private void SetPowerOn(object param) {}
    private void SetPowerOff(object param) {}
    /// <summary>
    /// Virtual so each protocol can send its own version query. GetTxcvrStatus calls it first.
    /// </summary>
    protected virtual void GetTxcvrVersion(object param)
    {
        Proxy.SendBlocking("$!!!!\r\n", TimeSpan.FromMilliseconds(300));
    }

    /// <summary>
    /// Sends the version query, then D, then %. Each send blocks for up to its timeout before the
    /// next one goes out.
    /// </summary>
    private void GetTxcvrStatus(object param)
    {
        GetTxcvrVersion(null);
        Proxy.SendBlocking("D", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("%", TimeSpan.FromMilliseconds(150));

    }

    private void GetAllStatusInfo(object param)
    {
        Proxy.SendBlocking("!", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("$!!!!\r\n", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("%", TimeSpan.FromMilliseconds(150));
        Proxy.SendBlocking("D", TimeSpan.FromMilliseconds(300));
    }

    /// <summary>
    /// Puts MagCommands.CancelCode in front of every code, so T becomes CancelCode followed by T.
    /// </summary>
    protected override void PrefaceWithCancelCodes(ref string commandCode)
    {
        commandCode = $@"{MagCommands.CancelCode}{commandCode}";
    }

    /// <summary>
    /// A one-character string holding control character 0x0F. It is sent by TogglePower here and by
    /// TxcvrSyn1Commander.
    /// </summary>
    public static string OriginalTogglePowerCode = new('\x0f', 1);
    #endregion //ICommander members
}
