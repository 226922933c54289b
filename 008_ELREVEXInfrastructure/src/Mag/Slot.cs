/*
 * Represents a mounting slot with an id, a name, an optional short name and a 3D offset. Two slots
 * are equal when their names match and each offset axis differs by less than 0.000001. The hash
 * combines the name with the offsets rounded to six decimals, and ToString shows the slot code's
 * name.
 */
using System;

namespace ELREVEX.Infrastructure.Mag
{
    public class Slot : ISlot, IEquatable<ISlot>
    {
        private string _shortName;

        public Slot()
        {
            Offset = new Offset3D(0,0,0);
        }
        
        public Slot(double x, double y, double z)
        {
            Offset = new Offset3D(x, y, z);
        }
        
        public int Id { get; set; }
        public string Name { get; set; } = "";

        public string ShortName
        {
            // ShortName falls back to Name until set, and setting it to null restores the
            // fallback.
            get => _shortName ?? Name;
            set => _shortName = value;
        }

        public Offset3D Offset { get; set; }
        public bool IsUsed { get; set; }

        public bool Equals(ISlot other)
        {
            
            // This overload accepts any ISlot, while Equals(object) accepts only Slot. Neither
            // compares Id or IsUsed.
            return other != null && other.Name == Name && Math.Abs(other.Offset.X - Offset.X) < 0.000001 && Math.Abs(other.Offset.Y - Offset.Y) < 0.000001 && Math.Abs(other.Offset.Z - Offset.Z) < 0.000001;
        }

        public override bool Equals(object obj)
        {
            return obj is Slot other && other.Name == Name && Math.Abs(other.Offset.X - Offset.X) < 0.000001 && Math.Abs(other.Offset.Y - Offset.Y) < 0.000001 && Math.Abs(other.Offset.Z - Offset.Z) < 0.000001;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                // Id and IsUsed are left out, in line with Equals.
                hash = hash * 23 + (Name?.GetHashCode() ?? 0);
                if (Offset != null)
                {
                    var x = Math.Round(Offset.X, 6);
                    var y = Math.Round(Offset.Y, 6);
                    var z = Math.Round(Offset.Z, 6);
                    hash = hash * 23 + x.GetHashCode();
                    hash = hash * 23 + y.GetHashCode();
                    hash = hash * 23 + z.GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// The text comes from Id, not Name; for example, Id 2 gives "Port" and Id 0 gives an empty
        /// string.
        /// </summary>
        public override string ToString() => SlotId.ToString(Id);
    }
}
