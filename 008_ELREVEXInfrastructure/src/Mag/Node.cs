/*
 * Ties a node id to one Slot and a SensorList. Assigning Slot keeps slot occupancy in step: the
 * old slot is released and the new one is marked used. Sensors are created with a back reference
 * to the node, and the enabled sensor types feed the byte flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Infrastructure.Mag
{
    [Serializable]
    public class Node : INode
    {
        public Node() {}

        public Node(int nodeId, Slot slot, SensorType[] sensorTypes)
        {
            Id = nodeId;
            // The serial number defaults to the id's text.
            SerialNumber = nodeId.ToString();
            IsOnline = true;
            // Goes through the property setter, so the slot is marked used.
            Slot = slot;
            // Distinct gives one sensor per type even when sensorTypes repeats a type.
            Sensors = new SensorList(sensorTypes.Distinct().Select(stype => new Sensor(this, stype)));
        }
        public int Id { get; set; }
        public byte EnabledSensorFlag => MagArraySensorFlag.GetSensorByte(EnabledSensorTypes);

        public IEnumerable<SensorType> EnabledSensorTypes => Sensors.EnabledTypes;

        public bool? IsPowerOn { get; set; }
        public bool IsTerminatorOn { get; set; }
        public bool IsMaster { get; set; }
        public bool IsOnline { get; set; }
        public string SerialNumber { get; set; } = "";
        public string Name { get; set; } = "";

        private Slot _slot;
        public Slot Slot
        {
            get => _slot;
            set
            {
                if (_slot != null)
                    _slot.IsUsed = false;
                _slot = value;
                if (_slot != null)
                    _slot.IsUsed = true;
            }
        }
        /// <summary>
        /// Fully qualified because the property's own name SlotId would otherwise hide the type. A
        /// node with no slot reports None.
        /// </summary>
        public int SlotId => Slot?.Id ?? Mag.SlotId.None;

        public SensorList Sensors { get; set; } = new SensorList();
        public bool AddSensorDistinct(SensorType sType)
        {
            // Returns false and leaves the list unchanged when a sensor of this type already
            // exists.
            if (Sensors.Has(sType))
                return false;
            Sensors.Add(new Sensor(this, sType));
            return true;
        }
        private bool EnableSensor(SensorType type, bool isEnabled)
        {
            // Only the first sensor of the type changes. The result is false when none exists, for
            // example when enabling a type that was never added.
            var sensor = Sensors.FirstOrDefault(s => s.Type == type);
            if (sensor == null)
                return false;
            sensor.IsEnabled = isEnabled;
            return true;
        }
        public bool EnableSensor(SensorType type) => EnableSensor(type, true);
        public bool DisableSensor(SensorType type) => EnableSensor(type, false);
    }
}
