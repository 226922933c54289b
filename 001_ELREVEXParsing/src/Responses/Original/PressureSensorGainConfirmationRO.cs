/*
 * Reads the confirmed pressure-sensor gain as a double through Parser.DoubleParse. Blank values
 * are skipped and other field names go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class PressureSensorGainConfirmationRO : DeviceRO, IDeviceRO
	{
		public PressureSensorGainConfirmationRO()
		{
			ResponseName = GetType().Name;
		}

		public double Gain;

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "Gain")
			{
				Gain = Parser.DoubleParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
