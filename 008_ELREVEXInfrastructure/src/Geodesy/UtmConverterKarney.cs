/*
 * Converts between geographic degrees and UTM easting and northing using sixth-order series in n =
 * f/(2 − f) for the transverse Mercator projection. It uses scale 0.9996, a false easting of 500
 * 000 m and a false northing of 10 000 000 m in the south, with the equatorial radius read from
 * Ellipsoid.GetDefaultEllipsoid. StandardAbsZone picks the 6° zone from longitude, applying the
 * band V and band X exceptions. Forward uses that zone as the default and also as the limit on how
 * far a requested zone may lie from it. Reverse inverts the series and then solves for latitude by
 * Newton iteration. Output zones are signed by hemisphere, while Reverse and CentralMeridian use
 * the absolute value.
 */
using ELREVEX.Infrastructure.ExtensionMethods;

using System;
using System.Numerics;

namespace ELREVEX.Infrastructure.Geodesy
{
    public class UtmConverterKarney : IUtmConvert
    {
        /// <summary>
        /// Computes ½·ln((1+x)/(1−x)), which is real only for |x| &lt; 1; that holds here because
        /// every argument is the eccentricity times a sine of latitude.
        /// </summary>
        public static double Atanh(double x)
        {
            return (Math.Log(1 + x) - Math.Log(1 - x)) / 2;
        }

        public static double Asinh(double x)
        {
            return Math.Log(x + Math.Sqrt(1 + x * x));
        }

        /// <summary>
        /// Same centre rule that Reverse and Forward apply inline: zone 1 gives −177, zone 60 gives
        /// 177, and the sign is ignored.
        /// </summary>
        public double CentralMeridian(int zone)
        {
            var zoneAbs = Math.Abs(zone);
            return ((6 * (zoneAbs - 1)) - 180) + 3;
        }

        /*
        *
        * Reverse projection, from UTM to Geographic, using series calculations.
        *
        * @param zone Zone number.
        * @param isNorth The Hemisphere; true for north, false for south.
        * @param easting Easting in meters.
        * @param northing Northing in meters.
        * @param latOut Receives the latitude in decimal degrees.
        * @param lonOut Receives the longitude in decimal degrees.
        *
        */
        public bool Reverse(int zone, bool isNorth, double easting, double northing, ref double latOut, ref double lonOut)
        {
            // Only the magnitude of zone is used; the hemisphere comes from isNorth, stored as the
            // character code of 'N' or 'S'.
            var zoneAbs = Math.Abs(zone);
            int indexOfZone = isNorth ? 'N' : 'S';

            double a = easting;
            double b = northing;
            const double falseEasting = 500_000;
            const double falseNorthing = 10_000_000;

            // Southern northings carry the false northing, which is removed to get a signed
            // distance from the equator; the false easting is removed in both hemispheres.
            if (indexOfZone == 83) // 'S'
            {
                b = b - falseNorthing;
            }
            a -= falseEasting;

            var e = Ellipsoid.GetDefaultEllipsoid();
            double Bf_a = e.EquatorialRadius;
            double Bf_f = e.Flattening;
            double ecc = Math.Sqrt(Bf_f * (2 - Bf_f));

            // UTM scale factor on the central meridian.
            var k0 = 0.9996;

            // n is the third flattening, and Bf_A is the rectifying radius a/(1+n)·(1 + n²/4 +
            // n⁴/64 + n⁶/256), which turns meridian distance into an angle.
            double n = Bf_f / (2 - Bf_f), n2 = n * n, n3 = n * n2, n4 = n * n3, n5 = n * n4, n6 = n * n5;
            var A_hlp = (1 + n2 / 4 + n4 / 64 + n6 / 256);
            var Bf_A = (Bf_a / (1 + n)) * A_hlp;

            // Here xi is the scaled easting and eta the scaled northing.
            double xi = a / (k0 * Bf_A),
                    eta = b / (k0 * Bf_A);

            // Inverse series coefficients up to n⁶; the leading 0.0 is a placeholder so that
            // beta[j] pairs with the 2j multiples below.
            var beta = new[] {
                0.0,
                0.5 * n - (Double)2 / 3 * n2 + (Double)37 / 96 * n3 - (Double)1 / 360 * n4 - (Double)81 / 512 * n5 + (Double)96199 / 604800 * n6,
                (Double)1 / 48 * n2 + (Double)1 / 15 * n3 - (Double)437 / 1440 * n4 + (Double)46 / 105 * n5 - (Double)1118711 / 3870720 * n6,
                (Double)17 / 480 * n3 - (Double)37 / 840 * n4 - (Double)209 / 4480 * n5 + (Double)5569 / 90720 * n6,
                (Double)4397 / 161280 * n4 - (Double)11 / 504 * n5 - (Double)830251 / 7257600 * n6,
                (Double)4583 / 161280 * n5 - (Double)108847 / 3991680 * n6,
                (Double)20648693 / 638668800 * n6
            };

            double etaprim = eta;

            // Every term is evaluated at the unmodified xi and eta, so the two loops are
            // independent and can run in either order.
            for (int j = 1; j <= 6; j++)
            {
                etaprim -= beta[j] * Math.Sin(2 * j * eta) * Math.Cosh(2 * j * xi);
            }
            double xiprim = xi;
            for (int j = 1; j <= 6; j++)
            {
                xiprim -= beta[j] * Math.Cos(2 * j * eta) * Math.Sinh(2 * j * xi);
            }

            double snh = Math.Sinh(xiprim);
            double sn = Math.Sin(etaprim);
            double cs = Math.Cos(etaprim);

            // tauprim is the tangent of the conformal latitude and seeds tau, the tangent of the
            // geodetic latitude.
            double tauprim = sn / Math.Sqrt(snh * snh + cs * cs),
                tau = tauprim;
            double deltataumin = 1;

            // Each Newton step maps the guess to its conformal tangent sigprim and corrects tau by
            // the mismatch with tauprim divided by the derivative; the loop ends once a step is no
            // larger than 1e-12.
            do
            {
                double sig = Math.Sinh(ecc * Atanh(ecc * tau / Math.Sqrt(1 + tau * tau)));
                double sigprim = tau * Math.Sqrt(1 + sig * sig) - sig * Math.Sqrt(1 + tau * tau);
                deltataumin = ((tauprim - sigprim) / Math.Sqrt(1 + sigprim * sigprim)) * (1 + (1 - ecc * ecc) * tau * tau) / ((1 - ecc * ecc) * Math.Sqrt(1 + tau * tau));
                tau = tau + deltataumin;
            }
            while (Math.Abs(deltataumin) > 1e-12);

            var lat = Math.Atan(tau);
            // The longitude is measured from the central meridian and then shifted by it; for zone
            // 33, t is 15° in radians.
            var lon = Math.Atan2(snh, cs);
            var t = AngleExtensions.DegToRad((zoneAbs - 1.0) * 6 - 180 + 3);
            lon += t;
            latOut = AngleExtensions.RadToDeg(lat);
            lonOut = AngleExtensions.RadToDeg(lon);

            return true;
        }

