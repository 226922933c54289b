/*
 * Reads a transceiver position reply into the GPSRO position members plus satellite count, track,
 * speed and HDOP. Latitude and longitude are parsed directly as numbers, with no ddmm.mmmm
 * conversion like the NMEA replies get. Time goes through Parser's mag date conversion with the
 * flag false. Every other name goes to the base loader.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Responses.Gps;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TxcvrPositionRO :  GPSRO , IDeviceRO
    {
        #region Instance Fields
        public int SatelliteCount { get; set; }
        public double Track { get; set; }
        public double Speed { get; set; }
        public double Hdop { get; set; }

        #endregion

        #region Constructors

        public TxcvrPositionRO ()
        {
            ResponseName = GetType().Name;
        }
        #endregion

        #region Methods

        public override void Load (ResponseField r)
        {
            switch (r.FieldName)
            {
                    case "Time":
                    // Unlike the NMEA replies, the time is not put on today's date; Parser builds
                    // the whole DateTime from the text.
                    Time = Parser.ConvertMagDateStringToDateTime(r.StringValue, false);
                    break;

                case "Latitude" :
                    // double.Parse uses MagCulture and throws on empty text, unlike the
                    // Parser calls below that fall back to zero.
                    Latitude = double.Parse(r.StringValue, Utils.MagCulture);
                    break;
                case "Longitude":
                    Longitude = double.Parse(r.StringValue, Utils.MagCulture);
                    break;

                case "Speed":
                    Speed = Parser.DoubleParse(r.StringValue, 0);
                    break;

                case "HDOP":
                    Hdop = Parser.DoubleParse(r.StringValue, 0);
                    break;

                case "Track":
                    Track = Parser.DoubleParse(r.StringValue, 0);
                    break;

                case "SatelliteCount":
                    int count;
                    // int.TryParse gives 0 for blank or non-numeric text; returning here instead
                    // of break has the same effect.
                    SatelliteCount = int.TryParse(r.StringValue, out count) ? count : 0;
                    return;

                default:
                base.Load(r);
                    break;

            }
        }

        #endregion
    }
}
