/*
 * Checks GeoBounds construction, growth, intersection and UTM sizing through its public members.
 * The constructor takes two corners in either order and sorts them into North, South, West and
 * East. Edges more than 180 degrees apart are taken to span the date line. UpdateBounds and
 * Intersection work from those edges. The UTM zone and sizes come from the converter set in the
 * static constructor.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// The bounds the geo plot frames tracks and background images with.
    /// </summary>
    public class GeoBoundsTests
    {
        static GeoBoundsTests()
        {
            // UtmConvert.UtmConverter is static and shared by the whole run. Setting it here puts
            // it in place before this class's first test computes a zone or a UTM size.
            UtmConvert.UtmConverter = new UtmConverterKarney();
        }

        [Fact]
        public void EdgesAreSortedAndTheZoneComesFromTheNorthWestCorner()
        {
            // The corners are (50, -3) and (51, -4). The larger latitude becomes North and the
            // more western longitude becomes West. Zone = floor((-4 + 180) / 6) + 1 = 30.
            var bounds = new GeoBounds(50.0, -3.0, 51.0, -4.0);

            Assert.Equal(51.0, bounds.North);
            Assert.Equal(50.0, bounds.South);
            Assert.Equal(-4.0, bounds.West);
            Assert.Equal(-3.0, bounds.East);
            Assert.Equal(30, bounds.UtmZone);
        }

        [Fact]
        public void EdgesMoreThan180ApartCrossTheDateLine()
        {
            // 170 and -170 are 340 degrees apart, more than 180. The bounds therefore run east
            // from 170 across 180 to -170, 20 degrees wide, rather than 340 degrees the other way.
            var bounds = new GeoBounds(10.0, 170.0, 0.0, -170.0);

            Assert.Equal(170.0, bounds.West);
            Assert.Equal(-170.0, bounds.East);
            Assert.Equal(20.0, bounds.Width, 9);
        }

        /// <summary>
        /// 179 and -175 lie on the two sides of the date line, inside the 170 to -170 span.
        /// Longitude 0 falls in the 340-degree gap, and latitude 11 is above North.
        /// </summary>
        [Theory]
        [InlineData(5.0, 179.0, true)]
        [InlineData(5.0, -175.0, true)]
        [InlineData(5.0, 0.0, false)]
        [InlineData(11.0, 179.0, false)]
        [InlineData(10.0, 170.0, true)]   // edges are inside
        public void ContainsAcrossTheDateLine(double lat, double lon, bool inside)
        {
            var bounds = new GeoBounds(10.0, 170.0, 0.0, -170.0);

            Assert.Equal(inside, bounds.Contains(new GeoPoint(lat, lon)));
        }

        [Fact]
        public void UpdateBoundsGrowsToTakeInPoints()
        {
            // A default GeoBounds starts with no points. UpdateBounds returns the bounds, so calls
            // chain, and the null point leaves them unchanged.
            var bounds = new GeoBounds();

            bounds.UpdateBounds(new GeoPoint(50.0, -4.0)).UpdateBounds(new GeoPoint(50.5, -3.5)).UpdateBounds((GeoPoint)null);

            Assert.True(bounds.IsValid());
            Assert.Equal(50.5, bounds.North);
            Assert.Equal(-4.0, bounds.West);
            // The zone comes from the north-west corner (50.5, -4.0), which lies in zone 30.
            Assert.Equal(30, bounds.UtmZone);
        }

        [Fact]
        public void UpdateBoundsMergesAcrossTheDateLine()
        {
            // 175 and -175 are 10 degrees apart across the date line, so the union runs east from
            // 170 to -170 rather than 340 degrees the other way.
            var bounds = new GeoBounds(10.0, 170.0, 0.0, 175.0);

            bounds.UpdateBounds(new GeoBounds(5.0, -175.0, -5.0, -170.0));

            Assert.Equal(170.0, bounds.West);
            Assert.Equal(-170.0, bounds.East);
            Assert.Equal(-5.0, bounds.South);
        }

        [Fact]
        public void AnInvalidBoundsIsIgnoredWhenMerging()
        {
            var bounds = new GeoBounds(10.0, 0.0, 0.0, 5.0);

            bounds.UpdateBounds(new GeoBounds());

            // Equality compares the edges, so this passes only if merging the invalid bounds
            // changed nothing.
            Assert.Equal(new GeoBounds(10.0, 0.0, 0.0, 5.0), bounds);
        }

        [Fact]
        public void IntersectionIsTheSharedAreaOrEmpty()
        {
            var a = new GeoBounds(10.0, 0.0, 0.0, 10.0);

            // The first two squares share 5 to 10 on both axes. The third lies wholly outside, so
            // the result is invalid.
            var shared = a.Intersection(new GeoBounds(15.0, 5.0, 5.0, 15.0));
            var none = a.Intersection(new GeoBounds(30.0, 20.0, 20.0, 30.0));

            Assert.Equal(new GeoBounds(10.0, 5.0, 5.0, 10.0), shared);
            Assert.False(none.IsValid());
        }

        [Fact]
        public void DiagonalSquaredGrowsBothSidesToTheDiagonal()
        {
            var bounds = new GeoBounds(50.01, -3.01, 50.0, -3.0);
            // The sides are read before the call. GetDiagonalSquared is called for its side
            // effect, which sets both sides to this diagonal.
            var diagonal = System.Math.Sqrt(bounds.UtmWidth * bounds.UtmWidth + bounds.UtmHeight * bounds.UtmHeight);

            bounds.GetDiagonalSquared();

            // Precision 0 compares to whole metres.
            Assert.Equal(diagonal, bounds.UtmWidth, 0);
            Assert.Equal(diagonal, bounds.UtmHeight, 0);
        }

        [Fact]
        public void RoundUpSizeRoundsWidthAndHeightUpToTheStep()
        {
            var bounds = new GeoBounds(50.01, -3.01, 50.0, -3.0);

            // A 0.01-degree box at this latitude is roughly 715 m wide and 1112 m high, so the
            // sides round up to 800 and 1200.
            bounds.RoundUpSize(100);

            // Each side is rounded first, so floating error such as 799.9999 does not fail the
            // remainder check.
            Assert.Equal(0, System.Math.Round(bounds.UtmWidth) % 100);
            Assert.Equal(0, System.Math.Round(bounds.UtmHeight) % 100);
        }

        [Fact]
        public void GmtUtmRegionKeepsDecimalPointsUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, and the region string must still come out with
            // points.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.DoesNotContain(",", new GeoBounds(50.01, -3.01, 50.0, -3.0).ToGmtUtmString());
            }
            finally
            {
                // Restored in finally, so a failing assertion does not leave the comma culture on
                // the thread for later tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
