// Stands in for SharpKml.Base of the SharpKml package: Vector, a KML coordinate.
namespace SharpKml.Base
{
    /// <summary>A position given as latitude and longitude (degrees), with an optional altitude.</summary>
    public sealed class Vector
    {
        public Vector() { }

        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Vector(double latitude, double longitude, double altitude)
            : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }
}
