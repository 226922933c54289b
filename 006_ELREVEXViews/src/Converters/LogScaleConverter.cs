/*
 * Maps a double to its base-10 logarithm and back by raising 10 to the value, so 100 becomes 2 and
 * 2 becomes 100.
 */
using System;
using System.Windows.Data;
namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(double), typeof(double))]
	public class LogScaleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{

			double inputValue = (double)value;
			double retVal = 0.0;
					
		
			// Negative and NaN inputs become NaN, while zero passes through and gives negative
			// infinity.
			if (double.IsNaN(inputValue) || inputValue < 0)
				retVal = double.NaN;
			else
				retVal = Math.Log10(inputValue);

			return retVal;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double inputValue = (double)value;
			double retVal = 0.0;
			if (double.IsNaN(inputValue))
				retVal = double.NaN;
			else
				retVal = Math.Pow(10, inputValue);

			return retVal;
		}
	}
}
