/*
 * Fills voltage, temperature, depth, signal strength and leak values from named response fields.
 * Blank values are skipped and other names are passed to the base loader.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class ExplorerScanSensorsRO : DeviceRO, IDeviceRO
	{
		public ExplorerScanSensorsRO()
		{
			ResponseName = GetType().Name;
		}

		public double Voltage { get; set; }
		public double Temperature { get; set; }
		public double Depth { get; set; }
		public int SignalStrength { get; set; }
		public int Leak { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "Voltage":
					// The three doubles go through Parser.DoubleParse. The two integer fields
					// below use Convert.ToInt32, which throws on non-numeric text.
					Voltage = Parser.DoubleParse(r.StringValue);
					break;
				case "Temperature":
					Temperature = Parser.DoubleParse(r.StringValue);
					break;
				case "Depth":
					Depth = Parser.DoubleParse(r.StringValue);
					break;
				case "SignalStrength":
					SignalStrength = Convert.ToInt32(r.StringValue);
					break;
				case "Leak":
					Leak = Convert.ToInt32(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
