/*
 * Reads a CSV field as true only when it is null, empty or whitespace, and as false for any other
 * text.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure.ExtensionMethods;
using System;

namespace ELREVEX.Views.Import.TypeConverters;

public class AnyValIsFalseBoolConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        string trimmedText = (text ?? String.Empty).Trim();
        return trimmedText.IsNullOrEmpty();
    }
}
