/*
 * Collects the pressure sensor's current settings: a raw "set for" text plus the zero level, gain,
 * resolution and maximum displayable value as doubles. Blank values are skipped and other names go
 * to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class PressureSensorCurrentSettingsRO : DeviceRO, IDeviceRO
	{
		public PressureSensorCurrentSettingsRO()
		{
			ResponseName = GetType().Name;
		}

		public string SetFor { get; set; }

		public double ZeroLevel { get; set; }

		public double Gain { get; set; }

		public double Resolution { get; set; }

		public double MaxDisplayable { get; set; }

		public string ResponseName { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				// Response names differ from property names here. For example,
				// PressureSensorMaximum fills MaxDisplayable and PressureZeroLevel fills
				// ZeroLevel.
				case "PressureSetFor":
					SetFor = r.StringValue;
					break;
				case "PressureZeroLevel":
					ZeroLevel = Parser.DoubleParse(r.StringValue);
					break;
				case "Gain":
					Gain = Parser.DoubleParse(r.StringValue);
					break;
				case "PressureResolution":
					Resolution = Parser.DoubleParse(r.StringValue);
					break;
				case "PressureSensorMaximum":
					MaxDisplayable = Parser.DoubleParse(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
