/*
 * Provides CsvHelper type converters that turn field text into values for mapped members.
 * OverrideDateTimeConverter and HemisphereToUtmZoneConverter parse integers and return -1 when the
 * text cannot be read. GemTimeOnlyConverter reads compact HHmmss times with one to three fraction
 * digits. The two Unix converters turn epoch counts into DateTime values, and the seconds
 * converter also writes a DateTime back as epoch seconds.
 */
using System;
using System.Globalization;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using CsvHelper;

namespace ELREVEX.Views.Import
{
	public class OverrideDateTimeConverter : DefaultTypeConverter
	{
		public TimeSpan TimeOffset { get; set; }
		public TimeZoneInfo TimeZone { get; set; }

		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			// Text shorter than two characters has no character at Length - 2 to remove, so it
			// yields -1.
			if (text == null || text.Length < 2)
				return -1;
			// Drops the second-to-last character before parsing: "120.5" becomes "1205" and
			// returns 1205. A failed parse returns -1 instead of throwing.
			if (Int32.TryParse(text.Remove(text.Length - 2, 1), out var valueAsInt))
				return valueAsInt;
			else
				return -1;
		}
	}

	public class GemTimeOnlyConverter : TimeOnlyConverter
	{
		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			if (text == null)
				return base.ConvertFromString(null, row, memberMapData);
			
			// Needs exactly six digits, a dot and one to three fraction digits, so "134502.25"
			// parses to 13:45:02.25; any other shape makes ParseExact throw a FormatException.
			var formats = new string[] { "HHmmss.f", "HHmmss.ff", "HHmmss.fff" };
			// Uses the member's culture DateTimeFormatInfo and falls back to the culture itself.
			var provider = (System.IFormatProvider)memberMapData.TypeConverterOptions.CultureInfo.GetFormat(typeof(System.Globalization.DateTimeFormatInfo))
			  ?? memberMapData.TypeConverterOptions.CultureInfo;
			// With no style configured, DateTimeStyles.None applies, so leading or trailing
			// whitespace is rejected.
			var styles = memberMapData.TypeConverterOptions.DateTimeStyle ?? System.Globalization.DateTimeStyles.None;

			return TimeOnly.ParseExact(text, formats, provider, styles);
		}
	}


	public class HemisphereToUtmZoneConverter : DefaultTypeConverter
	{
		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			if (text == null)
				return -1;
			bool hasHemisphereIndicator = false;
			bool isNorthHemi = false;
			//Detect hemisphere indicator
			string numberOnly = string.Empty;
			// A trailing letter is taken as a hemisphere marker and must be N or S in either case;
			// any other letter throws a TypeConverterException.
			if (text.Length > 0 && Char.IsLetter(text[text.Length - 1]))
			{
				//text ends in a letter, separate letter from number
				numberOnly = text[..^1];
				var hemiLetter = text[text.Length - 1].ToString().ToUpperInvariant();
				if (hemiLetter != "N" && hemiLetter != "S")
					throw new TypeConverterException(this, memberMapData, text, row.Context, $"Could not convert {hemiLetter} to Hemisphere. Expected either 'N' or 'S'");
				
				isNorthHemi = hemiLetter == "N";
				hasHemisphereIndicator = true;
			}
			else
				numberOnly = text; //there's no hemisphere indicator
			


			if (Int32.TryParse(numberOnly, out var valueAsInt))
			{
				if (hasHemisphereIndicator)
				{
					//Flip the sign of the parsed value when it contradicts
					//the hemisphere indicator.
					if (isNorthHemi != Int32.IsPositive(valueAsInt))
						valueAsInt *= -1;
				}
				return valueAsInt;
			}
			// An unparsable number part gives -1. This includes a bare letter such as "N", whose
			// number part is empty.
			return -1;
		}
	}

	public class UnixTimeMillisecondsConverter : DefaultTypeConverter
	{
		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			if (text == null)
				return -1;
			// Accepts exponents, a fraction and thousands separators in invariant culture, so
			// "1,500" means 1.5 seconds after the epoch. The result keeps UnixEpoch's UTC kind,
			// and a null field returns the int -1.
			if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double valueAsDouble))
				return DateTime.UnixEpoch.AddMilliseconds(valueAsDouble);
			else
			{
				var errorString = $"{text} could not be converted to Unix Time (Milliseconds)";
				throw new TypeConverterException(this, memberMapData, text, row.Context, errorString);
			}
		}
	}
	public class UnixTimeSecondsConverter : DefaultTypeConverter
	{
		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			if (text == null)
				return -1;
			// Parses like the milliseconds converter but adds seconds: "90.5" gives the epoch plus
			// 90.5 seconds, in UTC.
			if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double valueAsDouble))
				return DateTime.UnixEpoch.AddSeconds(valueAsDouble);
			else
			{
				var errorString = $"{text} could not be converted to Unix Time (Seconds)";
				throw new TypeConverterException(this, memberMapData, text, row.Context, errorString);
			}
		}
		public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
		{
			if (value == null)
				return base.ConvertToString(null, row, memberMapData);


			if(value is DateTime dateValue)
			{
				// DateTimeOffset treats a Local or Unspecified DateTime as machine-local time and
				// shifts it by that offset before counting; a Utc value is counted as is. Only
				// whole seconds are written.
				var seconds = new DateTimeOffset(dateValue).ToUnixTimeSeconds();
				return seconds.ToString();
			}
			else
			{
				var errorString = $"value could not be converted to Unix Time (seconds)";
				// Any value that is not a DateTime throws a TypeConverterException with empty
				// text.
				throw new TypeConverterException(this, memberMapData, "", row.Context, errorString);
			}
		}
	}
}
