/*
 * Tests the layback model, which places a towed fish behind a GPS position, and two time lookups,
 * one on GPS reading lists and one on plot caches. Most tests build a straight northward track
 * with the Vincenty calculator and feed each point to Layback.MoveTo. They then measure the
 * distance and bearing from the last GPS point to the fish. Other tests check that repeating a
 * layback raises no change notifications, and that a saved layback is read back under a
 * comma-decimal culture.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Gps;
using Xunit;

namespace ELREVEX.Tests.Model;

public class LaybackTests
{
    /// <summary>The calculator InfrastructureModule registers as IGeoCalculator.</summary>
    private static readonly GeoCalculatorVincenty Calc = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test; the ??= keeps a
    /// converter that an earlier test or the module has already set.
    /// </summary>
    public LaybackTests()
    {
        // As InfrastructureModule.RegisterTypes does: GeoPoint's UTM fields go through this converter.
        UtmConvert.UtmConverter ??= new UtmConverterKarney();
    }

    /// <summary>Positions a vessel passes steaming north along a meridian, one every `step` metres.</summary>
    private static IEnumerable<GeoPoint> TrackNorth(int count, double step)
    {
        // Every point is projected from this same start at bearing 0, so point i lies i * step
        // metres north: 40 points at 5 m reach 195 m.
        var start = new GeoPoint(10.0, 20.0);
        for (var i = 0; i < count; i++)
            yield return Calc.PointAtADistanceAlongABearing(start, 0, i * step);
    }

    /// <summary>The fish trails the GPS by the cable length once the cable has been towed straight.</summary>
    [Fact]
    public void FishPosition_FromGpsTrack_TrailsByTheCableLength()
    {
        var layback = new Layback(Calc);
        // Cable length 50 and offset 0, the same argument order the culture test reads back as
        // CableLength and Offset.
        layback.SetLayback(new LaybackChangeVO(DateTime.UtcNow, 50, 0));

        GeoPoint gps = null, fish = null;
        // 195 m of track is nearly four cable lengths, so the cable has been drawn straight behind
        // the vessel by the last fix.
        foreach (var point in TrackNorth(40, 5))
        {
            gps = point;
            fish = layback.MoveTo(point, 0, 0);
        }

        Assert.Equal(50, Calc.Distance(gps, fish), 1);
        // Northbound vessel, so the fish trailing directly astern lies at bearing 180 from the
        // GPS.
        Assert.Equal(180, Calc.Bearing(gps, fish), 0);
    }

    [Theory]
    [InlineData(10, 6, 8)]   // sqrt(10² - 6²)
    [InlineData(10, 12, 10)] // deeper than the cable: the depth is dropped
    public void CurrentDepth_ShortensTheHorizontalSpan(double cable, double depth, double expectedSpan)
    {
        var layback = new Layback(Calc) { UseCurrentDepth = true };
        layback.SetLayback(new LaybackChangeVO(DateTime.UtcNow, cable, 0));

        GeoPoint gps = null, fish = null;
        // 30 points at 2 m give 58 m of track, far beyond the 10 m cable, so the span is measured
        // once the cable is straight.
        foreach (var point in TrackNorth(30, 2))
        {
            gps = point;
            fish = layback.MoveTo(point, 0, depth);
        }

        Assert.Equal(expectedSpan, Calc.Distance(gps, fish), 1);
    }

    [Theory]
    [InlineData(5, 90)]   // positive offset: starboard of a north-going tow
    [InlineData(-5, 270)] // negative offset: port
    public void Offset_MovesTheFishAbeamOfTheCableEnd(double offset, double expectedBearing)
    {
        var layback = new Layback(Calc);
        layback.SetLayback(new LaybackChangeVO(DateTime.UtcNow, 30, offset));

        var start = new GeoPoint(10.0, 20.0);
        // One fix is enough here, because the fish is measured from the last cable point rather
        // than from the GPS.
        layback.MoveTo(start, 0, 0);
        var cableEnd = layback.CablePoints.Last();

        // The fish sits exactly |offset| metres from the cable end, 5 m in both cases, on the side
        // the sign picks.
        Assert.Equal(Math.Abs(offset), Calc.Distance(cableEnd, layback.LaidbackPosition), 1);
        Assert.Equal(expectedBearing, Calc.Bearing(cableEnd, layback.LaidbackPosition), 0);
    }

    [Fact]
    public void SameLaybackAgain_RaisesNoChange()
    {
        var layback = new Layback(Calc);
        layback.SetLayback(new LaybackChangeVO(DateTime.UtcNow, 30, 2));
        var changes = 0;
        // Subscribed only after the first SetLayback, so only the repeated identical value and the
        // null that follow are counted.
        layback.PropertyChanged += (_, _) => changes++;

        layback.SetLayback(new LaybackChangeVO(DateTime.UtcNow, 30, 2));
        layback.SetLayback(null);

        Assert.Equal(0, changes);
    }

    [Fact]
    public void InitLayback_UnderACommaCulture_ReadsTheSavedLayback()
    {
        var saved = new Layback(Calc);
        saved.SetLayback(new LaybackChangeVO(DateTime.UtcNow, 10.5, 1.5));
        // Persists 10.5 and 1.5 so that a fresh instance can load them.
        saved.WriteToConfig();

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, so the saved values must be written and read
        // independently of the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var layback = new Layback(Calc);
            layback.InitLayback();

            Assert.Equal(10.5, layback.CableLength);
            Assert.Equal(1.5, layback.Offset);
        }
        finally
        {
            // Restored in finally, since the culture is process state shared with later tests.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>Past the last fix the heading export projects the fish forward along the track.</summary>
    [Fact]
    public void FishBearing_AfterTheLastFix_KeepsTheTrackHeading()
    {
        var start = new DateTime(2024, 1, 1);
        // Three fixes 10 m apart, one second apart, at 0, 1 and 2 s.
        var fixes = TrackNorth(3, 10).Select((p, i) => new GPSReadingVO(start.AddSeconds(i), p.Latitude, p.Longitude, 1, p.Latitude, p.Longitude));
        var list = new GpsReadingList(fixes, Calc);

        // 5 s is three seconds past the last fix, yet the bearing is expected to stay at the
        // track's heading of 0.
        Assert.Equal(0, list.CalculateFishBearing(start.AddSeconds(5)), 0);
    }

    [Fact]
    public void PlotCache_TimeBetweenTheLastTwoPoints_GivesTheEarlierPoint()
    {
        var start = new DateTime(2024, 1, 1);
        var cache = new GeoPlotCache();
        cache.Points.AddRange(TrackNorth(3, 10).Select((p, i) => new GeoPlotPoint(start.AddSeconds(i), p.Latitude, p.Longitude, p.Latitude, p.Longitude)));

        // Points sit at 0, 1 and 2 s; 1.5 s falls between indexes 1 and 2, so the earlier one, 1,
        // is expected.
        Assert.Equal(1, cache.FindPointIndexAtTimeOrEarlier(start.AddSeconds(1.5)));
    }
}