        /// <summary>
        /// Signs the zone by hemisphere, counting latitude 0 as north.
        /// </summary>
        public int StandardZone(double latitude, double longitude)
        {
            var zone = StandardAbsZone(latitude, longitude);
            return zone * (latitude >= 0 ? 1 : -1);
        }

        public int StandardAbsZone(double latitude, double longitude)
        {
            // Plain 6° zone: longitude 5 gives ⌊185/6⌋ + 1 = 31.
            var Zone = (int)Math.Floor((longitude + 180) / 6) + 1;

            const string standardZones = "CDEFGHJKLMNPQRSTUVWXXXXX";
            // Band letters come from 8° bands starting at −80 with 'C'; the repeated 'X' and the
            // Min clamp make every latitude from 72 up read as 'X', and latitudes below −80 give
            // 'Z'.
            var zoneIndex = Math.Min(standardZones.Length - 1, (int)Math.Floor((latitude / 8) + 10));
            var specialMgrsZone = zoneIndex < 0 ? "Z" : standardZones.Substring(zoneIndex, 1);

            // Band V exception: at latitude 60, longitude 5 moves from zone 31 to 32.
            if (((Zone == 31) && (specialMgrsZone == "V")) && (longitude >= 3))
            {
                Zone++;
            }

            // Band X exceptions split zones 32, 34 and 36 between their neighbours; at latitude
            // 78, longitude 10 moves from 32 to 33.
            if (Zone == 32)
            {

                if ((specialMgrsZone == "X") && (longitude < 9))
                {

                    Zone--;

                }
                if ((specialMgrsZone == "X") && (longitude >= 9))
                {

                    Zone++;

                }
            }

            // At latitude 78, longitude 20 moves from 34 to 33 and longitude 25 from 34 to 35.
            if (Zone == 34)
            {

                if ((specialMgrsZone == "X") && (longitude < 21))
                {

                    Zone--;

                }
                if ((specialMgrsZone == "X") && (longitude >= 21))
                {

                    Zone++;

                }
            }

            // At latitude 78, longitude 32 moves from 36 to 35.
            if (Zone == 36)
            {

                if ((specialMgrsZone == "X") && (longitude < 33))
                {

                    Zone--;

                }
                if ((specialMgrsZone == "X") && (longitude >= 33))
                {

                    Zone++;

                }
            }

            return Zone;
        }

