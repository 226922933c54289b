using System;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Templates;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.SerialCom;
using Xunit;

namespace ELREVEX.Tests.SerialCom
{
    /// <summary>
    /// The magnetometer stand-in SerialComModule registers for SerialPortFactory's MockMagPort: the
    /// readings it replays from the survey file and its answers to commands, read back
    /// through the parser with the Original templates, as the mag proxy reads them.
    /// </summary>
    [Collection("Mock ports")]
    public class MockMagPortTests
    {
        private readonly MockPortFixture _fixture;

        public MockMagPortTests(MockPortFixture fixture)
        {
            _fixture = fixture;
        }

        private static Parser MagParser() => new Parser { Templates = MagTemplateList.GetTemplates(Protocols.Original) };

        [Fact]
        public void ReplayPortFeedsTheSurveyFileLineByLineAndStartsOverAtItsEnd()
        {
            var parser = MagParser();
            _fixture.WithOpenPort(SerialPortType.MockMagPort, (port, received) =>
            {
                // The file source reads the first line when it is made, so "F" (one reading) gives
                // the second line, then the third, then the first again.
                foreach (var line in new[] { 1, 2, 0 }.Select(i => MockPortFixture.SurveyLines[i].Split(',')))
                {
                    Assert.True(port.Send("F"));
                    var reading = MockPortFixture.ParseUntil<LongReadingRO>(parser, received);

                    Assert.Equal(double.Parse(line[1]), reading.MagneticField, 3);
                    Assert.Equal(int.Parse(line[2]), reading.SignalStrength);
                    Assert.Equal(double.Parse(line[3]), reading.Depth, 1);
                    Assert.Equal(int.Parse(line[5]), reading.LeakSensor);
                    Assert.Equal(int.Parse(line[6]), reading.MeasurementTime);
                    Assert.Equal(int.Parse(line[7]), reading.SignalQuality);
                    Assert.Equal(line[8] == "M", reading.InstrumentMistuned);
                    // Stamped one second before now.
                    Assert.InRange(DateTime.UtcNow - reading.ReadingTime, TimeSpan.Zero, TimeSpan.FromSeconds(3));
                }
            });
        }

        [Theory]
        [InlineData("t", typeof(MagTimeRO))]
        [InlineData(" ", typeof(TransceiverTimeRO))]
        public void TimeCommandsAnswerTheTimeTheParserReads(string command, Type responseType)
        {
            _fixture.WithOpenPort(SerialPortType.MockMagPort, (port, received) =>
            {
                Assert.True(port.Send(command));
                var response = MockPortFixture.ParseUntil<ITimeRO>(MagParser(), received);

                Assert.IsType(responseType, response);
                Assert.InRange(response.Time, DateTime.UtcNow.AddSeconds(-3), DateTime.UtcNow.AddSeconds(1));
            });
        }

        [Fact]
        public void ATwelveDigitTimeAfterTSetsTheClockTheMagReportsFrom()
        {
            var parser = MagParser();
            _fixture.WithOpenPort(SerialPortType.MockMagPort, (port, received) =>
            {
                Assert.True(port.Send("T"));
                MockPortFixture.ParseUntil<TxcvrTimePromptRO>(parser, received);

                // yyMMddHHmmss, a digit at a time; the twelfth answers with the time now set.
                var newTime = new DateTime(2023, 6, 15, 13, 45, 10, DateTimeKind.Utc);
                port.SendParameter(newTime.ToString("yyMMddHHmmss"));

                Assert.InRange(MockPortFixture.ParseUntil<TransceiverTimeRO>(parser, received).Time, newTime, newTime.AddSeconds(3));
                Assert.InRange(MockPortFixture.ParseUntil<MagTimeRO>(parser, received).Time, newTime, newTime.AddSeconds(3));
            });
        }

        [Fact]
        public void APortClosedAndReopenedAtOnceStillSendsWhatItIsGiven()
        {
            _fixture.WithOpenPort(SerialPortType.MockMagPort, (port, received) =>
            {
                port.ClosePort();
                Assert.True(port.OpenPort());

                Assert.True(port.Send("t"));
                Assert.IsType<MagTimeRO>(MockPortFixture.ParseUntil<ITimeRO>(MagParser(), received));
            });
        }
    }
}
