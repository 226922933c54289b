/*
 * Spherical formulas for the destination point, initial bearing, haversine distance, cross-track
 * distance and great-circle interpolation. Each one converts degrees to radians through
 * AngleExtensions and divides distances by EarthRadius to get central angles. XTE and
 * IntermediatePoint call Distance and Bearing through virtual dispatch, so a subclass that
 * overrides those methods, as GeoCalculatorVincenty does, also changes the inputs of XTE and
 * IntermediatePoint. NormalizeBearing maps bearings into 0 to 360, and NormalizeLongitude maps
 * longitudes into -180 to 180.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Geo maths on a sphere of the earth's mean radius. Distances are in metres and bearings in
    /// degrees clockwise from true north (0 to 360).
    /// </summary>
    public class GeoCalculator : IGeoCalculator
    {
        public const double EarthRadius = 6371008.8;

        public virtual GeoPoint PointAtADistanceAlongABearing(double d, double brng, double lat1, double lon)
        {
            var phi1 = AngleExtensions.DegToRad(lat1);
            var lambda1 = AngleExtensions.DegToRad(lon);
            var theta = AngleExtensions.DegToRad(brng);
            // Delta is the angular distance in radians; for example, 1000 km gives 1,000,000 /
            // 6,371,008.8 ≈ 0.157 rad.
            var delta = d / EarthRadius;

            var phi2 = Math.Asin(Math.Sin(phi1) * Math.Cos(delta) + Math.Cos(phi1) * Math.Sin(delta) * Math.Cos(theta));
            var lambda2 = lambda1 + Math.Atan2(Math.Sin(theta) * Math.Sin(delta) * Math.Cos(phi1),
                                               Math.Cos(delta) - Math.Sin(phi1) * Math.Sin(phi2));

            // Adding the Atan2 term can push lambda2 past ±180°, so the longitude is normalized;
            // the latitude from Asin is already within ±90°.
            return new GeoPoint(AngleExtensions.RadToDeg(phi2), NormalizeLongitude(AngleExtensions.RadToDeg(lambda2)));
        }

        public GeoPoint PointAtADistanceAlongABearing(GeoPoint point, double brng, double distance)
            => PointAtADistanceAlongABearing(distance, brng, point.Latitude, point.Longitude);

        public virtual double Bearing(GeoPoint start, GeoPoint end)
        {
            var phi1 = AngleExtensions.DegToRad(start.Latitude);
            var phi2 = AngleExtensions.DegToRad(end.Latitude);
            var dLambda = AngleExtensions.DegToRad(end.Longitude - start.Longitude);

            var y = Math.Sin(dLambda) * Math.Cos(phi2);
            var x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLambda);

            // Atan2 returns -180 to 180; a result of -90 (due west) becomes 270.
            return NormalizeBearing(AngleExtensions.RadToDeg(Math.Atan2(y, x)));
        }

        /// <summary>
        /// Distance of D from the great circle through A and B. Positive when D lies to the right of
        /// the line as travelled on HeadingD: a heading more than 90° off the line's bearing counts
        /// as travelling it from B to A.
        /// </summary>
        public double XTE(GeoPoint A, GeoPoint B, GeoPoint D, double HeadingD)
        {
            var delta13 = Distance(A, D) / EarthRadius;
            var theta13 = AngleExtensions.DegToRad(Bearing(A, D));
            var theta12 = AngleExtensions.DegToRad(Bearing(A, B));

            // The difference theta13 - theta12 is the angle between the track and the line to D,
            // so a D that lies clockwise of the track gives a positive value.
            var xte = Math.Asin(Math.Sin(delta13) * Math.Sin(theta13 - theta12)) * EarthRadius;

            // Adding 180, normalizing and then subtracting 180 maps the heading difference into
            // -180 to 180 before its size is taken. Example: heading 350 against a track bearing
            // of 10 gives |(520 mod 360) - 180| = 20, not 340.
            var headingOff = Math.Abs(NormalizeBearing(HeadingD - AngleExtensions.RadToDeg(theta12) + 180) - 180);
            return headingOff > 90 ? -xte : xte;
        }

        /// <summary>Great-circle (haversine) distance.</summary>
        public virtual double Distance(GeoPoint point1, GeoPoint point2)
        {
            var phi1 = AngleExtensions.DegToRad(point1.Latitude);
            var phi2 = AngleExtensions.DegToRad(point2.Latitude);
            var dPhi = phi2 - phi1;
            var dLambda = AngleExtensions.DegToRad(point2.Longitude - point1.Longitude);

            var a = Math.Sin(dPhi / 2) * Math.Sin(dPhi / 2) + Math.Cos(phi1) * Math.Cos(phi2) * Math.Sin(dLambda / 2) * Math.Sin(dLambda / 2);
            // The Atan2 form of 2·asin(√a) gives the central angle and stays valid when rounding
            // pushes a near 1.
            return 2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>The point the fraction f of the way from point1 to point2 along their great circle.</summary>
        public GeoPoint IntermediatePoint(double f, GeoPoint point1, GeoPoint point2)
        {
            var phi1 = AngleExtensions.DegToRad(point1.Latitude);
            var lambda1 = AngleExtensions.DegToRad(point1.Longitude);
            var phi2 = AngleExtensions.DegToRad(point2.Latitude);
            var lambda2 = AngleExtensions.DegToRad(point2.Longitude);

            var delta = Distance(point1, point2) / EarthRadius;
            // Coincident points would make Math.Sin(delta) zero in the divisions below, so a copy
            // of point1 is returned instead.
            if (delta == 0)
                return new GeoPoint(point1.Latitude, point1.Longitude);

            // The values a and b weight the two endpoint unit vectors: f = 0 gives a = 1 and b = 0
            // (point1), and f = 1 gives point2.
            var a = Math.Sin((1 - f) * delta) / Math.Sin(delta);
            var b = Math.Sin(f * delta) / Math.Sin(delta);

            var x = a * Math.Cos(phi1) * Math.Cos(lambda1) + b * Math.Cos(phi2) * Math.Cos(lambda2);
            var y = a * Math.Cos(phi1) * Math.Sin(lambda1) + b * Math.Cos(phi2) * Math.Sin(lambda2);
            var z = a * Math.Sin(phi1) + b * Math.Sin(phi2);

            var phi = Math.Atan2(z, Math.Sqrt(x * x + y * y));
            // Atan2 on the Cartesian sum already yields a longitude within -180 to 180.
            var lambda = Math.Atan2(y, x);

            return new GeoPoint(AngleExtensions.RadToDeg(phi), AngleExtensions.RadToDeg(lambda));
        }

        /// <summary>
        /// One knot is 1852 metres per hour; for example, 10 m/s × 3600 / 1852 ≈ 19.44 knots.
        /// </summary>
        public double MetersPerSecondToKnots(double mps) => mps * 3600.0 / 1852.0;

        /// <summary>
        /// The C# % operator keeps the sign of the dividend, so the +360 and the second % map
        /// negative values; -30 gives (-30 + 360) % 360 = 330.
        /// </summary>
        protected static double NormalizeBearing(double degrees) => (degrees % 360 + 360) % 360;

        /// <summary>
        /// Shifts the value into [-180, 180); for example, 190 gives 190 - 360·floor(370 / 360) =
        /// -170.
        /// </summary>
        protected static double NormalizeLongitude(double degrees) => degrees - 360.0 * Math.Floor((degrees + 180.0) / 360.0);
    }
}
