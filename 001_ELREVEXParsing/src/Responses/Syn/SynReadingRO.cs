/*
 * SYN reading line. The constructor sets MagType and MagName, and Load maps Time, Line and
 * Checksum, leaving other fields to MagReadingRO.
 */
using System;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynReadingRO : MagReadingRO, IDeviceRO
{
    public SynReadingRO() : base()
    {
        ResponseName = GetType().Name;
        MagType = Infrastructure.MagType.PodArray;
        MagName = "MagArray";
    }

    public string Line { get; set; }

    public string Checksum { get; set; }

    public override void Load(ResponseField r)
    {
        switch (r.FieldName)
        {
            case "Time":
                // Time is in hhmmss.fff form with position 6 skipped. For example, "123456.789"
                // becomes 12:34:56.789 on today's UTC date, so the date comes from the clock at
                // load time, not from the device.
                var hour = int.Parse(r.StringValue.Substring(0, 2));
                var minute= int.Parse(r.StringValue.Substring(2, 2));
                var second = int.Parse(r.StringValue.Substring(4, 2));
                var milliSecond = int.Parse(r.StringValue.Substring(7, 3));
                var timestampTimeSpan = new TimeSpan(0, hour, minute, second, milliSecond);
                ReadingTime = DateTime.UtcNow.Date + timestampTimeSpan;
                break;
            case "Line":
                // Line and Checksum are stored as raw text, and nothing here verifies the
                // checksum.
                Line = r.StringValue;
                break;
            case "Checksum":
                Checksum = r.StringValue;
                break;
            default:
                base.Load(r);
                break;
        }
    }
}
