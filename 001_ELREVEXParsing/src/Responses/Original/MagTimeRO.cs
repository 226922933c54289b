/*
 * Parses the MagTime field into a DateTime and passes other names to the base loader. Unlike most
 * responses here, it has no blank-value guard.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class MagTimeRO : DeviceRO, IDeviceRO, ITimeRO
	{
		public MagTimeRO()
		{
			ResponseName = GetType().Name;
		}

		public DateTime Time { get; set; }

		public override void Load(ResponseField r)
		{
			if (r.FieldName == "MagTime")
			{
				Time = Parser.ConvertMagDateStringToDateTime(r.StringValue);
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
