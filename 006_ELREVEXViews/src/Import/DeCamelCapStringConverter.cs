/*
 * WPF value converter that passes string values through the DeCamelCap extension and hands back
 * any other value unchanged. Converting back ignores its input and always yields an empty string.
 */
using System;
using System.Windows.Data;


using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Import;

[ValueConversion(typeof (string), typeof (string))]
public class DeCamelCapStringConverter : IValueConverter
{
    public object Convert (object? value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
        if (value is string str)
            return str.DeCamelCap();
        // Non-string values, including null, are returned as they came in.
        return value;
        }

    public object ConvertBack (object? value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        return string.Empty;
    }
}
