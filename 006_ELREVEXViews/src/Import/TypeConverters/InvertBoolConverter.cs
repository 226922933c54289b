/*
 * Reads a boolean CSV field with the standard boolean parsing and inverts it, keeping an absent
 * value as null; writing passes the value through without inverting it.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace ELREVEX.Views.Import.TypeConverters;

public class InvertBoolConverter : BooleanConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        bool? b = (bool?)base.ConvertFromString(text, row, memberMapData);

        return b.HasValue ? !b : null;
    }

    public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
    {
        bool? nullable = value as bool?;
        return base.ConvertToString(nullable, row, memberMapData);
    }
}
