/*
 * Fills an RMC response field by field. Load drops blank fields and converts positions through the
 * GPSRO helpers. Speed, track and variation go through ParseDoubleString with a zero fallback.
 * Time and Date are built separately: Time puts the sentence's clock on today's UTC date, and Date
 * turns the ddmmyy field into a UTC midnight in the 2000s. Names the switch does not match go on
 * to the base loader.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;


namespace ELREVEX.Parsing.Responses.Gps
{
    public class GPSRMCRO : GPSRO, IDeviceRO
    {
        #region Instance Fields

        public string Checksum;
        public DateTime Date;
        public double MagneticVariation;
        public string MagneticVariationDirection;
        public string Mode;
        public double Speed;
        public string Status;
        public double Track;

        #endregion Instance Fields

        #region Constructors

        public GPSRMCRO()
        {
            ResponseName = GetType().Name;
        }

        #endregion Constructors

        #region Properties

        public string ResponseName { get; set; }

        #endregion Properties

        #region Methods

        public override void Load(ResponseField r)
        {
            // A blank field returns before the switch and keeps whatever value was set before.
            if (string.IsNullOrWhiteSpace(r.StringValue))
            {
                return;
            }

            switch (r.FieldName)
            {
                case "Time":
                    Time = ConvertRMCTimeToDateTime(r.StringValue);
                    return;

                case "Status":
                    Status = r.StringValue.IsNullOrEmpty() ? "V" : r.StringValue;
                    return;

                case "Latitude":
                    // Converted from ddmm.mmmm to unsigned degrees; the sign comes from
                    // LatitudeDirection through GPSRO.LatitudeSign.
                    Latitude = ConvertNMEAPositionToDegrees(r.StringValue);
                    return;

                case "LatitudeDirection":
                    LatitudeDirection = r.StringValue;
                    return;

                case "Longitude":
                    Longitude = ConvertNMEAPositionToDegrees(r.StringValue);
                    return;

                case "LongitudeDirection":
                    LongitudeDirection = r.StringValue;
                    return;

                case "Speed":
                    // Unreadable text gives 0 here rather than an exception, unlike the GGA
                    // loader's Parser.DoubleParse.
                    Speed = ParseDoubleString(r.StringValue);
                    return;

                case "Track":
                    Track = ParseDoubleString(r.StringValue);
                    return;

                case "Date":
                    // Date holds only the calendar day, while Time carries the clock on today's
                    // date; the two are not combined here.
                    Date = ConvertRMCDateToDateTime(r.StringValue);
                    return;

                case "MagneticVariation":
                    MagneticVariation = ParseDoubleString(r.StringValue);
                    return;

                case "MagneticVariationDirection":
                    MagneticVariationDirection = r.StringValue;
                    return;

                case "Mode":
                    Mode = r.StringValue.IsNullOrEmpty() ? "A" : r.StringValue;
                    return;

                case "Checksum":
                    Checksum = r.StringValue;
                    return;

                // SentenceName and Unknown are consumed without storing anything, so they never
                // reach base.Load.
                case "SentenceName":
                case "Unknown":
                    return;
            }
            base.Load(r);
        }

        /// <summary>
        /// Reads day, month and two-digit year from the first six characters as ddmmyy. The century
        /// is fixed as 20, so yy always becomes 20yy, returned with UTC kind. Empty text returns
        /// the current UTC time instead. Short text, non-digits or an impossible day or month are
        /// rethrown as an Exception that quotes the text.
        /// </summary>
        private DateTime ConvertRMCDateToDateTime(string rmcDate)
        {
            if (rmcDate.IsNullOrEmpty())
            {
                return DateTime.UtcNow;
            }
            try
            {
                int day = int.Parse(rmcDate.Substring(0, 2));
                int month = int.Parse(rmcDate.Substring(2, 2));
                int year = int.Parse("20" + rmcDate.Substring(4, 2));

                var utcDate = new DateTime(year, month, day);
                return DateTime.SpecifyKind(utcDate, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                throw new Exception($"Date not valid in NMEA RMC sentence \"{rmcDate}\".", ex);
            }
        }

        /// <summary>
        /// Joins today's UTC date with the hhmmss clock from the sentence. Empty text returns
        /// DateTime.UtcNow, and any parse failure is wrapped in an Exception.
        /// </summary>
        private DateTime ConvertRMCTimeToDateTime(string sReadingTime)
        {
            //------------------------------------------------------
            // This sReadingTime is from RMC response.

            if (sReadingTime.IsNullOrEmpty())
            {
                return DateTime.UtcNow;
            }


            string sDate;
            string sTime;

            DateTime tmpDateTime;

            try
            {
                tmpDateTime = DateTime.UtcNow;
                sDate = tmpDateTime.ToShortDateString();
                // Substring(4) keeps seconds and any fraction, so "123519.50" becomes
                // "12:35:19.50"; text shorter than four characters throws.
                sTime = sReadingTime.Substring(0, 2) + ":" + sReadingTime.Substring(2, 2) + ":" + sReadingTime.Substring(4);

                // Both the short date from ToShortDateString and this parse use the current
                // culture, so the round trip depends on that culture reading its own short date
                // format.
                tmpDateTime = Convert.ToDateTime(sDate + " " + sTime);

                // This kind is actually required for proper display in Nautical Chart!
                tmpDateTime = DateTime.SpecifyKind(tmpDateTime, DateTimeKind.Utc);
            }
            catch (Exception x)
            {
                throw new Exception("ConvertGPSTimeToDateTime() failed.", x);
            }
            return tmpDateTime;
        }

        /// <summary>
        /// Bad or empty text gives zero rather than throwing; parsing uses MagCulture.
        /// </summary>
        protected double ParseDoubleString(string s)
        {
            double i;
            return !double.TryParse(s, Utils.MagCulture, out i) ? 0 : i;
        }

        #endregion Methods
    }
}
