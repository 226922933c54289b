/*
 * Shows an element only when a count is above 1. With an "INVERT" parameter in any letter case, it
 * shows the element only when the count is 1 or less.
 */
using System;
using System.Windows.Data;
using System.Windows;
namespace ELREVEX.Views.Converters
{
    [ValueConversionAttribute(typeof(Int32), typeof(Visibility))]
	public class IntToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int intValue = (int)value;
			string str = parameter as string;

			if (str != null && str.ToUpper() == "INVERT")
				return (intValue <=1) ? Visibility.Visible : Visibility.Collapsed;
			else
				return (intValue > 1) ? Visibility.Visible : Visibility.Collapsed;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string str = parameter as string;
			bool invert = (str != null && str.ToUpper() == "INVERT") ? true : false;
			Visibility visValue = (Visibility)value;
			return invert ^ (visValue == Visibility.Visible) ? 1 : 0;
		}
	}
}
