/*
 * Maps a bool to 1 or 0 and back again. A case-insensitive "invert" parameter swaps the mapping in
 * both directions.
 */
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(bool), typeof(int))]
	public class BoolToInt : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool state = (bool)value;
			if (parameter != null)
			{
				string checkValue = ((string)parameter).ToLower();
				if (checkValue == "invert")
				{
					state = !state;
				}
			}
			return state == true ? 1 : 0;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int stateValue = (int)value;
			
			if (parameter != null)
			{
				string checkValue = ((string)parameter).ToLower();
				// Only exactly 1 counts as the set state, so 2 converts to false, or to true when
				// inverted.
				return (checkValue == "invert") ? stateValue != 1 : stateValue == 1;
			}
			else
			{
				return stateValue == 1;
			}
		}
	}
}
