/*
 * Planar grid measurements between two GeoPoints: b is passed through ToZone(a.Zone) before its
 * easting and TrueNorthing are differenced with a's values.
 */
using System;
using System.Numerics;

using DrawingPoint = System.Windows.Point;

namespace ELREVEX.Infrastructure.Geodesy
{
    public static class UtmGeometry
    {
        public static (double X, double Y) Delta(GeoPoint a, GeoPoint b)
        {
            var bAdj = b.ToZone(a.Zone);
            return (bAdj.Easting - a.Easting, bAdj.TrueNorthing - a.TrueNorthing);
        }
        public static double Distance(GeoPoint a, GeoPoint b)
        {
            var (dx, dy) = Delta(a, b);
            return Math.Sqrt((dx * dx) + (dy * dy));
        }
        /// <summary>
        /// Clockwise from grid north in [0, 360): dx 1 with dy 0 gives 90, and coincident points
        /// give NaN.
        /// </summary>
        public static double GridBearing(GeoPoint a, GeoPoint b)
        {
            var (dx, dy) = Delta(a, b);
            if (Math.Abs(dx) < 1e-9 && Math.Abs(dy) < 1e-9)
                return double.NaN;
            return (Math.Atan2(dx, dy) * 180.0 / Math.PI + 360.0) % 360.0;
        }
    }
}
