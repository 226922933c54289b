/*
 * Base for GPS sentence responses. It holds the shared position and time members and the
 * conversions that subclasses call while loading. ConvertNMEAPositionToDegrees turns ddmm.mmmm
 * text into unsigned decimal degrees, and ConvertGPSTimeStringToDateTime puts an hhmmss clock on
 * today's UTC date. LatitudeSign and LongitudeSign turn a direction letter into 1 or -1 for the
 * caller to apply.
 */
using System;
using System.Globalization;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Parsing;


namespace ELREVEX.Parsing.Responses.Gps
{
    public class GPSRO:DeviceRO
    {
        #region Properties

        public string SentenceName;
        public double Latitude;
        public string LatitudeDirection;
        public double Longitude;
        public string LongitudeDirection;

        public DateTime Time;
        /// <summary>
        /// A null direction counts as north, so only "S" in either case gives -1.
        /// </summary>
        public int LatitudeSign (string latDirection)
        {
            if (latDirection == null)
            {
                latDirection = "N";
            }
            return latDirection.ToUpper() == "S" ? -1 : 1;
        }
        /// <summary>
        /// A null direction counts as east, so only "W" in either case gives -1.
        /// </summary>
        public int LongitudeSign (string longDirection)
        {
            if (longDirection == null)
            {
                longDirection = "E";
            }
            return longDirection.ToUpper() == "W" ? -1 : 1;
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Invariant culture is used both to format today's date and to parse the result, so
        /// "083000" gives 08:30:00 UTC today on any machine; text shorter than four characters
        /// throws.
        /// </summary>
        protected DateTime ConvertGPSTimeStringToDateTime(string sReadingTime)
        {
            var sDate = String.Empty;
            var sTime = String.Empty;

            sDate = DateTime.UtcNow.ToString("d", DateTimeFormatInfo.InvariantInfo);
            sTime = sReadingTime.Substring(0, 2) + ":" + sReadingTime.Substring(2, 2) + ":" + sReadingTime.Substring(4);
            return DateTime.SpecifyKind(Convert.ToDateTime(sDate + " " + sTime, DateTimeFormatInfo.InvariantInfo), DateTimeKind.Utc);
        }

        protected double ConvertNMEAPositionToDegrees(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            // Example: 4807.038 gives 48 degrees and 7.038 minutes, so 48 + 7.038/60 ≈ 48.1173.
            var input = Parser.DoubleParse(s);
            var degrees = Math.Floor(input / 100);
            var minutes = input - (degrees * 100);

            return degrees + (minutes / 60);
        }
        #endregion Methods
    }
}
