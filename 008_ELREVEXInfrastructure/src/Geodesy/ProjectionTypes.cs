namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Projection types
    /// </summary>
    public enum ProjectionTypes
    {
        /// <summary>
        /// Used before projection type is set.
        /// </summary>
        None,

        /// <summary>
        /// Used with Google Mercator3857
        /// </summary>
        Google,

        /// <summary>
        /// Universal Transverse Mercator.
        /// </summary>
        Utm,

        /// <summary>
        /// Not actually map, just distance in x and y.
        /// </summary>
        Naive
    }
}
