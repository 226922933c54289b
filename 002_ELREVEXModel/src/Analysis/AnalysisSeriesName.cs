/*
 * Holds the fixed string names that identify the base-station analysis series.
 */
namespace ELREVEX.Model.Analysis;

public class AnalysisSeriesName
{
    public static string BaseStationAvg = "BaseStationAverage";
    public static string BaseStationCorrection = "BaseStationCorrection";
    public static string BaseStationMag = "BaseStationMagneticField";
}
