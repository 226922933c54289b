/*
 * Reads the firmware checksum by overriding the whole field-collection loop instead of Load. Each
 * non-checksum field is handed to base.Load.
 */
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class FirmwareChecksumRO : DeviceRO, IDeviceRO
	{
		public FirmwareChecksumRO()
		{
			ResponseName = GetType().Name;
		}

		public string Checksum { get; set; }

		public override void LoadFromResponseFields(Collection<ResponseField> responseFields)
		{
			foreach(var i in responseFields)
			{
				if (i.FieldName == "Checksum")
				{
					// Stored as raw text with no blank check, so a later Checksum field overwrites
					// an earlier one.
					Checksum = i.StringValue;
				}
				else
				{
					base.Load(i);
				}
			}
		}
	}
}
