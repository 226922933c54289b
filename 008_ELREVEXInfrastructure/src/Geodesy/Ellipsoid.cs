using System;

namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Reference ellipsoid given by its equatorial radius and flattening. The default is WGS 84.
    /// </summary>
    public class Ellipsoid
    {
        public static readonly Ellipsoid Wgs84 = new Ellipsoid("WGS 84", 6378137.0, 1 / 298.257223563);

        public Ellipsoid(string name, double equatorialRadius, double flattening)
        {
            Name = name;
            EquatorialRadius = equatorialRadius;
            Flattening = flattening;
        }

        public static Ellipsoid GetDefaultEllipsoid() => Wgs84;

        public string Name { get; }

        /// <summary>Semi-major axis in metres.</summary>
        public double EquatorialRadius { get; }

        public double Flattening { get; }

        /// <summary>First eccentricity, sqrt(f(2 - f)).</summary>
        public double Eccentricity => Math.Sqrt(Flattening * (2 - Flattening));
    }
}
