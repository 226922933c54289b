/*
 * Sets IsPowerOn from the IsPowerOn field through Parser.BoolParse. Blank values leave the flag
 * unchanged and other field names go to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class PowerStatusVO : DeviceRO, IDeviceRO
	{
		public PowerStatusVO()
		{
			ResponseName = GetType().Name;
		}

		public bool IsPowerOn { get; set; }

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			if (r.FieldName == "IsPowerOn")
			{
				IsPowerOn = Parser.BoolParse(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
