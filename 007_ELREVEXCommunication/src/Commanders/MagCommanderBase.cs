/*
 * Base for magnetometer commanders. It holds the mag, sync master and transceiver, and routes time
 * queries, sampling, cancel and raw text through the inherited Proxy. Named legacy commands are
 * looked up in MagCommandCodes before sending. PrefaceWithCancelCodes builds the same wake, cancel
 * and exit prefix that Cancel sends as separate messages. Subclasses supply StartSampling and
 * StopSampling.
 */
using System;
using System.Collections.Generic;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Model;
using Prism.Commands;
using static ELREVEX.Infrastructure.Mag.Protocols;

namespace ELREVEX.Communication.Commanders;

public abstract class MagCommanderBase : CommanderBase
{
    protected IMag Mag;
    protected ISyncMaster SyncMaster;
    private DateTime _timeSettingParameter;

    protected MagCommanderBase(IMag mag, ISyncMaster syncMaster, ITransceiver txcvr) : base()
    {
        Txcvr = txcvr;
        Mag = mag;
        SyncMaster = syncMaster;
    }

    // ReSharper disable ConvertToAutoPropertyWithPrivateSetter
    public ITransceiver Txcvr { get; }
    // ReSharper restore ConvertToAutoPropertyWithPrivateSetter

    public DateTime TimeSettingParameter
    {
        get => _timeSettingParameter;
        set
        {
            _timeSettingParameter = value;
            // The offset is fixed at the moment of setting: a value 5 minutes ahead of the clock
            // gives +5 min, and it is not refreshed later.
            TimeSettingOffset = TimeSettingParameter - DateTime.UtcNow;
        }
    }

    public TimeSpan TimeSettingOffset { get; private set; }

    protected abstract void StartSampling();
    protected abstract void StopSampling();
    public Dictionary<string, string> MagCommandCodes = new();

    #region Ping

    public virtual void Ping()
    {
        Mag.GetTimeCommandSent = DateTime.UtcNow;
        // Only a Syn2 transceiver paired with an Original-protocol mag asks the transceiver for
        // the time; every other pairing queries the mag.
        if (Txcvr.Protocol == TxcvrSyn2 && Mag.Structure.Protocol == Original)
        {
            TxcvrCommands.GetTime.Execute(null);
        }
        else
        {
            GetMagTime();
        }
    }

    protected void GetTime(object param)
    {
        Mag.GetTimeCommandSent = DateTime.UtcNow;
        if (Txcvr.Protocol == TxcvrSyn2 && Mag.Structure.Protocol == Original)
        {
            TxcvrCommands.GetTime.Execute(null);
        }
        else
        {
            GetMagTime();
        }
    }

    protected virtual void GetMagTime() =>
        LegacySendCommand("Get Time", 0);

    #endregion

    protected virtual void StopSampling(object param)
    {
        Mag.IsLoggingWanted = false;
        LegacySendCommand("Stop Cycling", 1000);
    }

    protected virtual void StartSampling(object isLoggingWanted)
    {
        // A null argument means logging is wanted; a boxed non-bool throws InvalidCastException at
        // this cast.
        Mag.IsLoggingWanted = (bool?)isLoggingWanted ?? true;
        StartSampling();
    }

    protected virtual void Cancel(object param)
    {
        // Queued commands are dropped first so that none go out after the cancel.
        Proxy.ClearQueue();
        if (Mag.Structure.HasBlackTransceiver)
        {
            //Waken the black xcvr by issuing a bong
            Proxy.Send(MagCommands.NoOpCode);
        }

        Proxy.Send(MagCommands.CancelCode);

        if (Mag.Structure.IsMagnetometer)
        {
            //In this case, the cancel represents a CL of 206 and should
            //thusly be followed up by the "n" to take the new magnetometers
            //out of command mode.
            Send("n");
        }
    }

    protected bool LegacySendCommand(string commandText, int msTimeOut = 1000)
    {
        string commandLine;

        // A missing key leaves commandLine null, and it is passed on as is.
        MagCommandCodes.TryGetValue(commandText, out commandLine);

        return LegacySendCommandLine(commandLine, commandText, msTimeOut, true);
    }

    /// <summary>
    /// Each step prepends, so for a magnetometer with a black transceiver "X" becomes NoOpCode +
    /// CancelCode + "n" + "X", the same order in which Cancel sends them.
    /// </summary>
    protected override void PrefaceWithCancelCodes(ref string commandCode)
    {
        if (Mag.Structure.IsMagnetometer)
        {
            commandCode = "n" + commandCode;
        }

        commandCode = MagCommands.CancelCode + commandCode;

        if (Mag.Structure.HasBlackTransceiver)
        {
            //Waken the black xcvr by issuing a bong
            commandCode = MagCommands.NoOpCode + commandCode;
        }
    }

    #region SendText

    public void SendText(object param)
    {
        if (param is not string textCommand || 
            textCommand.IsNullOrEmpty()) return;

        // Device prompts are ignored and the queue is cleared; the text goes out as typed, with no
        // terminator added.
        Proxy.IgnoreDevicePrompts = true;
        Proxy.ClearQueue();
        Proxy.Send(textCommand);
    }

    #endregion

    protected void SyncTime(object syncDevice)
    {
        // Synchronization is skipped only when the proxy awaits a prompt, auto-sync is on and a
        // device is given; a null device always synchronizes.
        if (!Proxy.IsWaitingForPrompt || 
            !SyncMaster.AutoSynchronize || 
            syncDevice == null)
            SyncMaster.Synchronize(syncDevice);
    }
}
