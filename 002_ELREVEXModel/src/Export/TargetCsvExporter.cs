/*
 * Supplies the CSV pieces of target export to the TargetExporter base class: the header, the
 * per-target fields, the location and duration fields of an analysis result, and five statistics
 * per analysed series. The header and the rows build their series groups by looping over a series
 * result list, using the same field order of amplitude, mean, max, min and separation.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model.Export;

public class TargetCsvExporter(IAnalysis analysis) : TargetExporter(analysis), ITargetExporter
{
    /// <summary>
    /// Create the header line for the output file
    /// </summary>
    protected override string CreateHeader(AnalysisResult result)
    {
        var header = $"Target,Target_Time,Start,End,Notes,Latitude,Longitude,Lat(Deg Min),Lon(Deg Min),Zone,Easting,Northing,Duration,PathLength";
        var seriesFields = "";
        foreach (var sr in result.SeriesResultList)
        {
            var n = sr.Series.DisplayName;
            var u = sr.Series.Units;
            // Each series adds five columns named from its display name and units. For example,
            // "Mag1" with "nT" gives "Mag1_Amplitude(nT)" through "Mag1_Separation(m)", and
            // CsvEscape is applied to each whole name.
            var ampField = (n + "_Amplitude(" + u + ")").CsvEscape(); 
            var meanField = (n + "_Mean(" + u + ")").CsvEscape();
            var maxField = (n + "_Max(" + u + ")").CsvEscape(); 
            var minField = (n + "_Min(" + u + ")").CsvEscape();
            var sepField = (n + "_Separation(m)").CsvEscape(); 
            seriesFields += $",{ampField},{meanField},{maxField},{minField},{sepField}";
        }
        // The header line carries its own CRLF terminator.
        return header + seriesFields + "\r\n";
    }

    protected override string FormatTarget(TargetVO target)
    {
        var targetName = target.Name.CsvEscape();  
        // Name and notes are CSV-escaped. The three times use the _dateTimeFormat supplied by the
        // base class.
        return $"{targetName},{target.TargetTime.ToString(_dateTimeFormat)},{target.Start.ToString(_dateTimeFormat)},{target.End.ToString(_dateTimeFormat)},{target.Notes.CsvEscape()}";
    }

    protected override string FormatAnalysisResult(AnalysisResult result)
    {
        var locationFields = "";
        // Location columns are added only when the result has a Location. The string starts and
        // ends with a comma, so Duration follows it directly.
        if (result?.Location != null)   // Handle analysis with no data 
        {
            var lat = result.Location.Latitude;
            var lon = result.Location.Longitude;
            // Each coordinate is split into degree and minute parts, written as degrees with no
            // decimals, a space, then minutes with five decimals.
            lat.ToDecimalMinutes(out var latDeg, out var latMin);
            lon.ToDecimalMinutes(out var lonDeg, out var lonMin);
            locationFields = $",{lat:F7},{lon:F7},{latDeg:F0} {latMin:F5},{lonDeg:F0} {lonMin:F5},{result.Location.ZoneString},{result.Location.Easting},{result.Location.Northing},";
        }

        locationFields += $"{result.Duration},{result.PathLength:F2}";

        return locationFields;
    }

    protected override string FormatAnalysisSeries(List<AnalysisSeriesResult> seriesResultList)
    {
        var seriesResults = "";
        foreach (var sr in seriesResultList)
        {
            // Statistics use three decimals, so 12.34567 gives "12.346"; separation uses one.
            var amplitude = sr.Amplitude.ToString("F3");
            var mean = sr.Mean.ToString("F3");
            var max = sr.MaximumValue.ToString("F3");
            var min = sr.MinimumValue.ToString("F3");
            var sep = sr.MaxMinSeparation.ToString("F1");
            seriesResults += $",{amplitude},{mean},{max},{min},{sep}";
        }
        // The CRLF ends the row after the last series group.
        return seriesResults + "\r\n";
    }

}
