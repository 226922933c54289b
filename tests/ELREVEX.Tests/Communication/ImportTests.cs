/*
 * Each test writes its CSV rows to a fresh temp file with Write and runs one importer over it.
 * Target and survey line importers hand their objects to Fake models: the On answers decide
 * whether Add accepts each object, and CallsTo shows what was added. KeptImportReporter keeps the
 * messages and the final summary. The guide line importer runs through GuideLineFileReader, which
 * calls its per-line parsing directly and collects the lines it produces.
 */
using ELREVEX.Communication.Import;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Events;
using Unity;
using Xunit;

namespace ELREVEX.Tests.Communication;

/// <summary>
/// The importers behind SurveyCommands reading files written here. The models they
/// hand their objects to are stood in for, and the report is kept instead of offered to the user.
/// </summary>
public class ImportTests
{
    /// <summary>
    /// Each row is a name followed by latitude,longitude pairs. L1's two pairs must give one
    /// ordinary line, and T1's three pairs must give tie entries named T1.0, T1.1 and T1.2. L2's
    /// first latitude, 95.0, lies beyond 90, so L2 must be reported and left out.
    /// </summary>
    [Fact]
    public void CsvGuideLineFileGivesLinesAndTieSegments()
    {
        var reporter = new KeptImportReporter();
        var file = Write("L1,45.1,-63.2,45.2,-63.1",
                         "T1,45.0,-63.0,45.1,-63.0,45.1,-63.1",
                         "L2,95.0,-63.0,45.2,-63.1");

        var lines = new GuideLineFileReader(reporter).Read(file);

        Assert.Equal(new[] { "L1", "T1.0", "T1.1", "T1.2" }, lines.Select(l => l.LineName));
        Assert.Equal(new[] { false, true, true, true }, lines.Select(l => l.IsTie));
        // L1 starts at 45.1, -63.2, so a StartLongitude of -63.2 shows that each pair is read as
        // latitude then longitude.
        Assert.Equal(-63.2, lines[0].StartLongitude);
        Assert.Contains(reporter.Lines, l => l.EndsWith("Invalid latitude.")); // L2's, which is left out
    }

    /// <summary>
    /// L2 has only one pair. It must be reported exactly once with the expected format message, and
    /// reading must go on so that L3 is still imported.
    /// </summary>
    [Fact]
    public void CsvGuideLineShortRowIsReportedAndTheNextLinesRead()
    {
        var reporter = new KeptImportReporter();
        var file = Write("L1,45.1,-63.2,45.2,-63.1",
                         "L2,45.0,-63.0",
                         "L3,45.3,-63.2,45.4,-63.1");

        var lines = new GuideLineFileReader(reporter).Read(file);

        Assert.Equal(new[] { "L1", "L3" }, lines.Select(l => l.LineName));
        Assert.Single(reporter.Lines, l => l.Contains("expected format"));
    }

    [Fact]
    public void TargetAndSurveyLineListsImportIntoTheirModels()
    {
        var targets = Fake<ITarget>.Create().On(nameof(ITarget.Add), _ => true);
        // Targets' Add accepts everything, while survey lines' Add refuses only the line named
        // Overlap. This lets the test check how the importer reports a refused line.
        var surveyLines = Fake<ISurveyLine>.Create().On(nameof(ISurveyLine.Add), a => a[0] is SurveyLineVO vo && vo.LineName != "Overlap");
        var reporter = new KeptImportReporter();

        new TargetCsvImporter(targets.Object, reporter).Import(Write(
            "Target,Target_Time,Start,End,Notes",
            "Wreck,2024-05-01 12:00:30,2024-05-01 12:00:00,2024-05-01 12:01:00,big one"));
        // The Overlap row has an asterisk in every position column, yet the importer is expected
        // to pass it on to Add, where it is refused.
        new SurveyLineCsvImporter(surveyLines.Object, reporter).Import(Write(
            "Line,Start,End,Start_Latitude,Start_Longitude,Start_Zone,Start_Easting,Start_Northing,End_Latitude,End_Longitude,End_Zone,End_Easting,End_Northing",
            "North,2024-05-01 12:00:00,2024-05-01 12:10:00,45.0,-63.0,20,500000,4983000,45.1,-63.0,20,500000,4994000",
            "Overlap,2024-05-01 12:05:00,2024-05-01 12:15:00,*,*,*,*,*,*,*,*,*,*"));

        var target = (TargetVO)targets.CallsTo(nameof(ITarget.Add)).Single()[0];
        // The target's time must come from Target_Time, which differs from both the Start and End
        // values.
        Assert.Equal(("Wreck", new DateTime(2024, 5, 1, 12, 0, 30)), (target.Name, target.TargetTime));
        var lines = surveyLines.CallsTo(nameof(ISurveyLine.Add)).Select(a => (SurveyLineVO)a[0]).ToList();
        // Both lines must reach Add in file order, the refused one included.
        Assert.Equal(new[] { "North", "Overlap" }, lines.Select(l => l.LineName));
        Assert.Equal(45.1, lines[0].EndPosition.Latitude, 6);
        Assert.Contains(reporter.Lines, l => l.Contains("Overlapping line: \"Overlap\""));
    }

