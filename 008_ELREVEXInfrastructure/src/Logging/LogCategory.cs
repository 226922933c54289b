/*
 * Names the categories that log entries are filed under. They include a default all-systems log,
 * severity levels, database, device, GPS and parse errors, commands, UI events, and Trace-prefixed
 * categories for individual subsystems.
 */
namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Indicates Logging Type
    /// </summary>
    public enum LogCategory
    {
        /// <summary>
        /// All systems Log File.
        /// </summary>
        Default,
        Debug,
        Information,
        Warning,
        Error,
        Critical,
        DbCommand,
        DbError,
        DeviceError,
        Alert,
        Command,
        GpsError,
        ParseError,
        Profile,
        Trace,
        TraceChunker,
        TraceGpsCache,
        TraceGpsPort,
        TraceGeoPlot,
        TraceMagLog,
        TraceSurfacePlot,
        TraceSurveyRefresh,
        UiEvent,
    }
}
