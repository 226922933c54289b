/*
 * Holds a mutable 3D offset that raises PropertyChanged for X, Y or Z only when that value
 * actually changes. Equality compares each axis with the VirtuallyEquals tolerance, and DistanceTo
 * returns the straight-line distance to another offset.
 */
using System;
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure.Annotations;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.Mag
{
    [Serializable]
    public class Offset3D : System.ComponentModel.INotifyPropertyChanged, IEquatable<Offset3D>
    {
        public static Offset3D Zero = new Offset3D(0, 0, 0);

        private double _x;
        private double _y;
        private double _z;

        public Offset3D Copy()
        {
            // The copy goes through the three-argument constructor, so it gets fresh fields and no
            // subscribers.
            return new Offset3D(_x, _y, _z);
        }

        public Offset3D()
        {
            _x = 0;
            _y = 0;
            _z = 0;
        }

        /// <summary>
        /// A null source gives the origin.
        /// </summary>
        public Offset3D(Offset3D other)
        {
            if (other == null)
            {
                _x = 0;
                _y = 0;
                _z = 0;
            }
            else
            {
                _x = other.X;
                _y = other.Y;
                _z = other.Z;
            }
        }

        /// <summary>
        /// This assigns through the setters, but no handler can be attached yet, so no event is
        /// seen.
        /// </summary>
        public Offset3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X
        {
            get => _x;
            set
            {
                // double.Equals treats NaN as equal to NaN, and 0.0 as equal to -0.0. Either
                // assignment therefore raises no event.
                if (value.Equals(_x)) return;
                _x = value;
                OnPropertyChanged();
            }
        }

        public double Y
        {
            get => _y;
            set
            {
                if (value.Equals(_y)) return;
                _y = value;
                OnPropertyChanged();
            }
        }

        public double Z
        {
            get => _z;
            set
            {
                if (value.Equals(_z)) return;
                _z = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// This implements only IEquatable, so == and object.Equals still compare references.
        /// </summary>
        public bool Equals(Offset3D other) => X.VirtuallyEquals(other.X) && Y.VirtuallyEquals(other.Y) && Z.VirtuallyEquals(other.Z);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the setter's property name, such as "X".
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public double DistanceTo(Offset3D mag2Offset)
        {
            // A null argument yields NaN rather than a number.
            if (mag2Offset is null) return double.NaN;
            
            var dx = mag2Offset.X - X;
            var dy = mag2Offset.Y - Y;
            var dz = mag2Offset.Z - Z;
            
            // For example, (0,0,0) to (3,4,0) gives dx=3, dy=4, so the result is sqrt(25) = 5.
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
