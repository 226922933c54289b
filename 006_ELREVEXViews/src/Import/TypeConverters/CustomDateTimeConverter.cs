/*
 * Parses a CSV field into a DateTime using the member's configured culture, styles and formats,
 * and returns null instead of failing when the text does not parse.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;

namespace ELREVEX.Views.Import.TypeConverters;

public class CustomDateTimeConverter : TypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text is null)
        {
            return base.ConvertFromString(null, row, memberMapData);
        }

        // Whitespace around the date is allowed unless a style is configured.
        DateTimeStyles styles = memberMapData.TypeConverterOptions.DateTimeStyle ?? DateTimeStyles.AllowWhiteSpaces;
        bool result;
        DateTime date;
        // The culture's DateTimeFormatInfo is the provider; with no culture set it is null, so
        // parsing uses the current culture.
        IFormatProvider format = (IFormatProvider)memberMapData.TypeConverterOptions.CultureInfo?.GetFormat(typeof(DateTimeFormatInfo))
                                 ??
                                 memberMapData.TypeConverterOptions.CultureInfo;
        if ((memberMapData.TypeConverterOptions.Formats == null) || (memberMapData.TypeConverterOptions.Formats.Length == 0))
        {
            result = DateTime.TryParse(text, format, styles, out date);
        }
        else
        {
            // With formats configured, the text must match one of them exactly.
            result = DateTime.TryParseExact(text, memberMapData.TypeConverterOptions.Formats, format, styles, out date);
        }

        if (!result)
        {
            return null;
        }
        else
        {
            return date;
        }
    }
}
