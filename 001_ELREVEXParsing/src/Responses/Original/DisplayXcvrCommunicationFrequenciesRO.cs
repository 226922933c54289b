/*
 * Maps named response fields onto one receiver frequency and two transmitter frequencies, all
 * integers. Blank values are skipped, and any other field name is passed to the base DeviceRO
 * loader.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class DisplayXcvrCommunicationFrequenciesRO : DeviceRO, IDeviceRO
	{
		public int ReceiverFrequency;
		public int Transmitter0Frequency;
		public int Transmitter1Frequency;

		public DisplayXcvrCommunicationFrequenciesRO()
		{
			ResponseName = GetType().Name;
		}

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "Transmitter0":
					// Convert.ToInt32 throws for text that is not a whole number, such as "12.5".
					// A blank value never gets here, so the earlier frequency stays.
					Transmitter0Frequency = Convert.ToInt32(r.StringValue);
					break;
				case "Transmitter1":
					Transmitter1Frequency = Convert.ToInt32(r.StringValue);
					break;
				case "ReceiverFrequency":
					ReceiverFrequency = Convert.ToInt32(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
