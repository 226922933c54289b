/*
 * Picks a colour for a device connection status: red for Disconnected, dark orange for both
 * NoResponse and Connected, and black for any other status.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(DeviceConnectionStatus), typeof(Brush))]
	public class DeviceConnectionStatusToBrush : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				// A null value gets a new black SolidColorBrush on each call, while every other
				// case returns a shared brush from Brushes.
				return new SolidColorBrush(Colors.Black);
			}

			DeviceConnectionStatus deviceConnectionStatus = (DeviceConnectionStatus)value;
			switch (deviceConnectionStatus)
			{
				case DeviceConnectionStatus.Disconnected:
					return Brushes.Red;
				case DeviceConnectionStatus.NoResponse:
					return Brushes.DarkOrange;
				case DeviceConnectionStatus.Connected:
					return Brushes.DarkOrange;
				default:
					return Brushes.Black;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
