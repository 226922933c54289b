/*
 * Keeps the raw prompt text, which arrives under the field name CurrentDepthPrompt rather than
 * Prompt. Blank values are skipped and other fields go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class PressureSensorCurrentDepthPromptVO : DeviceRO, IDeviceRO
	{
		public PressureSensorCurrentDepthPromptVO()
		{
			ResponseName = GetType().Name;
		}

		public string Prompt { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "CurrentDepthPrompt")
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
