/*
 * Checks the device text lines that the formatting extensions build from one MagReadingVO, whose
 * sensors sit in slots 0 upwards. xUnit creates a new instance for each test. The constructor
 * switches the thread to the invariant culture and Dispose restores it, so decimal points match
 * the expected patterns. The checksum test calls CalcChecksum directly on a sentence.
 */
using System;
using System.Globalization;
using System.Threading;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// The device lines the simulators and repeater write from a reading.
    /// </summary>
    public class MagReadingExtensionsTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 11, 12, 340, DateTimeKind.Utc);

        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the thread's
        /// culture before the switch, and Dispose can put it back.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public MagReadingExtensionsTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() => Thread.CurrentThread.CurrentCulture = _culture;

        private static MagReadingVO Reading(int sensors)
        {
            var reading = new MagReadingVO(false) { ReadingTime = T0 };
            for (var i = 0; i < sensors; i++)
            {
                // Sensor i has field 50000 + i, so the first reads 50000 and the second 50001.
                // Each slot also gets a depth and an altitude.
                reading.Mags.Add(new MagSensorReadingVO { SlotId = i, Field = 50000 + i, SignalStrength = 200, MeasurementTimeSpan = 1800 });
                reading.DepthSensors.Add(new DepthSensorReadingVO { SlotId = i, Depth = 12.3 });
                reading.Altimeters.Add(new AltimeterReadingVO { SlotId = i, Altitude = 4.5 });
            }
            return reading;
        }

        [Fact]
        public void SeaSpyLineCarriesTimeFieldDepthAndAltitude()
        {
            var line = Reading(1).FormatAsSeaSpyReading();

            // Each bracketed group matches either one flag letter or a space.
            Assert.Matches(@"^\*24\.065/10:11:12\.3 F:050000\.000 S:059 D:\+012\.3m A:\+004\.5m L0 0212ms Q:39  [G ][W ][P ]\r?\n$", line);
        }

        [Fact]
        public void SeaSpyLineSkipsANaNFirstSensor()
        {
            var reading = Reading(2);
            // With the first mag NaN, the line takes the second sensor's 50001 instead.
            reading.Mags[0].Field = double.NaN;

            Assert.Contains("F:050001.000", reading.FormatAsSeaSpyReading());
        }

        [Fact]
        public void GradiometerLineEndsWithPrimaryMinusReference()
        {
            var line = Reading(2).FormatAsGradReading();

            Assert.Matches(@"^\*24\.065/10:11:12\.3 F\[050000\.000 200 1800 \+0012\.3 004\.50 [G ][W ][P ]\]"
                + @" R\[050001\.000 200 1800 \+0012\.3 004\.50 [G ][W ][P ]\] ", line);
            // Primary 50000 minus reference 50001 gives -1, written signed and zero-padded.
            Assert.EndsWith(" -00001.000", line);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void SeaQuestLinesNeedFourMags(int sensors)
        {
            // Both SeaQuest formats return an empty string for one mag and for three.
            Assert.Equal(string.Empty, Reading(sensors).FormatAsSeaQuestReading());
            Assert.Equal(string.Empty, Reading(sensors).FormatAsSeaQuest2Reading());
        }

        [Fact]
        public void SeaQuestLineHasABlockPerMag()
        {
            var line = Reading(4).FormatAsSeaQuestReading();

            Assert.Contains(" V[", line);
            Assert.Contains(" P[", line);
            Assert.Contains(" S[", line);
            Assert.Contains(" R[", line);
            Assert.Contains(" D+0012.3", line);
        }

        [Theory]
        [InlineData("~AB*", "03")]
        [InlineData("~101112.340,50000.000*", "1C")]
        public void ChecksumXorsTheCharactersBetweenTildeAndStar(string sentence, string checksum)
        {
            // For "~AB*" only A and B are XORed: 0x41 ^ 0x42 = 0x03, written as two uppercase hex
            // digits.
            Assert.Equal(checksum, MagReadingExtensions.CalcChecksum(sentence));
        }
    }
}
