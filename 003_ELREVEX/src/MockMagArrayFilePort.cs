/*
 * Simulates a magnetometer array by turning each data-source reading into one text line with four
 * sensor blocks, then altitude, depth, pitch, roll and heading fields. Only sensor 1 comes
 * straight from the source. Sensors 2 and 3 add small random jitter to the sensor before them.
 * Sensor 4 smooths sensor 3 against its value from the previous call, so this instance keeps state
 * between readings.
 */
using System;
using ELREVEX.Infrastructure;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom;

/// <summary>
/// Generates simulated magnetometer array readings from the data source.
/// </summary>
public class MockMagArrayFilePort : MockSeaQuestFilePort
{
    public MockMagArrayFilePort(IUnityContainer container, IEventAggregator eventAggregator)
        : base(container, eventAggregator)
    {
        // Because lastMagField starts at zero, the first reading's sensor 4 is half of sensor 3.
        // For example, a field of 50000.0 gives about 25000.0.
        lastMagField = 0.0;
    }

    protected override string GetReading()
    {
        var r = "";

        var timeToReadingTimeString = TimeToReadingTimeString(DateTime.UtcNow + TimeOffset);
        var magField1 = GetField();
        double signalStrength = GetSignalStrength();
        // The source's text is parsed as an integer, and a bad value throws. The jitter
        // Random.Next(10) - 5 ranges from -5 to 4, and Abs keeps the result non-negative. For
        // example, "3" with an offset of -5 gives |-2| = 2.
        var measurementTime = Math.Abs(int.Parse(SurveyFileSource.MeasurementTime) + Random.Next(10) - 5);
        var gradientCondition1 = GetGradientCondition();

        r += timeToReadingTimeString;
        r += string.Create(Utils.AppSettingsCulture, $" 1[{magField1:000000.000} {signalStrength:000} {measurementTime:0000} {gradientCondition1}]");

        // NextDouble() - 0.5 lies in [-0.5, 0.5), so each sensor drifts by at most half a unit
        // from the one before it.
        var magField2 = magField1 + Random.NextDouble() - 0.5;
        // Abs makes this offset 0..5, so signal strength and measurement time only ever grow across
        // sensors 2 to 4.
        signalStrength += Math.Abs(Random.Next(10) - 5);
        measurementTime += Math.Abs(Random.Next(10) - 5);
        var gradientCondition2 = GetGradientCondition();

        r += string.Create(Utils.AppSettingsCulture, $" 2[{magField2:000000.000} {signalStrength:000} {measurementTime:0000} {gradientCondition2}]");

        var magField3 = magField2 + Random.NextDouble() - 0.5;
        signalStrength += Math.Abs(Random.Next(10) - 5);
        measurementTime += Math.Abs(Random.Next(10) - 5);
        var gradientCondition3 = GetGradientCondition();

        r += string.Create(Utils.AppSettingsCulture, $" 3[{magField3:000000.000} {signalStrength:000} {measurementTime:0000} {gradientCondition3}]");

        // The average uses the previous call's sensor 3. It must be read before the next line
        // overwrites lastMagField.
        var magField4 = (lastMagField + magField3) / 2;
        lastMagField = magField3;
        signalStrength += Math.Abs(Random.Next(10) - 5);
        measurementTime += Math.Abs(Random.Next(10) - 5);
        var gradientCondition4 = GetGradientCondition();

        r += string.Create(Utils.AppSettingsCulture, $" 4[{magField4:000000.000} {signalStrength:000} {measurementTime:0000} {gradientCondition4}]");

        var gradientQuality = GetSignalStrength();

        // The '.', '0' and 'm' characters in the format give a fixed-width altitude with a literal
        // m, such as 0012.5m.
        r += string.Create(Utils.AppSettingsCulture, $" A[{createRandomAltitude():0000.0m} {gradientQuality:000}]");
        // The explicit sign sections make depth always carry a sign. For example, -3.25 becomes
        // -0003.2 or -0003.3 depending on rounding.
        r += string.Create(Utils.AppSettingsCulture, $" D{GetDepth():+0000.0;-0000.0}");
        // Pitch, and roll on the next line, are uniform in [-2.5, 2.5). Heading, after that, lies
        // in [0, 2).
        r += string.Create(Utils.AppSettingsCulture, $" p{(Random.NextDouble() - 0.5) * 5:+00.0;-00.0}");
        r += string.Create(Utils.AppSettingsCulture, $" r{(Random.NextDouble() - 0.5) * 5:+00.0;-00.0}");
        r += string.Create(Utils.AppSettingsCulture, $" h{(Random.NextDouble() * 2):000.0}");

        r += EOL;
        
        return r;
    }
}
