namespace ELREVEX.Infrastructure.Export
{
    /// <summary>
    /// Export file format types.
    /// </summary>
    public enum ExportFormat
    {
        /// <summary>
        /// XML
        /// </summary>
        Xml,

        /// <summary>
        /// GPX
        /// </summary>
        Gpx,

        /// <summary>
        /// CSV
        /// </summary>
        Csv,

        /// <summary>
        /// KML
        /// </summary>
        Kml,

        /// <summary>
        /// GeoJSON
        /// </summary>
        GeoJson,
    }
}
