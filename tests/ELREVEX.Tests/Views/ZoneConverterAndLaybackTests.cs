using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import;
using ELREVEX.Views.Import.TypeConverters.LatLon;
using ELREVEX.Views.Layback;
using Xunit;

namespace ELREVEX.Tests.Views;

/// <summary>
/// The UTM zone converters of the import wizard and the layback editor's applied state, on the
/// paths that load no WPF.
/// </summary>
public class ZoneConverterAndLaybackTests
{
    /// <summary>
    /// The band letter's case does not matter, and a plain zone number keeps its sign.
    /// </summary>
    [Theory]
    [InlineData("33c", -33)]
    [InlineData("33", 33)]
    public void LatitudeBandZoneIsSignedByItsHemisphere(string text, int expectedZone)
    {
        Assert.Equal(expectedZone, new LatBandToUtmZoneConverter().ConvertFromString(text, null, null));
    }

    [Fact]
    public void EmptyHemisphereZoneCellGivesMinusOne()
    {
        Assert.Equal(-1, new HemisphereToUtmZoneConverter().ConvertFromString("", null, null));
    }

    /// <summary>
    /// A change recalculated after it was created, and never edited or deleted since, needs no
    /// recalculation.
    /// </summary>
    [Fact]
    public void AppliedChangeNeverEditedOrDeletedCountsAsApplied()
    {
        var created = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc);
        var change = new LaybackChangeVO(created, 25, 0) { Created = created, Applied = created.AddMinutes(5) };

        Assert.True(new LaybackChangeVM(change).IsApplied);
    }
}
