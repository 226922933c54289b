/*
 * Reads one Overhauser sensor flag through Parser.BoolParse. Blank values are skipped and other
 * field names go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class OverhauserSensorRO : DeviceRO, IDeviceRO
	{
		public OverhauserSensorRO()
		{
			ResponseName = GetType().Name;
		}

		public bool OverhauserSensor { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "OverhauserSensor")
			{
				OverhauserSensor = Parser.BoolParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
