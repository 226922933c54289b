/*
 * Reads only the maximum displayable pressure, from the PressureSensorMaximum field, as a double.
 * Blank values are skipped and every other field name goes to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SeaQuestPressureSensorMenuPromptVO : DeviceRO, IDeviceRO
	{
		public SeaQuestPressureSensorMenuPromptVO()
		{
			ResponseName = GetType().Name;
		}

		public double MaxDisplayable { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "PressureSensorMaximum")
			{
				MaxDisplayable = Parser.DoubleParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
