using System;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes
{
    /// <summary>
    /// Sensor as stored before nodes: it carries its own slot id, position and offset. Kept for
    /// reading SetFrameSlotNodes data; its XML names match the current Sensor.
    /// </summary>
    [Serializable]
    [XmlType("Sensor")]
    public class Sensor
    {
        private Node _node;

        public Sensor()
        {
            Type = SensorType.None;
        }

        public Sensor(int slotId, SensorType type)
        {
            SlotId = slotId;
            Type = type;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public SensorType Type { get; set; }
        public DateTime Modified { get; set; }
        public bool IsEnabled { get; set; } = true;
        public int SlotId { get; set; }
        public SensorPosition Position { get; set; }
        public Offset3D Offset { get; set; } = new Offset3D(0, 0, 0);

        [XmlIgnore]
        public Node Node
        {
            get => _node;
            set => _node = value;
        }
    }
}
