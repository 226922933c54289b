namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Static facade: every member except the two fields forwards to UtmConverter, which must be
    /// assigned first or the call throws NullReferenceException.
    /// </summary>
    public static class UtmConvert
    {
        public static IUtmConvert? UtmConverter { get; set; }

        /// <summary>
        /// Added to southern-hemisphere northings so they stay positive; FalseEasting puts the
        /// central meridian at 500,000 m.
        /// </summary>
        public static double FalseNorthing = 10000000;
        public static double FalseEasting = 500000;
        public static double CentralMeridian(int zone) => UtmConverter.CentralMeridian(zone);

        /**
		 * Forward projection, from Geographic to UTM.
		 *
		 * @param lat Latitude in degrees.
		 * @param lon Longitude in degrees.
		 * @param zone Zone number.
		 * @param easting Receives the Easting
		 * @param northing Receives the Northing
		 */
        public static bool Forward(double lat, double lon, ref int zone, ref double easting, ref double northing, int? setZone = null) =>
            UtmConverter.Forward(lat, lon, ref zone, ref easting, ref northing, setZone);

        /*
        **
        * Reverse projection, from UTM to Geographic.
        *
        * @param zone Zone number.
        * @param isNorth The Hemisphere; true for north, false for south.
        * @param easting Easting in meters.
        * @param northing Northing in meters.
        * @param lat Receives the latitude in decimal degrees.
        * @param lon Receives the longitude in decimal degrees.
        */
        public static bool Reverse(int zone, bool isNorth, double easting, double northing, ref double lat, ref double lon)
            => UtmConverter.Reverse(zone, isNorth, easting, northing, ref lat, ref lon);

        public static int StandardZone(double lat, double lon) =>
            UtmConverter.StandardZone(lat, lon);
    }
}
