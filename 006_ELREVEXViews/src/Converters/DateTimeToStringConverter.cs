/*
 * Formats a DateTime for display with the shared date and time formats. A null value or
 * DateTime.MinValue shows as Utils.DateNotApplicable.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(DateTime), typeof(string))]
	public class DateTimeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return  Utils.DateNotApplicable;
			DateTime dateTime = (DateTime)value;
			if (dateTime == DateTime.MinValue)
				return Utils.DateNotApplicable;
			return dateTime.ToString(Utils.DateFormat + " " + Utils.TimeFormat);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			// Reads the text as a count of milliseconds and returns a TimeSpan, not a DateTime:
			// "1500" gives 1.5 seconds. Null or unparseable text gives TimeSpan.Zero.
			string svalue = value as string;
			if (svalue == null)
				return TimeSpan.Zero;
			double ticksAsDouble = 0;
			if (double.TryParse(svalue, out ticksAsDouble))
				return TimeSpan.FromMilliseconds(ticksAsDouble);
			return TimeSpan.Zero;
		}
    }
}
