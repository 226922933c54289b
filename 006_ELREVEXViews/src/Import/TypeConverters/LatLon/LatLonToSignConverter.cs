/*
 * Maps hemisphere letters, in any case, to a sign: N or E give 1, S or W give -1, and null gives
 * null.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace ELREVEX.Views.Import.TypeConverters.LatLon;

internal class LatLonToSignConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (text == null)
        {
            return null;
        }

        text = text.ToUpper();

        if (text == "N" || text == "E")
        {
            return 1;
        }
        
        if (text == "S" || text == "W")
        {
            return -1;
        }

        // Any other text goes to CsvHelper's DefaultTypeConverter, which throws a
        // TypeConverterException instead of returning a value.
        return base.ConvertFromString(text, row, memberMapData);
    }
}
