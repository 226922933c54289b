using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.TypeConversion;

namespace ELREVEX.Views.Import;

/// <summary>
/// One way of reading a source column: a name to pick it by, and the converter, format patterns,
/// date-time styles and boolean spellings that are put on the member map of the mapped property.
/// </summary>
public partial class FormatVM : ObservableObject
{
    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// A format string typed by the user (the "Custom" option).
    /// </summary>
    [ObservableProperty]
    private string _customFormatString;

    /// <summary>
    /// The converter that reads the field; null keeps CsvHelper's converter for the property type.
    /// </summary>
    public ITypeConverter Converter { get; set; }

    public DateTimeStyles? DateTimeStyles { get; set; }

    /// <summary>
    /// The options handed to the member map; its format list is the one <see cref="Formats"/> holds.
    /// </summary>
    public TypeConverterOptions TypeConverterOptions { get; } = new();

    /// <summary>
    /// The patterns tried in turn, e.g. all date orders and separators of a date group.
    /// </summary>
    public string[]? Formats
    {
        get => TypeConverterOptions.Formats;
        set => TypeConverterOptions.Formats = value;
    }

    public List<string> BooleanTrueValues { get; set; } = new();

    public List<string> BooleanFalseValues { get; set; } = new();
}
