/*
 * Shows or hides an element by device connection status. Only Disconnected collapses it, so
 * NoResponse, any other status and null all leave it Visible.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows;
using System.Windows.Data;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(DeviceConnectionStatus), typeof(Visibility))]
	public class DeviceConnectionStatusToVisibility : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Visibility ret;
			if (value == null)
			{
				ret = Visibility.Visible;
			}
			else
			{
				DeviceConnectionStatus deviceConnectionStatus = (DeviceConnectionStatus)value;

				if (deviceConnectionStatus == DeviceConnectionStatus.Disconnected)
				{
					ret = Visibility.Collapsed;
				}
				else
				{
					ret = Visibility.Visible;
				}

				
			}
			if (parameter != null)
			{
				// Inversion swaps Visible and Collapsed after the mapping, so with "invert" a
				// Disconnected device becomes Visible and everything else becomes Collapsed.
				if (((string)parameter).ToLower() == "invert")
				{
					return ret == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
				}
			}
			return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Conversion is one-way only; calling this throws.
			throw new NotImplementedException();
		}
	}
}
