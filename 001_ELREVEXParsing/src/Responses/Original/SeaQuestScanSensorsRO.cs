/*
 * Reads only the Depth field, as a double, and passes other names to the base loader. There is no
 * blank-value guard, so empty text also goes to Parser.DoubleParse.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SeaQuestScanSensorsRO : DeviceRO, IDeviceRO
	{
		public SeaQuestScanSensorsRO()
		{
			ResponseName = GetType().Name;
		}

		public double Depth { get; set; }

		public override void Load(ResponseField r)
		{
			if (r.FieldName == "Depth")
			{
				Depth = Parser.DoubleParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
