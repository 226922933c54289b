/*
 * Turns IMU response fields into a time of day, split into hour, minute, second and millisecond,
 * plus three gyro axes and three accelerometer axes scaled from raw numbers. Time parts are
 * range-checked, and bad ones go to ThrowBadFieldValueException. Sensor axes that fail to parse
 * become NaN instead. Blank values are skipped and unknown names go to the base loader.
 */
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class ImuRO : ReadingRO, IDeviceRO
	{
		private double GyroScaleFactor = 0.02;    //For normal gyro mode or dynamic mode is 200 dps full scale
		/// <summary>
		/// Raw accelerometer counts are multiplied by this. For example, 1250 gives 1.0.
		/// </summary>
		private double AccScaleFactor = 0.0008;

		public ImuRO()
		{
			ResponseName = GetType().Name;
		}

		#region Properties

		public int Hour { get; set; }
		public int Minute { get; set; }
		public int Second { get; set; }
		public int Millisecond { get; set; }
		public double GyroX { get; set; }
		public double GyroY { get; set; }
		public double GyroZ { get; set; }
		public double AccX { get; set; }
		public double AccY { get; set; }
		public double AccZ { get; set; }

		#endregion Properties

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "Hour":
					// The value must parse as an integer and lie in 0 to 23. Text like "24" or
					// "ab" goes to ThrowBadFieldValueException with the label "hour"; the minute,
					// second and millisecond cases follow the same pattern.
					if (int.TryParse(r.StringValue, out int hour))
					{
						if (hour >= 0 && hour < 24)
						{
							Hour = hour;
							break;
						}
						ThrowBadFieldValueException("hour");
						break;
					}
					ThrowBadFieldValueException("hour");
					break;
				case "Min":
					if (int.TryParse(r.StringValue, out int min))
					{
						if (min >= 0 && min < 60)
						{
							Minute = min;
							break;
						}

						ThrowBadFieldValueException("minute");
						break;
					}
					ThrowBadFieldValueException("minute");
					break;
				case "Sec":
					if (int.TryParse(r.StringValue, out int second))
					{
						if (second >= 0 && second < 60)
						{
							Second = second;
							break;
						}
						ThrowBadFieldValueException("second");
						break;
					}
					ThrowBadFieldValueException("second");
					break;
				case "Millisec":
					// The accepted range is 0 to 999.
					if (int.TryParse(r.StringValue, out int millisecond))
					{
						if (millisecond >= 0 && millisecond < 1000)
						{
							Millisecond = millisecond;
							break;
						}
						ThrowBadFieldValueException("millisecond");
						break;
					}
					ThrowBadFieldValueException("millisecond");
					break;
				case "GyroX":
					// A raw 250 becomes 5.0 with the 0.02 gyro factor.
					GyroX = ConvertIntStringToDouble(r.StringValue, GyroScaleFactor);
					break;
				case "GyroY":
					GyroY = ConvertIntStringToDouble(r.StringValue, GyroScaleFactor);
					break;
				case "GyroZ":
					GyroZ = ConvertIntStringToDouble(r.StringValue, GyroScaleFactor);
					break;
				case "AccX":
					AccX = ConvertIntStringToDouble(r.StringValue, AccScaleFactor);
					break;
				case "AccY":
					AccY = ConvertIntStringToDouble(r.StringValue, AccScaleFactor);
					break;
				case "AccZ":
					AccZ = ConvertIntStringToDouble(r.StringValue, AccScaleFactor);
					break;
				// This field is dropped without being stored or passed to the base loader.
				case "bang":
					break;
				default:
					base.Load(r);
					break;
			}
		}

		/// <summary>
		/// Pass in a hexadecimal string from the raw IMU data
		/// </summary>
		private double ConvertImuHexToDouble(string input, double scaleFactor)
		{
			if (short.TryParse(input, System.Globalization.NumberStyles.HexNumber, null, out short value))
			{
				return value * scaleFactor;
			}

			return double.NaN;
		}

		/// <summary>
		/// Parses with double.TryParse under the current culture, so decimal text is accepted too,
		/// then multiplies by the factor. Text that does not parse gives NaN rather than an error.
		/// </summary>
		private static double ConvertIntStringToDouble(string response, double factor)
		{
			if (double.TryParse(response, out double value))
			{
				value = value * factor;
			}
			else
			{
				value = double.NaN;
			}

			return value;
		}
	}
}
