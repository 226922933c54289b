namespace ELREVEX.Infrastructure.Geodesy
{

    /// <summary>
    /// Definition of the UTM (Unversal Transverse Mercator) projection interface. Converts Lat/Long degrees to and from meters.
    /// </summary>
    public interface IUtmConvert
    {
        /// <summary>
        /// Reverses the specified zone.
        /// </summary>
        /// <param name="zone">The zone.</param>
        /// <param name="isNorth">True if north.</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        /// <param name="lat">The lat.</param>
        /// <param name="lon">The lon.</param>
        /// <returns>True if success.</returns>
        bool Reverse(int zone, bool isNorth, double easting, double northing, ref double lat, ref double lon);

        /// <summary>
        /// Forwards the specified projection.
        /// </summary>
        /// <param name="lat">The lat.</param>
        /// <param name="lon">The lon.</param>
        /// <param name="zone">The zone.</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        /// <param name="setZone">Specific zone to use.</param>
        /// <returns>True if success.</returns>
        bool Forward(double lat, double lon, ref int zone, ref double easting, ref double northing, int? setZone = null);

        /// <summary>
        /// Central meridian of the zone, in degrees of longitude.
        /// </summary>
        double CentralMeridian(int zone);

        /// <summary>
        /// Computes the UTM zone from latitude and longitude coordinates.
        /// </summary>
        /// <param name="lat">Latitude coordinate (constrained to float -79.99 to 89.99).</param>
        /// <param name="lon">Longitude coordinate (constrained to -179.99 to +179.99).</param>
        /// <returns>The UTM zone (1-60) or <see cref="int.MinValue"/> if no zone could
        /// be computed.</returns>
        int StandardZone(double lat, double lon);
    }
}
