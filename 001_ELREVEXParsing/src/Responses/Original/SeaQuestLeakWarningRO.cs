/*
 * Keeps the raw leak warning text from the Message field. Blank values are skipped and other names
 * go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class SeaQuestLeakWarningRO : DeviceRO, IDeviceRO
	{
		public SeaQuestLeakWarningRO()
		{
			ResponseName = GetType().Name;
		}

		public string Message { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "Message")
			{
				Message = r.StringValue;
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
