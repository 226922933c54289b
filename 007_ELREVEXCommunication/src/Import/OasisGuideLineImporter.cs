using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.Communication.Import;

/// <summary>
/// Specialized file importer for oasis guideline files
/// </summary>
internal sealed class OasisGuideLineImporter : GuideLineImporter, IGuideLineImporter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OasisGuideLineImporter"/> class.
    /// </summary>
    /// <param name="container">The Unity container.</param>
    /// <param name="eventAggregator">The global event aggregator</param>
    /// <param name="guideLine">The IGuideLine model.</param>
    /// <param name="reporter">An errror reporter test feed</param>
    public OasisGuideLineImporter(
        IUnityContainer container,
        IEventAggregator eventAggregator,
        Model.IGuideLine guideLine,
        IImportReporter reporter)
        : base(container, eventAggregator, guideLine, reporter)
    {
        // This importer wires its own handlers onto BgWorker as well as any the base may add. Each
        // event fires every subscribed handler.
        ImportFileType = "Oasis Guide Line";

        BgWorker.DoWork += bgw_DoWork;
        BgWorker.ProgressChanged += bgw_ProgressChanged;
        BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;

    }

    /// <summary>
    /// Used in CsvImporter to load an object based on text fields.
    /// </summary>
    /// <param name="fields">fields from file.</param>
    /// <returns>
    /// True if a valid object was created, otherwise false.
    /// </returns>
    protected override GuideLineVO LoadObject(string[] fields)
    {
        // Oasis files are parsed by ParseNextLine, not field by field. This override only meets
        // the abstract contract.
        return new GuideLineVO();
    }


    /// <summary>
    /// Parses the next set of text lines from the import file and adds objects from those lines to the imported line list.
    /// </summary>
    /// <param name="guideLines">The list of imported lines.</param>
    /// <param name="residue">If a line parse generates a GuideLine residue or a Tie line
    /// the parser will store the residual snippet of text to <paramref name="residue">residue</paramref> for future processing.
    /// </param>
    /// <returns>
    /// True if successful, else false
    /// </returns>
    protected override bool ParseNextLine(List<GuideLineVO> guideLines, ref string residue)
    {
        // Text left over from the previous call is consumed first, before the next line is read
        // from the file. The residue is cleared so it is not processed twice.
        var line = residue;
        if (!string.IsNullOrWhiteSpace(residue))
            residue = "";
        else if (!Read(Reader, ref line))
            return false;

        try
        {
            bool haveGuideLine;
            // The prefix match is case-insensitive because the line is upper-cased. A guide line
            // header is checked before a tie header.
            if (line.ToUpper().StartsWith(GuideLineVO.LinePrefix)) {
                haveGuideLine = ParseGuideLine(guideLines, ref line);
                GuideLinesParsed += haveGuideLine ? 1 : 0;
            }
            else if (line.ToUpper().StartsWith(GuideLineVO.TiePrefix))
            {
                haveGuideLine = ParseTie(guideLines, ref line);
                TiesParsed += haveGuideLine ? 1 : 0;
            }
            else
            {
                Reporter.ReportLineError($"Unexpected text: {line}", CurrentLineNumber);
                // Unrecognised text is dropped and never carried forward as residue, so the next
                // call reads a fresh line.
                line = "";
                return false;
            }

            // The parse helpers may leave an unconsumed line (for example the header that ended a
            // point list) in line. Returning it as residue lets the next call start from it.
            residue = line;
            return haveGuideLine;
        }
        catch
        {
            Reporter.ReportLineError(
                ImportFileType + " File Importer failed to parse line: " + "\n " + "    " + line, 
                CurrentLineNumber);
            return false;
        }
    }

    /// <summary>
    /// Parses a tie from the input file. A tie is a set of GuideLines that connect at each end,
    /// forming in effect a polygon.
    /// </summary>
    /// <param name="guideLines">The list of import lines generated so far in this import.</param>
    /// <param name="line">The starting point. If a line read returns a residual text snippet it
    /// is stored in <paramref name="line">line</paramref>  for processing on the next line import request</param>
    /// <returns>True if successful, else false.</returns>
    private bool ParseTie(ICollection<GuideLineVO> guideLines, ref string line)
    {
        var tieName = line;
        line = "";
        var tiePoints = new List<GeoPoint>();
        if (!ParseTiePoints(ref line, ref tiePoints)) 
            return false;

        CreateTieFromPoints(guideLines, tieName, tiePoints);
        // The check covers the whole shared list, so it returns true whenever any guide line
        // exists, not only ones from this tie.
        if (guideLines.Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Generates a list of points from the input import file that make up the points for
    /// a tie.
    /// </summary>
    /// <param name="line">The saved text snippet from another import call.</param>
    /// <param name="points">The list of points created</param>
    /// <returns>True if successful, else false.</returns>
    private bool ParseTiePoints(ref string line, ref List<GeoPoint> points)
    {
        if (!Read(Reader, ref line))
            return false;
        var tiePoints = new List<GeoPoint>();
        // Points are read until a line fails to parse as a position. That line stays in line,
        // because ParseGeoPoint only clears it on success.
        do
        {
            var point = ParseGeoPoint(ref line);
            if (point == null)
                break;
            tiePoints.Add(point);
        } while (Read(Reader, ref line));

        // One point cannot form a segment, so a tie needs at least two.
        if (tiePoints.Count < 2)
        {
            Reporter.ReportLineError("Expected tie position.", CurrentLineNumber);
            return false;
        }

        points = tiePoints;
        return true;
    }

    /// <summary>
    /// Creates all the guidelines for the tie formed by a list of points.
    /// </summary>
    /// <param name="guideLines">The list of GuideLineVOs imported for the survey.</param>
    /// <param name="tieName">The name of the tie, to be applied to each guideline extracted.</param>
    /// <param name="tiePoints">The found tie points.</param>
    private static void CreateTieFromPoints(
        ICollection<GuideLineVO> guideLines,
        string tieName,
        ICollection<GeoPoint> tiePoints)
    {
        // With N points this adds N-1 segments in order. With more than two points a closing
        // segment is added too, so 4 points give 4 guide lines. Two points give just one line,
        // because closing would duplicate it.
        var last = tiePoints.First();
        foreach (var pt in tiePoints.Skip(1))
        {
            guideLines.Add(new GuideLineVO(tieName, last, pt));
            last = pt;
        }

        if (tiePoints.Count <= 2) 
            return;

        //close the loop
        var guideline = new GuideLineVO
        {
            LineName = tieName,
            Start = tiePoints.Last(),
            End = tiePoints.First()
        };
        guideLines.Add(guideline);
    }

    /// <summary>
    /// Parses the input file for a guideline
    /// </summary>
    /// <param name="guideLines">The list of GuideLineVOs to be imported.</param>
    /// <param name="line">Saved text snippet from prior text line read.</param>
    /// <returns>True if successful, else false.</returns>
    private bool ParseGuideLine(ICollection<GuideLineVO> guideLines, ref string line)
    {
        var name = line;
        line = "";
        GuideLineVO? guideline = null;
        // The header line has been kept as the name. The next two lines must be the start and end
        // positions.
        if (!Read(Reader, ref line)) 
            return false;

        var start = ParseGeoPoint(ref line);
        if (start == null)
            Reporter.ReportLineError("Expected guide line position.", CurrentLineNumber);
        else
        {
            if (!Read(Reader, ref line)) 
                return false;
            var end = ParseGeoPoint(ref line);
            if (end == null)
                Reporter.ReportLineError("Expected second guide line position", CurrentLineNumber);
            else
            {
                guideline = new GuideLineVO
                {
                    LineName = name,
                    Start = start,
                    End = end
                };
            }
        }

        if (guideline != null)
        {
            guideLines.Add(guideline);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses a guideline position from the text in <paramref name="line">line</paramref>.
    /// </summary>
    /// <param name="line">The saved text snippet from another import call./></param>
    /// <returns>A GeoPoint object.</returns>
    private GeoPoint? ParseGeoPoint(ref string line)
    {
        if (line == null)
            return null;

        GeoPoint? point = null;
        try
        {
            // The format is "lat,lon". A parse or index failure returns null without a report, and
            // an out-of-range value is reported and also gives null.
            var fields = line.Split(',');
            var lat = double.Parse(fields[0]);
            var lon = double.Parse(fields[1]);
            if (lat > 90 || lat < -90)
                Reporter.ReportLineError("Invalid latitude.", CurrentLineNumber);
            else if (lon > 180 || lon < -180)
                Reporter.ReportLineError("Invalid longitude.", CurrentLineNumber);
            else
            {
                point = new GeoPoint(lat, lon);
                // The text is only cleared once it has been accepted as a point. Otherwise the
                // caller keeps it for the next parse step.
                line = "";
            }
        }
        catch (Exception)
        {
            return null;
        }

        return point;
    }
}
