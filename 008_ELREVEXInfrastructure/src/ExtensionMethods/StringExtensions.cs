using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// Unknown names and null fall back to Solid; matching is case sensitive.
        /// </summary>
        public static DashStyle ToDashStyle(this string dashStyle)
        {
            switch (dashStyle)
            {
                case "Solid":
                    return DashStyles.Solid;
                case "Dash":
                    return DashStyles.Dash;
                case "Dot":
                    return DashStyles.Dot;
                case "DashDot":
                    return DashStyles.DashDot;
                case "DashDotDot":
                    return DashStyles.DashDotDot;
                default:
                    return DashStyles.Solid;
            }
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static byte[] ToAsciiByteArray(this string theString)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(theString);
        }

        public static bool IsIn(this string theString, string container)
        {
            // Argument order is reversed: this asks whether container contains theString, so
            // "b".IsIn("abc") is true. Throws if container is null.
            return (container.Contains(theString));
        }

        /// <summary>
        /// Needs exactly 8 hex digits, one 32-bit pattern; other lengths give NaN. Non-hex text of
        /// length 8 throws. Bytes follow machine endianness, so "3F800000" is 1.0 on little-endian.
        /// </summary>
        public static float HexToFloat(this string hexString)
        {
            if (hexString == null || hexString.Length != 8)
                return float.NaN;

            var intVal = uint.Parse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var bytes = BitConverter.GetBytes(intVal);
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Unlike HexToFloat there is no length check; any string that parses as a uint is
        /// reinterpreted as float bits.
        /// </summary>
        public static bool TryHexToFloat(this string hexString, out float result)
        {
            if (TryHexToUInt32(hexString, out var uintVal))
            {
                var bytes = BitConverter.GetBytes(uintVal);
                result = BitConverter.ToSingle(bytes, 0);
                return true;
            }

            result = float.NaN;
            return false;
        }

        public static uint HexToUInt32(this string hexString)
        {
            return uint.Parse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public static bool TryHexToUInt32(this string hexString, out uint result)
        {
            return uint.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// A hex style allows no minus sign, so "FFFFFFFF" parses as -1.
        /// </summary>
        public static bool TryHexToInt32(this string hexString, out int result)
        {
            return int.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Every invalid character becomes stand_in. Reserved names and an empty result are passed
        /// through unchanged.
        /// </summary>
        public static string RemoveInvalidFilenameChars(this string filename, char stand_in = '_')
        {
            foreach (var ch in Path.GetInvalidFileNameChars().ToList())
            {
                filename = filename.Replace(ch, stand_in);
            }

            return filename;
        }

        /// <summary>
        /// Reads hhmmss.sss as one number, as in NMEA. Example: 123456.789 gives 12h 34m 56s 789ms.
        /// The current culture parses the text.
        /// </summary>
        public static bool FloatStringToTimeSpan(this string input, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            TimeSpan retVal = TimeSpan.Zero;

            if (Double.TryParse(input, out double d) && d >= 0.0 && d < 240000.0)
            {
                double hr = Math.Floor(d / 10000);
                double r1 = d - (hr * 10000);
                double min = Math.Floor(r1 / 100);
                double r2 = r1 - (min * 100);
                double sec = Math.Floor(r2);
                double ms = (r2 - sec) * 1000;

                // A field out of range, such as 61 seconds, fails this test. Only minutes above 59
                // return false; the other cases succeed with TimeSpan.Zero.
                if (min < 60 && sec < 60 && ms < 1000 && hr < 24)
                    retVal = new TimeSpan(0, (int)hr, (int)min, (int)sec, (int)ms);
                else
                {
                    if (min > 59)
                        return false;
                }
            }
            else
                return false;

            time = retVal;
            return true;
        }

        public static string Unquote(this string theString)
        {
            if (theString.Length >= 2 && theString.StartsWith("\"") && theString.EndsWith("\""))
            {
                return theString.Substring(1, theString.Length - 2);
            }

            return theString;
        }

        /// <summary>
        /// Spaces become underscores and quotes are doubled. A leading +, -, = or @ gets an
        /// apostrophe so spreadsheets read it as text, not a formula. The cell is always wrapped in
        /// quotes.
        /// </summary>
        public static string CsvSanitize(this string input)
        {
            var output = input.Trim().Replace(" ", "_");

            output = output.Replace("\"", "\"\"");

            // I would make this a regex, but we need to look out for quote marks/spaces and any of the following
            // on the first letter of each cell.:
            // +, -, =, @
            if (output.StartsWith('+')
                || output.StartsWith('-')
                || output.StartsWith('=')
                || output.StartsWith('@'))
            {
                output = "'" + output;
            }

            output = $"\"{output}\"";

            return output;
        }

        // Microsoft Excel does not like reading the \r\n character sequence
        // as embedded within a CSV file; it seems to replace the \r with a space, 
        // leaving the \n . Unquoting and then requoting the text will return
        // back the proper string and wont break Excel.

        public static string CsvEscape(this string value)
        {
            value = value.Replace("\"", @"""""");
            value = $"\"{value}\"";
            return value;
        }

        public static string CsvUnescape(this string value)
        {
            // Only one outer pair of quotes is removed before doubled quotes are collapsed, so
            // this undoes CsvEscape.
            value = value.Unquote().Replace(@"""""", "\"");
            return value;
        }

        /// <summary>
        /// Appends "s" for every count except 1, including 0 and negatives.
        /// </summary>
        public static string Pluralize(this string theString, int count)
        {
            return theString + (count == 1 ? "" : "s");
        }

        public static string DeCamelCap(this string theString, bool makeFirstUpper = false)
        {
            if (string.IsNullOrWhiteSpace(theString)) return theString;

            // A space goes before every capital, so "ABC" becomes "A B C". The strings are rebuilt
            // per character, which is quadratic on long input.
            var retVal = theString.Aggregate("", (s, c) => s + (char.IsUpper(c) ? " " : "") + c).Trim();
            if (makeFirstUpper) retVal = retVal.FirstToUpper();
            return retVal;
        }

        /// <summary>
        /// Lowercases everything after the first character, so "iPhone" becomes "Iphone".
        /// </summary>
        public static string FirstToUpper(this string theString)
        {
            if (string.IsNullOrWhiteSpace(theString)) return theString;
            var retVal = theString.Substring(0, 1).ToUpper();
            return retVal + ((theString.Length > 1) ? theString.Substring(1).ToLower() : "");
        }

        /// <summary>
        /// A string with no zone is read as UTC, and a string with an offset is converted to UTC.
        /// Parsing uses the current culture and throws on bad input.
        /// </summary>
        public static DateTime ToUtc(this string theString)
        {
            return DateTime.Parse(theString, null,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        public static string ConvertControlCharacters(this string inString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in inString)
            {
                const int controlFirst = 0x00;
                const int controlLast = 0x1F;
                // Only 0x00 to 0x1F are converted; DEL (0x7F) passes through unchanged.
                if (controlFirst <= c && c <= controlLast)
                {
                    // Control character detected, replace it with its associated caret notation (i.e. ^D, ^C, etc)
                    // (See http://en.wikipedia.org/wiki/Caret_notation) It's just a simple character mapping

                    // To understand a.) why 64 had to be added and b.) what is happening in general, see this table:
                    // 00 NUL, 01 SOH, 02 STX, 03 ETX, 04 EOT, 05 ENQ, 06 ACK, 07 BEL, 08 BS, 09 HT, 0a NL, 0b VT, 0c NP,
                    // 0d CR, 0e SO, 0f SI, 10 DLE, 11 DC1, 12 DC2, 13 DC3, 14 DC4, 15 NAK, 16 SYN, 17 ETB, 18 CAN, 19 EM,
                    // 1a SUB, 1b ESC, 1c FS, 1d GS, 1e RS, 1f US
                    // NUL, (A) SOH, (B) STX, (C) ETX, (D) EOT, (E) ENQ, (F) ACK, (G) BEL, (H) BS, (I) HT, (J) NL, (K) VT, (L) NP, 
                    // (M) CR, (N) SO, (O) SI, (P) DLE, (Q) DC1, (R) DC2, (S) DC3, (T) DC4, (U) NAK, (V) SYN, (W) ETB, (X) CAN, (Y) EM,
                    // (Z) SUB, (?) ESC, (\) FS, (]) GS, (^) RS, (_) US"
                    // As you can see the requisite A-Z range is actually a subset of the control character section",
                    // and a (uint) that contains a 64+ value will be converted appropriately.
                    sb.AppendFormat($"^{char.ConvertFromUtf32(c + 64 /* add 64, see comment*/)}");
                }
                else
                {
                    // pass non-control characters straight through
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public static TimeSpan ToTimeSpanFromSeconds(this string s)
        {
            // Unparsable text gives zero rather than throwing; parsing uses the current culture.
            if (!double.TryParse(s, out var secs))
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds(secs);
        }

        public static bool ToBool(this string input)
        {
            if (input == null)
                return false;

            var lstr = input.ToLower();

            if (lstr == "off" || lstr == "0" || lstr == "false")
                return false;

            // Any text outside these lists is false; matching ignores case.
            return lstr == "on" || lstr == "enabled" || lstr == "true" || lstr == "1";
        }
    }
}
