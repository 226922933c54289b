/*
 * Stores the step number and magnetic field from a tuning-step response, both as integers. Blank
 * values are skipped and other names go to the base loader.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class IncrementDecrementTuningRO : DeviceRO, IDeviceRO
	{
		public IncrementDecrementTuningRO()
		{
			ResponseName = GetType().Name;
		}

		public int StepNumber { get; set; }
		public int MagneticField { get; set; }

		public string ResponseName { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "StepNumber":
					// Convert.ToInt32 throws on text that is not a whole number, so a decimal
					// value fails here.
					StepNumber = Convert.ToInt32(r.StringValue);
					break;
				case "MagneticField":
					MagneticField = Convert.ToInt32(r.StringValue);
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
