using System;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes
{
    /// <summary>
    /// Slot as stored before frames had slot ids: it is placed by its Position. Kept for reading
    /// SetFrameSlotNodes data; its XML names match the current Slot.
    /// </summary>
    [Serializable]
    [XmlType("Slot")]
    public class Slot : ISlot, IEquatable<ISlot>
    {
        private string _shortName;

        public Slot()
        {
            Offset = new Offset3D(0, 0, 0);
        }

        public Slot(double x, double y, double z)
        {
            Offset = new Offset3D(x, y, z);
        }

        public int Id { get; set; }
        public string Name { get; set; } = "";

        public string ShortName
        {
            get => _shortName ?? Name;
            set => _shortName = value;
        }

        public SensorPosition Position { get; set; }
        public Offset3D Offset { get; set; }
        public bool IsUsed { get; set; }

        /// <summary>
        /// Slots are equal when names match and each offset axis differs by under 0.000001.
        /// </summary>
        public bool Equals(ISlot other)
        {
            return other != null && other.Name == Name && Math.Abs(other.Offset.X - Offset.X) < 0.000001 && Math.Abs(other.Offset.Y - Offset.Y) < 0.000001 && Math.Abs(other.Offset.Z - Offset.Z) < 0.000001;
        }

        public override bool Equals(object obj) => obj is Slot other && Equals((ISlot)other);

        public override int GetHashCode() => HashCode.Combine(Name, Math.Round(Offset?.X ?? 0, 6), Math.Round(Offset?.Y ?? 0, 6), Math.Round(Offset?.Z ?? 0, 6));
    }
}
