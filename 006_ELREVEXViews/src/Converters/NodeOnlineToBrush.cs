/*
 * Colours a node's online flag: true gives lawn green, false gives dark gray and null gives a new
 * black brush. The value is unboxed as a bool.
 */
using ELREVEX.Infrastructure;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(DeviceConnectionStatus), typeof(Brush))]
	public class NodeOnlineToBrush : IValueConverter
	{
		Brush _onlineBrush = Brushes.LawnGreen;
		Brush _offlineBrush = Brushes.Red;
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This overwrites the red initial value on every call, so the offline colour returned
			// is always dark gray.
			_offlineBrush = Brushes.DarkGray;
			if (value == null)
			{
				return new SolidColorBrush(Colors.Black);
			}
			bool online = (bool)value;
			return (online) ? _onlineBrush : _offlineBrush;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
