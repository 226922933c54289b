/*
 * Converts booleans strictly through the configured true and false value lists, matched
 * case-insensitively with the culture's comparison after trimming, and writes the first listed
 * value for each.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;
using System.Linq;

namespace ELREVEX.Views.Import.TypeConverters;

public class ValueListOnlyBoolConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        string trimmedText = (text ?? String.Empty).Trim();
        // True values are checked first, so text listed in both lists reads as true; text in
        // neither list falls to the base conversion.
        foreach (var value in memberMapData.TypeConverterOptions.BooleanTrueValues)
        {
            if (memberMapData.TypeConverterOptions.CultureInfo.CompareInfo.Compare(value, trimmedText, CompareOptions.IgnoreCase) == 0)
            {
                return true;
            }
        }

        foreach (var value2 in memberMapData.TypeConverterOptions.BooleanFalseValues)
        {
            if (memberMapData.TypeConverterOptions.CultureInfo.CompareInfo.Compare(value2, trimmedText, CompareOptions.IgnoreCase) == 0)
            {
                return false;
            }
        }

        return base.ConvertFromString(text, row, memberMapData);
    }

    public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
    {
        bool? b = value as bool?;
        if (b.GetValueOrDefault() && (memberMapData.TypeConverterOptions.BooleanTrueValues.Count > 0))
        {
            return memberMapData.TypeConverterOptions.BooleanTrueValues.First();
        }

        // GetValueOrDefault turns null into false, so HasValue is needed to keep null out of this
        // branch; null, or an empty value list, falls to the base conversion.
        if (!b.GetValueOrDefault() && b.HasValue && (memberMapData.TypeConverterOptions.BooleanFalseValues.Count > 0))
        {
            return memberMapData.TypeConverterOptions.BooleanFalseValues.First();
        }

        return base.ConvertToString(value, row, memberMapData);
    }
}
