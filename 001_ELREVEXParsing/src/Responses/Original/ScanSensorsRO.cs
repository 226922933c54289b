/*
 * Reads voltage, amperage and wattage into nullable doubles, so each value stays null until its
 * own field arrives.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class ScanSensorsRO : DeviceRO, IDeviceRO
	{
		public ScanSensorsRO()
		{
			ResponseName = GetType().Name;
			Amperage = null;
			Wattage = null;
			Voltage = null;
		}

		public double? Voltage { get; set; }
		public double? Amperage { get; set; }
		public double? Wattage { get; set; }

		public override void Load(ResponseField r)
		{
			// There is no blank-value guard, so empty text goes to Parser.DoubleParse and its
			// result is stored.
			switch (r.FieldName)
			{
				case "Voltage":
					Voltage = Parser.DoubleParse(r.StringValue);
					break;
				case "Amperage":
					Amperage = Parser.DoubleParse(r.StringValue);
					break;
				case "Wattage":
					Wattage = Parser.DoubleParse(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
