/*
 * Synapse 2 variant of the array commander. It reuses the Syn1 flow but rewrites most lines in a
 * form that often leaves the node field empty, and it swaps $rmag for $pwrt power commands. When
 * the transceiver protocol is TxcvrNull, node ids are left out of the master and sensor commands.
 * CreateDelegateCommands rebinds the sampling, sample-rate, status and time commands to these
 * handlers. Time setting adds the sync master's latency and sends on the next whole second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Model.Constants;
using static ELREVEX.Model.Constants.Constants;
using ELREVEX.Model.Annotations;
using Prism.Commands;

namespace ELREVEX.Communication.Commanders;

internal class MagSyn2Commander : MagSyn1Commander
{
    public MagSyn2Commander(IMag mag, IGPS gps, ISyncMaster syncMaster, ITransceiver transceiver)
        : base(mag, gps, syncMaster, transceiver)
    {
        Protocol = Protocols.Synapse2;
    }

    protected override void CreateDelegateCommands()
    {
        // After the base setup these replace the inherited commands; the time command has no
        // CanExecute check, so it stays executable.
        base.CreateDelegateCommands();
        _getStatusCommand = new(GetStatus, CanExecuteIfMagIsConnected);
        _setSampleRateCommand = new(SetSampleRate, CanExecuteIfMagIsConnected);
        _setTimeCommand = new(SetSynapseTime);
        _setTimeManuallyCommand = new(SetSynapseTimeManually, CanExecuteIfMagIsResponsive);
        _startSamplingCommand = new(StartSampling, CanExecuteIfMagIsConnected);
        _stopSamplingCommand = new(StopSampling, CanExecuteIfMagIsConnected);
    }

    protected override void GetMagTime()
    {
        Mag.GetTimeCommandSent = DateTime.UtcNow;
        // The empty field makes this "$time,," + Cr with no node id.
        Send($"$time,,{Cr}");
    }

    /// <summary>
    /// Here this is a real power query: $pwrt with only the id.
    /// </summary>
    protected override void GetPowerStatus(object id) => Send($"$pwrt,{id}{Cr}");

    public override void SetNodeSensorsOffOn(object obj)
    {
        var sleepTime = TimeSpan.Zero;
        // If sampling, stop first and start the power cycle 1 s later.
        if (Mag.IsSampling)
        {
            Send($"$smpl,,{Constants.ZeroPadding00}{Cr}");
            sleepTime = TimeSpan.FromMilliseconds(1000);
        }

        var node = obj as Node;
        // Power off, then on, for the node's serial, 250 ms apart.
        var commands = new List<string>
        {
            $"$pwrt,{node.SerialNumber},0{Cr}",
            $"$pwrt,{node.SerialNumber},1{Cr}"
        };
        SendList(commands, TimeSpan.FromMilliseconds(InterCommandDelay), DateTime.UtcNow + sleepTime);
    }

    protected override void SetNodeSensorsOff(object id) =>
        Send($"$pwrt,{id},0{Cr}");

    public override void SetNodeSensorsOn(object id) =>
        Send($"$pwrt,{id},1{Cr}");

    protected override bool LegacySendCommandLine(
        string commandLine,
        string displayText,
        int msTimeOut = 1000,
        bool isPrefacedWithCancelCodes = false)
    {
        var result = false;
        // A null Connection also passes, since null differs from Disconnected.
        if (Connection?.ConnectionStatus != DeviceConnectionStatus.Disconnected)
        {
            // A command text missing from MagCommandCodes arrives here as null; it is logged and
            // the method returns false.
            if (string.IsNullOrEmpty(commandLine))
            {
                Logger.WriteLine(@"Error: Sent command line without command """ + displayText + @"""", LogCategory.Error);
            }
            else
            {
                // CR LF is appended; isPrefacedWithCancelCodes isn't used in this override.
                result = Send(commandLine + "\r\n");
                // A zero timeout sends without waiting for a reply.
                if (msTimeOut != 0) Proxy.WaitForResponse(TimeSpan.FromMilliseconds(msTimeOut));
            }
        }

        return result;
    }

    protected override void GetAllStatus([CanBeNull] object restartSampling)
    {
        // Fixed sequence spaced by InterCommandDelay; restartSampling isn't read.
        var commands = new List<string>
        {
            "!\r\n",
            "$!!!!\r\n",
            "$fver," + Mag.Structure.NodeList.MasterNode?.SerialNumber + ",",
            "$smpl,,0\r\n",
            "$stat,,\r\n",
            "$cmds,,\r\n",
            "$fver,,\r\n",
        };

        SendList(commands, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    protected override void GetStatus(object id) => Send($"$stat,{id},\r\n");

    protected override void StopSampling()
    {
        // Unlike Syn1, this waits up to 2 s for the reply after marking Stopping.
        Send("$smpl,,0\r\n");
        Mag.SetSamplingState(Infrastructure.Device.SamplingState.Stopping);
        Proxy.WaitForResponse(TimeSpan.FromMilliseconds(2000));
    }

    protected override void StartSampling()
    {
        if (!IsOkayToSample(Mag.IsLoggingWanted))
        {
            StopSampling();
            return;
        }

        ConvertSampleRateToCommandText(Mag.SampleRate);
        // Unlisted rates fall back to 10; the line carries two digits, so a rate of 5 gives
        // "$smpl,,05" + Cr.
        var sampleRate = new List<double> { 20, 10, 5, 2 }.Contains(Mag.SampleRate)
            ? Mag.SampleRate
            : 10;

        Send($"$smpl,,{sampleRate:00}{Cr}");
        // A mag that is already On keeps its state.
        if (Mag.SamplingState != Infrastructure.Device.SamplingState.On)
        {
            Mag.SetSamplingState(Infrastructure.Device.SamplingState.Starting);
        }

        //The +0.2 is concerned with setting the timeout several milliseconds past the final sample.
        var secondsPerSample = 1 / Mag.SampleRate;
        //The minimum is a guard against the (unlikely?) event of inadvertant further $logs.
        var timeOut = TimeSpan.FromSeconds(secondsPerSample > 3.5 ? secondsPerSample + 0.2 : 3.5);

        // Wait the sample period + 200ms for the start response
        Proxy.WaitForResponse(timeOut);
    }

    protected void SetSynapseTimeManually(object param)
    {
        if (param is DateTime dateTime)
        {
            SetSynapseTime(dateTime);
        }
    }

    protected void SetSynapseTime(object param)
    {
        if (param is not DateTime dateTime) return;

        // Latency is added, then the time is rounded up to the next whole second: 12:00:00.300
        // needs 700 ms to reach 12:00:01.000, and at .000 it still adds a full second.
        var timeOffset = SyncMaster.SyncLatency;
        var timeToSet = dateTime + timeOffset;
        var delayMillisecondsToMinute = TimeSpan.FromMilliseconds(1000 - timeToSet.Millisecond);
        timeToSet = timeToSet.Add(delayMillisecondsToMinute);
        // The stamp has second resolution (yyMMddHHmmss) and drops milliseconds, which the
        // rounding made zero.
        var commandLine = $"$time,,{timeToSet:yyMMddHHmmss}{Cr}";
        // The deadline is now plus the same rounding delay, so when dateTime is the current time
        // the line goes out one latency before the stamped second.
        Proxy.SendByDeadline(commandLine, DateTime.UtcNow + delayMillisecondsToMinute);
    }

    /// <summary>
    /// Sets the data string format used by the mag array.
    /// The master, or main, node is given out as '$data,' + the node id
    /// </summary>
    /// <param name="param"></param>
    public override void SetDataStringFormat(object param)
    {
        var format = param as MagArrayReadingFormat;

        // On multiport structures the node field is left empty and no master lookup happens.
        if (Mag.Structure.IsMultiport)
        {
            //Only the Synapse can issue missing-dot column corrections, so,
            //the "current node" is the only one that matters.
            Send($"$data,,{format.Id}{Cr}");
            return;
        }

        // Otherwise the first online master supplies the serial; if there is none, nothing is
        // sent.
        var serialNumber = Mag.Structure.NodeList.OnlineNodes.FirstOrDefault(n => n.IsMaster)?.SerialNumber;
        if (string.IsNullOrEmpty(serialNumber)) return;
        var commandLine = $"$data,{serialNumber},{format.Id}{Cr}";
        Send(commandLine);
    }

    public override void SetMainAltimeter(object nodeId)
    {
        // Non-string or empty ids are ignored.
        if (nodeId is not string mainAltimeterNodeId || 
            mainAltimeterNodeId.IsNullOrEmpty()) return;

        // Searches all nodes, online or not; a missing node shows a message.
        var node = Mag.Structure.NodeList.FirstOrDefault(n => n.SerialNumber == mainAltimeterNodeId);
        if (node == null)
        {
            User.ShowMessageBox("Can't find the node " + mainAltimeterNodeId + ".", "Setting Main Altimeter");
            return;
        }

        // The altimeter is already enabled, so there is nothing to send.
        if (node.EnabledSensorFlag.IsSet(MagArraySensorFlag.Altimeter)) return;

        // Without a transceiver, only the master's altimeter can be enabled here.
        if (!node.IsMaster &&
            Txcvr.Protocol == Protocols.TxcvrNull)
        {
            User.ShowMessageBox("Can't enable the altimeter on node " + mainAltimeterNodeId + ".\r\nConnect it directly to serial port\r\n to make it the master and try again.", "Setting Main Altimeter");
            return;
        }

        EnableAltimeter(node);
    }

    private void EnableAltimeter(Node node)
    {
        // Set returns the flags with the altimeter bit added, and X1 writes them in hex.
        var enabledSensors = node.EnabledSensorFlag.Set(MagArraySensorFlag.Altimeter);
        var commandList = new List<string>
        {
            "$smpl,,0\r\n",
            $"$cons,{node.SerialNumber},{enabledSensors:X1}{Cr}",
            $"$sync,,{Constants.PaddingDigit1}{Cr}"
        };

        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    public override void DisableAllAltimeters(object param)
    {
        var commandList = new List<string>
        {
            $"$smpl,,{Constants.ZeroPadding00}{Cr}"
        };

        // All nodes, master last, with the altimeter bit cleared; the sync line carries
        // PaddingDigit1.
        foreach (var node in Mag.Structure.NodeList
                     .OrderBy(nvm => nvm.IsMaster))
        {
            var enabledSensors = node.EnabledSensorFlag;
            enabledSensors &= (byte)~MagArraySensorFlag.Altimeter;
            commandList.Add($"$cons,{node.SerialNumber},{enabledSensors:X1}{Cr}");
        }

        commandList.Add($"$sync,,{Constants.PaddingDigit1}" + Cr);

        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    public override void ConfigureSensors(object param)
    {
        if (param is not ConfigureSensorCommandArgs commandArgs)
        {
            return;
        }

        // Under TxcvrNull the node field is left empty; otherwise the args' NodeId is used.
        var masterId = Txcvr.Protocol == Protocols.TxcvrNull
            ? ""
            : commandArgs.NodeId;
        var commandList = new List<string>
        {
            $"$smpl,,{Constants.ZeroPadding00}{Cr}",
            $"$cons,{masterId},{commandArgs.SensorFlag}{Cr}",
            $"$sync,,{Constants.PaddingDigit1}{Cr}"
        };

        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    public override void RescueModule(object param) => Send("$cmdx,9" + Cr);

    protected override void GetMagArraySerialNumbers(object param)
    {
        // Node list query, then the master query.
        var commandList = new List<string>
        {
            "$clst" + Cr,
            "$cmds," + Cr
        };
        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    protected override void SyncNodes(object param)
    {
        if (isSyncing) return;

        try
        {
            isSyncing = true;
            // The sync waits up to 1000 ms through LegacySendCommandLine; then the node list and
            // the mag time are requested.
            LegacySendCommandLine($"$sync,,{Constants.PaddingDigit1}{Cr}", "Sync network", 1000);
            GetMagArraySerialNumbers("");
            GetMagTime();
        }
        finally
        {
            isSyncing = false;
        }
    }

    /// <summary>
    /// The id isn't used; the line has no node field.
    /// </summary>
    protected override void ResetMagArrayNode(object id) =>
        Send("$rstr,1" + Cr);

    /// <summary>
    /// Empty node field with 0, the counterpart of the 1 that SetMagArrayMaster sends.
    /// </summary>
    protected override void ClearMagArrayMaster(object id) =>
        Send($"$cmds,,0{Cr}");

    protected override void GetMagArrayMaster(object nothing)
    {
        Send("$cmds," + Cr);
    }

    /// <summary>
    /// Separate from the inherited _isSettingMaster flag.
    /// </summary>
    private bool isSettingMaster;
    protected override void SetMagArrayMaster(object masterNodeId)
    {
        if (isSettingMaster)
        {
            return;
        }

        // Under TxcvrNull any given id is dropped.
        if (Txcvr.Protocol == Protocols.TxcvrNull)
        {
            //if the transceiver is off, we don't use IDs.
            masterNodeId = null;
        }

        // A null or non-string id gives "$cmds,,1".
        var id = masterNodeId == null ? "" : masterNodeId as string;

        isSettingMaster = true;
        try
        {
            // Blocking sends: stop sampling with a 200 ms wait, then set the master with a 50 ms
            // wait.
            Proxy.SendBlocking(
                "$smpl,,0\r\n",
                TimeSpan.FromMilliseconds(200));
            Proxy.SendBlocking(
                "$cmds," + id + ",1\r\n",
                TimeSpan.FromMilliseconds(50));
        }
        finally
        {
            isSettingMaster = false;
        }
    }

    private DelegateCommand<object> _getTransceiverStatus;
    protected override void ScanSensors(object param)
    {
        // The sensor scan is a status query with an empty node field.
        Send($"$stat,,{Cr}");
    }
}
