/*
 * Defines vehicle kinds with an id, a name and an autonomy flag, plus three predefined instances
 * collected in a static list. Every form of equality (Equals, == and !=) and the hash code compare
 * only Id. Two instances with the same id therefore count as equal and hash alike, even if their
 * names differ. A vehicle built with the parameterless constructor keeps id 0, which equals Boat.
 */
using System;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure
{
    [Serializable]
    public class Vehicle : IEquatable<Vehicle>
    {
        private int id;

        private string name;

        private bool isAutonomous;

        /// <summary>
        /// Boat, Auv and Drone use ids 0, 1 and 2, and equality matches on these ids alone.
        /// </summary>
        public static Vehicle Boat = new Vehicle(0, "Boat", false);

        public static Vehicle Auv = new Vehicle(1, "Auv", true);

        public static Vehicle Drone = new Vehicle(2, "Drone", true);

        /// <summary>
        /// Holds the same three instances. Static fields initialize in text order, so the list is
        /// built after Boat, Auv and Drone exist.
        /// </summary>
        public static List<Vehicle> Vehicles = new List<Vehicle>() { Boat, Auv, Drone };

        public Vehicle()
        { }

        public Vehicle(int id, string name, bool isAutonomous)
        {
            this.Id = id;
            this.Name = name;
            this.IsAutonomous = isAutonomous;
        }

        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public bool IsAutonomous
        {
            get
            {
                return this.isAutonomous;
            }
            set
            {
                this.isAutonomous = value;
            }
        }

        public bool Equals(Vehicle other)
        {
            // Check whether the compared object is null.
            if (ReferenceEquals(other, null)) return false;

            // Check whether the compared object references the same data.
            if (ReferenceEquals(this, other)) return true;

            // Check whether the properties are equal.
            return this.Id == other.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Handles a null left side here because calling Equals on it would throw. Two nulls
        /// compare equal.
        /// </summary>
        public static bool operator ==(Vehicle lhs, Vehicle rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                if (ReferenceEquals(rhs, null))
                {
                    //null == null = true.
                    return true;
                }
                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }


        public static bool operator !=(Vehicle lhs, Vehicle rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (ReferenceEquals(obj, null)) return false;

            // For an obj that is not a Vehicle, the as-cast yields a null id, and comparing an int
            // with a null int? gives false.
            return this.Id == (obj as Vehicle)?.Id;
        }

    }
}
