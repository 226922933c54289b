/*
 * Turns the NodeVersion field into a System.Version and passes other fields to the base loader.
 */
using System;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class NodeVersionRO : DeviceRO, IDeviceRO
	{
		public NodeVersionRO()
		{
			ResponseName = GetType().Name;
		}

		public Version Version { get; set; }

		public override void Load(ResponseField r)
		{
			if (r.FieldName == "NodeVersion")
			{
				// System.Version needs at least two parts, so values with fewer than two dots get
				// a leading zero. For example, "5" becomes 0.5 and "3.12" becomes 0.3.12.
				if (r.StringValue.Count(c => c == '.') < 2)
				{
					Version = new Version("0." + r.StringValue);
				}
				else
				{
					Version = new Version(r.StringValue);
				}
			}
			else
			{
				base.Load(r);
			}
		}
	}
}
