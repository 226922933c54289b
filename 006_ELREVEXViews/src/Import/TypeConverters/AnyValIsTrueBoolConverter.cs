/*
 * Reads a CSV field as true whenever it holds any non-whitespace text, and as false when it is
 * null, empty or whitespace.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure.ExtensionMethods;
using System;

namespace ELREVEX.Views.Import.TypeConverters;

public class AnyValIsTrueBoolConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        string trimmedText = (text ?? String.Empty).Trim();
        return !trimmedText.IsNullOrEmpty();
    }
}
