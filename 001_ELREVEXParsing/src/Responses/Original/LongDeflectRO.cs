/*
 * Reads one long-deflect setting through Parser.LongDeflectParse. Blank values are ignored and
 * other field names are passed to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class LongDeflectRO : DeviceRO, IDeviceRO
	{
		public LongDeflectRO()
		{
			ResponseName = GetType().Name;
		}

		public LongDeflectSetting LongDeflect { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "LongDeflect")
			{
				LongDeflect = Parser.LongDeflectParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
