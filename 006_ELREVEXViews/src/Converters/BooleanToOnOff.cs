/*
 * Shows a nullable bool as "On", "Off" or "na" and parses those words back. An "invert" parameter
 * swaps true and false in both directions, while null stays "na".
 */
using System;
using System.Windows.Data;
namespace ELREVEX.Views.Converters
{
	[ValueConversion(typeof(Boolean?), typeof(String))]
	public class BooleanToOnOff : IValueConverter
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
			return (boolValue == null) ? "na" : (!(Boolean)boolValue ? "Off" : "On");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Upper-casing makes the match case-insensitive, so "on", "On" and "ON" all read as
			// on. A null value gives a null key, which falls to the default case and returns null.
			string checkValue = ((string)value)?.ToUpper();
			bool invert = parameter != null && ((string)parameter).ToLower() == "invert";
			switch(checkValue)
			{
				case "NA":
					return null;
				case "ON":
					return invert ? false : true;
				case "OFF":
					return invert ? true : false;
				default:
					return null;
			}
		}
	}
}
