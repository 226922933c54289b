/*
 * Simulates a gradiometer by producing paired text readings, each with an F block, an R block and
 * the field difference between them. GetReading asks GetDoubleReading for two readings half a
 * sample period apart, and calls SurveyFileSource.GetNext between them. RespondToCommand takes the
 * base port's reply and either keeps it, replaces it with time lines, or wraps it twice with
 * command tags.
 */
using Prism.Events;
using System;
using Unity;

namespace ELREVEX.SerialCom
{
    public class MockSeaSPYGradiometerFilePort : MockSeaQuestFilePort
    {
        public MockSeaSPYGradiometerFilePort(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            ZeroPressureResponse = "Zero pressure set: 233mV";
        }

        protected override string RespondToCommand(string command)
        {
            var result = base.RespondToCommand(command);
            switch (command)
            {
                // For a space, the base reply is replaced by one transceiver-format time line and
                // two mag-format time lines, and that text is returned through case T.
                case " ":
                    result = GetCurrentMagTime(TimeFormat.Transceiver) + EOL;
                    result += GetCurrentMagTime(TimeFormat.Mag) + " s-29ms\r\n";
                    result += GetCurrentMagTime(TimeFormat.Mag) + " s-22ms\r\n";
                    goto case "T";
                case "T":
                case "p":
                case "0":
                    return result;
                default:
                    // Any other command gets the base reply twice, each copy tagged with FT or RT
                    // and the command. For example, command "x" with base reply "ok" gives
                    // "FT:x:okRT:x:ok".
                    return "FT:" + command + ":" + result + "RT:" + command + ":" + result;
            }
        }

        protected string GetDoubleReading(DateTime time)
        {
            // The first reading is stamped half a sample period earlier: with SamplePeriod 250
            // that is 125 ms before time. Dividing by 2.0 keeps odd periods from being truncated.
            string readingA = CreateReading(time - TimeSpan.FromMilliseconds(SamplePeriod / 2.0));
            SurveyFileSource.GetNext();
            string readingB = CreateReading(time);

            return readingA + readingB;
        }

        protected override string GetReading()
        {
            // Readings are stamped one second behind the current UTC time shifted by TimeOffset.
            return GetDoubleReading(DateTime.UtcNow + TimeOffset - TimeSpan.FromSeconds(1));
        }

        protected string CreateReading(DateTime time)
        {
            string reading = "*" + TimeToReadingTimeString(time);

            double fieldA = GetField();
            double signalStrengthA = GetSignalStrength();
            // int.Parse throws if MeasurementTime is not an integer string.
            int? measurementTimeA = int.Parse(SurveyFileSource.MeasurementTime);
            double depthA = GetDepth();
            // The R values are derived from the F values. Depth is 5 to 5.5 deeper, altitude is
            // 4.5 to 5 lower but clamped at 0, signal differs by -5 to +4, and measurement time is
            // 0 to 9 higher.
            double depthR = depthA + (Random.NextDouble() * .5) + 5.0;

            double altitudeA = createRandomAltitude();
            double altitudeR = Math.Max(0.0, altitudeA + (Random.NextDouble() * .5) - 5.0);

            double fieldR = fieldA + 10.0;
            double signalStrengthR = signalStrengthA + Random.Next(10) - 5;
            int? measurementTimeR = measurementTimeA + Random.Next(10);

            reading += " " + string.Format(
                Infrastructure.Utils.AppSettingsCulture,
                "F[{0:000000.000} {1:000} {2:0000} {3:+0000.0;-0000.0} {4:000.00} {5}]",
                fieldA, signalStrengthA, measurementTimeA, depthA, altitudeA, GetFlags());

            reading += " " + string.Format(
                Infrastructure.Utils.AppSettingsCulture,
                "R[{0:000000.000} {1:000} {2:0000} {3:+0000.0;-0000.0} {4:000.00} {5}]",
                fieldR, signalStrengthR, measurementTimeR, depthR, altitudeR, GetFlags());

            // fieldR is always fieldA + 10, so this difference is always -10 and is written as
            // -00010.000.
            double difference = fieldA - fieldR;

            reading += " " + string.Format(
                Infrastructure.Utils.AppSettingsCulture,
                "{0:+00000.000;-00000.000}", difference);

            reading += EOL;

            return reading;
        }

        protected override string GetFlags()
        {
            Random rand = new Random();
            string flags = "";
            // A new Random is created on each call. G appears with about a 1 in 100 chance, and W
            // and P each with about a 1 in 3 chance.
            flags += ((rand.Next(0, 100) < 1) ? "G" : "_");
            flags += ((rand.Next(0, 3) < 1) ? "W" : "_");
            flags += ((rand.Next(0, 3) < 1) ? "P" : "_");
            return flags;
        }
    }
}
