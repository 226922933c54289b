/*
 * Reads whether sampling is on and the sample interval as a double. Blank values are skipped.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SampleIntervalRO : DeviceRO, IDeviceRO
	{
		public SampleIntervalRO()
		{
			ResponseName = GetType().Name;
		}

		public bool IsOn;
		public double SampleInterval;

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "IsOn":
					// "off" in any letter case, and "0", mean off. Any other text, such as "1" or
					// "ON", means on.
					IsOn = r.StringValue.ToLower() == "off" ? false : r.StringValue != "0";
					break;
				case "SampleInterval":
					SampleInterval = Parser.DoubleParse(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
