/*
 * Fills an amplifier test flag and an integer error code from response fields. Blank values are
 * skipped, so earlier values stay, and unknown names go to the base loader.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class EnvironmentTestRO : DeviceRO, IDeviceRO
	{
		public EnvironmentTestRO()
		{
			ResponseName = GetType().Name;
		}

		public bool AmpTest { get; set; }
		public int ErrorCode { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "AmpTest":
					AmpTest = Parser.BoolParse(r.StringValue);
					break;
				case "ErrorCode":
					// Non-numeric text makes Convert.ToInt32 throw.
					ErrorCode = Convert.ToInt32(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
