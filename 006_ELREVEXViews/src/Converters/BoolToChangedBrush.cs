/*
 * Turns a nullable bool into a highlight brush: true gives yellow, and false or null gives
 * transparent. An "invert" parameter flips a non-null value first.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(Boolean?), typeof(Brush))]
	public class BoolToChangedBrush : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Boolean? boolValue = (Boolean?)value;
			if (parameter != null)
			{
				if (((string)parameter).ToLower() == "invert")
				{
					if (boolValue.HasValue)
					{
						boolValue = !boolValue;
					}
				}
			}
			return (boolValue == null) ? Brushes.Transparent : (!(Boolean)boolValue ? Brushes.Transparent : Brushes.Yellow);
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Returns true whatever the brush, so a two-way binding always writes back true.
			return true;
		}

	}
}