        /*
        *
        * Forward projection, from Geographic to UTM, using series calculations.
        *
        * @param latitude Latitude in degrees.
        * @param longitude Longitude in degrees.
        * @param zoneOut Receives the zone number, negative in the southern hemisphere.
        * @param eastingOut Receives the Easting
        * @param northingOut Receives the Northing
        * @param desiredZone Zone to project into; the standard zone when null.
        *
        */
        public bool Forward(double latitude, double longitude, ref int zoneOut, ref double eastingOut, ref double northingOut, int? desiredZone)
        {
            // Latitude 0 counts as north, so the equator gets a positive zone and no false
            // northing.
            var isNorth = latitude >= 0;

            var standardZone = StandardAbsZone(latitude, longitude);
            var zone = Math.Abs(desiredZone ?? standardZone);
            // The sign of a requested zone is dropped, and a zone more than 3 from the standard
            // one is refused with the outputs untouched: standard 32 with requested 36 fails.
            if (Math.Abs(standardZone - zone) > 3)
            {
                return false;
            }

            // Zone 33 gives 15°, so dlon is the offset from that meridian in radians.
            double zoneCenterLon = (zone - 1) * 6 - 180 + 3;

            double zoneCenterLonRad = AngleExtensions.DegToRad(zoneCenterLon);

            double
                falseEasting = 500_000,
                falseNorthing = 10_000_000,

                LatRad = AngleExtensions.DegToRad(latitude),
                dlon = AngleExtensions.DegToRad(longitude) - zoneCenterLonRad;

            var e = Ellipsoid.GetDefaultEllipsoid();
            // Only the equatorial radius is read from the ellipsoid; the flattening is the
            // constant given here.
            double
                Bf_a = e.EquatorialRadius,
                Bf_f = 0.0033528106647474805,
                Bf_e = Math.Sqrt(Bf_f * (2 - Bf_f)), // Eccentricity

                k0 = 0.9996, // Scale factor along central meridian

                // Series calculations
                n = Bf_f / (2 - Bf_f), n2 = n * n, n3 = n * n2, n4 = n * n3, n5 = n * n4, n6 = n * n5,
                A = (1 + n2 / 4 + n4 / 64 + n6 / 256),
                Bf_A = (Bf_a / (1 + n)) * A;

            double
                cos_lon = Math.Cos(dlon),
                sin_lon = Math.Sin(dlon);

            var tan_lat = Math.Tan(LatRad);

            // sng_tan is sinh(e·atanh(e·sin φ)), and from it sngtan_sng is the tangent of the
            // conformal latitude.
            var sng_tan = Math.Sinh(Bf_e * Atanh(Bf_e * tan_lat / Math.Sqrt(1 + tan_lat * tan_lat)));

            var sngtan_sng = tan_lat * Math.Sqrt(1 + sng_tan * sng_tan) - sng_tan * Math.Sqrt(1 + tan_lat * tan_lat);

            // Spherical transverse Mercator of the conformal latitude: xi_prim runs along the
            // meridian and eta_prim across it.
            var xi_prim = Math.Atan2(sngtan_sng, cos_lon);
            var sng_dlon_tan_etaprim = sin_lon / Math.Sqrt(sngtan_sng * sngtan_sng + cos_lon * cos_lon);

            var eta_prim = Asinh(sng_dlon_tan_etaprim);

            // Forward series coefficients up to n⁶; the leading 0.0 is a placeholder so that
            // kBeta[j] pairs with the 2j multiples.
            double[] kBeta = {
                0.0,
                0.5 * n - (2.0 / 3) * n2 + (5.0 / 16) * n3 + (41.0 / 180) * n4 - (127.0 / 288) * n5 + (7891.0 / 37800) * n6,
                (13.0 / 48) * n2 - (3.0 / 5) * n3 + (557.0 / 1440) * n4 + (281.0 / 630) * n5 - (1983433.0 / 1935360) * n6,
                (61.0 / 240) * n3 - (103.0 / 140) * n4 + (15061.0 / 26880) * n5 + (167603.0 / 181440) * n6,
                (49561.0 / 161280) * n4 - (179.0 / 168) * n5 + (6601661.0 / 7257600) * n6,
                (34729.0 / 80640) * n5 - (3418889.0 / 1995840) * n6,
                (212378941.0 / 319334400) * n6
            };

            double xi = xi_prim,
                eta = eta_prim;

            // Each term uses the unmodified xi_prim and eta_prim, so updating xi and eta in one
            // loop does not feed into later terms.
            for (int j = 1; j <= 6; j++)
            {

                xi += kBeta[j] * Math.Sin(2 * j * xi_prim) * Math.Cosh(2 * j * eta_prim);
                eta += kBeta[j] * Math.Cos(2 * j * xi_prim) * Math.Sinh(2 * j * eta_prim);

            }

            // Scaled to metres: xi becomes the northing and eta the easting plus the false
            // easting.
            xi = k0 * Bf_A * xi;
            eta = k0 * Bf_A * eta + falseEasting;

            // Negative northings, south of the equator, get the false northing added; a northing
            // of zero stays as it is.
            xi = xi < 0 ? xi + falseNorthing : xi;

            // The sign carries the hemisphere, and the value may be the requested zone rather than
            // the standard one.
            zoneOut = isNorth ? zone : -zone;
            eastingOut = eta;
            northingOut = xi;

            return true;
        }
    }
}
