/*
 * Checks UTM conversion in both directions, and the geodetic calculator that positions are built
 * on, against worked values and against each other. UtmConvert keeps its converter in a static
 * field, so the static constructor installs the Karney converter before any test here runs, and
 * every UtmConvert call below goes through it. Zones come back signed: positive in the north and
 * negative in the south. Reverse takes the zone's magnitude plus a separate northern flag.
 * Floating-point checks use xUnit's precision argument, which rounds both values to that many
 * decimal places before comparing them.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// UTM both ways (geo plot, positions) through the converter InfrastructureModule registers,
    /// and the geo maths layback rests on.
    /// </summary>
    public class GeodesyTests
    {
        /// <summary>
        /// This runs once, before the first test of this class. The converter it sets is
        /// process-wide static state, so any other test class that calls UtmConvert sees it too.
        /// </summary>
        static GeodesyTests()
        {
            // As InfrastructureModule.RegisterTypes does.
            UtmConvert.UtmConverter = new UtmConverterKarney();
        }

        /// <summary>
        /// Zone 31 spans 0° to 6° east, so 3° is its central meridian, where the easting is the
        /// 500,000 m false easting. At 45° south the northing is 10,000,000 minus the northern
        /// 4,982,950.4, which gives 5,017,049.6 in zone -19, whose central meridian is -69°.
        /// </summary>
        [Theory]
        [InlineData(0.0, 3.0, 31, 500000.0, 0.0)]
        // On a central meridian the northing is 0.9996 times the meridian arc (4,984,944.4 m to 45°).
        [InlineData(45.0, 3.0, 31, 500000.0, 4982950.4)]
        [InlineData(-45.0, -69.0, -19, 500000.0, 5017049.6)]
        public void UtmForwardGivesZoneEastingNorthing(double lat, double lon, int zone, double easting, double northing)
        {
            int z = 0;
            double e = 0, n = 0;

            // Forward reports success by its return value; the zone, easting and northing come
            // back through the ref arguments.
            Assert.True(UtmConvert.Forward(lat, lon, ref z, ref e, ref n));

            Assert.Equal(zone, z);
            // Precision 0 compares to the whole metre.
            Assert.Equal(easting, e, 0);
            Assert.Equal(northing, n, 0);
        }

        /// <summary>
        /// The last case lies in the Svalbard band at 78.2° N; whichever zone Forward picks,
        /// Reverse must bring the point back to within 1e-8 degrees.
        /// </summary>
        [Theory]
        [InlineData(47.3, -122.4)]
        [InlineData(-45.87, 170.5)]
        [InlineData(78.2, 15.6)]
        public void UtmReverseUndoesForward(double lat, double lon)
        {
            int zone = 0;
            double e = 0, n = 0, lat2 = 0, lon2 = 0;
            UtmConvert.Forward(lat, lon, ref zone, ref e, ref n);

            // Reverse wants the unsigned zone plus a northern-hemisphere flag, so the signed zone
            // from Forward is split here.
            UtmConvert.Reverse(Math.Abs(zone), zone > 0, e, n, ref lat2, ref lon2);

            Assert.Equal(lat, lat2, 8);
            Assert.Equal(lon, lon2, 8);
        }

        [Fact]
        public void ForwardIntoAFarZoneFails()
        {
            int zone = 0;
            double e = 0, n = 0;

            // The extra argument asks for zone 20, while -122.4° lies in zone 10, sixty degrees of
            // longitude away, and Forward must return false.
            Assert.False(UtmConvert.Forward(47.3, -122.4, ref zone, ref e, ref n, 20));
        }

        /// <summary>
        /// Plain six-degree zones would give 31, 32, 32 and 32. The Norway rule moves 60° N 5° E
        /// into 32, and the Svalbard rule splits 78° N into 31 and 33. The last case shows a
        /// southern zone coming back negative.
        /// </summary>
        [Theory]
        [InlineData(60.0, 5.0, 32)]   // south-west Norway
        [InlineData(78.0, 8.0, 31)]   // Svalbard
        [InlineData(78.0, 10.0, 33)]
        [InlineData(-10.0, 10.5, -32)]
        public void StandardZoneKeepsTheNorwayAndSvalbardExceptions(double lat, double lon, int zone)
        {
            Assert.Equal(zone, UtmConvert.StandardZone(lat, lon));
        }

        /// <summary>
        /// Two independent converters must agree: the default converter's eastings and northings to
        /// the centimetre, and its own round trip to 1e-7 degrees.
        /// </summary>
        [Theory]
        [InlineData(47.3, -122.4)]
        [InlineData(-45.87, 170.5)]
        public void DefaultConverterAgreesWithKarney(double lat, double lon)
        {
            var karney = new UtmConverterKarney();
            var snyder = new UtmConvertDefault();
            int z1 = 0, z2 = 0;
            double e1 = 0, n1 = 0, e2 = 0, n2 = 0, lat2 = 0, lon2 = 0;

            karney.Forward(lat, lon, ref z1, ref e1, ref n1, null);
            snyder.Forward(lat, lon, ref z2, ref e2, ref n2, null);
            snyder.Reverse(Math.Abs(z2), z2 > 0, e2, n2, ref lat2, ref lon2);

            Assert.Equal(z1, z2);
            Assert.Equal(e1, e2, 2);
            Assert.Equal(n1, n2, 2);
            Assert.Equal(lat, lat2, 7);
            Assert.Equal(lon, lon2, 7);
        }

        [Fact]
        public void GeoPointFromUtmGivesItsLatitudeAndLongitude()
        {
            // Zone 31 at easting 500,000 on the equator is its central meridian at 3° E.
            var point = new GeoPoint(31, 500000, 0);

            Assert.Equal(0, point.Latitude, 9);
            Assert.Equal(3, point.Longitude, 9);
        }

        [Fact]
        public void OffsetPastTheWestEdgeOfASouthernZoneLandsInTheZoneToTheWest()
        {
            // Easting 1000 minus 2000 gives -1000 in zone -33. The expected point is written in
            // zone -32 as 499,000, which is that negative easting plus 500,000, and both must have
            // the same latitude and longitude.
            var moved = new GeoPoint(-33, 1000.0, 6000000.0).OffsetUtm(-2000, 0);
            var expected = new GeoPoint(-32, 499000.0, 6000000.0);

            Assert.Equal(expected.Latitude, moved.Latitude, 9);
            Assert.Equal(expected.Longitude, moved.Longitude, 9);
        }

        [Fact]
        public void DmsWithZeroDegreesKeepsItsMinutes()
        {
            // As the location editor's degree, minute and second fields are read.
            double value = 0;
            // Thirty minutes is half a degree, so zero degrees must still yield 0.5.
            Assert.Equal(0.5, value.DegreesFromDms(0, 30, 0), 12);
        }

        /// <summary>
        /// The window runs from 370 down to 350 and wraps through 360, so 0° lies 10° inside it.
        /// </summary>
        [Fact]
        public void TieWindowAroundNorthHoldsNorth()
        {
            // As DatabaseUpgrader.IsTie passes it for a grid bearing of 270: high bound first.
            Assert.True(0.0.AngleIsBetween(270 + 100, 270 + 80));
        }

        [Fact]
        public void VincentyMatchesTheFlindersPeakToBuninyongReference()
        {
            var calc = new GeoCalculatorVincenty();
            // Each southern latitude is negated after its degrees, minutes and seconds are summed,
            // so the minutes take the degrees' sign.
            var flindersPeak = new GeoPoint(-(37 + 57 / 60.0 + 3.72030 / 3600), 144 + 25 / 60.0 + 29.52440 / 3600);
            var buninyong = new GeoPoint(-(37 + 39 / 60.0 + 10.15610 / 3600), 143 + 55 / 60.0 + 35.38390 / 3600);

            // Distance to 3 decimals is millimetres; the bearing 306° 52′ 5.37″ is compared as
            // decimal degrees to 5 places.
            Assert.Equal(54972.271, calc.Distance(flindersPeak, buninyong), 3);
            Assert.Equal(306 + 52 / 60.0 + 5.37 / 3600, calc.Bearing(flindersPeak, buninyong), 5);
        }

        [Fact]
        public void BearingBetweenCoincidentPointsIsNaN()
        {
            // Layback and track keep their last bearing on NaN.
            var p = new GeoPoint(50.0, -4.0);

            Assert.True(double.IsNaN(new GeoCalculatorVincenty().Bearing(p, new GeoPoint(50.0, -4.0))));
        }

        [Theory]
        [InlineData(0.0)]
        [InlineData(135.0)]
        [InlineData(270.0)]
        public void PointAlongABearingLiesAtThatDistanceAndBearing(double bearing)
        {
            var calc = new GeoCalculatorVincenty();
            var start = new GeoPoint(50.0, -4.0);

            var end = calc.PointAtADistanceAlongABearing(start, bearing, 1500);

            Assert.Equal(1500, calc.Distance(start, end), 4);
            // A bearing of due north may come back as 360, and % 360 maps it onto 0 so the 0° case
            // can match.
            Assert.Equal(bearing, calc.Bearing(start, end) % 360, 6);
        }

        /// <summary>
        /// The line runs east along the equator, and the point sits 0.001° north of its middle.
        /// Heading east, north is to port and the sign is negative; heading west, the same point is
        /// to starboard and positive. The sign therefore follows the heading, not the order of a
        /// and b.
        /// </summary>
        [Theory]
        [InlineData(90.0, -1)]   // heading along the line: the point to the north lies to port
        [InlineData(270.0, 1)]   // heading back along it: the same point lies to starboard
        public void CrossTrackErrorIsSignedByTheSideOfTheHeading(double heading, int sign)
        {
            var calc = new GeoCalculatorVincenty();
            var a = new GeoPoint(0.0, 0.0);
            var b = new GeoPoint(0.0, 1.0);
            var d = new GeoPoint(0.001, 0.5);

            var xte = calc.XTE(a, b, d, heading);

            Assert.Equal(sign, Math.Sign(xte));
            // 0.001° of latitude is about 111 m, and with precision 0 both sides are rounded to
            // whole metres.
            Assert.Equal(111.2, Math.Abs(xte), 0);
        }

        [Fact]
        public void IntermediatePointHalfwayIsTheMidpoint()
        {
            var calc = new GeoCalculator();

            // Half the way along the equator from 0° to 2° of longitude lands on 1°.
            var mid = calc.IntermediatePoint(0.5, new GeoPoint(0.0, 0.0), new GeoPoint(0.0, 2.0));

            Assert.Equal(0, mid.Latitude, 9);
            Assert.Equal(1, mid.Longitude, 9);
        }

        [Fact]
        public void KnotsFromMetersPerSecond()
        {
            // A knot is 1852 m per hour, so 1852/3600 m/s is exactly one knot.
            Assert.Equal(1.0, new GeoCalculator().MetersPerSecondToKnots(1852.0 / 3600.0), 12);
        }

        [Fact]
        public void LoadXyzReadsDecimalPointsUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var path = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(path, "0.25\t0.25\t3.25\n");
                // Under de-DE the decimal separator is a comma, yet the file uses points, so a
                // culture-sensitive parse would misread 3.25.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

                // The single row's value must come back in cell [0, 0] of what LoadXyz returns.
                Assert.Equal(3.25, new GeoMatrix().LoadXyz(path, 1, 1, 0, 0, 1, 1, out _, out _)[0, 0]);
            }
            finally
            {
                // CurrentCulture belongs to the running thread, so it is restored in finally;
                // otherwise later tests on this thread would run under de-DE.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                System.IO.File.Delete(path);
            }
        }
    }
}
