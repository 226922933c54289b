/*
 * Formats one simulated single-magnetometer text line from a shared data source. The field, depth
 * and altitude come from source strings, while signal, leak, measurement time and quality are
 * copied verbatim. GetNextReading advances the source and then formats, whereas GetReading formats
 * the current record. Subclasses reuse the protected getters and the time offset.
 */
using System;
using ELREVEX.Infrastructure;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom;

/// <summary>
/// Reads magnetometer data from the data source.
/// </summary>
public class MockMagFilePort : MockMagPort
{
    protected IEventAggregator EventAggregator;
    protected IMockFileSource SurveyFileSource;

    public MockMagFilePort(IUnityContainer container, IEventAggregator eventAggregator)
    {
        SurveyFileSource = container.Resolve<IMockFileSource>();
        EventAggregator = eventAggregator;
        // The offset comes from the "Mag.Simulator.TimeOffset" setting, in seconds, and defaults
        // to zero. A non-numeric setting throws during construction.
        TimeOffset = TimeSpan.FromSeconds(double.Parse(Utils.SafeGetAppSetting("Mag.Simulator.TimeOffset", "0.0"),
            Utils.AppSettingsCulture));
        HasAltitudeSensor = true;
    }

    protected override string GetReading()
    {
        var reading = "";

        // The timestamp is stamped one second behind the offset-adjusted current time.
        reading += "*" + TimeToReadingTimeString(DateTime.UtcNow + TimeOffset - TimeSpan.FromSeconds(1));

        reading += " F:" + GetField().ToString("000000.000", Utils.AppSettingsCulture);

        // The third format section makes a zero depth print as +000.0 rather than unsigned. For
        // example, -7.26 becomes -007.3.
        reading += " S:" + SurveyFileSource.Signal + " D:" + GetDepth().ToString("+000.0;-000.0;+000.0", Utils.AppSettingsCulture) + "m ";
        if (HasAltitudeSensor)
        {
            // The plus sign is literal text, and the value is padded to three integer digits. For
            // example, 4.5 gives A:+004.50m.
            reading += "A:+" + GetAltitude().ToString("000.00", Utils.AppSettingsCulture) + "m ";
        }

        reading += "L" + SurveyFileSource.Leak + " ";
        reading += SurveyFileSource.MeasurementTime + "ms Q:" + SurveyFileSource.Quality + " ";

        reading += GetFlags();

        reading += EOL;

        return reading;
    }

    protected override string GetNextReading()
    {
        SurveyFileSource.GetNext();
        return GetReading();
    }

    /// <summary>
    /// The field getters parse source text with MagCulture, so a malformed or null value throws
    /// instead of defaulting.
    /// </summary>
    protected double GetField()
    {
        return double.Parse(SurveyFileSource.Field, Utils.MagCulture);
    }

    protected double GetAftField()
    {
        return double.Parse(SurveyFileSource.AftField, Utils.MagCulture);
    }

    protected double GetPortField()
    {
        return double.Parse(SurveyFileSource.PortField, Utils.MagCulture);
    }

    protected double GetStarboardField()
    {
        return double.Parse(SurveyFileSource.StarboardField, Utils.MagCulture);
    }

    protected double GetVerticalField()
    {
        return double.Parse(SurveyFileSource.VerticalField, Utils.MagCulture);
    }

    protected double GetDepth()
    {
        return double.Parse(SurveyFileSource.Depth, Utils.MagCulture);
    }

    protected double GetAltitude()
    {
        return double.Parse(SurveyFileSource.Altitude, Utils.MagCulture);
    }

    /// <summary>
    /// Each flag slot is either a letter or a space, so the column positions stay fixed. W and P
    /// each appear with probability 1/30 and G with probability 1/100. The source's Mistuned text
    /// sits between P and G.
    /// </summary>
    protected virtual string GetFlags()
    {
        var r = new Random();
        var flags = "";
        flags += r.Next(0, 30) < 1 ? "W" : " ";
        flags += r.Next(0, 30) < 1 ? "P" : " ";

        flags += SurveyFileSource.Mistuned;
        flags += r.Next(0, 100) < 1 ? "G" : " ";

        return flags;
    }
}
