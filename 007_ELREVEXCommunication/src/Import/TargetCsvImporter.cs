using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using CsvHelper;

namespace ELREVEX.Communication.Import;

/// <summary>
/// A specialization of the CsvReader to initialize itself with the values from a row representing a target. This importer deserializes the row into a target VO
/// and if found valid may optionally insert it into a repository.
/// </summary>
public class TargetCsvImporter : CsvImporter<TargetVO>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TargetCsvImporter"/> class.
    /// </summary>
    /// <param name="model">Where to put the targets that are created from the incoming rows.</param>
    /// <param name="reporter">ImportReporter object for reporting errors and progress during the import process.</param>
    public TargetCsvImporter(ITarget model, IImportReporter reporter) : base(reporter)
    {
        Model = model;
        Reporter = reporter;
        ObjectName = "Target";
    }

    public ITarget Model { get; }

    /// <summary>
    /// A template method to validate and possibly apply the deserialized Target
    /// </summary>
    /// <param name="target">The target that has just been deserialized from the file</param>
    /// <returns>True if target was valid, otherwise false</returns>
    protected override bool ApplyVO(TargetVO? target)
    {
        // A rejected target is reported as a duplicate by ReportUnsavedObject.
        return Model.Add(target);
    }

    /// <summary>
    /// Parses an incoming row and converts it to a Target.
    /// </summary>
    /// <param name="csv">The CsvReader reading the incoming fields.  The format within the header names and types are embedded.</param>
    /// <returns>A Target object</returns>
    protected override TargetVO LoadVO(CsvReader csv)
    {
        // Every column is mandatory. GetField throws when a header is missing, which fails the
        // row.
        return new TargetVO
        {
            Name = csv.GetField<string>("Target"),
            TargetTime = csv.GetField<DateTime>("Target_Time"),
            Start = csv.GetField<DateTime>("Start"),
            End = csv.GetField<DateTime>("End"),
            Notes = csv.GetField<string>("Notes")
        };
    }

    /// <summary>
    /// Used to report targets in error that were not saved. 
    /// </summary>
    /// <param name="vo">The target that was not saved</param>
    public override void ReportUnsavedObject(TargetVO vo)
    {
        Reporter.ReportLineError($"Duplicate {ObjectName} found: " + PrettyPrintObject(vo));
    }

    /// <summary>
    /// Used to print a target object
    /// </summary>
    /// <param name="targetVo">The target to print</param>
    /// <returns>A pretty string representing the target</returns>
    protected override string PrettyPrintObject(TargetVO targetVo)
    {
        return $"\"{targetVo.Name}\" at {targetVo.TargetTime:dd-MMM-yyyy HH:mm:ss.fff}";
    }
}
