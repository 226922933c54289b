/*
 * Holds one mutable static integer identifier per analysis series. None of the fields has an
 * initializer, so every one reads as zero until some code assigns it.
 */
namespace ELREVEX.Model.Analysis;

public static class AnalysisSeriesId
{
    public static int Altitude;
    public static int BaseStationAvg;
    public static int BaseStationCorrection;
    public static int BaseStationMag;
    public static int Bottom;
    public static int Depth;
    public static int Heading;
    public static int Roll;
    public static int Pitch;
    public static int TotalGradient;
}
