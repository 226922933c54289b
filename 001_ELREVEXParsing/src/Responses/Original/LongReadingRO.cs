/*
 * Parses a single-sensor magnetometer reading: time, field, signal strength, depth, altitude,
 * leak, measurement time, signal quality and a set of status flags. Blank values are skipped, so
 * if no altitude is reported it keeps the NaN the constructor sets.
 */
using System;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class LongReadingRO : MagReadingRO, IDeviceRO
	{
		public LongReadingRO()
		{
			ResponseName = GetType().Name;
			MagType = MagType.SeaSPY;

			MagName = "SeaSPY or Explorer";
			InitializeNullableFields();
		}

		public double MagneticField { get; set; }

		public int SignalStrength { get; set; }

		public double Depth { get; set; }

		public int LeakSensor { get; set; }

		public int MeasurementTime { get; set; }

		public int SignalQuality { get; set; }

		public bool WeakSignal { get; set; }

		public bool PoorReading { get; set; }

		public bool InstrumentMistuned { get; set; }

		public bool GradientCondition { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "ReadingTime":
					ReadingTime = Parser.ConvertMagDateStringToDateTime(r.StringValue);
					break;
				case "MagneticField":
					MagneticField = Parser.DoubleParse(r.StringValue);
					break;
				case "SignalStrength":
					SignalStrength = Convert.ToInt32(r.StringValue);
					break;
				// The depth arrives under the name TowFishDepth.
				case "TowFishDepth":
					Depth = Parser.DoubleParse(r.StringValue);
					break;
				case "Altitude":
					// Placeholder altitudes become NaN through MagReadingRO.InterpretAltitude.
					SetAltitude(r.StringValue);
					break;
				case "LeakSensor":
					LeakSensor = Convert.ToInt32(r.StringValue);
					break;
				case "MeasurementTime":
					MeasurementTime = Convert.ToInt32(r.StringValue);
					break;
				case "SignalQuality":
					SignalQuality = Convert.ToInt32(r.StringValue);
					break;
				case "Flags":
					// Each flag is a case-sensitive letter anywhere in the value. For example,
					// "WG" sets WeakSignal and GradientCondition and clears the other two.
					WeakSignal = r.StringValue.Contains("W");
					PoorReading = r.StringValue.Contains("P");
					InstrumentMistuned = r.StringValue.Contains("M");
					GradientCondition = r.StringValue.Contains("G");
					break;
				default:
					base.Load(r);
					break;
			}
		}

		private void InitializeNullableFields()
		{
			Altitude = double.NaN;
		}
	}
}
