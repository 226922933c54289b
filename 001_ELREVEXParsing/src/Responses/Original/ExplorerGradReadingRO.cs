/*
 * Builds a two-sensor reading, port and starboard, from named response fields. The constructor
 * tags the reading with its mag type and display name and sets both field values to NaN, so a side
 * that never reports keeps NaN rather than a false zero. Load has no blank-value guard; blank or
 * unreadable text goes to the Parser calls with their explicit fallback arguments.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class ExplorerGradReadingRO : MagReadingRO, IDeviceRO
	{
		public ExplorerGradReadingRO()
		{
			ResponseName = GetType().Name;
			MagType = MagType.SeaSPY;

			MagName = "SeaSPY Gradiometer";
			InitializeNullableFields();
		}

		/// <summary>
		/// Only the two field values start as NaN. The depths and integer values stay 0 until they
		/// are reported.
		/// </summary>
		private void InitializeNullableFields()
		{
			PortField = double.NaN;
			StarboardField = double.NaN;
		}

		#region Properties

		public double StarboardField { get; set; }

		public int StarboardSignalStrength { get; set; }

		public int StarboardMeasurementTime { get; set; }

		public double StarboardDepth { get; set; }

		public int StarboardLeak { get; set; }

		public double PortField { get; set; }

		public int PortSignalStrength { get; set; }

		public int PortMeasurementTime { get; set; }

		public double PortDepth { get; set; }

		public int PortLeak { get; set; }

		#endregion Properties

		public override void Load(ResponseField responseField)
		{
			switch (responseField.FieldName)
			{
				case "ReadingTime":
					ReadingTime = Parser.ConvertMagDateStringToDateTime(responseField.StringValue);
					break;
				case "StarboardField":
					// The fallback here is NaN, the same as the constructor's initial value, so an
					// unreadable field and a missing field look alike.
					StarboardField = Parser.DoubleParse(responseField.StringValue, double.NaN);
					break;
				case "StarboardDepth":
					StarboardDepth = Parser.DoubleParse(responseField.StringValue, double.NaN);
					break;
				case "StarboardSignalStrength":
					// The integer fields pass 0 as their fallback.
					StarboardSignalStrength = Parser.IntParse(responseField.StringValue, 0);
					break;
				case "StarboardMeasurementTime":
					StarboardMeasurementTime = Parser.IntParse(responseField.StringValue, 0);
					break;
				case "StarboardLeak":
					StarboardLeak = Parser.IntParse(responseField.StringValue, 0);
					break;
				case "PortField":
					PortField = Parser.DoubleParse(responseField.StringValue, double.NaN);
					break;
				case "PortDepth":
					PortDepth = Parser.DoubleParse(responseField.StringValue, double.NaN);
					break;
				case "PortSignalStrength":
					PortSignalStrength = Parser.IntParse(responseField.StringValue, 0);
					break;
				case "PortMeasurementTime":
					PortMeasurementTime = Parser.IntParse(responseField.StringValue, 0);
					break;
				case "PortLeak":
					PortLeak = Parser.IntParse(responseField.StringValue, 0);
					break;
				// The prefix field is dropped here rather than passed to the base loader.
				case "Prefix":
					break;
				default:
					base.Load(responseField);
					break;
			}
		}
	}
}
