/*
 * Keeps the raw prompt text from the Prompt field. Blank values are skipped and other field names
 * go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class PressureSensorChangeGainPromptVO : DeviceRO, IDeviceRO
	{
		public PressureSensorChangeGainPromptVO()
		{
			ResponseName = GetType().Name;
		}

		public string Prompt;

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "Prompt")
			{
				Prompt = r.StringValue;
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
