/*
 * Formats a number for display from either a double or numeric text, using the parameter as the
 * format string. NaN, unparseable text and any other value type all give an empty string.
 */
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(double), typeof(string))]
	public class DoubleNaNToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string format = parameter as string;
			if (format == null)
				format = "#,##0.00";
			// value can be double or string
			double conVal = double.NaN;
			switch(value)
			{
				case double dv:
					conVal = dv;
					break;
				case string sv:
					if (!double.TryParse(sv, out conVal))
						return "";
					break;
			}
			if (!double.IsNaN(conVal))
				return conVal.ToString(format);
			return "";
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
