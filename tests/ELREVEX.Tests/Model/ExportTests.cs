/*
 * Writes guide grid lines as KML, GPX and CSV and reads each file back. Also checks three export
 * helpers: line levelling in FieldAdjuster, the gradient delegate of the surface plot CSV
 * exporter, and GPS position interpolation. Each test gets its own temporary directory, deleted
 * with its contents in Dispose, because xUnit builds a new instance of the class for every test.
 * Non-public methods, fields and delegates are reached by reflection. The exporters get Fake
 * proxies or fresh Prism and Unity objects for the collaborators they take.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Export;
using ELREVEX.Model.Export.Survey;
using ELREVEX.Model.Export.Survey.SurfacePlot;
using ELREVEX.Tests.Communication;
using Prism.Events;
using Unity;
using Xunit;
using static ELREVEX.Model.Export.GuideGridExporter;

namespace ELREVEX.Tests.Model;

/// <summary>
/// Guide line export: KML, GPX and CSV read back. GuideGridExporter.Export reads the grids and
/// lines from SQL Server, so the format writers are called with the grids it would have built.
/// The GeoJSON writers open their file through Utils.GetFileStream, which shows a WPF message box
/// on failure; target exports carry AnalysisSeries (WPF brushes) and markers a WPF Color, so those
/// paths load WPF and are not run here.
/// </summary>
public class ExportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bob-export-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
    private static readonly XNamespace Gpx = "http://www.topografix.com/GPX/1/1";

    /// <summary>
    /// Finds a non-public instance method by name; if the method is renamed or missing, the ! lets
    /// this surface as a NullReferenceException.
    /// </summary>
    private static void Invoke(object exporter, string method, params object[] args) =>
        exporter.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(exporter, args);

    /// <summary>
    /// KML writes each coordinate as longitude,latitude, so the first two parts are swapped into
    /// (lat, lon).
    /// </summary>
    private static (double lat, double lon) ParseKmlCoordinate(string text)
    {
        var parts = text.Trim().Split(',');
        return (double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[0], CultureInfo.InvariantCulture));
    }

    private static GuideGridExporter GuideGridExporter() =>
        new(new EventAggregator(), new UnityContainer());

    /// <summary>
    /// L2 is listed before L1, and only L1 is a tie, so sorting, storage order and the tie flag
    /// each show in the output. The grid's Id 3 appears in the CSV, and its name G1 in the KML and
    /// GPX names.
    /// </summary>
    private static List<GuideGridXO> Grid() => new()
    {
        new GuideGridXO
        {
            Grid = new GuideGridVO { Id = 3, Name = "G1" },
            Lines = new List<GuideLineVO>
            {
                new() { LineName = "L2", StartLatitude = 10.002, StartLongitude = 20.0, EndLatitude = 10.002, EndLongitude = 20.01 },
                new() { LineName = "L1", StartLatitude = 10.001, StartLongitude = 20.0, EndLatitude = 10.001, EndLongitude = 20.01, IsTie = true },
            }
        }
    };

    [Fact]
    public void GuideLines_Kml_ReadBack_SortedByLineName()
    {
        var path = Path.Combine(_dir, "g.kml");

        Invoke(GuideGridExporter(), "ExportAsKml", path, Grid());

        var placemarks = XDocument.Load(path).Descendants(Kml + "Placemark").ToList();
        // Each name joins the grid and line as G1/L1, sorted by line name, so L1 comes first
        // although it was listed second.
        Assert.Equal(new[] { "G1/L1", "G1/L2" }, placemarks.Select(p => p.Element(Kml + "name")!.Value));
        // The coordinates element holds the line's two ends, separated by a space.
        var ends = placemarks[0].Descendants(Kml + "coordinates").Single().Value.Split(' ').Select(ParseKmlCoordinate).ToList();
        Assert.Equal(new[] { (10.001, 20.0), (10.001, 20.01) }, ends);
    }

    [Fact]
    public void GuideLines_Gpx_ReadBack_OneRouteALine()
    {
        var path = Path.Combine(_dir, "g.gpx");

        GuideGridExporter().ExportAsGpx(path, Grid());

        var routes = XDocument.Load(path).Descendants(Gpx + "rte").ToList();
        Assert.Equal(new[] { "G1/L1", "G1/L2" }, routes.Select(r => r.Element(Gpx + "name")!.Value));
        var points = routes[0].Elements(Gpx + "rtept").ToList();
        // Each route carries two points named after the line's start and end; the end's lon
        // attribute is L1's end longitude.
        Assert.Equal(new[] { "L1 start", "L1 end" }, points.Select(p => p.Element(Gpx + "name")!.Value));
        Assert.Equal(20.01, (double)points[1].Attribute("lon")!);
    }

    [Fact]
    public void GuideLines_Csv_ReadBack_InStorageOrderWithTheGridId()
    {
        var path = Path.Combine(_dir, "g.csv");

        GuideGridExporter().ExportAsCsv(path, Grid());

        var lines = File.ReadAllLines(path);
        Assert.Equal("GridId,LineName,StartLatitude,StartLongitude,EndLatitude,EndLongitude,IsTie", lines[0]);
        // Rows keep the list's order, L2 before L1; 20.0 is written as 20, and IsTie as True or
        // False.
        Assert.Equal("3,L2,10.002,20,10.002,20.01,False", lines[1]);
        Assert.Equal("3,L1,10.001,20,10.001,20.01,True", lines[2]);
    }

    /// <summary>
    /// Line levelling, for the pod array the export window offers it for: each sensor's field
    /// is shifted onto its line's mean over all sensors.
    /// </summary>
    [Fact]
    public void LineLevelling_PodArray_ShiftsEachSensorOntoTheLineMean()
    {
        var structure = new MagStructure { MagType = MagType.PodArray };
        structure.NodeList.Add(new Node(1, new Slot(.75, 5, 0) { Id = SlotId.A }, new[] { SensorType.Mag }));
        structure.NodeList.Add(new Node(2, new Slot(-.75, 5, 0) { Id = SlotId.B }, new[] { SensorType.Mag }));
        // Fills the structure's sensor list from the two nodes just added, in slots A and B 1.5 m
        // apart across the frame.
        structure.RebuildSensorListFromOnlineNodes();
        var start = new DateTime(2024, 1, 1);
        // Readings at 0 s and 1 s: A reads 100 and 101, and B reads 110 and 111, all within line
        // L1.
        var readings = Enumerable.Range(0, 2).Select(i =>
        {
            var mr = new MagReadingVO { ReadingTime = start.AddSeconds(i) };
            mr.Mags.Add(new MagSensorReadingVO { SlotId = SlotId.A, Field = 100 + i });
            mr.Mags.Add(new MagSensorReadingVO { SlotId = SlotId.B, Field = 110 + i });
            return mr;
        }).ToList();
        var options = new SurveyExportOptions
        {
            ReadingFilter = ReadingFilter.LinesOnly, IsMagLineLevellingWanted = true,
            SurveyLines = new() { new SurveyLineVO(1, "L1", start, start.AddSeconds(1)) }
        };
        // The Fake answers Structure with this structure and returns defaults for every other IMag
        // member.
        var mag = Fake<IMag>.Create().With(nameof(IMag.Structure), structure).Object;

        var adjuster = new FieldAdjuster(options, mag, readings, null);

        // The line mean over both sensors is (100 + 101 + 110 + 111) / 4 = 105.5. A's own mean is
        // 100.5, so its correction is +5. B's mean is 110.5, so at 1 s B's 111 becomes 106.
        Assert.Equal(5, adjuster.GetMagLineLevellingCorrection(readings[1], SlotId.A), 9);
        Assert.Equal(106, adjuster.AdjustForSlot(readings[1], SlotId.B), 9);
    }

    /// <summary>Surface plot gradient export for a mag with no gradient: every value is NaN.</summary>
    [Fact]
    public void SurfacePlotGradient_MagWithoutGradient_ValuesAreNaN()
    {
        // A bare MagStructure gives the mag no gradient.
        var mag = Fake<IMag>.Create().With(nameof(IMag.Structure), new MagStructure()).Object;
        var container = new UnityContainer();
        container.RegisterInstance<IEventAggregator>(new EventAggregator());
        container.RegisterInstance(Fake<IGeoCalculator>.Create().Object);
        container.RegisterInstance(mag);
        container.RegisterInstance(Fake<IGPS>.Create().Object);
        var exporter = new GradientCsvExporter(container, null, null, null);
        // The base class's FieldAdjuster field is set by reflection to an adjuster over default
        // options and no readings.
        typeof(SurveyCsvExporter).GetField("FieldAdjuster", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(exporter, new FieldAdjuster(new SurveyExportOptions(), mag, new(), null));

        // SetDelegates runs first; the delegate it leaves in CalcCorrectedZFunction is then read
        // back from the SurfacePlotCsvExporter field.
        Invoke(exporter, "SetDelegates");

        var z = (Func<MagReadingVO, double>)typeof(SurfacePlotCsvExporter)
            .GetField("CalcCorrectedZFunction", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(exporter)!;
        // xUnit's double comparison treats NaN as equal to NaN, so this passes only when z returns
        // NaN.
        Assert.Equal(double.NaN, z(new MagReadingVO()));
    }

    /// <summary>GPSReader: a reading at the last fix's time takes that fix's position.</summary>
    [Fact]
    public void GpsReader_ReadingAtTheLastFix_TakesItsPosition()
    {
        // The constructor opens a SQL Server reader; interpolation reads only the two fixes.
        var reader = (GPSReader)RuntimeHelpers.GetUninitializedObject(typeof(GPSReader));
        // The reader was made without running any constructor, so every field keeps its default
        // until the four properties below are set.
        var start = new DateTime(2024, 1, 1);
        reader.LastGPSTime = start;
        reader.CurrentGPSTime = start.AddSeconds(1);
        reader.LastPosition = new GeoPoint(10.0, 20.0);
        reader.CurrentPosition = new GeoPoint(10.001, 20.0);

        // Assert.Same demands the very GeoPoint instance held in LastPosition, not an equal copy,
        // for a time equal to LastGPSTime.
        Assert.Same(reader.LastPosition, reader.InterpolatedPosition(start));
    }
}
