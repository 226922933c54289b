/*
 * Translates an integer fix-quality code into a short label for display. Codes 0 to 9 have names,
 * and any other code is shown as its number.
 */
using System;
using System.Windows.Data;
namespace ELREVEX.Views.Converters
{
	[ValueConversionAttribute(typeof(Int32), typeof(string))]
	public class FixQualityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unboxing needs a boxed int, so a null value throws NullReferenceException and
			// another numeric type throws InvalidCastException.
			int fq = (int)value;

            string qualityString = "";
			switch (fq)
			{
				case 0: qualityString = "Invalid Fix";   // invalid
                    break;
				case 1: qualityString = "GPS Fix";       // Standard GPS
                    break;
				case 2: qualityString = "DGPS";       // dgps
                    break;
				case 3: qualityString = "PPS";
                    break;
				case 4: qualityString = "RTK";       // RTK FIX
                    break;
				case 5: qualityString = "Float RTK";       // RTK FLOAT
                    break;
				case 6: qualityString = "Estimated";       // dead reconning
                    break;
				case 7: qualityString = "Manual";       // manual
                    break;
				case 8: qualityString = "Simulated";       // simulated
                    break;
				case 9: qualityString = "SBAS";       // SBAS
                    break;
				// Unknown codes fall back to their digits, so 12 displays as "12" and -1 as "-1".
				default: qualityString = fq.ToString();
					break;
			}
			return qualityString;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
