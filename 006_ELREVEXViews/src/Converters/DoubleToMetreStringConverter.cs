/*
 * Displays a distance in metres with a unit suffix, switching to kilometres from 1000 upward, and
 * parses such text back to metres.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(double), typeof(string))]
	public class DoubleToMetreStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double metres = (double)value;
			string units = "m";
			string format = "0.#";
			// For example, 1500 becomes "1.5km" with up to two decimals, while 12.34 stays "12.3m"
			// with one. NaN fails this test and falls through to Utils.NaNString.
			if (metres >= 1000)
			{
				units = "km";
				metres = metres / 1000;
				format = "0.##";
			}
			if (!double.IsNaN(metres))
				return metres.ToString(format) + units;
			return Utils.NaNString;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string valueToTest = ((string)value).Trim();
			double multiplier = valueToTest.EndsWith("km") ? 1000 : 1;
			double retVal;

			// Trimming spaces, k and m off both ends leaves the number, so " 1.5km " gives 1500
			// and "12m" gives 12. Unparseable text gives NaN.
			return double.TryParse(valueToTest.Trim(new char[] { ' ', 'k', 'm' }), out retVal) ? retVal * multiplier : double.NaN;
		}
	}
}
