/*
 * Turns a stream of device text into response objects. Parse appends each chunk to the unfinished
 * text in CurrentLine and splits off complete lines into Lines. For each pending line it picks the
 * first matching template, checks the checksum when the template has one, and lets the template
 * build a response. Unfinished text, and lines a template cannot yet finish, stay in these two
 * fields for the next call, so one Parser instance holds the state of one stream. Static helpers
 * cover XOR checksums, number parsing, date strings and byte conversions.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Parsing.Responses;
using ELREVEX.Infrastructure.Logging;


namespace ELREVEX.Parsing
{
    public class Parser : IParser
    {
        /// <summary>
        /// Order matters here, because FindMatchingTemplate takes the first template whose IsMatch
        /// accepts a line.
        /// </summary>
        public List<Template> Templates { get; set; } = new List<Template>();

        /// <summary>
        /// Holds the text after the last line break until more input completes it.
        /// </summary>
        protected string CurrentLine;

        protected static Regex SeaSpyGradiometerPrefixRegEx = new Regex(@"^[F|R]T:(.):(\s?)(.*)");
        protected static Regex ExplorerGradiometerPrefixRegEx = new Regex(@"^[0|1]:(\s?)(.*)");

        /// <summary>
        /// Prompts arrive without a line ending, so a buffer ending in any of these gets CRLF
        /// appended and is split off as a line.
        /// </summary>
        protected static string[] PromptEnds = new string[] { "->", "gain?", "(y/n):", "(Y/N)?", "now? (y/n)", "Enter field (uT)", "Enter current depth (0000m):", "(yymmddhhmmss)", "(uT)>" };

        public const string InvalidChecksum = "XX";

        public const char ChecksumDelimiter = '*';

        protected Collection<string> Lines = new Collection<string>();

        public Collection<IDeviceRO> Parse(DateTime timeReceived, string input)
        {
            CurrentLine += input;
            CurrentLine = AddLineBreaksToPrompts(CurrentLine);

            // BreakIntoLines adds the complete lines to Lines and returns the unfinished tail,
            // which becomes the new CurrentLine.
            CurrentLine = Parser.BreakIntoLines(CurrentLine, ref Lines);

            // Lines that a template left unparsed stay in Lines and are tried again when the next
            // chunk arrives.
            return ParseLinesIntoResponses(timeReceived, Lines);
        }

        /// <summary>
        /// Replaces/removes any non-comma-separated characters in the input string
        /// that have a value of 128 or higher (i.e. extended ASCII).
        /// </summary>
        /// <param name="str">The source string.</param>
        /// <returns>The same string, sans the extended ASCII characters.</returns>
        /// <remarks>
        /// This is specifically intended to filter the S5 strings received from a
        /// proton magnetometer when it's in vehicle display mode, as we've received
        /// at least one instance where there's a '0x95' character at the end of the
        /// field. Source: https://www.ascii-code.com/
        /// </remarks>
        public static string FilterExtendedAsciiChars(string str)
        {
            StringBuilder sb = new StringBuilder(str.Length);

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                // Characters at 128 or above are dropped rather than replaced, so the result can
                // be shorter than the input.
                if (c < 128)
                {
                    sb.Append(c);
                    continue;
                }
            }

            return sb.ToString();
        }

        private string AddLineBreaksToPrompts(string input)
        {
            // Only the end of the whole buffer is checked, so a prompt is recognised only when it
            // is the last text received; for example "...now? (y/n)" gets "\r\n" appended.
            if (PromptEnds.Any(input.EndsWith))
            {
                input += "\r\n";
            }
            return input;
        }

        private static string BreakIntoLines(string input, ref Collection<string> lines)
        {
            var lineEndIndex = input.IndexOf('\n');

            while (lineEndIndex >= 0)
            {
               var gradiometerCharIndex = Parser.SkipGradiometerPrefix(input);
               // The prefix offset is taken from the start of the remaining buffer, which is the
               // start of this line, and the CR before the LF is trimmed.
               lines.Add(input.Substring(gradiometerCharIndex, lineEndIndex - gradiometerCharIndex).Trim('\r'));
               // Cutting at the LF and then trimming leading CR and LF characters also drops blank
               // lines, so "A\r\n\r\nB\r\nC" yields A and B and returns "C".
               input = input.Substring(lineEndIndex).TrimStart('\r', '\n');
               lineEndIndex = input.IndexOf('\n');
            }

            return input;
        }

        private static string BreakIntoLines2(string input, ref List<string> lineList)
        {
            //if a line is missing a return
            var lines = input.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Decides whether the last piece is a complete line or leftover text: "A\nB" adds A
            // and returns "B", while "A\nB\n" adds both lines and returns an empty string.
            bool endsWithReturn = input.Last() == '\n';

            for (int i = 0; i < lines.Length; i++)
            {
                if ((i < lines.Length - 1) | endsWithReturn)
                {
                    lineList.Add(TrimGradiometerPrefix(lines[i]).Trim('\r', '\n'));
                }

                //last element is missing return, so leave that as leftover characters
                else return lines.Last();
            }

            return "";
        }

        private static string TrimGradiometerPrefix(string input)
        {
            var start = Parser.SkipGradiometerPrefix(input);
            return input.Substring(start);
        }

        private static int SkipGradiometerPrefix(string input)
        {
            if (Parser.SeaSpyGradiometerPrefixRegEx.IsMatch(input))
            {
                // GetGroupNumbers describes the pattern, not this input: group 0 plus three groups
                // gives 4, so any match returns 5.
                var matchGroups = Parser.SeaSpyGradiometerPrefixRegEx.GetGroupNumbers();
                if (matchGroups.Length == 4)
                {
                    //start after end of prefix "FT:6: " or "RT:6: "
                    return 5;
                }

                if (matchGroups.Length == 3)
                {
                    return 4;
                }
            }

            if (Parser.ExplorerGradiometerPrefixRegEx.IsMatch(input))
            {
                //start after end of prefix "0: "
                return 2;
            }

            return 0;
        }

        private Collection<IDeviceRO> ParseLinesIntoResponses(DateTime timeReceived, Collection<string> lines)
        {
            var responses = new Collection<IDeviceRO>();

            while (lines.Count > 0)
            {
                // The loop always works on the first pending line; the two error branches remove
                // it, and in the template branch the loop only moves on if the template's Parse
                // takes lines out of the collection.
                var matchedTemplate = FindMatchingTemplate(lines[0]);
                if (matchedTemplate == null)
                {
                    responses.Add(new UnrecognizedResponseRO()
                    {
                        TimeReceived = timeReceived,
                        ErrorMessage = "No matching template",
                        MatchedTemplate = string.Empty,
                        Line = lines[0]
                    });

                    lines.RemoveAt(0);
                }
                else if (matchedTemplate.HasChecksum && !IsCheckSumValid(lines[0], matchedTemplate.ChecksumStart))
                {
                    var response = new ResponseChecksumErrorVO()
                    {
                        TimeReceived = timeReceived,
                        ErrorMessage = "Checksum error",
                        MatchedTemplate = matchedTemplate.TemplateName,
                        Line = lines[0]
                    };

                    lines.RemoveAt(0);

                    responses.Add(response);
                }
                else
                {
                    var parsedObject = matchedTemplate.Parse(lines);
                    if (parsedObject == null)
                    {
                        // On a null result the loop stops, and the remaining lines, this one
                        // included, stay in the collection for the next call.
                        break;
                    }

                    parsedObject.TimeReceived = timeReceived;
                    responses.Add(parsedObject);
                }
            }

            return responses;
        }

        private void LogError(string errorMessage, string errorInput)
        {
            Logger.WriteLine(errorMessage + " - " + errorInput, LogCategory.Warning);
        }

        private Template FindMatchingTemplate(string line)
        {
            return Templates.FirstOrDefault(t => t.IsMatch(line));
        }

        public List<Template> ReplaceTemplates(Predicate<Template> deleteCriterion, List<Template> templates)
        {
            // The list is copied first so that passing Templates itself still adds back every
            // given template after RemoveAll has shrunk it.
            var templatesToAdd = new List<Template>(templates);
            Templates.RemoveAll(deleteCriterion);
            Templates.AddRange(templatesToAdd);

            return Templates;
        }

        public static string CalcChecksum(string str, int checkSumStart)
        {
            if (str == null || str.Length < 3) { return InvalidChecksum; }

            // XOR of every UTF-16 code unit from checkSumStart up to the first '*' or the end of
            // the string; for example "AB*" from index 0 gives 0x41 ^ 0x42 = 0x03, formatted as
            // "03", and values above 0xFF print with more than two digits.
            ushort checkSum = (ushort)str[checkSumStart];
            for (int i = checkSumStart + 1; i < str.Length && str[i] != ChecksumDelimiter; i++)
            {
                checkSum = (ushort)(checkSum ^ (ushort)str[i]);
            }
            
            return checkSum.ToString("X2");
        }

        public static bool IsCheckSumValid(string sentence, int checksumStart)
        {
            if (sentence == null || sentence.Length < 3) { return false; }

            // The '*' is searched for from index 2 on, and two characters must follow it; a
            // missing '*' gives a start of 0. For example "$AB*03" with checksumStart 1 finds '*'
            // at 3, reads "03" and compares it with CalcChecksum's "03".
            var start = sentence.IndexOf(ChecksumDelimiter, 2) + 1;
            if (start < 1 || start + 2 > sentence.Length) { return false; }

            // The comparison is exact, so lowercase hex digits in the sentence fail against
            // CalcChecksum's uppercase result.
            return sentence.Substring(start, 2) == CalcChecksum(sentence, checksumStart);
        }

        public static bool TryParse3ByteInt(string s, out int i)
        {
            // Appending "00" puts the three bytes at the top of an int, so the sign bit comes from
            // the field itself: "FFFFFF" gives -256 / 256 = -1 and "000010" gives 4096 / 256 = 16.
            // More than six digits overflow and return false.
            s = s + "00";
            if (int.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out int result))
            {
                i = result / 256;
                return true;
            }

            i = 0;
            return false;
        }

        public static DateTime ConvertTransceiverDateStringToDateTime(string dateString)
        {
            // Reads fixed positions: year 0–3, month 5–6, day 8–9, a three-digit number at 11–13
            // that is passed first to the converter, then hour 16–17, minute 19–20, second 22–23
            // and milliseconds 25–27. A shorter string throws.
            int year = Convert.ToInt32(dateString.Substring(0, 4));
            int month = Convert.ToInt32(dateString.Substring(5, 2));
            int day = Convert.ToInt32(dateString.Substring(8, 2));
            int hour = Convert.ToInt32(dateString.Substring(16, 2));
            int minute = Convert.ToInt32(dateString.Substring(19, 2));
            int second = Convert.ToInt32(dateString.Substring(22, 2));
            int millisecond = Convert.ToInt32(dateString.Substring(25, 3));

            return MagJulianDateConverter.ConvertToDate(Convert.ToInt32(dateString.Substring(11, 3)), year, month, day, hour, minute, second, millisecond);
        }

        public static DateTime ConvertMagDateStringToDateTime(string jDateString, bool fixLeapYearError = true)
        {
            // The two-digit year is read as 20xx. The day number is at 3–5, the hour at 7–8, the
            // minute at 10–11 and the second at 13–14, and everything from index 16 on is the
            // fraction.
            int year = Convert.ToInt32(jDateString.Substring(0, 2)) + 2000;
            int jDay = Convert.ToInt32(jDateString.Substring(3, 3));
            int hour = Convert.ToInt32(jDateString.Substring(7, 2));
            int minute = Convert.ToInt32(jDateString.Substring(10, 2));
            int second = Convert.ToInt32(jDateString.Substring(13, 2));
            string ycsString = jDateString.Substring(16);
            // The fraction becomes milliseconds from its first three digits, padded on the right:
            // "5" gives 500, "12" gives 120 and "1234" gives 123.
            int ycs = int.Parse(ycsString.Length > 3 ? ycsString.Substring(0, 3) : ycsString.PadRight(3, '0'));

            DateTime utcTime = MagJulianDateConverter.ConvertToDate(jDay, year, fixLeapYearError);

            // Only the calendar date comes from the converter; the time comes from the parsed
            // fields and is marked as UTC.
            return new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, hour, minute, second, ycs, DateTimeKind.Utc);
        }

        public static LongDeflectSetting LongDeflectParse(string longDeflectString)
        {
            // Matching ignores case and surrounding spaces, and any text not listed falls back to
            // AutoOn, the same as "auto-on".
            switch (longDeflectString.ToLower().Trim())
            {
                case "auto-on (cmd:k)":
                case "auto-on":
                    return LongDeflectSetting.AutoOn;
                case "disabled (cmd:k)":
                case "disabled":
                    return LongDeflectSetting.Disabled;
                case "always on":
                case "forced on":
                case "always on (cmd:k)":
                    return LongDeflectSetting.ForcedOn;
                default:
                    return LongDeflectSetting.AutoOn;
            }
        }

        double IParser.DoubleParse(string s)
        {
            return DoubleParse(s);
        }

        public static int IntParse(string s)
        {
            // Throws on text that MagCulture cannot read; leading colons are removed first, so
            // ":42" gives 42.
            return int.Parse(StripColon(s), Utils.MagCulture);
        }

        public static int IntParse(string s, int fallback)
        {
            // This fallback overload parses with the current culture, unlike the others, which use
            // MagCulture.
            return int.TryParse(StripColon(s), out int result) ? result : fallback;
        }

        public static double DoubleParse(string s)
        {
            // Returns NaN instead of throwing, so callers have to test the result with
            // double.IsNaN.
            return double.TryParse(StripColon(s), Utils.MagCulture, out double result) ? result : double.NaN;
        }

        public static double DoubleParse(string s, double fallback)
        {
            return double.TryParse(StripColon(s), Utils.MagCulture, out double result) ? result : fallback;
        }

        public static string StripColon(string num)
        {
            // Removes every leading colon, so "::5" becomes "5"; colons anywhere else stay.
            return num.TrimStart(':');
        }

        public static bool BoolParse(string input)
        {
            var lower = input.ToLower();
            // The false values are checked first, and any text in neither list, such as "yes" or
            // an empty string, also gives false.
            return lower == "off" || lower == "0" || lower == "false"
                ? false
                : lower == "on" || lower == "true" ||
                  lower == "enabled" || lower == "passed" ||
                  lower == "connected" || lower == "1" || lower == "e";
        }

        public static float FloatFrom4Bytes(byte[] bytes, int i)
        {
            if (bytes.Length < i + 4) return 0;

            // BitConverter uses the machine's byte order, so the bytes are read in the order they
            // are stored; fewer than four bytes give 0.
            return BitConverter.ToSingle(new[] { bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3], }, 0);
        }

        public static float FloatFrom4BytesReversed(byte[] bytes, int start)
        {
            if (bytes.Length < start + 4) return float.NaN;

            // The bytes are reversed, so on little-endian hardware this reads a big-endian float;
            // fewer than four bytes give NaN rather than 0.
            return BitConverter.ToSingle(new[] { bytes[start+3], bytes[start + 2], bytes[start + 1], bytes[start],}, 0);
        }

        public static int IntFrom3Bytes(byte[] bytes, int start)
        {
            if (bytes.Length <= start + 2) return 0;

            // Reads a big-endian 24-bit signed value: the first byte is the most significant, and
            // its top bit fills the fourth byte. On little-endian hardware FF FF FE gives -2 and
            // 00 01 00 gives 256; fewer than three bytes give 0.
            var signByte = bytes[start] > 127 ? (byte)0xFF : (byte)0x00;
            return BitConverter.ToInt32(new[] {bytes[start + 2], bytes[start + 1], bytes[start], signByte }, 0);
        }

        /// <summary>
        /// Converts the provided string to the specified, scaled double. The string's value
        /// is assumed to be in hexadecimal.
        /// </summary>
        /// <param name="response">The string to convert.</param>
        /// <param name="factor">The scale factor (i.e. not rounded to 1) to use for the result.</param>
        /// <param name="fieldName">The name to report if an error arises; null otherwise.</param>
        /// <returns>A scaled number based on the provided string and scaling factor.</returns>
        /// <exception cref="Exception">Thrown if <paramref name="response"/> cannot be parsed
        /// into an unsigned 32-bit integer.</exception>
        private static double ConvertScaledHexStringToDouble(string response, double factor, string fieldName)
        {
            try
            {
                // Any failure during the conversion is thrown again through
                // ThrowBadFieldValueException with the field name.
                return response.HexToUInt32() * factor;
            }
            catch
            {
                Parser.ThrowBadFieldValueException(fieldName);
                return double.NaN; // unreachable code but the compiler doesn't know this
            }
        }

        private static double ConvertSensorStringToDouble(string response, double factor, string fieldName)
        {
            // Parses with the current culture, not MagCulture; for example "12.5" with factor 2
            // gives 25, and text that cannot be parsed throws.
            if (double.TryParse(response, out double result))
            {
                result *= factor;
            }
            else
            {
                Parser.ThrowBadFieldValueException(fieldName);
            }

            return result;
        }

        public static void ThrowBadFieldValueException(string fieldName)
        {
            throw new Exception($"Unexpected value in response fields for {fieldName}.");
        }
    }
}
