/*
 * Turns a GeoBounds into the slash-separated region text GMT takes, either as UTM
 * eastings/northings in one zone or as plain degrees.
 */
using System;

namespace ELREVEX.Infrastructure
{
    public static class GmtExtensions
    {
        public static string ToGmtUtmString(this GeoBounds bounds, int? utmZone = null)
        {
            GeoPoint nw = bounds.NorthWest;
            // Both corners are projected into one zone, so eastings on either side of a zone
            // boundary stay comparable. TrueNorthing adds the false northing for northern
            // latitudes.
            int zone = utmZone != null ? utmZone.Value : nw.Zone;

            nw = nw.ToZone(zone);
            var se = bounds.SouthEast.ToZone(zone);

            double left = Math.Min(nw.Easting, se.Easting);
            double right = Math.Max(nw.Easting, se.Easting);
            double top = nw.TrueNorthing;
            double bottom = se.TrueNorthing;

            return FormattableString.Invariant($"{left:F6}/{right:F6}/{bottom:F6}/{top:F6}+ue");
        }

        public static string ToGmtString(this GeoBounds bounds)
        {
            return FormattableString.Invariant($"{bounds.West:F6}/{bounds.East:F6}/{bounds.South:F6}/{bounds.North:F6}");
        }
    }
}
