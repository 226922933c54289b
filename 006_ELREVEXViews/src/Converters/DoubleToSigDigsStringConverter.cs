/*
 * Shows a double through the ToStringSigDigs extension, or Utils.NaNString for NaN, and parses
 * trimmed text back to a double.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
    [ValueConversionAttribute(typeof(double), typeof(string))]
	public class DoubleToSigDigsStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double db = (double)value;
			if (!double.IsNaN(db))
				return db.ToStringSigDigs();
			return Utils.NaNString;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string valueToTest = ((string)value).Trim();
			double retVal;

			// Text that does not parse becomes NaN instead of throwing, which matches how Convert
			// shows NaN.
			return double.TryParse(valueToTest, out retVal) ? retVal : double.NaN;
		}
	}
}
