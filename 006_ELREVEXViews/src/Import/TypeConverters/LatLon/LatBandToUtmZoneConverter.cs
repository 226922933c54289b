/*
 * Parses a UTM zone written with an optional trailing latitude band letter into a signed zone
 * number, positive for bands N and later and negative for earlier bands. Empty input and text that
 * does not parse both give -1.
 */
using System;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace ELREVEX.Views.Import.TypeConverters.LatLon;

public class LatBandToUtmZoneConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (string.IsNullOrEmpty(text))
        {
            return -1;
        }

        string tmp = String.Empty;
        bool isNorth = false;
        int zone;
        if (char.IsLetter(text[text.Length - 1]))
        {
            tmp = text[..^1];
            // Bands at or after N in the alphabet count as north; for example "33U" gives 33, and
            // "33C" parses to 33 and is then negated to -33.
            isNorth = char.ToUpperInvariant(text[text.Length - 1]) >= 'N';
        }
        else
        {
            tmp = text;
        }
        
        
        if (int.TryParse(tmp, out zone))
        {
            // The sign is corrected only when a band letter was present and disagrees with the
            // parsed sign; for example, "-33N" becomes 33, while a bare "33" is returned
            // unchanged.
            if (tmp != text && isNorth != int.IsPositive(zone))
            {
                zone *= -1;
            }
            return zone;
        }
        
        
        // fallback
        return -1;
    }
}