    /// <summary>
    /// Of the five data rows, B's Target_Time "soon" and D's Start "later" do not parse. The
    /// summary must therefore read 3 imported, 5 counted (the header not among them) and 2 errors,
    /// with A, C and E still imported around the bad rows.
    /// </summary>
    [Fact]
    public void ListImportWithBadRowsCountsTheRowsRead()
    {
        var targets = Fake<ITarget>.Create().On(nameof(ITarget.Add), _ => true);
        var reporter = new KeptImportReporter();

        new TargetCsvImporter(targets.Object, reporter).Import(Write(
            "Target,Target_Time,Start,End,Notes",
            "A,2024-05-01 12:00:30,2024-05-01 12:00:00,2024-05-01 12:01:00,",
            "B,soon,2024-05-01 12:00:00,2024-05-01 12:01:00,",
            "C,2024-05-01 12:02:30,2024-05-01 12:02:00,2024-05-01 12:03:00,",
            "D,2024-05-01 12:04:30,later,2024-05-01 12:05:00,",
            "E,2024-05-01 12:06:30,2024-05-01 12:06:00,2024-05-01 12:07:00,"));

        var summary = reporter.Summary;
        Assert.Equal((3, 5, 2), (summary.ImportedLineCount, summary.LineCount, summary.ErrorCount));
    }

    private static string Write(params string[] lines)
    {
        // A Guid in "N" form gives each call its own file name, so tests running in parallel never
        // write to the same file. Each argument becomes one line of it.
        var file = Path.Combine(Path.GetTempPath(), $"ELREVEX-import-{Guid.NewGuid():N}.csv");
        File.WriteAllLines(file, lines);
        return file;
    }

    /// <summary>
    /// The import report as the program keeps it, without the closing "open import log?" dialog.
    /// </summary>
    private sealed class KeptImportReporter : ImportReporter
    {
        public IReadOnlyList<string> Lines => Messages;

        public FileImportResult Summary { get; private set; }

        /// <summary>
        /// Summary stays null until the importer calls this method. The list test reads it right
        /// after Import returns.
        /// </summary>
        public override void TellUserSummary(FileImportResult result)
        {
            Summary = result;
        }
    }

    /// <summary>
    /// Runs the CSV guide line importer's line loop over a file, as its background worker does,
    /// for at most 100 turns, so a line that is never let go fails a test instead of hanging it.
    /// </summary>
    private sealed class GuideLineFileReader(IImportReporter reporter)
        : CSVGuideLineImporter(new UnityContainer(), new EventAggregator(), null, reporter)
    {
        public List<GuideLineVO> Read(string file)
        {
            var lines = new List<GuideLineVO>();
            var residue = "";
            // The using assigns the inherited Reader, so ParseNextLine reads this file and the
            // reader is closed when the loop ends. residue starts empty and is passed by ref, so
            // whatever one call leaves in it reaches the next.
            using (Reader = new StreamReader(file))
            {
                for (var turn = 0; !Reader.EndOfStream && turn < 100; turn++)
                    ParseNextLine(lines, ref residue);
            }
            return lines;
        }
    }
}
