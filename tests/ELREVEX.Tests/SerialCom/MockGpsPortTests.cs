using System;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Templates;
using ELREVEX.Parsing.Responses.Gps;
using ELREVEX.SerialCom;
using Xunit;

namespace ELREVEX.Tests.SerialCom
{
    /// <summary>
    /// The GPS stand-in SerialComModule registers for SerialPortFactory's MockGPSPort: it
    /// replays the survey file's track as NMEA sentences, moved to start at the configured start
    /// location, read back through the parser with the GPS templates as the GPS proxy reads them.
    /// </summary>
    [Collection("Mock ports")]
    public class MockGpsPortTests
    {
        private readonly MockPortFixture _fixture;

        public MockGpsPortTests(MockPortFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void GpsMockSendsRmcAndGgaSentencesAlongTheFileTrackFromTheStartLocation()
        {
            var parser = new Parser { Templates = GPSTemplateList.GetTemplateList() };
            _fixture.WithOpenPort(SerialPortType.MockGPSPort, (port, received) =>
            {
                var start = AppSettings.GpsStartLocation;
                var first = MockPortFixture.SurveyLines[0].Split(',');
                // The source stands on the first line when the port is made, so the sentences follow
                // the second and third lines; at the file's end the track goes on from where it was.
                foreach (var i in new[] { 1, 2, 2 })
                {
                    var line = MockPortFixture.SurveyLines[i].Split(',');
                    var responses = parser.Parse(DateTime.UtcNow, MockPortFixture.Next(received));

                    var rmc = Assert.IsType<GPSRMCRO>(responses[0]);
                    var gga = Assert.IsType<GPSGGARO>(responses[1]);
                    var latitude = start.Latitude + double.Parse(line[9]) - double.Parse(first[9]);
                    var longitude = start.Longitude + double.Parse(line[10]) - double.Parse(first[10]);
                    foreach (GPSRO sentence in new GPSRO[] { rmc, gga })
                    {
                        Assert.Equal(latitude, sentence.Latitude * sentence.LatitudeSign(sentence.LatitudeDirection), 6);
                        Assert.Equal(longitude, sentence.Longitude * sentence.LongitudeSign(sentence.LongitudeDirection), 6);
                        Assert.InRange(sentence.Time, DateTime.UtcNow.AddSeconds(-3), DateTime.UtcNow.AddSeconds(1));
                    }
                }
            });
        }
    }
}
