namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Formats of the geo image and support files.
    /// </summary>
    public enum GeoImageFormats
    {
        /// <summary>
        /// jpg
        /// </summary>
        jpg,

        /// <summary>
        /// png
        /// </summary>
        png,

        /// <summary>
        /// tif
        /// </summary>
        tif,

        /// <summary>
        /// bmp
        /// </summary>
        bmp,

        /// <summary>
        /// none
        /// </summary>
        none
    }
}
