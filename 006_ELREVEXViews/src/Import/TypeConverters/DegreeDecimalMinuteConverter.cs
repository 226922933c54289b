/*
 * Converts a coordinate in degrees and decimal minutes, such as "47 30.5 N", into signed decimal
 * degrees, or NaN when it has fewer than two space-separated parts or does not parse.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Globalization;
using System.Linq;

namespace ELREVEX.Views.Import.TypeConverters;

internal class DegreeDecimalMinuteConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text is null)
        {
            return base.ConvertFromString(null, row, memberMapData);
        }

        string[] parts = text.Split(' ');
        if (parts.Length < 2)
        {
            return Double.NaN;
        }

        // Parse degrees
        string degStr = new string(parts[0].Split(".")[0].Where(Char.IsDigit)
                                           .ToArray());
        string minStr = new string(parts[1].Where(c => Char.IsDigit(c) || c == '.')
                                           .ToArray());

        int NSEWIndicator = parts[0].StartsWith('-') ? -1 : 1;
        // A third part overrides the sign: N or E (any case) gives positive, any other text
        // negative.
        if (parts.Length == 3)
        {
            NSEWIndicator = parts[2].Equals("N", StringComparison.OrdinalIgnoreCase) ||
                            parts[2].Equals("E", StringComparison.OrdinalIgnoreCase)
                                ? 1
                                : -1;
        }

        if (Double.TryParse(degStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double decimalDegree) &&
            Double.TryParse(minStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double minute))
        {
            // For "-122 15.0": 122 + 15/60 = 122.25, and times -1 gives -122.25.
            double val = decimalDegree + (minute / 60.0);
            return val * NSEWIndicator;
        }

        return Double.NaN;
    }
}
