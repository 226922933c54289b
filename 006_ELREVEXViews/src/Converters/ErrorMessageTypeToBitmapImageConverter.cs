/*
 * Supplies the icon image for a message type. It returns null when the value is null, when the
 * type has no image source, or when its Severity is below the threshold given as the parameter.
 */
using ELREVEX.Infrastructure.Events.Errors;
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
namespace ELREVEX.Views.Converters
{
    [ValueConversionAttribute(typeof(MessageTypes), typeof(BitmapImage))]
	public class ErrorMessageTypeToBitmapImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int buttonType = 0;
			if (value == null)
				return null;

			if (parameter != null)
			{
				buttonType = Int32.Parse((string)parameter);
			}
			MessageTypes messageType = (MessageTypes)value;
			// With parameter "2", a message of Severity 1 returns null; with no parameter the
			// threshold is 0.
			if (messageType.Severity < buttonType)
				return null;
			string source = messageType.ImageSource;
			if (string.IsNullOrEmpty(source))
				return null;
			return new BitmapImage(new Uri(source));
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
