/*
 * Writes survey lines to CSV and saves or loads the survey line collection as XML. The list Export
 * deletes any existing file and then calls the single-line Export once per line. The first call
 * creates the file and writes the header; each later call reopens it in append mode and adds one
 * row. ImportXml adds each loaded line to the injected ISurveyLine, then publishes a
 * FileImportProgressEvent carrying the line count.
 */
using System.IO;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Model.Export;

public class SurveyLineExporter(IEventAggregator eventAggregator, ISurveyLine surveyLine) : ISurveyLineExporter
{
    public IEventAggregator EventAggregator { get; } = eventAggregator;
    public ISurveyLine SurveyLine { get; } = surveyLine;

    /// <summary>
    /// Create the header line for the output file
    /// </summary>
    protected virtual string CreateHeader()
    {
        // The 13 header names follow the same order as the placeholders in FormatSurveyLine.
        return $"Line,Start,End,Start_Latitude,Start_Longitude,Start_Zone,Start_Easting,Start_Northing,End_Latitude,End_Longitude,End_Zone,End_Easting,End_Northing";
    }

    protected virtual string FormatSurveyLine(SurveyLineVO vo)
    {
        // F9 keeps nine decimals for latitude and longitude, so 1.5 gives "1.500000000". F1 rounds
        // easting and northing, so 430000.26 gives "430000.3". A missing StartPosition or
        // EndPosition yields NaN, which the final Replace turns into "*".
        const string csvFormat = "{0},{1:dd-MMM-yyyy HH:mm:ss.fff},{2:dd-MMM-yyyy HH:mm:ss.fff},{3:F9},{4:F9},{5},{6:F1},{7:F1},{8:F9},{9:F9},{10},{11:F1},{12:F1}";
        var line = string.Format(csvFormat,
            vo.LineName.CsvEscape(),
            vo.Start,
            vo.End,
            vo.StartPosition?.Latitude ?? double.NaN,
            vo.StartPosition?.Longitude ?? double.NaN,
            vo.StartPosition?.ZoneString.CsvEscape() ?? "*",
            vo.StartPosition?.Easting ?? double.NaN,
            vo.StartPosition?.Northing ?? double.NaN,
            vo.EndPosition?.Latitude ?? double.NaN,
            vo.EndPosition?.Longitude ?? double.NaN,
            vo.EndPosition?.ZoneString.CsvEscape() ?? "*",
            vo.EndPosition?.Easting ?? double.NaN,
            vo.EndPosition?.Northing ?? double.NaN
        );
        return line.Replace("NaN", "*");
    }

    public bool Export(SurveyLineVO surveyLine, string filePath, bool appendToFile)
    {
        var fileMode = appendToFile ? FileMode.Append : FileMode.Create;

        // GetFileStream takes filePath by ref and may replace it. A null stream makes the method
        // return false without writing.
        using var writer = Utils.GetFileStream(ref filePath, fileMode) is { } stream
            ? new StreamWriter(stream)
            : null;

        if (writer == null) return false;

        // The header is written only when the file is created, so appended rows do not repeat it.
        if (!appendToFile) writer.WriteLine(CreateHeader());
        writer.WriteLine(FormatSurveyLine(surveyLine));
        writer.Close();

        return true;
    }

    /// <summary>
    /// Export a list of survey lines to a file
    /// </summary>
    public void Export(List<SurveyLineVO> surveyLines, string filepath)
    {
        if (!surveyLines.Any())
        {
            User.Tell("No lines to export.", MessageTypes.Warning, false);
            return;
        }

        // overwrite if it exists
        if (File.Exists(filepath))
            File.Delete(filepath);

        for (var i = 0; i < surveyLines.Count; ++i)
        {
            var surveyLine = surveyLines[i];
            Export(surveyLine, filepath, i != 0);
        }
        
        filepath.AutoLaunch(false);
    }

    public void ExportXml(string filepath)
    {
        // Saves the injected ISurveyLine's whole SurveyLines list, not a list passed in.
        XmlFileStorage<List<SurveyLineVO>>.SaveToFile(filepath, SurveyLine.SurveyLines);
    }

    public void ImportXml(string filepath)
    {
        var countLines = 0;
        var lines = new XmlFileStorage<List<SurveyLineVO>>().LoadFromFile(filepath);
        foreach (var line in lines)
        {
            SurveyLine.Add(line);
            countLines++;
        }

        var eventArgs = new FileImportProgressEventArgs
        {
            FileType = "Survey Line Marker",
            Percent = 100,
            Cancelled = false,
            Description = $"{countLines} lines imported."
        };

        EventAggregator.GetEvent<FileImportProgressEvent>().Publish(eventArgs);
    }
}
