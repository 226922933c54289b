/*
 * GPS reading filled from separate date, time and status values. The Date and Time setters each
 * patch part of the base ReadingTime. The status letter is mapped onto the base FixQuality, and
 * validity is judged by that letter.
 */
using System;

namespace ELREVEX.Infrastructure.VO;

public class GPSRMCReadingVO : GPSReadingVO
{
    public GPSRMCReadingVO()
    {
        Date = DateTime.MinValue.Date;
        Time = new DateTime(0, DateTimeKind.Utc);
        Status = "";
        Speed = 0;
        Track = 0;
        MagneticVariation = 0;
        MagneticVariationDirection = "N";
    }

    public DateTime Date
    {
        // Write-only. It replaces the date part of ReadingTime and keeps the time of day.
        set { ReadingTime = value.Date + ReadingTime.TimeOfDay; }
    }

    public DateTime Time
    {
        // Write-only. It keeps the date part, so setting date D and then time 12:30 gives D at
        // 12:30.
        set { ReadingTime = ReadingTime.Date + value.TimeOfDay; }
    }

    public string Status
    {
        // Status is not stored. Setting "A" gives Normal and any other string gives Invalid.
        // Reading back gives "V" only for Invalid, so "X" reads back as "V".
        get => StatusFromFixQuality(FixQuality);
        set => FixQuality = FixQualityFromStatus(value);
    }

    public override bool IsValid => Status == "A";

    public double MagneticVariation;
    public string MagneticVariationDirection;
    public double Speed;
    public double Track;

    public int FixQualityFromStatus(string status)
    {
        return status == "A" ? (int)GpsFixQuality.Normal : (int)GpsFixQuality.Invalid;
    }

    public string StatusFromFixQuality(int fixQuality)
    {
        return (fixQuality == (int)GpsFixQuality.Invalid) ? "V" : "A";
    }
}
