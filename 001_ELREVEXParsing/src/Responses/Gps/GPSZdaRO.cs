/*
 * Holds a ZDA time reply as separate parts: the time of day as a TimeSpan, and day, month and year
 * as integers. Load skips blank fields. Each remaining number is read with int.Parse, so
 * non-numeric text throws. The local offset fields are accepted and discarded. GpsTime only reads
 * _gpsTime; nothing in Load assigns it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ELREVEX.Infrastructure.Logging;


namespace ELREVEX.Parsing.Responses.Gps
{
    /// <summary>This response contains UTC time, day, month and year.</summary>
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class GPSZdaRO : DeviceRO, IDeviceRO
    {
        #region "Properties"
        public string Checksum;

        public TimeSpan Time;
        public int Day;
        public int Month;
        public int Year;
        public DateTime _gpsTime;
        public DateTime GpsTime 
        {
            get
            {
                return _gpsTime;
            }
        }

        #endregion "Properties"
        #region Constructors
        public GPSZdaRO ()
        {
            ResponseName = GetType().Name;
        }
        #endregion "Constructors"

        #region "IDeviceRO Interface"

        public override void Load( ResponseField r )
        {
            if( string.IsNullOrWhiteSpace( r.StringValue ) )
            {
                return;
            }

            switch( r.FieldName )
            {
                case "Time":
                    // Padding to ten characters lets short text parse. "123519" becomes
                    // "1235190000", giving 12:35:19 and 0 ms. "123519.25" becomes "123519.250", so
                    // characters 7 to 9 give 250 ms, and index 6, the decimal point, is skipped.
                    string temp = r.StringValue.PadRight( 10, '0' );
                    int hours = int.Parse( temp.Substring( 0, 2 ) );
                    int minutes = int.Parse( temp.Substring( 2, 2 ) );
                    int seconds = int.Parse( temp.Substring( 4, 2 ) );
                    int milliseconds = int.Parse( temp.Substring( 7, 3 ) );
                        
                    Time = new TimeSpan( 0, hours, minutes, seconds, milliseconds );
                        break;

                   
                case "Day":
                    Day = int.Parse( r.StringValue );
                    break;                
                case "Month":
                    Month = int.Parse( r.StringValue );
                    break;                
                case "Year":
                    Year = int.Parse( r.StringValue );
                    break;

                // Both offset fields are matched only so they are ignored; nothing is stored.
                case "LocalTimeOffsetHours":
                    break;

                case "LocalTimeOffsetMinutes":
                    break;

                case "Checksum":
                    Checksum = r.StringValue;
                    break;
            }
        }

        #endregion //"IDeviceRO Interface"
    }



}
