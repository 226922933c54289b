/*
 * A transceiver commander that keeps TxcvrCommander's registration but rebuilds the command table
 * with its own handlers. These send $-prefixed text commands ending in CRLF. It overrides the
 * version query, schedules time setting to land on a whole second, and sends status queries in a
 * fixed blocking sequence.
 */
namespace ELREVEX.Communication.Commanders;

#pragma warning disable
using System;
using System.Collections.Generic;

using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;

public class TxcvrSyn1Commander : TxcvrCommander, ICommander
{
    public TxcvrSyn1Commander(ISyncMaster syncMaster) : base(syncMaster)
    {
    }

    #region ICommander members
    /// <summary>
    /// Handler names here resolve to this class's private methods, not the base class's. The
    /// version entry binds to the GetTxcvrVersion override below.
    /// </summary>
    protected override void LoadCommandList()
    {
        CommandList = new List<CommandListItem>
        {
            new CommandListItem(TxcvrCommands.GetAllStatusInfo, "GetAllStatusInfo", GetAllStatusInfo),
            new CommandListItem(TxcvrCommands.GetTime, "GetTime ", GetTime),
            new CommandListItem(TxcvrCommands.GetTxcvrStatus, "GetTransceiverStatus", GetTransceiverStatus),
            new CommandListItem(TxcvrCommands.GetVersionInfo, "GetVersionInfo ", GetTxcvrVersion),
            new CommandListItem(TxcvrCommands.SetPowerOff, "SetPowerOff", SetPowerOff),
            new CommandListItem(TxcvrCommands.SetPowerOn, "SetPowerOn", SetPowerOn),
            new CommandListItem(TxcvrCommands.SetTime, "SetTime ", SetTime),
            new CommandListItem(TxcvrCommands.TogglePower, "TogglePower ", TogglePower)
        };
    }

    protected override void GetTxcvrVersion(object param)
    {
        Proxy.SendBlocking("$fver,0\r\n", TimeSpan.FromMilliseconds(300));
    }

    private void SetTime(object param)
    {
        // Any argument that is not a DateTime is ignored. Unlike the base class, there is no
        // fallback to now and no connection check.
        if (param is not DateTime time)
            return;

        var syncLatency = SyncMaster.SyncLatency;

        var localCopyOfIntendedSurveyTime = time + syncLatency; 
        // Rounds up to the next whole second after adding SyncLatency. For example, .250 plus 50
        // ms latency gives .300, so the delay is 700 ms and the target lands on the next .000. A
        // time already at .000 gets a full 1000 ms delay.
        var delay = TimeSpan.FromMilliseconds(1000 - localCopyOfIntendedSurveyTime.Millisecond);
        localCopyOfIntendedSurveyTime = localCopyOfIntendedSurveyTime.Add(delay); //ensures zero milliseconds

        // The timestamp is written to the second as yyMMddHHmmss, after a single comma.
        var parameter = $"$time,{localCopyOfIntendedSurveyTime:yyMMddHHmmss}\r\n";
        // The deadline is now plus the same delay used to reach the whole second named in the
        // message.
        Proxy.SendByDeadline(parameter, DateTime.UtcNow + delay);
    }

    private void GetTime(object param)
    {
        Send("$time,0\r\n");
    }

    private void GetVersionInfo(object param)
    {
        Send("$!!!!\r\n");
        Send("$fver,0\r\n");
    }

    private void TogglePower(object param)
    {
        Send(OriginalTogglePowerCode);
    }

    private void SetPowerOn(object param)
    {
    }

    private void SetPowerOff(object param)
    {
    }

    /// <summary>
    /// Sends !, $!!!!, $fver and $stat in that order. Each one blocks for up to its timeout before
    /// the next is sent.
    /// </summary>
    private void GetTransceiverStatus(object param)
    {
        Proxy.SendBlocking("!", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("$!!!!\r\n", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("$fver,0\r\n", TimeSpan.FromMilliseconds(200));
        Proxy.SendBlocking("$stat,0\r\n", TimeSpan.FromMilliseconds(200));
    }

    private void GetAllStatusInfo(object param)
    {
        GetTransceiverStatus(param);
    }
    #endregion //ICommander members
}
