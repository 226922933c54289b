/*
 * Multiplies a double by a factor given as the ConverterParameter string, parsed in the binding
 * culture. ConvertBack divides by the same factor, so with "2", 10 becomes 20 and then back to 10.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELREVEX.Views.Attitude
{
    public class ScaleAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double pitchMultiplier = double.Parse((string)parameter, culture);
            return (double)value * pitchMultiplier;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double pitchMultiplier = double.Parse((string)parameter, culture);
            return (double)value / pitchMultiplier;
        }
    }
}
