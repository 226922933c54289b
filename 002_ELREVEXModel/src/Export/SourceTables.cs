/*
 * String constants naming the source tables or aliases an ExportColumn reads from; MagReading is
 * ExportColumn's default.
 */
namespace ELREVEX.Model.Export
{
    public static class SourceTables
    {
        public const string GpsReading = "GPS";
        public const string MagReading = "MR";
        public const string SurveyLine = "FluxGateMagReading";
        public const string FluxGateMagReading = "FluxGateMagReading";
        public const string VectorMagReading = "VectorMagReading";
        public static string VectorMagStatus = "VectorMagStatus";
    }
}
