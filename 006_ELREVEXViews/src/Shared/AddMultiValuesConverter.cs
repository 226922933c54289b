/*
 * Multi-binding converter that adds every bound value as a double and returns the sum, one way
 * only.
 */
using System.Globalization;
using System.Windows.Data;

namespace ELREVEX.Views.Shared;

[ValueConversion(typeof(object[]), typeof(double))]
public class AddMultiValuesConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType,
                          object parameter, CultureInfo culture)
    {
        try
        {
            var sum = 0.0;

            // Each element is unboxed as double, so a boxed int, null or unset value throws and
            // the whole result becomes 0.0; {10.0, 2.5} gives 12.5.
            foreach (double item in values)
            {
                sum += item;
            }
            return sum;
        }
        catch { return 0.0; }
    }

    public object[] ConvertBack(object value, Type[] targetTypes,
                                object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
