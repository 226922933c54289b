/*
 * Synapse 1 commander for a mag array. Each operation builds one or more $-prefixed text lines and
 * hands them to Send or SendList; SendList spaces the lines by InterCommandDelay and can start
 * them later. LoadCommandList registers the array operations with display names so they can be
 * invoked by name, and CreateDelegateCommands rebinds the status commands to this class's
 * handlers. Sensor and altimeter changes follow a fixed order: stop sampling, send the $cons
 * lines, then $sync. Two flags keep SetMagArrayMaster and SyncNodes from re-entering while a call
 * runs.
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

namespace ELREVEX.Communication.Commanders;

public class MagSyn1Commander : MagCommander
{
    /// <summary>
    /// Milliseconds between lines in every SendList call in this class.
    /// </summary>
    protected int InterCommandDelay = 250;

    public MagSyn1Commander(IMag mag, IGPS gps, ISyncMaster syncMaster, ITransceiver transceiver)
        : base(mag, gps, syncMaster, transceiver)
    {
        Protocol = Protocols.Synapse1;
    }

    protected override void CreateDelegateCommands()
    {
        // Base commands are created first; these two then replace the status commands with this
        // class's handlers.
        base.CreateDelegateCommands();
        _getStatusCommand = new(GetStatus, CanExecuteIfMagIsConnected);
        _getAllStatusInfoCommand = new(GetAllStatus, CanExecuteIfMagIsConnected);
    }

    protected override void GetMagTime()
    {
        Mag.GetTimeCommandSent = DateTime.UtcNow;
        Send("$time\r");
    }

    /// <summary>
    /// Sent as a legacy command line with a 1000 ms timeout.
    /// </summary>
    protected override void GetStatus(object param) =>
        LegacySendCommandLine(
            "D" + Cr,
            "Get synapse status",
            1000);

    #region MagSyn1Commander Commands

    protected override void LoadCommandList()
    {
        base.LoadCommandList();
        // Some display names differ from their handlers: "SetAllToMaster" runs RescueModule, and
        // "GetMagArrayNodeIds" runs GetMagArraySerialNumbers.
        CommandList.AddRange(new List<CommandListItem> {
            new(MagCommands.ClearMagArrayMaster, nameof(ClearMagArrayMaster), ClearMagArrayMaster),
            new(MagCommands.ConfigureSensors, nameof(ConfigureSensors), ConfigureSensors),
            new(MagCommands.DisableAllAltimeters, nameof(DisableAllAltimeters), DisableAllAltimeters),
            new(MagCommands.GetMagArrayMaster, nameof(GetMagArrayMaster), GetMagArrayMaster),
            new(MagCommands.GetMagArrayNodeIds, "GetMagArrayNodeIds", GetMagArraySerialNumbers),
            new(MagCommands.GetMagArrayTerminatorStatus, nameof(GetMagArrayTerminatorStatus), GetMagArrayTerminatorStatus),
            new(MagCommands.GetNodePowerStatus, "GetPowerStatus", GetPowerStatus),
            new(MagCommands.ResetMagArrayNode, nameof(ResetMagArrayNode), ResetMagArrayNode),
            new(MagCommands.SetAllToMaster, "SetAllToMaster", RescueModule),
            new(MagCommands.SetDataStringFormat, nameof(SetDataStringFormat), SetDataStringFormat),
            new(MagCommands.SetMagArrayMaster, nameof(SetMagArrayMaster), SetMagArrayMaster),
            new(MagCommands.SetMainAltimeter, nameof(SetMainAltimeter), SetMainAltimeter),
            new(MagCommands.SetNodePowerOff, "TurnNodePowerOff", SetNodeSensorsOff),
            new(MagCommands.SetNodePowerOn, "TurnNodePowerOn", SetNodeSensorsOn),
            new(MagCommands.SetNodePowerReset, "SetNodePowerReset", SetNodeSensorsOffOn),
            new(MagCommands.SetNodeTerminatorOff, "TurnNodeTerminatorOff", SetNodeTerminatorOff),
            new(MagCommands.SetNodeTerminatorOn, "TurnNodeTerminatorOn", SetNodeTerminatorOn),
            new(MagCommands.SyncNodes, nameof(SyncNodes), SyncNodes)
        });
    }

    /// <summary>
    /// In this protocol the status request is the same $rmag power-on line that SetNodeSensorsOn
    /// sends.
    /// </summary>
    protected virtual void GetPowerStatus(object id) => SetNodeSensorsOn(id);

    #endregion

    protected override void StopSampling()
    {
        Send("$smpl," + Constants.ZeroPadding00 + Cr);

        // Only the state is marked Stopping; no reply is awaited here.
        Mag.SetSamplingState(Infrastructure.Device.SamplingState.Stopping);
    }

    protected override void StartSampling()
    {
        if (!IsOkayToSample(Mag.IsLoggingWanted))
        {
            // When sampling isn't allowed, the stop command goes out instead.
            StopSampling();
            return;
        }

        // Rates other than 20, 10, 5 or 2 fall back to 10, so a rate of 3 becomes 10.
        var sampleRate = new List<double> { 20, 10, 5, 2 }.Contains(Mag.SampleRate)
            ? Mag.SampleRate
            : 10;

        // The rate is written with two digits, so 5 gives "$smpl,05\r" and 20 gives "$smpl,20\r".
        var commandLine = $"$smpl,{sampleRate:00}\r";
        Send(commandLine);
        // A mag already On keeps that state when the rate is resent.
        if (Mag.SamplingState != Infrastructure.Device.SamplingState.On)
        {
            Mag.SetSamplingState(Infrastructure.Device.SamplingState.Starting);
        }

        //The +0.2 is concerned with setting the timeout several milliseconds past the final sample.
        var secondsPerSample = 1 / Mag.SampleRate;
        //The minimum is a guard against the (unlikely?) event of inadvertant further $logs.
        var timeOut = TimeSpan.FromSeconds(secondsPerSample > 3.5 ? secondsPerSample + 0.2 : 3.5);

        //Now, wait the sample period + 200ms for the start response
        Proxy?.WaitForResponse(timeOut);
    }

    private void SetNodeTerminatorOn(object param)
    {
        var id = param as string;
        Send("$cant," + id + ",1" + Cr);
    }

    protected virtual void SetNodeSensorsOff(object id) =>
        Send("$rmag," + id + ",0" + Cr);

    public virtual void SetNodeSensorsOn(object id) =>
        Send("$rmag," + id + ",1" + Cr);

    public virtual void SetNodeSensorsOffOn(object obj)
    {
        var sleepTime = TimeSpan.Zero;
        // If sampling, a stop goes out now and the power-cycle list starts 1 s later.
        if (Mag.IsSampling)
        {
            Send("$smpl,00" + Cr);
            sleepTime = TimeSpan.FromMilliseconds(1000);
        }

        // Expects a Node; its serial number addresses both $rmag lines, off then on, sent 250 ms
        // apart.
        var node = obj as Node;
        var commands = new List<string>
        {
            "$rmag," + node.SerialNumber + ",0" + Cr,
            "$rmag," + node.SerialNumber + ",1" + Cr
        };
        SendList(commands, TimeSpan.FromMilliseconds(InterCommandDelay), DateTime.UtcNow + sleepTime);
    }

    private void SetNodeTerminatorOff(object param)
    {
        var id = param as string;
        Send("$cant," + id + ",0" + Cr);
    }

    protected override void GetAllStatus(object param)
    {
        // Fixed query sequence; with no master node the $fver line becomes "$fver,\r\n", since a
        // null serial concatenates as empty.
        var commands = new List<string>
        {
            "!",
            "$!!!!\r\n",
            "$fver,0\r\n",
            "$smpl,00\r\n",
            "$stat,0,\r\n",
            "D\r\n",
            "$fver," + Mag.Structure.NodeList.MasterNode?.SerialNumber + "\r\n",
            "$cnsn\r\n",
        };

        SendList(commands, TimeSpan.FromMilliseconds(InterCommandDelay));
    }
    
    public void GetNodeTerminatorStatus(object param)
    {
        var id = param as string;
        Send("$cant," + id + Cr);
    }

    protected virtual void GetAllTerminatorStatus(object noParm)
    {
        var commandList = new List<string>();
        // One $cant query per online node; with no nodes online the list is empty.
        foreach (var node in Mag.Structure.NodeList.OnlineNodes)
        {
            commandList.Add("$cant," + node.SerialNumber + Cr);
        }
        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    protected virtual void GetMagArraySerialNumbers(object obj) =>
        Send("$clst" + Cr);

    protected void GetMagArrayTerminatorStatus(object serialNumber) =>
        Send("$cant," + serialNumber + Cr);

    protected bool _isSettingMaster;

    protected virtual void SetMagArrayMaster(object masterNodeId)
    {
        // Re-entry guard; the flag is cleared in finally, so it only blocks while this call runs.
        if (_isSettingMaster) return;

        var serialNumber = masterNodeId == null ? "" : masterNodeId as string;
        if (serialNumber.IsNullOrEmpty()) return;

        _isSettingMaster = true;
        try
        {
            // Clears the master with $cmdx,1 before naming the new one with $cmds.
            var commandList = new List<string>
            {
                "$cmdx,1" + Cr,
                "$cmds," + serialNumber + ",1" + Cr
            };
            SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
        }
        finally
        {
            _isSettingMaster = false;
        }
    }

    protected virtual void GetMagArrayMaster(object nothing) =>
        Send("$cnsn" + Cr);

    public virtual void SetDataStringFormat(object param)
    {
        if (param == null) return;

        var format = param as MagArrayReadingFormat;
        // Looks at all nodes, online or not, and uses the first master; if none is found, nothing
        // is sent.
        var serialNumber = Mag.Structure.NodeList.FirstOrDefault(n => n.IsMaster)?.SerialNumber;
        if (string.IsNullOrEmpty(serialNumber)) return;
        // The line is $data, the master serial and the format Id, so serial 12 with Id 3 gives
        // "$data,12,3" + Cr.
        var commandLine = "$data," + serialNumber + "," + format.Id + Cr;
        Send(commandLine);
    }

    public virtual void SetMainAltimeter(object mainAltimeterNodeId)
    {
        var commandList = new List<string>
        {
            "$smpl,," + Constants.ZeroPadding00 + Cr
        };

        // OrderBy on IsMaster puts the master last among the online nodes.
        foreach (var node in Mag.Structure.NodeList
                     .OrderBy(n => n.IsMaster)
                     .Where(n => n.IsOnline))
        {
            var enabledSensors = node.EnabledSensorFlag;
            // Only the matching node gets a $cons line, with its flags plus the altimeter bit in
            // hex (X1, at least one digit); with no match, only the stop and $sync go out.
            if (node.SerialNumber == mainAltimeterNodeId.ToString())
            {
                enabledSensors |= MagArraySensorFlag.Altimeter;
                commandList.Add($"$cons,{node.SerialNumber},{enabledSensors:X1}{Cr}");
            }
        }

        commandList.Add("$sync" + Cr);

        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    public virtual void DisableAllAltimeters(object param)
    {
        var commandList = new List<string>
        {
            "$smpl,," + Constants.ZeroPadding00 + Cr
        };

        // Every node, online or not, with the master last.
        foreach (var node in Mag.Structure.NodeList
                     .OrderBy(nvm => nvm.IsMaster))
        {
            var enabledSensors = node.EnabledSensorFlag;
            // Clears only the altimeter bit and keeps the other enabled sensors.
            enabledSensors &= (byte)~MagArraySensorFlag.Altimeter;
            commandList.Add($"$cons,{node.SerialNumber},{enabledSensors:X1}{Cr}");
        }

        commandList.Add("$sync" + Cr);

        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    public virtual void ConfigureSensors(object args)
    {
        if (args is not ConfigureSensorCommandArgs commandArgs)
        {
            return;
        }

        // Stop sampling, set the node's sensor flags, then resync.
        var commandList = new List<string>
        {
            "$smpl,00" + Cr,
            $"$cons,{commandArgs.NodeId},{commandArgs.SensorFlag}{Cr}",
            "$sync" + Cr
        };
        SendList(commandList, TimeSpan.FromMilliseconds(InterCommandDelay));
    }

    /// <summary>
    /// $cmdx,9 is sent with no node field; param isn't used.
    /// </summary>
    public virtual void RescueModule(object param) => Send("$cmdx,9" + Cr);

    protected bool isSyncing;
    /// <summary>
    /// Command the mag array to sync.
    /// </summary>
    /// <param name="param"></param>
    protected virtual void SyncNodes(object param)
    {
        // The guard is cleared in finally, so it only blocks a re-entrant call during Send.
        if (isSyncing) return;

        try
        {
            isSyncing = true;
            Send("$sync" + Cr);
        }
        finally
        {
            isSyncing = false;
        }
    }

    /// <summary>
    /// Addresses the reset to the given node id.
    /// </summary>
    protected virtual void ResetMagArrayNode(object id) =>
        Send("$rstr," + id + ",1" + Cr);

    /// <summary>
    /// The same $cmdx,1 line that SetMagArrayMaster sends first; id isn't used.
    /// </summary>
    protected virtual void ClearMagArrayMaster(object id) =>
        Send("$cmdx,1" + Cr);
}
