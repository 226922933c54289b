/*
 * Reduces a device connection status to a bool: false for Disconnected or NoResponse, and true for
 * any other status or for null. An "invert" parameter negates the result.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(DeviceConnectionStatus), typeof(bool))]
	public class DeviceConnectionStatusToBool : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool ret;
			if (value == null)
			{
				ret = true;
			}
			else
			{
				DeviceConnectionStatus deviceConnectionStatus = (DeviceConnectionStatus)value;

				if (deviceConnectionStatus == DeviceConnectionStatus.Disconnected || deviceConnectionStatus == DeviceConnectionStatus.NoResponse)
				{
					ret = false;
				}
				else
				{
					ret = true;
				}
			}
			// Inversion is applied after the mapping, so a null value with "invert" yields false.
			if (parameter != null)
			{
				if (((string)parameter).ToLower() == "invert")
				{
					return !ret;
				}
			}

			return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only one-way binding is supported; a two-way binding throws here.
			throw new NotImplementedException();
		}
	}
}
