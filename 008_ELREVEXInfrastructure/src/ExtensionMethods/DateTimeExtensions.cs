using System;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class DateTimeExtensions
{
    /// <summary>
    /// Replaces the year of a given DateTime with the year of another one.
    /// </summary>
    public static DateTime ReplaceYearFrom(this DateTime r, DateTime m)
    {
        // Throws for 29 February when the target year is not a leap year.
        return new DateTime(m.Year, r.Month, r.Day, r.Hour, r.Minute, r.Second, r.Millisecond);
    }
    // Safely adds a TimeSpan to a DateTime, clamping to the min/max values.
    public static DateTime SafeAdd(this DateTime t, TimeSpan span)
    {
        // These limits guard the clamp subtractions below against overflow.
        if (span < MinSpanAllowed)
            return DateTime.MinValue;

        if (span > MaxSpanAllowed)
            return DateTime.MaxValue;

        if (span < TimeSpan.Zero)
        {
            // Equality clamps here, whereas CanAdd still allows it.
            if (t <= DateTime.MinValue + span.Duration())
                return DateTime.MinValue;
        }
        else if (t >= DateTime.MaxValue - span.Duration())
            return DateTime.MaxValue;

        return t.Add(span);
    }

    // Safely tests if a DateTime can be added to a TimeSpan and not exceed min/max values.
    public static bool CanAdd(this DateTime t, TimeSpan span)
    {
        if (span < MinSpanAllowed)
            return false;

        if (span > MaxSpanAllowed)
            return false;

        if (span < TimeSpan.Zero)
        {
            if (t < DateTime.MinValue + span.Duration())
                return false;
        }
        else if (t > DateTime.MaxValue - span.Duration())
            return false;

        return true;
    }

    public static DateTime FromUnixTime(
        this DateTime theDate,
        double seconds)
    {
        // The receiver is ignored; the result is a UTC time at the Unix epoch plus the given
        // seconds.
        theDate = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
        return theDate.AddSeconds(seconds);
    }

    public static double AgeInSeconds(
        this DateTime theDate)
    {
        return theDate.Age().TotalSeconds;
    }

    public static TimeSpan Age( this DateTime theDate )
    {
        return theDate.Elapsed();
    }
    
    public static TimeSpan Elapsed(
        this DateTime theDate)
    {
        // Assumes theDate is in UTC; Kind is not checked.
        return DateTime.UtcNow - theDate;
    }

    public static bool IsBefore(this DateTime theDate, DateTime date2)
    {
       return  theDate < date2;
    }

    public static bool IsAfter(this DateTime theDate, DateTime date2)
    {
        return theDate > date2;
    }

    public static bool IsOnOrAfter(this DateTime? theDate, DateTime? date2)
    {
        if (theDate == null)
            return false;

        // A null bound counts as satisfied, but a null date never does.
        if (date2 == null)
            return true;

        return theDate >= date2;
    }

    public static bool IsOlderThan(this DateTime theDate, double seconds)
    {
        return DateTime.UtcNow - theDate > TimeSpan.FromSeconds(seconds);
    }

    public static bool IsOlderThan(this DateTime theDate, TimeSpan span)
    {
        return DateTime.UtcNow - theDate > span;
    }

    public static bool IsCloseTo(this DateTime theDate, DateTime theOtherDate, double milliseconds = 100)
    {
        return theDate.Subtract(theOtherDate).Duration() < TimeSpan.FromMilliseconds(milliseconds);
    }

    /// <summary>
    /// Determine if this time is within 'tolerance' of the other time.
    /// </summary>
    public static bool VirtuallyEquals(
        this DateTime theDate,
        DateTime theOtherDate,
        TimeSpan tolerance)
    {
        return theDate.Subtract(theOtherDate).Duration() < tolerance;
    }

    public static DateTime ConstrainTo(this DateTime theDate, DateTime start, DateTime end)
    {
        // The bounds may come in either order.
        var s = start <= end ? start : end;
        var e = start >= end ? start : end;
        if (theDate <= s)
            return s;
        if (theDate >= e)
            return e;
        return theDate;           
    }

    public static DateTime Max(DateTime theTime, DateTime theOtherTime)
    {
        return theTime >= theOtherTime ? theTime : theOtherTime;
    }

    public static DateTime Min(DateTime theTime, DateTime theOtherTime)
    {
        return theTime <= theOtherTime ? theTime : theOtherTime;
    }

    public static DateTime SQLMinDate = new DateTime(1, 1, 1);
    public static DateTime SQLMaxDate = new DateTime(9999, 1, 1);

    private static readonly TimeSpan MaxSpanAllowed = DateTime.MaxValue - DateTime.MinValue;
    private static readonly TimeSpan MinSpanAllowed = DateTime.MinValue - DateTime.MaxValue;

    private const string SQLDateTimeFormatString = "yyyy-MM-ddTHH:mm:ss.fff";
    private const string TraceDateTimeFormatString = "yyyy-MM-dd HH:mm:ss.fff";

    public static string ToSqlString(this DateTime theTime, bool isUtc=true)
    {
        var time = theTime;

        if (time < SQLMinDate)
            time = SQLMinDate;

        if (time > SQLMaxDate)
            time = SQLMaxDate;

        // The value is clamped to the SQL range before formatting; isUtc only adds a trailing "Z".
        return time.ToString(SQLDateTimeFormatString) + (isUtc ? "Z" : "");
    }

    public static DateTime ToSqlDateTime(this DateTime theTime, bool isUtc=true)
    {
        // isUtc is ignored; this only clamps.
        return theTime.ConstrainTo(SQLMinDate, SQLMaxDate);
    }

    public static string ToTraceString(this DateTime theTime, bool isUtc = true)
    {
        return theTime.ToString(TraceDateTimeFormatString);
    }

    public static bool IsBetween(this DateTime theTime, DateTime firstTime, DateTime secondTime)
    {
        return (firstTime <= theTime && theTime <= secondTime) || (firstTime >= theTime && theTime >= secondTime);
    }

    public static bool IsIn(this DateTime theTime, DateRange theRange )
    {
        return theRange.Contains(theTime);
    }

    public static double Interpolate(
    this DateTime time,
    DateTime startTime,
    DateTime endTime,
    double startValue,
    double endValue)
    {
        var delta = endValue - startValue;
        var timeDelta = endTime - startTime;
        var valueTimeDelta = time - startTime;

        // When start and end are the same time, the midpoint of the two values is returned; the
        // result is not clamped, so times outside the range extrapolate.
        var val = timeDelta == TimeSpan.Zero
            ? (endValue + startValue) * 0.5
            : startValue + (delta / timeDelta.TotalSeconds) * valueTimeDelta.TotalSeconds;

        return val;
    }

    public static DateTime Interpolate(
        this DateTime startTime,
        DateTime endTime,
        double interpPos = 0.5)
    {
        var timeDelta = endTime - startTime;
        return
            timeDelta == TimeSpan.Zero
                ? startTime
                : startTime.AddMilliseconds(timeDelta.TotalMilliseconds * interpPos);
    }

    public static double PartOfInterval(
        this DateTime time,
        DateTime startTime,
        DateTime endTime)
    {
        var timeDelta = endTime - startTime;
        var valueTimeDelta = time - startTime;
        // A zero-length interval gives 0.5, matching Interpolate.
        var val = timeDelta == TimeSpan.Zero
            ? 0.5
            : valueTimeDelta.TotalSeconds/timeDelta.TotalSeconds;
        return val;
    }

    /// <summary>
    /// Ignores an incoming time zone spec, and instead adjusts the time to be UTC based based on supplied adjustment and zone info.
    /// This does not assume the original time is UTC or anything...It just takes the incoming value, adjusts it, and converts it to UTC from the given zone. 
    /// </summary>
    public static DateTime AdjustToUtc(this DateTime time, TimeSpan adjustment, TimeZoneInfo timeZoneInfo)
    {
        // Kind must be cleared first; otherwise ConvertTimeToUtc throws for a Local time with a
        // zone other than local.
        time = time.ClearTimeZoneKind();
        time = time + adjustment; // time must be confirmed to be usable/free of time zone set before this adjustment.
        if (timeZoneInfo != null)
            time = TimeZoneInfo.ConvertTimeToUtc(time, timeZoneInfo);
        return time;
    }

    public static DateTime AsLocalTime(this DateTime time)
    {
        return DateTime.SpecifyKind(time, DateTimeKind.Local);
    }

    /// <summary>
    /// Strips off Local/Utc Kind.  This makes it so you can adjust time without UTC/LOCAL influence.  Once you are done, call one the 'As' calls to set it to something...
    /// </summary>
    public static DateTime ClearTimeZoneKind(this DateTime time)
    {
        return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
    }
}
