using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using CsvHelper;
using CsvHelper.TypeConversion;

namespace ELREVEX.Communication.Import;

/// <summary>
/// A specialization of the CsvReader to initialize itself from a csv file representing a field SurveyLine
/// </summary>
public class SurveyLineCsvImporter : CsvImporter<SurveyLineVO>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SurveyLineCsvImporter"/> class.
    /// </summary>
    /// <param name="model">A <see cref="ISurveyLine"/>  model on which to add the imported observer lines.</param>
    /// <param name="reporter">ImportReporter object for reporting errors and progress during the import process.</param>
    public SurveyLineCsvImporter(ISurveyLine model, IImportReporter reporter) : base(reporter)
    {
        Model = model;
        Reporter = reporter;
        ObjectName = "SurveyLine";
    }
    public ISurveyLine Model { get; }

    /// <summary>
    /// A template method to validate and possibly apply the deserialized SurveyLine.
    /// </summary>
    /// <param name="surveyLine">The survey line that has just been deserialized from the CSV file</param>
    /// <returns>True if surveyLine was valid, otherwise false</returns>
    protected override bool ApplyVO(SurveyLineVO? surveyLine)
    {
        // Model.Add decides acceptance. A false return leads to ReportUnsavedObject, which reports
        // the line as an overlap.
        return Model.Add(surveyLine);
    }

    /// <summary>
    /// Parses an incoming row and converts it to a surveyline
    /// </summary>
    /// <param name="csv">The CsvReader reading the incoming fields.</param>
    /// <returns>A surveyline object</returns>
    protected override SurveyLineVO? LoadVO(CsvReader csv)
    {
        GeoPoint? start = null, end = null;

        try
        {
            // Any missing position column leaves both points null, so the line is kept without
            // positions.
            start = new GeoPoint(
                csv.GetField<double>("Start_Latitude"),
                csv.GetField<double>("Start_Longitude"),
                csv.GetField<string>("Start_Zone"),
                csv.GetField<double>("Start_Easting"),
                csv.GetField<double>("Start_Northing"));

            end = new GeoPoint(
                csv.GetField<double>("End_Latitude"),
                csv.GetField<double>("End_Longitude"),
                csv.GetField<string>("End_Zone"),
                csv.GetField<double>("End_Easting"),
                csv.GetField<double>("End_Northing"));
        }
        catch (CsvHelper.MissingFieldException)
        {
            //GeoPoints will be null
        }
        catch (TypeConverterException x)
        {
            // Only "*" is accepted as an empty value. Any other unconvertible text is rethrown and
            // fails the row.
            if (x.Text != "*")
                throw;
        }

        // The name, start and end columns are mandatory. GetField throws if any of them is missing
        // or cannot be converted.
        var surveyLine = new SurveyLineVO(
            -1,
            csv.GetField<string>("Line"),
            csv.GetField<DateTime>("Start"),
            csv.GetField<DateTime>("End"));

        // Positions are set only as a pair. A half-parsed line keeps neither.
        if (start != null && end != null)
        {
            surveyLine.StartPosition = start;
            surveyLine.EndPosition = end;
        }

        return surveyLine;

    }

    protected override string PrettyPrintObject(SurveyLineVO surveyLineVo)
    {
        return $"\"{surveyLineVo.LineName}\" at {surveyLineVo.Start:dd-MMM-yyyy HH:mm:ss.fff}";
    }

    /// <summary>
    /// Used to report surveylines in error that were not saved. 
    /// </summary>
    /// <param name="vo">The surveyline that was not saved</param>
    public override void ReportUnsavedObject(SurveyLineVO vo)
    {
        Reporter.ReportLineError("Overlapping line: " + PrettyPrintObject(vo) + " not saved");
    }
}
