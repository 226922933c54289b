/*
 * SYN 2 time response with the same Time property and SynRO fields as SynTimeRO, but its Time text
 * is read at fixed character positions instead of as a Julian day.
 */
using System;
using ELREVEX.Parsing.Responses.Original;

namespace ELREVEX.Parsing.Responses.Syn;

public class Syn2TimeRO : SynTimeRO, ITimeRO
{
    public Syn2TimeRO()
    {
        ResponseName = GetType().Name;
    }

    /// <summary>
    /// Load must be overridden here because SynTimeRO.Load binds to its own static converter;
    /// without this, the SYN 1 parser would read SYN 2 text.
    /// </summary>
    public override void Load(ResponseField responseField)
    {
        switch (responseField.FieldName)
        {
            case "Time":
                Time = ConvertDateStringToDateTime(responseField.StringValue);
                break;
            default:
                base.Load(responseField);
                break;
        }
    }

    /// <summary>
    /// in the format YYMMDD/hh:mm:ss.t 
    /// </summary>
    public new static DateTime ConvertDateStringToDateTime(string dateString)
    {
        // The offsets skip the separators at positions 6, 9, 12 and 15. For example,
        // "230214/12:34:56.7" gives 2023-02-14 12:34:56.700 UTC, with the tenths digit multiplied
        // by 100.
        var year = Convert.ToInt32(dateString.Substring(0, 2)) + 2000;
        var month = Convert.ToInt32(dateString.Substring(2, 2));
        var day = Convert.ToInt32(dateString.Substring(4, 2));
        var hour = Convert.ToInt32(dateString.Substring(7, 2));
        var minute = Convert.ToInt32(dateString.Substring(10, 2));
        var second = Convert.ToInt32(dateString.Substring(13, 2));
        var millisecond = Convert.ToInt32(dateString.Substring(16, 1)) * 100;

        return new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
    }
}
