/*
 * Converts an NMEA-style coordinate that packs degrees and minutes into one number, such as
 * 4807.038, into decimal degrees, or NaN when it does not parse.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;
namespace ELREVEX.Views.Import.TypeConverters;

internal class DegreeDecimalMinuteNmea : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text is null)
        {
            return base.ConvertFromString(null, row, memberMapData);
        }

        // assuming format "[H][H]DMM.MMM"

        if (Double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double dddmm))
        {
            // 4807.038 splits into 48 degrees and 7.038 minutes, giving 48 + 7.038/60 ≈ 48.1173.
            double DD = Math.Truncate(dddmm / 100.0);
            double MM = dddmm - DD * 100;
            return DD + MM / 60;
        }
        else
        {
            return Double.NaN;
        }
    }
}
