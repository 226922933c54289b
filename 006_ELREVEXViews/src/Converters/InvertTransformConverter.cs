/*
 * Binds one transform to the inverse of another in both directions, so ConvertBack performs the
 * same operation as Convert.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(Transform), typeof(Transform))]
	internal class InvertTransformConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			GeneralTransform generalTransform = (Transform)value;
			// Transform.Inverse is null when the matrix cannot be inverted, for example with a
			// zero scale.
			return generalTransform.Inverse;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			GeneralTransform generalTransform = (Transform)value;
			return generalTransform.Inverse;
		}
	}
}
