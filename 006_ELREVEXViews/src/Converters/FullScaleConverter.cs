/*
 * Divides a full-scale value by a multiplier and formats the quotient with just enough decimals to
 * show its first significant digit. Both bound values must be doubles. Fewer than two values, or
 * either value unset, give an empty string.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
namespace ELREVEX.Views.Converters
{
    [ValueConversionAttribute(typeof(object[]), typeof(String))]
    public class FullScaleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string fullScaleString = "";

            if (values != null && values.Count() >= 2)
            {
                if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                {
                    fullScaleString = "";
                }
                else
                {
                    var multiplier = (double)values[0];

                    double scaleVal = (double)values[1] / multiplier;
                    // This is one minus the integer part of the negated base-10 log. For 0.05 that
                    // is trunc(1.30)+1 = 2 places, giving "0.05"; for 0.5 it is trunc(0.30)+1 = 1,
                    // giving "0.5".
                    int decimalPlaces = (int)Math.Truncate(Math.Log10(Math.Abs(scaleVal)) * -1) + 1;

                    // Values above 1, zero and NaN are shown with no decimals, so 250 shows as
                    // "250".
                    if (scaleVal == 0 || double.IsNaN(scaleVal) || Math.Log10(Math.Abs(scaleVal)) > 0)
                    {
                        fullScaleString = scaleVal.ToString("N0");
                    }
                    else
                    {
                        fullScaleString = scaleVal.ToString("N" + decimalPlaces.ToString());
                    }
                }
            }
            return fullScaleString;


        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Scale Multiplier Converter cannot convert back");
        }
    }
}
