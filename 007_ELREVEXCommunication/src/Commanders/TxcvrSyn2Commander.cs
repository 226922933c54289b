/*
 * A transceiver commander built like the Syn1 one, with three differences. Time commands carry an
 * extra empty field, power is switched with $pwrt messages, and the status sequence ends with a
 * $gpos query. Its version entry uses the base query that sends $!!!!.
 */
namespace ELREVEX.Communication.Commanders;

#pragma warning disable
using System;
using System.Collections.Generic;

using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;

public class TxcvrSyn2Commander : TxcvrCommander, ICommander
{
    public TxcvrSyn2Commander(ISyncMaster syncMaster) : base(syncMaster)
    {
    }

    #region ICommander members
    /// <summary>
    /// Because base.GetTxcvrVersion is bound without a virtual call, this entry always sends
    /// TxcvrCommander's $!!!! query, even if a further subclass overrides the method.
    /// </summary>
    protected override void LoadCommandList()
    {
        CommandList = new List<CommandListItem>
        {
            new CommandListItem(TxcvrCommands.GetAllStatusInfo, "GetAllStatusInfo", GetAllStatusInfo),
            new CommandListItem(TxcvrCommands.GetTime, "GetTime ", GetTime),
            new CommandListItem(TxcvrCommands.GetTxcvrStatus, "GetTransceiverStatus", GetTransceiverStatus),
            new CommandListItem(TxcvrCommands.GetVersionInfo, "GetVersionInfo ", base.GetTxcvrVersion),
            new CommandListItem(TxcvrCommands.SetPowerOff, "SetPowerOff", SetPowerOff),
            new CommandListItem(TxcvrCommands.SetPowerOn, "SetPowerOn", SetPowerOn),
            new CommandListItem(TxcvrCommands.SetTime, "SetTime ", SetTime),
            new CommandListItem(TxcvrCommands.TogglePower, "TogglePower ", TogglePower)
        };
    }

    private void SetTime(object param)
    {
        if (param is not DateTime time)
            return;

        var syncLatency = SyncMaster.SyncLatency;

        var localCopyOfIntendedSurveyTime = time + syncLatency; 
        // Uses the same whole-second rounding as the Syn1 commander. If latency pushes the time to
        // .999, the delay is only 1 ms.
        var delay = TimeSpan.FromMilliseconds(1000 - localCopyOfIntendedSurveyTime.Millisecond);
        localCopyOfIntendedSurveyTime = localCopyOfIntendedSurveyTime.Add(delay); //ensures zero milliseconds

        // The double comma leaves an empty field before the timestamp. GetTime's query uses the
        // same shape.
        var parameter = $"$time,,{localCopyOfIntendedSurveyTime:yyMMddHHmmss}\r\n";
        Proxy.SendByDeadline(parameter, DateTime.UtcNow + delay);
    }

    private void GetTime(object param)
    {
        Send("$time,,\r\n");
    }

    /// <summary>
    /// Sends off, then on, blocking 200 ms after each so the on command follows the off.
    /// </summary>
    private void TogglePower(object param)
    {
        Proxy.SendBlocking("$pwrt,0,0\r\n", TimeSpan.FromMilliseconds(200));
        Proxy.SendBlocking("$pwrt,0,1\r\n", TimeSpan.FromMilliseconds(200));
    }

    /// <summary>
    /// Uses Send rather than SendBlocking, unlike TogglePower's pair of power commands.
    /// </summary>
    private void SetPowerOn(object param)
    {
        Send("$pwrt,0,1\r\n");
    }
    private void SetPowerOff(object param)
    {
        Send("$pwrt,0,0\r\n");
    }

    /// <summary>
    /// The same sequence as the Syn1 commander, with $gpos added last and a 150 ms wait.
    /// </summary>
    private void GetTransceiverStatus(object param)
    {
        Proxy.SendBlocking("!", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("$!!!!\r\n", TimeSpan.FromMilliseconds(300));
        Proxy.SendBlocking("$fver,0\r\n", TimeSpan.FromMilliseconds(200));
        Proxy.SendBlocking("$stat,0\r\n", TimeSpan.FromMilliseconds(200));
        Proxy.SendBlocking("$gpos,0\r\n", TimeSpan.FromMilliseconds(150));

    }

    private void GetAllStatusInfo(object param)
    {
        GetTransceiverStatus(param);
    }
    #endregion //ICommander members
}
