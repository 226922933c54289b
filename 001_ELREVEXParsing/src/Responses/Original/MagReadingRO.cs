/*
 * Base class for magnetometer readings. It adds a mag type, a display name and an altitude that
 * turns the device's invalid-altitude markers into NaN.
 */
using System;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
	public class MagReadingRO : ReadingRO
	{
		#region Fields
		private double _altitude;

		protected static string InvalidAltitude = "599.99";
		protected static string InvalidAltitude2 = "599.9";

		#endregion Fields

		#region Properties
		public MagType MagType { get; set; }
		public string MagName { get; set; }

		public double Altitude
		{
			get { return _altitude; }
			set { _altitude = value; }
		}

		#endregion Properties

		#region Methods

		public void SetAltitude(string s)
		{
			Altitude = InterpretAltitude(s);
		}


		public static double InterpretAltitude(string alt)
		{
			// Leading and trailing '+' and '0' are trimmed before the comparison. So "+0599.990"
			// becomes "599.99" and "0599.90" becomes "599.9", and both give NaN, as does any "--".
			// Valid values are parsed from the untrimmed text.
			var a = alt.Trim('+', '0');

			if (a == InvalidAltitude || a == InvalidAltitude2 || a.Contains("--"))
			{
				return double.NaN;
			}
			else
			{
				return Parser.DoubleParse(alt);
			}
		}
		#endregion Methods
	}
}
