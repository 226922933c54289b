/*
 * Feeds raw magnetometer and NMEA text to the IParser that ParsingModule registers and checks the
 * typed responses that come back. Each test gets its own parser and one template list, either the
 * Original magnetometer list or the GPS list. Parse takes a receive time and a chunk of text and
 * answers for the complete lines in it.
 */
using System;
using System.Globalization;
using System.Linq;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Gps;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Templates;
using Prism.Modularity;
using Prism.Unity;
using Xunit;

namespace ELREVEX.Tests.Parsing
{
    /// <summary>
    /// Device input (magnetometer, GPS) through the parser the program resolves from
    /// ParsingModule, with the template lists the device proxies give it.
    /// </summary>
    public class DeviceLineParsingTests
    {
        /// <summary>
        /// Runs only ParsingModule through a Prism ModuleManager, so the parser comes from the
        /// program's own registration. Templates is set after the resolve and before any Parse,
        /// because it is the list that lines are matched against.
        /// </summary>
        private static IParser ResolveParser(List<Template> templates)
        {
            var container = new UnityContainerExtension();
            var catalog = new ModuleCatalog().AddModule(typeof(ParsingModule));
            new ModuleManager(catalog, container).Run();
            var parser = (IParser)container.Resolve(typeof(IParser));
            parser.Templates = templates;
            return parser;
        }

        [Fact]
        public void LiveMagLine_SplitOverTwoReads_BecomesLongReading()
        {
            var parser = ResolveParser(MagTemplateList.GetTemplates(Protocols.Original));
            var received = new DateTime(2024, 2, 1, 12, 34, 57, DateTimeKind.Utc);

            // The first chunk has no line end, so the parser returns nothing for it. The second
            // chunk finishes the line, and since the split falls inside the depth field, "D:0"
            // plus "12.3m" reads back as a depth of 12.3.
            Assert.Empty(parser.Parse(received, "*24.032/12:34:56.7 F:048123.456 S:123 D:0"));
            var responses = parser.Parse(received, "12.3m A:023.4m L0 0987ms Q:99 G\r\n");

            var reading = Assert.IsType<LongReadingRO>(Assert.Single(responses));
            // ReadingTime comes from the line's own clock, 12:34:56.7, not from the 12:34:57
            // passed to Parse; that value comes back as TimeReceived.
            Assert.Equal(new DateTime(2024, 2, 1, 12, 34, 56, 700, DateTimeKind.Utc), reading.ReadingTime);
            Assert.Equal(48123.456, reading.MagneticField, 3);
            Assert.Equal(123, reading.SignalStrength);
            Assert.Equal(12.3, reading.Depth, 3);
            Assert.Equal(23.4, reading.Altitude, 3);
            Assert.Equal(987, reading.MeasurementTime);
            Assert.Equal(99, reading.SignalQuality);
            Assert.True(reading.GradientCondition);
            Assert.False(reading.WeakSignal);
            Assert.Equal(received, reading.TimeReceived);
        }

        [Fact]
        public void NmeaGgaRmcZda_BecomeGpsResponses()
        {
            var parser = ResolveParser(GPSTemplateList.GetTemplateList());

            // Three sentences in one chunk give three responses, in the order they appear in the
            // text.
            var responses = parser.Parse(DateTime.UtcNow,
                "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
                "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n" +
                "$GPZDA,201530.00,04,07,2024,00,00*64\r\n");

            Assert.Equal(3, responses.Count);
            var gga = Assert.IsType<GPSGGARO>(responses[0]);
            // The value is in ddmm.mmm form: 4807.038 is 48 degrees and 7.038 minutes, stored here
            // as decimal degrees.
            Assert.Equal(48 + 7.038 / 60, gga.Latitude, 6);
            Assert.Equal(11 + 31.0 / 60, gga.Longitude, 6);
            Assert.Equal(1, gga.FixQuality);
            Assert.Equal(8, gga.SatelliteCount);
            Assert.Equal(545.4, gga.Altitude, 3);
            Assert.Equal(new TimeSpan(12, 35, 19), gga.Time.TimeOfDay);

            var rmc = Assert.IsType<GPSRMCRO>(responses[1]);
            Assert.Equal("A", rmc.Status);
            Assert.Equal(22.4, rmc.Speed, 3);
            Assert.Equal(84.4, rmc.Track, 3);
            Assert.Equal(new DateTime(2094, 3, 23), rmc.Date);

            var zda = Assert.IsType<GPSZdaRO>(responses[2]);
            Assert.Equal(new TimeSpan(20, 15, 30), zda.Time);
            Assert.Equal((4, 7, 2024), (zda.Day, zda.Month, zda.Year));
        }

        [Fact]
        public void SeaSpyGradiometerLine_GivesWholeGradient()
        {
            var parser = ResolveParser(MagTemplateList.GetTemplates(Protocols.Original));

            var responses = parser.Parse(DateTime.UtcNow,
                "*24.075/12:34:56.7 F[048123.456 123 0987 +0012.3 004.50 ___] R[048123.453 120 0990 +0017.5 002.10 _W_] +00000.003\r\n");

            // The trailing +00000.003 is the gradient, and it equals the forward 48123.456 minus
            // the R group's 48123.453, which is where AftField comes from.
            var reading = Assert.IsType<SeaSpyGradReadingRO>(Assert.Single(responses));
            Assert.Equal(48123.453, reading.AftField, 3);
            Assert.Equal(0.003, reading.Gradient, 3);
        }

        [Fact]
        public void NmeaRmc_UnderCommaDecimalCulture_KeepsDecimalPoint()
        {
            var parser = ResolveParser(GPSTemplateList.GetTemplateList());
            var culture = CultureInfo.CurrentCulture;
            // In de-DE the decimal separator is a comma, so this checks that speed and track still
            // parse with a point. The finally block puts the culture back so later tests on the
            // thread are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var rmc = Assert.IsType<GPSRMCRO>(Assert.Single(parser.Parse(DateTime.UtcNow,
                    "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n")));

                Assert.Equal(22.4, rmc.Speed, 3);
                Assert.Equal(84.4, rmc.Track, 3);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The second row is the valid GGA sentence used elsewhere with only its checksum changed,
        /// so it fails the check rather than the template match.
        /// </summary>
        [Theory]
        [InlineData("$GPXYZ,1,2,3*50", typeof(UnrecognizedResponseRO), "No matching template")]
        [InlineData("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48", typeof(ResponseChecksumErrorVO), "Checksum error")]
        public void BadSentence_BecomesErrorResponse(string line, Type expected, string message)
        {
            var parser = ResolveParser(GPSTemplateList.GetTemplateList());

            // Line holds the sentence without the appended "\r\n".
            var error = Assert.IsAssignableFrom<UnrecognizedResponseRO>(Assert.Single(parser.Parse(DateTime.UtcNow, line + "\r\n")));

            Assert.IsType(expected, error);
            Assert.Equal(message, error.ErrorMessage);
            Assert.Equal(line, error.Line);
        }

        [Fact]
        public void TruncatedSentence_IsDroppedWithoutResponse()
        {
            var parser = ResolveParser(GPSTemplateList.GetTemplateList());

            // A GGA sentence cut short after its latitude gives no response. The full sentence
            // that follows still parses on its own, so the cut line leaves nothing behind.
            Assert.Empty(parser.Parse(DateTime.UtcNow, "$GPGGA,123519,4807.038,N*27\r\n"));
            Assert.IsType<GPSGGARO>(Assert.Single(parser.Parse(DateTime.UtcNow,
                "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n")));
        }
    }
}
