/*
 * Fills a GGA fix response one parsed field at a time. Load returns at once for a field whose text
 * is null, empty or whitespace, so that member keeps its earlier or default value. Other fields
 * are matched by name. Positions go through the GPSRO ddmm converter and Time through its UTC time
 * builder. Counts use int.TryParse with a zero fallback, and the remaining numbers use
 * Parser.DoubleParse. Unlike most responses here, an unknown field name is logged as a GPS error
 * and dropped, not handed to the base loader.
 */
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Parsing;


namespace ELREVEX.Parsing.Responses.Gps
{
    public class GPSGGARO : GPSRO, IDeviceRO
    {
        #region Instance Fields

        public double Altitude;
        public string AltitudeUnit;
        public string Checksum;
        public string DGPSStationID;
        public int FixQuality;
        public double GeoidHeight;
        public string GeoidHeightUnit;
        public double HorizontalDilution;
        public double LastDGPSUpdate;
        public int SatelliteCount;

        #endregion Instance Fields

        #region Constructors

        public GPSGGARO()
        {
            ResponseName = GetType().Name;
        }

        #endregion Constructors

        #region Methods

        public override void Load(ResponseField r)
        {
            // A blank field leaves the member untouched, so a blank FixQuality stays 0 and a blank
            // Latitude keeps whatever an earlier Load set.
            if (string.IsNullOrWhiteSpace(r.StringValue))
            {
                return;
            }

            switch (r.FieldName)
            {
                case "Time":
                    Time = ConvertGPSTimeStringToDateTime(r.StringValue);
                    return;

                case "Latitude":
                    // The ddmm.mmmm text becomes unsigned decimal degrees; the hemisphere is kept
                    // apart in LatitudeDirection.
                    Latitude = ConvertNMEAPositionToDegrees(r.StringValue);
                    return;

                case "LatDirection":
                    LatitudeDirection = r.StringValue;
                    return;

                case "Longitude":
                    Longitude = ConvertNMEAPositionToDegrees(r.StringValue);
                    return;

                case "LonDirection":
                    LongitudeDirection = r.StringValue;
                    return;

                case "FixQuality":
                    int fixquality;
                    // Non-numeric text such as "x" gives 0 rather than throwing.
                    FixQuality = int.TryParse(r.StringValue, out fixquality) ? fixquality : 0;
                    return;

                case "SatelliteCount":
                    int satelliteCount;
                    // Same zero fallback as FixQuality, so an unreadable count reads as no
                    // satellites.
                    SatelliteCount = int.TryParse(r.StringValue, out satelliteCount) ? satelliteCount : 0;
                    return;

                case "HorizontalDilution":
                    HorizontalDilution = r.StringValue == string.Empty ? 0 : Parser.DoubleParse(r.StringValue);
                    return;

                case "Altitude":
                    Altitude = r.StringValue == string.Empty ? 0 : Parser.DoubleParse(r.StringValue);
                    return;

                case "AltitudeUnit":
                    AltitudeUnit = r.StringValue;
                    return;

                case "GeoidHeight":
                    GeoidHeight = r.StringValue == string.Empty ? 0 : Parser.DoubleParse(r.StringValue);
                    return;

                case "GeoidHeightUnit":
                    GeoidHeightUnit = r.StringValue;
                    return;

                case "LastDGPSUpdate":
                    LastDGPSUpdate = r.StringValue == "" ? 0 : Parser.DoubleParse(r.StringValue);
                    return;

                case "DGPSStationID":
                    DGPSStationID = r.StringValue;
                    return;

                case "Checksum":
                    Checksum = r.StringValue;
                    return;

                case "SentenceName":
                    SentenceName = r.StringValue;
                    return;
                // This Load never calls base.Load, so no DeviceRO member is set from a GGA field
                // list.
                default:
                    Logger.WriteLine("Unexpected field was parsed. Template doesn't match expected GPS Response", LogCategory.GpsError);
                    return;
            }
        }

        #endregion Methods
    }
}
