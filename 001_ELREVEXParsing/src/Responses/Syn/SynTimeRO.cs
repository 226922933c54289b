/*
 * SYN 1 time reply in which Time is built from a year, a day-of-year and a clock time. Syn2TimeRO
 * hides the static converter with its own format.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses.Original;

namespace ELREVEX.Parsing.Responses.Syn;

public class SynTimeRO : SynRO, ITimeRO
{
    public SynTimeRO()
    {
        ResponseName = GetType().Name;
    }

    public DateTime Time { get; set; }

    public int SyncStatus { get; set; }

    public override void Load(ResponseField r)
    {
        switch (r.FieldName)
        {
            case "Time":
                Time = ConvertDateStringToDateTime(r.StringValue);
                break;
            // SyncStatus is accepted but not stored, so the SYN 1 template's SyncStatus field
            // doesn't reach DeviceRO.Load and throw; the SyncStatus property stays 0.
            case "SyncStatus":
                break;
            default:
                base.Load(r);
                break;
        }
    }

    /// <summary>
    /// in the format YY/JJJ/hh:mm:ss.0 
    /// </summary>
    public static DateTime ConvertDateStringToDateTime(string dateString)
    {
        // Splitting on '.', '/' and ':' gives six parts, so "23/045/12:34:56.7" becomes year 2023,
        // day 45, 12:34:56 and 700 ms.
        var sections = dateString.Split('.', '/', ':');
        var year = Convert.ToInt32(sections[0]) + 2000;

        var dt = MagJulianDateConverter.ConvertToDate(Convert.ToInt32(sections[1]), year);

        var hour = Convert.ToInt32(sections[2]);
        var minute = Convert.ToInt32(sections[3]);
        var second = Convert.ToInt32(sections[4]);
        var millisecond = Convert.ToInt32(sections[5]) * 100;

        return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond, DateTimeKind.Utc);
    }
}
