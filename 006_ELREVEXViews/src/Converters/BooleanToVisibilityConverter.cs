/*
 * Converts a nullable bool to Visibility and back as three states: true is Visible, false is
 * Collapsed and null is Hidden. An "invert" parameter swaps true and false in both directions but
 * leaves null, and so Hidden, untouched.
 */
using System;
using System.Windows.Data;
using System.Windows;
namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(Boolean?), typeof(Visibility))]
	public class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Boolean? boolValue = (Boolean?)value;
			if (parameter != null)
			{
				// Because of the as cast, Convert ignores a parameter that is not a string,
				// whereas ConvertBack casts the parameter directly.
				string pstring = parameter as string;
				if (pstring != null && pstring.ToLower() == "invert")
				{
					if (boolValue.HasValue)
					{
						boolValue = !boolValue;
					}
				}
			}
			return (boolValue == null) ? Visibility.Hidden : (boolValue == true ? Visibility.Visible : Visibility.Collapsed);
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Starts as null so that Hidden reads back as null, mirroring Convert.
			bool? returnValue = null;
			Visibility toCompareValue = (Visibility)value;

			if (toCompareValue == Visibility.Visible)
			{
				returnValue = true;

			}
			else if (toCompareValue == Visibility.Collapsed)
			{
				returnValue = false;
			}
			if (parameter != null)
			{
				if (((string)parameter).ToLower() == "invert")
				{
					if (returnValue.HasValue)
					{
						returnValue = !returnValue;
					}
				}
				
			}
			return returnValue;
		}
	}
}
