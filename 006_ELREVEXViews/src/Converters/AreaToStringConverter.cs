/*
 * Formats an area given in square metres as text for WPF bindings, switching to km² from 100000 m²
 * upward, and parses such text back to square metres. Unparseable text converts back to NaN.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class AreaToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var area = (double)value;
            var units = "m²";
            var format = "0.#";
            if (area >= 100000)
            {
                units = "km²";
                // Example: 250000 m² becomes 0.25 and, with the "0.##" format, shows as "0.25km²".
                area /= 1000000.0;  //km²
                format = "0.##";
            }
            if (!double.IsNaN(area))
            {
                return $"{area.ToString(format)}{units}";
            }

            return Utils.NaNString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = ((string) value).Trim();
            // The scale is chosen before the unit characters are stripped, because the trim below
            // removes every trailing k, m, ² and space and would lose the suffix.
            var scale = str.EndsWith("km²") ? 1000000.0 : 1.0;
            if (!double.TryParse(str.Trim(new char[] {' ', 'k', 'm', '²'}), out var result)) 
                return double.NaN;
            result *= scale;
            return result;
        }
    }
}
