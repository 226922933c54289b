/*
 * Tracks the nodes reported by the array and updates them from serial numbers and hex sensor
 * flags. UpdateNodes and UpdateNode create missing nodes with the next Id, add installed sensor
 * types, then set each sensor's enabled state from a second flag string. UpdateNodeOnlineStatus
 * marks which nodes are online. SetMasterNode flags one node as master, sorts by numeric serial
 * number and moves the master to the front. Unparseable flag text is read as no sensors, and
 * DeepCopy round-trips the items through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.IO;
using System.Globalization;

namespace ELREVEX.Infrastructure.Mag
{
    public class NodeList : List<Node>
    {
        public Node MasterNode { get; private set; }

        /// <summary>
        /// This is re-filtered on each enumeration, so it reflects the current IsOnline values.
        /// </summary>
        public IEnumerable<Node> OnlineNodes => this.Where(n => n.IsOnline);

        /// <summary>
        /// Returns the first online node that has a sensor of the given type with the given enabled state. If isEnabled is null, returns the first node that has a sensor of the given type.
        /// </summary>
        /// <returns>First matching node, null if none found.</returns>
        public Node FirstWith(SensorType sType, bool? isEnabled = null)
        {
            // The two branches differ. With a state given, only online nodes match, tested on each
            // sensor's type and IsEnabled. With no state, offline nodes can match too, through
            // SensorList.Contains(SensorType).
            return isEnabled.HasValue
                ? this.FirstOrDefault(n => n.IsOnline && n.Sensors.Any(s => s.IsEnabled == isEnabled && s.Type == sType)) 
                : this.FirstOrDefault(n => n.Sensors.Contains(sType));
        }
        
        /// <summary>
        /// Only the first node with that slot id is examined. If no node has that slot id, the
        /// result is false.
        /// </summary>
        public bool Has(int slotId, SensorType sensType) => this.FirstOrDefault(n => n.SlotId == slotId)?.Sensors?.Any(s => s.Type == sensType) ?? false;

        public void SetPowerState(string nodeId, bool isOn)
        {
            // Serial numbers are matched by exact string comparison, and an unknown id is ignored.
            var node = this.FirstOrDefault(n => n.SerialNumber == nodeId);
            
            if (node != null) node.IsPowerOn = isOn;
        }

        public void SetTerminator(string nodeId, bool isOn)
        {
            var node = this.FirstOrDefault(n => n.SerialNumber == nodeId);
            
            if (node != null) node.IsTerminatorOn = isOn;
        }

        public void SetAlt(string nodeId, bool isOn)
        {
            var node = this.FirstOrDefault(n => n.SerialNumber == nodeId);
            
            if (node != null)
            {
                node.AddSensorDistinct(SensorType.Altimeter); // Doesn't do anything if already present

                if (isOn)
                {
                    node.EnableSensor(SensorType.Altimeter);
                }
                else
                {
                    node.DisableSensor(SensorType.Altimeter);
                }
            }
        }

        public void SetMasterNode(string masterId)
        {
            MasterNode = this.FirstOrDefault(n => n.SerialNumber == masterId);
            // An unknown id leaves MasterNode null, while the IsMaster flags and the order stay
            // untouched.
            if (MasterNode is null) return;

            // Every node is rewritten, so any previous master loses its flag.
            ForEach(n => n.IsMaster = n.SerialNumber == masterId);

            // Sort by serial number
            Sort((x, y) =>
            {
                // A serial number that is not an integer parses as 0 and sorts first. For example,
                // "12", "3", "X" becomes "X", "3", "12".
                int.TryParse(x.SerialNumber, out var a);
                int.TryParse(y.SerialNumber, out var b);

                return a - b;
            });

            // Removing then inserting at index 0 puts the master first, whatever its serial
            // number.
            Remove(MasterNode);
            Insert(0, MasterNode);
        }

        public void UpdateNode(string serialNumber, string installedSensorFlags, string enabledSensorFlags)
        {
            var node = this.FirstOrDefault(n => n.SerialNumber == serialNumber);
            // A node is created for an unknown serial even when its flags turn out empty.
            if (node == null)
            {
                node = new Node
                {
                    Id = NextNodeId(), 
                    SerialNumber = serialNumber
                };
                Add(node);
            }

            // Empty installed flags leave the sensors and their enabled states unchanged.
            if (string.IsNullOrEmpty(installedSensorFlags)) return;
            
            // Add any discovered sensors
            foreach (var t in GetSensorTypesFromHex(installedSensorFlags))
                node.AddSensorDistinct(t);
            
            // Enable discovered sensors
            EnableSensors(node, enabledSensorFlags);
        }

        public int NextNodeId()
        {
            if (!this.Any()) return 1;
            // The new Id is one above the largest, so gaps are not reused; for example, Ids 1, 2,
            // 5 give 6.
            return 1 + this.Max(n => n.Id);
        }

        /// <summary>
        /// Loops through lists, adds any missing nodes and sensors, and sets the enabled state of the sensors
        /// </summary>
        /// <param name="serialNumbers"></param>
        /// <param name="installedSensorFlagsList"></param>
        /// <param name="enabledSensorFlagsList"></param>
        public void UpdateNodes(List<string> serialNumbers, List<string> installedSensorFlagsList, List<string> enabledSensorFlagsList)
        {
            // The three lists are indexed in parallel, and the serial list sets the count. A
            // shorter flag list throws ArgumentOutOfRangeException.
            for (var i = 0; i < serialNumbers.Count; i++)
                UpdateNode(serialNumbers[i], installedSensorFlagsList[i], enabledSensorFlagsList[i]);
        }

        public void EnableSensors(string serialNumber, string enabledSensorFlags)
        {
            var node = this.FirstOrDefault(n => n.SerialNumber == serialNumber);

            if (node == null) return;
            EnableSensors(node, enabledSensorFlags);
        }
        
        private static void EnableSensors(Node node, string enabledSensorFlags)
        {
            var enabledSensors = GetSensorTypesFromHex(enabledSensorFlags);

            // Every sensor on the node is set, so types missing from the flags are disabled. Empty
            // or unparseable flags disable them all.
            foreach (var sensor in node.Sensors)
                sensor.IsEnabled = enabledSensors.Contains(sensor.Type);
        }

        private static List<SensorType> GetSensorTypesFromHex(string sensorFlags)
        {
            // Parsing uses the invariant culture; for example, "0B" is 11, which gives Mag,
            // Pressure, Tilt. Invalid text gives an empty list instead of an exception.
            return byte.TryParse(sensorFlags, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var flags) 
                ? MagArraySensorFlag.GetSensorTypes(flags) 
                : new List<SensorType>();
        }

        public void UpdateNodeOnlineStatus(List<string> onlineSerialNumbers)
        {
            // Nodes absent from the list go offline. Serials with no matching node are ignored and
            // no node is added for them.
            foreach (var node in this)
                node.IsOnline = onlineSerialNumbers.Any(sn => sn == node.SerialNumber);
        }

        public NodeList DeepCopy()
        {
            // XmlSerializer writes only the items of a List-derived type, so MasterNode is not
            // carried into the copy.
            using var stream = new MemoryStream();
            var serializer = new XmlSerializer(typeof(NodeList));
            serializer.Serialize(stream, this);
            // The stream is rewound so Deserialize reads from the start of what was just written.
            stream.Position = 0;
            return (NodeList)serializer.Deserialize(stream);
        }
        
        /// <summary>
        /// True if at least one node is online and every online node has a slot assigned
        /// </summary>
        public bool IsValid()
        {
            return this.OnlineNodes.Any() && this.OnlineNodes.All(node => node.Slot != null);
        }
    }
}
