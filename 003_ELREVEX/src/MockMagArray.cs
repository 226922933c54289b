/*
 * Simulated array of magnetometer nodes built on the SeaQuest2 mock port: it answers commands in
 * place, and its timer readings list each node's sensor values on one line. Nodes holds one entry
 * per node in the form id-F/F. The last character of each entry is a hex sensor flag that decides
 * which values that node reports. NodeIds keeps the bare ids in the same order. The cons command
 * rewrites a node's flag, cmds moves a node to the front of both lists as master, and several
 * replies append the node list produced for clst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom;

public class MockMagArray : MockSeaQuest2Port
{
	/// <summary>
	/// Current node entries; index i matches NodeIds[i], which GetReading relies on for node
	/// numbers.
	/// </summary>
	protected List<string> Nodes;

	protected string InterruptingResponse = "This is an interruption, maybe a sample, or sync message.\r\n";

	protected string MasterId { get; set; } = "10001";

	protected double FirmwareVersion { get; set; } = 2.31;


	protected List<string> NodeIds = new List<string> {
		"10001", "10002", "10003", "10004", "10005", "10006", "10007", "10008", "10009", "10010"
	};


	/// <summary>
	/// Template entries; cons builds its new entry from here, not from the current Nodes entry.
	/// </summary>
	protected List<string> NodeWithAllFlags = new List<string> { "10001-F/F", "10002-F/F", "10003-F/F", "10004-F/F", "10005-F/F", "10006-F/F", "10007-F/F", "10008-F/F", "10009-F/F", "10010-F/F" };

	/// <summary>
	/// nodeCount trims both lists: more than ten keeps all ten, and zero leaves no nodes. Nodes is
	/// a separate copy, so cons edits leave the template unchanged.
	/// </summary>
	public MockMagArray(IUnityContainer container, IEventAggregator eventAggregator, int nodeCount)
		: base(container, eventAggregator)
	{
		NodeIds = NodeIds.Take(nodeCount).ToList();
		NodeWithAllFlags = NodeWithAllFlags.Take(nodeCount).ToList();
		Nodes = new List<string>(NodeWithAllFlags);
	}

	/// <summary>
	/// The reply is appended to ReceivedDataQueue, so the caller reads it as if it came back from
	/// the port.
	/// </summary>
	protected override bool SendToPort(string msg)
	{
		ReceivedDataQueue += RespondToCommand(msg);
		return true;
	}

	/// <summary>
	/// Layout: "~HHmmss.fff", then for each node its groups in the order magnetometer, pressure,
	/// altimeter and tilt, then '*', the checksum and EOL.
	/// </summary>
	protected override string GetReading()
	{
		string reading = "";
		string timeStamp = $"~{DateTime.UtcNow + TimeOffset:HHmmss.fff}";
		reading += timeStamp;
		for (int i = 0; i < Nodes.Count; i++)
		{
			string nodeEntry = Nodes[i];
			// The entry's last character is read as hex, so "10003-F/F" gives 0xF, which
			// GetSensorTypes maps to sensor types.
			List<SensorType> sensorTypes = MagArraySensorFlag.GetSensorTypes(byte.Parse(nodeEntry.Substring(nodeEntry.Length - 1), System.Globalization.NumberStyles.HexNumber));
			if (sensorTypes.Contains(SensorType.Mag))
			{
				double field = GetField() + 0.1 * Random.NextDouble() * 2.0 - 1.0;
				int nodeNumber = int.Parse(SurveyFileSource.MeasurementTime) + Random.Next(10) - 5;
				lastMagField = field;
				// "10003" becomes "003" and then 3, printed as " 003G" followed by the field with
				// five integer and three decimal digits.
				nodeNumber = int.Parse(NodeIds[i].Substring(2));
				reading += string.Create(Utils.AppSettingsCulture, $" {Math.Abs(nodeNumber):000}G {field:00000.000}");
			}
			if (sensorTypes.Contains(SensorType.Pressure))
			{
				double depth = GetDepth();
				depth = Math.Floor(depth);
				// Floors the depth and adds the node index in tenths. Depth 12.7 at i = 2 gives
				// 12.2, printed as "+0012.2".
				depth += i / 10.0;
				reading += string.Create(Utils.AppSettingsCulture, $" {depth:+0000.0;-0000.0}");
			}
			if (sensorTypes.Contains(SensorType.Altimeter))
			{
				reading += string.Create(Utils.AppSettingsCulture, $" {createRandomAltitude():000.00 666 18.0 75}");
			}
			if (sensorTypes.Contains(SensorType.Tilt))
			{
				// Roll and pitch fall within ±2.5 and heading within 0 to 2.
				float roll = 5f * (Random.NextSingle() - 0.5f);
				float pitch = 5f * (Random.NextSingle() - 0.5f);
				float heading = 2f * Random.NextSingle();
				reading += string.Create(Utils.AppSettingsCulture, $" {pitch:+00.0;-00.0} {roll:+000.0;-000.0} {heading:000.0}");
			}
		}
		reading = reading + "*" + MockSeaQuest2Port.CalcChecksum(reading, 1) + EOL;
		return reading;
	}

	/// <summary>
	/// Commands take the form "$name,nodeId,...". An empty name returns empty, and a name without
	/// '$' returns error text. The ack or nack reply, chosen by NodeIds membership, is used only
	/// for cksm: "$cksm,10002" gives "#cksm,10002,ack". Names not listed go to the base class.
	/// </summary>
	protected override string RespondToCommand(string command)
	{
		string[] fields = command.Split(",");
		string name = fields[0];
		if (string.IsNullOrWhiteSpace(name))
		{
			return "";
		}
		if (!name.StartsWith('$'))
		{
			return "Don't understand command " + name;
		}
		name = name.Trim('$');
		string reply = "#" + name;
		string nodeId = "";
		if (fields.Length > 1)
		{
			nodeId = fields[1];
			reply = reply + "," + nodeId + ",";
		}
		reply += (NodeIds.Contains(nodeId) ? "ack\r\n" : "nack\r\n");
		return name switch
		{
			"fver" => RespondToVersionCommand(nodeId),
			"cksm" => reply, 
			"copy" => RespondToCopyCommand(nodeId),
			"eras" => RespondToEraseCommand(nodeId),
			"load" => RespondToLoadCommand(nodeId),
			"rstr" => "#rstr," + nodeId + EOL, 
			"smpl" => RespondToSampleCommand(command, fields), 
			"dzro" => RespondToZeroDepthCommand(fields), 
			"sled" => RespondToSetLedCommand(fields), 
			"sync" => RespondToSyncCommand(), 
			"clst" => RespondToGetListCommand(), 
			"cmds" => RespondToSetMasterCommand(fields), 
			"cmdx" => RespondToClearMasterCommand(), 
			"cons" => RespondToConfigSensorsCommand(fields), 
			_ => base.RespondToCommand(command), 
		};
	}

	/// <summary>
	/// Next(20) &gt; 1 holds for 18 of the 20 values, so about 90% of loads are acked.
	/// </summary>
	private static string RespondToLoadCommand(string nodeId)
	{
		string replyStart = "#load," + nodeId;
		bool loaded = new Random().Next(20) > 1;
		return replyStart + (loaded ? ",ack\r\n" : ",nack\r\n");
	}

	/// <summary>
	/// Blocks the calling thread for 3 s before replying.
	/// </summary>
	private static string RespondToEraseCommand(string nodeId)
	{
		string reply = "#eras," + nodeId + ",DE,ack\r\n";
		Thread.Sleep(3000);
		return reply;
	}

	/// <summary>
	/// Blocks the calling thread for 2 s before replying.
	/// </summary>
	private string RespondToCopyCommand(string nodeId)
	{
		Thread.Sleep(2000);
		return "#copy," + nodeId + ",ack,0ABBABAD\r\n";
	}

	private string RespondToVersionCommand(string nodeId)
	{
		Thread.Sleep(100);
		return $"#fver,{nodeId},{FirmwareVersion},DADBEBAD\r\n";
	}

	/// <summary>
	/// parms[1] is the node id and parms[2] the new flag character. "$cons,10003,5" puts
	/// "10003-F/5" at that node's position in Nodes. Configuring the master also appends the node
	/// list.
	/// </summary>
	private string RespondToConfigSensorsCommand(string[] parms)
	{
		string newEntry = "";
		newEntry = NodeWithAllFlags.First(entry => entry.Contains(parms[1]));
		newEntry = newEntry.Remove(newEntry.Length - 1);
		newEntry += parms[2];
		string oldEntry = Nodes.FirstOrDefault(entry => entry.Contains(parms[1]));
		int index = Nodes.IndexOf(oldEntry);
		Nodes.Remove(oldEntry);
		Nodes.Insert(index, newEntry);
		string reply = "#cons," + parms[1] + "," + parms[2];
		if (MasterId == parms[1])
		{
			reply = reply + EOL + RespondToGetListCommand();
		}
		return reply;
	}

	private string RespondToClearMasterCommand()
	{
		return "#cmdx,1\r\n";
	}

	/// <summary>
	/// An unknown id, or one with no entry in Nodes, only echoes the current master without the
	/// list. Otherwise both lists are sorted and the new master moved to the front, which keeps
	/// their indexes aligned. Master 10004 of five nodes gives 10004, 10001, 10002, 10003, 10005.
	/// </summary>
	private string RespondToSetMasterCommand(string[] parms)
	{
		if (parms.Length > 1)
		{
			string newMasterId = parms[1];
			string knownId = NodeIds.FirstOrDefault(id => id == newMasterId);
			string masterEntry = Nodes.FirstOrDefault(entry => entry.StartsWith(newMasterId));
			if (masterEntry == null || knownId == null)
			{
				return "#cmds," + MasterId + ",1\r\n";
			}
			MasterId = newMasterId;
			NodeIds.Sort();
			NodeIds.Remove(newMasterId);
			NodeIds.Insert(0, newMasterId);
			Nodes.Sort();
			Nodes.Remove(masterEntry);
			Nodes.Insert(0, masterEntry);
		}
		return "#cmds," + MasterId + ",1\r\n" + RespondToGetListCommand();
	}

	private string RespondToSyncCommand()
	{
		return "#sync,1\r\n" + RespondToGetListCommand();
	}

	/// <summary>
	/// Two nodes give "#clst,00,02,10001-F/F,10002-F/F", followed by '*', the checksum and EOL.
	/// </summary>
	private string RespondToGetListCommand()
	{
		string reply = Nodes.Aggregate($"#clst,00,{Nodes.Count:00}", (list, entry) => list + "," + entry);
		reply = reply + "*" + MockSeaQuest2Port.CalcChecksum(reply, 0);
		reply += EOL;
		return reply;
	}

	private static string RespondToSetLedCommand(string[] parms)
	{
		if (parms.Length < 3)
		{
			return "Led command missing parameters: Please specify node id and state (1/0 for on/off)";
		}
		string nodeId = parms[1];
		string state = parms[2];
		return "#sled," + nodeId + "," + state;
	}

	/// <summary>
	/// Clears lastDepth only when the node id and value are both present.
	/// </summary>
	private string RespondToZeroDepthCommand(string[] parms)
	{
		if (parms.Length < 3)
		{
			return "Zero depth command missing parameters: Please specify node id and 1";
		}
		lastDepth = 0.0;
		string nodeId = parms[1];
		string value = parms[2];
		return "#dzro," + nodeId + "," + value;
	}

	/// <summary>
	/// Rate 0 stops the timer, and 50 Hz is served at 10 Hz. Any other rate sets the period to
	/// 1000/rate ms, so 4 gives 250 ms, and DelayedCycleTimerStart(1000) is then called. The reply
	/// echoes the requested rate with two digits, as in "#smpl,04".
	/// </summary>
	private string RespondToSampleCommand(string command, string[] parms)
	{
		if (parms.Length < 2)
		{
			return "Sample command missing parameters: Please specify sample rate in Hz and '1'";
		}
		if (double.TryParse(parms[1], out var requestedRate))
		{
			if (requestedRate == 0.0)
			{
				base.CycleTimer.Stop();
			}
			else
			{
				double rate = ((requestedRate == 50.0) ? 10.0 : requestedRate);
				SamplePeriod = (int)(1000.0 / rate);
				DelayedCycleTimerStart(1000);
			}
			return $"#smpl,{requestedRate:00}\r\n";
		}
		return "Can't interpret command " + command;
	}
}
