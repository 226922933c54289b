/*
 * Collects help topic identifiers as static strings, each set with nameof to its own field name,
 * so AutoCorrectTime holds the text AutoCorrectTime. Callers pass these strings instead of typing
 * literals, which keeps each identifier and its field name in step. Renaming a field therefore
 * changes the string it carries, and anything matching on the old text would no longer match.
 */
using System;

namespace ELREVEX.Infrastructure.Help
{
    /// <summary>
    /// Instances carry no state; every identifier is static and reached through the class name.
    /// </summary>
    public class HelpId
    {
        /// <summary>
        /// Public and empty, so an instance can be created but gives nothing beyond the static
        /// fields.
        /// </summary>
        public HelpId()
        { }

        /// <summary>
        /// The fields are static but not readonly, so code elsewhere could assign a new string to
        /// any identifier at run time.
        /// </summary>
        public static String AutoCorrectTime = nameof(AutoCorrectTime);
        public static String FilterDiscardBehaviour = nameof(FilterDiscardBehaviour);
        public static String Generic = nameof(Generic);
        public static String GpsEnabledTxcvr = nameof(GpsEnabledTxcvr);
        public static String ImportAssistant = nameof(ImportAssistant);
        public static String ImportHemisphereFormat = nameof(ImportHemisphereFormat);
        public static String ImportMappingTemplates = nameof(ImportMappingTemplates);
        public static String ImportPreview = nameof(ImportPreview);
        public static String ImportReadings = nameof(ImportReadings);
        public static String ImportSourceTimeZone = nameof(ImportSourceTimeZone);
        public static String ImportStartDate = nameof(ImportStartDate);
        public static String ImportTextFile = nameof(ImportTextFile);
        public static String ImportTimeAdjustment = nameof(ImportTimeAdjustment);
        public static String LineSplitting = nameof(LineSplitting);
        public static String LineSplittingMinLineLength = nameof(LineSplittingMinLineLength);
        public static String LineSplittingTolerance = nameof(LineSplittingTolerance);
        public static String LineSplittingTurnMargin = nameof(LineSplittingTurnMargin);
        public static String LineSplittingWindowSize = nameof(LineSplittingWindowSize);
        public static String MagTxcvrCompatibility = nameof(MagTxcvrCompatibility);
        public static String MainAltimeter = nameof(MainAltimeter);
        public static String MainMagPanel = nameof(MainMagPanel);
        public static String MasterNode = nameof(MasterNode);
        public static String ProfilePlot = nameof(ProfilePlot);
        public static String ReferenceClock = nameof(ReferenceClock);
        public static String SyncPanel = nameof(SyncPanel);
        public static String TimeFormats = nameof(TimeFormats);
        public static String TopsideTiming = nameof(TopsideTiming);
        public static String UnixTime = nameof(UnixTime);
        public static String ZoneFormats = nameof(ZoneFormats);
        /// <summary>
        /// The entries from here on follow the same pattern, and nothing in the class depends on
        /// the order of the fields.
        /// </summary>
        public static String CombineSeries = nameof(CombineSeries);
        public static String SmoothSeries = nameof(SmoothSeries);
        public static String OffsetEditor = nameof(OffsetEditor);
        public static String ExportCorrection = nameof(ExportCorrection);
        public static String SurfacePlotCorrection = nameof(SurfacePlotCorrection);
        public static String SurfacePlotSpacing = nameof(SurfacePlotSpacing);
        public static String SurfacePlotRendering = nameof(SurfacePlotRendering);
        public static String SurfacePlotImageType = nameof(SurfacePlotImageType);
    }
}
