/*
 * Represents one sensor on a node: its type, name, enabled flag and a back-reference to the owning
 * node, from which slot details are read. The parameterless constructor gives an "Unknown" sensor
 * of type None for XmlSerializer. The node constructor derives a name from the type and slot.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag
{
    [Serializable]
    [DebuggerDisplay("{Name}")]
    public class Sensor
    {
        private const string DefaultSensorName = "Sensor";
        private const string NullSensorName = "Unknown";
        private Node _node;
        
        public bool IsEnabled { get; set; } = true;

        public Sensor()
        {
            Type = SensorType.None;
            Name = NullSensorName;
        }

        public Sensor(Node node, SensorType type = SensorType.Mag)
        {
            Type = type;
            Node = node;
            // DeriveName reads SlotId through Node, so Type and Node must be set before this line.
            Name = DeriveName();
        }
        
        public int Id { get; set; }
        public string Name { get; set; }
        public SensorType Type { get; set; }
        public DateTime Modified { get; set; }

        [XmlIgnore]
        public Node Node
        {
            get => _node;
            // The node can be set only once; later assignments are ignored while a node is
            // present.
            set { if (_node == null) _node = value; }
        }

        public string SlotString => Node?.Slot?.ToString();
        public string ShortSlotString => Node?.Slot?.ShortName;

        [XmlIgnore]
        public int SlotId => Node.SlotId;

        public string DeriveName()
        {
            // Only an empty name or one of the two placeholder names is replaced; any custom name
            // is kept.
            var defaultName = string.IsNullOrEmpty(Name) || Name == DefaultSensorName || Name == NullSensorName;

            // Mag.SlotId names the static class, since this class's own SlotId property hides it.
            // For example, a Tilt sensor in a slot with Id 2 becomes "Tilt-Port", and in the
            // default slot just "Tilt".
            return defaultName
                ? ((Type == SensorType.None ? NullSensorName : Type.ToString()) + (SlotId == Mag.SlotId.Default ? "" : "-" + SlotString))
                : Name;
        }

        /// <summary>
        /// Returns true if slot ID matches and it is a magnetometer
        /// </summary>
        /// <param name="slotId"></param>
        /// <returns></returns>
        public bool IsMagAt(int slotId)
        {
            return Type == SensorType.Mag && SlotId == slotId;
        }
        public bool IsIn(System.Collections.Generic.IEnumerable<SensorType> types)
        {
            return types.Contains(Type);
        }
    }
}
