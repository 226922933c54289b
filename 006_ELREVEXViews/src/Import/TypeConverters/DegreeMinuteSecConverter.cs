/*
 * Converts a degrees-minutes-seconds coordinate such as "48 7 2 N" into signed decimal degrees,
 * and returns NaN when it has fewer than three space-separated parts or any part does not parse.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Linq;

namespace ELREVEX.Views.Import.TypeConverters;

internal class DegreeMinuteSecConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text is null)
        {
            return base.ConvertFromString(null, row, memberMapData);
        }

        string[] parts = text.Split(' ');
        if (parts.Length < 3)
        {
            return Double.NaN;
        }

        // Parse degrees
        string degStr = new string(parts[0].Split(".")[0].Where(Char.IsDigit)
                                           .ToArray());
        // Each part keeps only its digits before any '.', so fractional minutes and seconds are
        // dropped: "30.9" counts as 30.
        string minStr = new string(parts[1].Split(".")[0].Where(Char.IsDigit)
                                           .ToArray());
        string secStr = new string(parts[2].Split(".")[0].Where(Char.IsDigit)
                                           .ToArray());

        int NSEWIndicator = parts[0].StartsWith('-') ? -1 : 1;
        // A fourth part overrides the sign from a leading '-': N or E (any case) is positive,
        // anything else negative.
        if (parts.Length == 4)
        {
            NSEWIndicator = parts[3].Equals("N", StringComparison.OrdinalIgnoreCase) ||
                            parts[3].Equals("E", StringComparison.OrdinalIgnoreCase)
                                ? 1
                                : -1;
        }

        if (Double.TryParse(degStr, out double degree) && Double.TryParse(minStr, out double min) &&
            Double.TryParse(secStr, out double sec))
        {
            // For "48 7 2 N": 48 + 7/60 + 2/3600 ≈ 48.1172.
            double val = degree + (min / 60.0) + (sec / 3600.0);
            return val * NSEWIndicator;
        }

        return Double.NaN;
    }
}
