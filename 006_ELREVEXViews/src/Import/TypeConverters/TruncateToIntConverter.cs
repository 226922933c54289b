/*
 * Reads a number into an int by cutting off everything from the first '.', so "12.7" becomes 12
 * and "-3.9" becomes -3, with no rounding.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;
using System.Linq;

namespace ELREVEX.Views.Import.TypeConverters;

internal class TruncateToIntConverter : Int32Converter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text.Any())
        {
            text = text.Split('.')
                       .First();
        }

        NumberStyles styles = memberMapData.TypeConverterOptions.NumberStyles ?? NumberStyles.Integer;
        // Styles default to Integer; text that still fails goes to the base int conversion.
        if (Int32.TryParse(text, styles, memberMapData.TypeConverterOptions.CultureInfo, out int val))
        {
            return val;
        }
        else
        {
            return base.ConvertFromString(text, row, memberMapData);
        }
    }
}
