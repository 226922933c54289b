/*
 * Replaces the distance, bearing and destination-point methods of GeoCalculator with Vincenty's
 * iterative formulas on Ellipsoid.GetDefaultEllipsoid(), so the inherited XTE and
 * IntermediatePoint use them too. Distance and Bearing both run the private Inverse solution, one
 * keeping the distance and the other the initial bearing, so each call runs the iteration again.
 * Both iterations stop once the change is within Tolerance or after MaxIterations passes. If they
 * do not converge, the destination method returns null and Inverse returns NaN.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Distances, bearings and destination points on the default ellipsoid by Vincenty's
    /// formulae. Coincident points give a distance of 0 and a NaN bearing.
    /// </summary>
    public class GeoCalculatorVincenty : GeoCalculator
    {
        private const int MaxIterations = 200;
        /// <summary>
        /// Tolerance applies to sigma and lambda in radians; 1e-12 rad is about 6 micrometres on
        /// the earth's surface.
        /// </summary>
        private const double Tolerance = 1e-12;

        public override double Distance(GeoPoint point1, GeoPoint point2)
        {
            return Inverse(point1, point2, out _);
        }

        public override double Bearing(GeoPoint start, GeoPoint end)
        {
            Inverse(start, end, out var initialBearing);
            return initialBearing;
        }

        public override GeoPoint PointAtADistanceAlongABearing(double d, double brng, double lat1, double lon)
        {
            var e = Ellipsoid.GetDefaultEllipsoid();
            // The value b is the semi-minor axis; for WGS 84 it is about 6,356,752.3 m.
            double a = e.EquatorialRadius, f = e.Flattening, b = a * (1 - f);

            var alpha1 = AngleExtensions.DegToRad(brng);
            var sinAlpha1 = Math.Sin(alpha1);
            var cosAlpha1 = Math.Cos(alpha1);

            // TanU1 belongs to the reduced latitude on the auxiliary sphere; cosU1 and sinU1 come
            // from it through 1/sqrt(1 + tan²) without an Atan call.
            var tanU1 = (1 - f) * Math.Tan(AngleExtensions.DegToRad(lat1));
            var cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1);
            var sinU1 = tanU1 * cosU1;

            // Sigma1 is the angular distance on the auxiliary sphere from the equator crossing of
            // the geodesic to the start point.
            var sigma1 = Math.Atan2(tanU1, cosAlpha1);
            var sinAlpha = cosU1 * sinAlpha1;
            var cosSqAlpha = 1 - sinAlpha * sinAlpha;
            var uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            var A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            var B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));

            // The first guess of the angular distance leaves out the ellipsoid correction; each
            // pass then adds a deltaSigma computed from the previous sigma.
            var sigma = d / (b * A);
            double sigmaP, cos2SigmaM, sinSigma, cosSigma;
            var iterations = 0;
            do
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                var deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                                                                       - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
                sigmaP = sigma;
                sigma = d / (b * A) + deltaSigma;
            } while (Math.Abs(sigma - sigmaP) > Tolerance && ++iterations < MaxIterations);

            // The counter reaches MaxIterations only when the loop ran out without converging,
            // because a loop that converges stops before the increment.
            if (iterations >= MaxIterations)
                return null;

            var tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            var phi2 = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, (1 - f) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));
            var lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            var C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
            var L = lambda - (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));

            // L is the longitude change in radians, added to the start longitude in degrees and
            // then normalized into -180 to 180.
            return new GeoPoint(AngleExtensions.RadToDeg(phi2), NormalizeLongitude(lon + AngleExtensions.RadToDeg(L)));
        }

        /// <summary>
        /// Vincenty's inverse: the distance in metres, and the initial bearing in degrees (NaN for
        /// coincident points). Nearly antipodal points that do not converge give NaN for both.
        /// </summary>
        private static double Inverse(GeoPoint p1, GeoPoint p2, out double initialBearing)
        {
            var e = Ellipsoid.GetDefaultEllipsoid();
            double a = e.EquatorialRadius, f = e.Flattening, b = a * (1 - f);

            // L is the longitude difference on the ellipsoid; lambda starts equal to it and is
            // refined as the difference on the auxiliary sphere.
            var L = AngleExtensions.DegToRad(p2.Longitude - p1.Longitude);
            var tanU1 = (1 - f) * Math.Tan(AngleExtensions.DegToRad(p1.Latitude));
            var cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1);
            var sinU1 = tanU1 * cosU1;
            var tanU2 = (1 - f) * Math.Tan(AngleExtensions.DegToRad(p2.Latitude));
            var cosU2 = 1 / Math.Sqrt(1 + tanU2 * tanU2);
            var sinU2 = tanU2 * cosU2;

            double lambda = L, lambdaP, sinLambda, cosLambda, sinSigma, cosSigma, sigma, cosSqAlpha, cos2SigmaM;
            var iterations = 0;
            do
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                var t1 = cosU2 * sinLambda;
                var t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                // A sinSigma of zero means the points coincide, so the distance is 0 and there is
                // no direction, which is why the bearing is NaN.
                if (sinSigma == 0)
                {
                    initialBearing = double.NaN;
                    return 0;
                }

                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                // SinAlpha is the sine of the geodesic's azimuth at its equator crossing;
                // cosSqAlpha is 0 for a geodesic that runs along the equator.
                var sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                // On the equator cosSqAlpha is 0.
                cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0;
                var C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
                lambdaP = lambda;
                // Example: for two points on one meridian, L and sinLambda are 0, so sinAlpha is
                // 0, lambda stays at L and the loop ends after the first pass.
                lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            } while (Math.Abs(lambda - lambdaP) > Tolerance && ++iterations < MaxIterations);

            if (iterations >= MaxIterations)
            {
                initialBearing = double.NaN;
                return double.NaN;
            }

            var uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            var A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            var B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            var deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                                                                   - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));

            // The forward azimuth uses the final lambda; Atan2 returns -180 to 180, and
            // NormalizeBearing turns that into 0 to 360.
            initialBearing = NormalizeBearing(AngleExtensions.RadToDeg(Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda)));
            // Sigma is in radians, so scaling by the semi-minor axis and the series factor A gives
            // metres.
            return b * A * (sigma - deltaSigma);
        }
    }
}
