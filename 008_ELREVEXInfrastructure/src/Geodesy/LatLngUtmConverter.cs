/*
 * Converts latitude and longitude to UTM and back using Transverse Mercator power series. The
 * constructor accepts only the name of the default ellipsoid and takes its semi-major axis and
 * eccentricities. The forward path picks a zone with GetStandardZone, takes its CentralMeridian
 * and expands in the longitude offset from that meridian, with MeridianArc as the northing base.
 * The inverse path removes the false origin, finds the footpoint latitude from the meridian
 * distance and expands back. Both directions normalize longitudes into -180 to 180.
 */
using System;

namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Transverse Mercator in both directions on a named datum (Snyder's series, scale 0.9996 on the
    /// central meridian, false easting 500,000 m, false northing 10,000,000 m in the south).
    /// Zone numbers are returned without sign; the caller decides the hemisphere.
    /// </summary>
    public class LatLngUtmConverter
    {
        private const double K0 = 0.9996;
        private const double FalseEasting = 500000;
        private const double FalseNorthing = 10000000;

        public class LatLng
        {
            public double Lat { get; set; }
            public double Lng { get; set; }
        }

        public class UtmResult
        {
            public double Easting { get; set; }
            public double Northing { get; set; }
            public int ZoneNumber { get; set; }
            public bool IsNorth { get; set; }
        }

        /// <summary>
        /// _e2 is the first eccentricity squared and _ep2 the second; WGS 84 flattening
        /// 1/298.257223563 gives _e2 ≈ 0.00669438 and _ep2 ≈ 0.00673950.
        /// </summary>
        private readonly double _a;
        private readonly double _e2;
        private readonly double _ep2;

        public LatLngUtmConverter(string datumName)
        {
            var ellipsoid = Ellipsoid.GetDefaultEllipsoid();
            // The comparison ignores case; any other name throws, so each instance always works on
            // the default ellipsoid.
            if (!string.Equals(datumName, ellipsoid.Name, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unknown datum: " + datumName, nameof(datumName));

            _a = ellipsoid.EquatorialRadius;
            _e2 = ellipsoid.Flattening * (2 - ellipsoid.Flattening);
            _ep2 = _e2 / (1 - _e2);
        }

        /// <summary>
        /// Standard UTM zone (1-60) with the Norway and Svalbard exceptions, or int.MinValue outside
        /// the UTM latitudes (-80 to 84) or longitudes (-180 to 180).
        /// </summary>
        public static int GetStandardZone(double lat, double lng)
        {
            if (lat < -80 || lat > 84 || lng < -180 || lng > 180)
                return int.MinValue;

            // Zones are 6° wide starting from -180; lng 10 gives floor(190 / 6) + 1 = 32. A lng of
            // exactly 180 would give 61, hence the clamp to 60.
            var zone = (int)Math.Floor((lng + 180) / 6) + 1;
            if (zone > 60)
                zone = 60;

            // Zone 32 takes in longitudes 3° to 12° east between 56° and 64° north.
            if (lat >= 56 && lat < 64 && lng >= 3 && lng < 12)
                zone = 32;

            // From 72° north, longitudes 0 to 42 go only to the odd zones 31, 33, 35 and 37;
            // longitudes outside that range keep the computed zone.
            if (lat >= 72)
            {
                if (lng >= 0 && lng < 9) zone = 31;
                else if (lng >= 9 && lng < 21) zone = 33;
                else if (lng >= 21 && lng < 33) zone = 35;
                else if (lng >= 33 && lng < 42) zone = 37;
            }

            return zone;
        }

        /// <summary>
        /// Returns the middle of the zone's 6° band; zone 32 gives 31·6 - 180 + 3 = 9. The sign of
        /// zone is ignored.
        /// </summary>
        public static double CentralMeridian(int zone) => (Math.Abs(zone) - 1) * 6 - 180 + 3;

        public UtmResult ConvertLatLngToUtm(double lat, double lng)
        {
            var zone = GetStandardZone(lat, lng);
            if (zone == int.MinValue)
                throw new ArgumentOutOfRangeException(nameof(lat), "Position outside the UTM zones.");

            return ConvertLatLngToUtm(lat, lng, CentralMeridian(zone), zone);
        }

        /// <summary>Projects into the given zone, whose central meridian is zoneCenterLon.</summary>
        public UtmResult ConvertLatLngToUtm(double lat, double lng, double zoneCenterLon, int zone)
        {
            var phi = lat * Math.PI / 180;
            // Normalizing keeps the offset small across ±180; lng -179 against central meridian
            // 177 gives -356, which becomes 4°.
            var dLambda = NormalizeLongitude(lng - zoneCenterLon) * Math.PI / 180;

            var sinPhi = Math.Sin(phi);
            var cosPhi = Math.Cos(phi);
            var tanPhi = Math.Tan(phi);

            var n = _a / Math.Sqrt(1 - _e2 * sinPhi * sinPhi);
            var t = tanPhi * tanPhi;
            var c = _ep2 * cosPhi * cosPhi;
            // The value a is the longitude offset scaled by cos(lat), and the easting and northing
            // series below are in its powers.
            var a = cosPhi * dLambda;
            var m = MeridianArc(phi);

            // Easting is measured from the central meridian, which sits at FalseEasting, so points
            // west of that meridian get eastings under 500,000.
            var easting = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
                                    + (5 - 18 * t + t * t + 72 * c - 58 * _ep2) * Math.Pow(a, 5) / 120) + FalseEasting;

            var northing = K0 * (m + n * tanPhi * (a * a / 2
                                                   + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                                                   + (61 - 58 * t + t * t + 600 * c - 330 * _ep2) * Math.Pow(a, 6) / 720));

            // Southern latitudes give a negative meridian arc, and adding FalseNorthing turns it
            // into a positive northing.
            if (lat < 0)
                northing += FalseNorthing;

            // IsNorth comes from lat, not from the sign of zone.
            return new UtmResult { Easting = easting, Northing = northing, ZoneNumber = Math.Abs(zone), IsNorth = lat >= 0 };
        }

        public LatLng ConvertUtmToLatLng(double easting, double northing, int zoneNumber, bool isNorth)
        {
            var x = easting - FalseEasting;
            // Southern northings had FalseNorthing added, so removing it restores the negative
            // meridian distance.
            var y = isNorth ? northing : northing - FalseNorthing;

            var e2 = _e2;
            var e4 = e2 * e2;
            var e6 = e4 * e2;
            var m = y / K0;
            // Mu is the rectifying latitude: the meridian distance divided by the leading
            // coefficient of MeridianArc times _a.
            var mu = m / (_a * (1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));

            var sqrt1e2 = Math.Sqrt(1 - e2);
            var e1 = (1 - sqrt1e2) / (1 + sqrt1e2);

            // Phi1 is the footpoint latitude, the latitude whose meridian arc equals m; this sine
            // series inverts MeridianArc.
            var phi1 = mu
                       + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                       + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                       + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                       + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            var sinPhi1 = Math.Sin(phi1);
            var cosPhi1 = Math.Cos(phi1);
            var tanPhi1 = Math.Tan(phi1);

            var n1 = _a / Math.Sqrt(1 - e2 * sinPhi1 * sinPhi1);
            var t1 = tanPhi1 * tanPhi1;
            var c1 = _ep2 * cosPhi1 * cosPhi1;
            var r1 = _a * (1 - e2) / Math.Pow(1 - e2 * sinPhi1 * sinPhi1, 1.5);
            // The value d is the scaled easting offset, the inverse counterpart of a in the
            // forward series.
            var d = x / (n1 * K0);

            var phi = phi1 - (n1 * tanPhi1 / r1) * (d * d / 2
                                                    - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * _ep2) * Math.Pow(d, 4) / 24
                                                    + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * _ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);

            var lambda = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                          + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * _ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cosPhi1;

            // The longitude is built from the central meridian of zoneNumber, so passing a
            // different zone than the forward conversion used shifts the result.
            return new LatLng
            {
                Lat = phi * 180 / Math.PI,
                Lng = NormalizeLongitude(CentralMeridian(zoneNumber) + lambda * 180 / Math.PI)
            };
        }

        private double MeridianArc(double phi)
        {
            var e2 = _e2;
            var e4 = e2 * e2;
            var e6 = e4 * e2;

            // Gives the meridian distance in metres from the equator to latitude phi in radians;
            // the terms are odd in phi, so southern latitudes give negative values.
            return _a * ((1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
                         - (3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                         + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
                         - (35 * e6 / 3072) * Math.Sin(6 * phi));
        }

        private static double NormalizeLongitude(double lng)
        {
            // Same [-180, 180) mapping as GeoCalculator.NormalizeLongitude; 190 gives -170.
            return lng - 360.0 * Math.Floor((lng + 180.0) / 360.0);
        }
    }
}
