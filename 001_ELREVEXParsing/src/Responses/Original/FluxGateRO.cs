/*
 * Converts raw integer X, Y and Z magnetometer counts into scaled values and also reads the
 * reading time.
 */
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class FluxGateRO : ReadingRO, IDeviceRO
	{
		/// <summary>
		/// This is static, so every instance shares it. The first constructor fills it from the
		/// "VectorMag.MagScaleFactor" setting, parsed with Utils.AppSettingsCulture, and later
		/// constructors keep that value. A setting that double.Parse cannot read throws.
		/// </summary>
		protected static double MagScaleFactor { get; set; } = double.NaN;

		public FluxGateRO()
		{
			ResponseName = GetType().Name;
			//If not set yet, get it from the config.
			MagScaleFactor = double.IsNaN(MagScaleFactor) ? double.Parse(Utils.SafeGetAppSetting("VectorMag.MagScaleFactor", "0.0077486038"), Utils.AppSettingsCulture) : MagScaleFactor;
		}

		#region Properties

		public double MagX { get; set; }
		public double MagY { get; set; }
		public double MagZ { get; set; }

		#endregion Properties

		public override void Load(ResponseField r)
		{
			if (string.IsNullOrWhiteSpace(r.StringValue))
			{
				return;
			}

			switch (r.FieldName)
			{
				case "ReadingTime":
					ReadingTime = Parser.ConvertMagDateStringToDateTime(r.StringValue);
					break;
				case "MagX":
					// Only integer text is scaled. For example, 1000 times 0.0077486038 gives
					// 7.7486038. Anything else leaves MagX unchanged.
					if(int.TryParse(r.StringValue, out var magX))
					{
						MagX = magX * MagScaleFactor;
					}
					break;
				case "MagY":
					if (int.TryParse(r.StringValue, out var magY))
					{
						MagY = magY * MagScaleFactor;
					}
					break;
				case "MagZ":
					if (int.TryParse(r.StringValue, out var magZ))
					{
						MagZ = magZ * MagScaleFactor;
					}
					break;
				default:
					base.Load(r);
					break;
			}
		}
	}
}
