/*
 * Implements IUtmConvert by handing the projection math to LatLngUtmConverter, built for WGS 84 on
 * each call, and adds only zone handling around it. That handling covers range checks, optional
 * projection into a zone the caller chooses, and a zone number signed by hemisphere.
 * CentralMeridian gives a zone's centre longitude, which the zone-forcing Forward uses to refuse
 * points too far from the requested zone. Reverse expects a non-negative zone and takes the
 * hemisphere as a separate flag.
 */
using System;

using static ELREVEX.Infrastructure.Geodesy.LatLngUtmConverter;

using GD = ELREVEX.Infrastructure.ExtensionMethods.AngleExtensions;

namespace ELREVEX.Infrastructure.Geodesy
{
    public class UtmConvertDefault : IUtmConvert
    {
        protected const int MinZone = 0;
        protected const int MaxZone = 60;

        /// <summary>
        /// Centre longitude of a 6° zone, ignoring the sign of zone: zone 33 gives 6·32 − 180 + 3 =
        /// 15, and zone 1 gives −177.
        /// </summary>
        public double CentralMeridian(int zone)
        {
            var zoneAbs = Math.Abs(zone);
            return ((6 * (zoneAbs - 1)) - 180) + 3;
        }

        /// <summary>
        /// Drops the last character and parses the rest. Null or unparsable text
        /// gives -1, and an empty string throws.
        /// </summary>
        public int UtmZoneFromString(string zoneString)
        {
            if (zoneString == null) return -1;

            // For "33N" this leaves "33", which parses to 33.
            var minusLetter = zoneString.Remove(zoneString.Length - 1, 1);

            return int.TryParse(minusLetter, out var zone) ? zone : -1;
        }

        public bool Reverse(int zone, bool isNorth, double easting, double northing, ref double lat, ref double lon)
        {
            // Accepts 0 to 60 inclusive and zeroes both outputs otherwise, so a hemisphere-signed
            // negative zone is refused; the hemisphere comes from isNorth instead.
            if (zone < 0 || zone > UtmConvertDefault.MaxZone)
            {
                lat = 0;
                lon = 0;
                return false;
            }

            var converter = new LatLngUtmConverter("WGS 84");
            var latlng = converter.ConvertUtmToLatLng(easting: easting, northing: northing, zoneNumber: zone, isNorth: isNorth);
            lat = latlng.Lat;
            lon = latlng.Lng;

            return true;
        }

        public bool Forward(double lat, double lon, ref int zone, ref double easting, ref double northing)
        {
            // Any exception from the converter is reported as false; the outputs are assigned only
            // after the conversion returns.
            try
            {
                var converter = new LatLngUtmConverter("WGS 84");
                var result = converter.ConvertLatLngToUtm(lat: lat, lng: lon);
                // The zone is positive only for latitudes above 0, so a point exactly on the
                // equator gets a negative zone here.
                zone = lat > 0 ? result.ZoneNumber : -result.ZoneNumber;
                easting = result.Easting;
                northing = result.Northing;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool Forward(double lat, double lon, ref int zone, ref double easting, ref double northing, int? setZone = null)
        {
            // Reset first, so a false return leaves easting and northing at 0 and zone at −1.
            easting = 0; northing = 0; zone = -1;
         
            UtmResult result;
            if(setZone != null)
            {
                var zoneAbs = Math.Abs(value: (int)setZone);
                var zoneCenterLon = CentralMeridian(zoneAbs);
                // Offset from the requested zone's centre, folded into 0..180 by the next line:
                // lon 20 with zone 33 (centre 15) gives 5, and lon 170 with zone 1 (centre −177)
                // gives 347, which folds to 13.
                var zoneDist = lon - zoneCenterLon;

                // Normalize between -180 and 180
                zoneDist = Math.Abs(zoneDist - (360.0 * (Math.Floor((zoneDist + 180.0)/360.0))));

                // Points more than 60° from the requested centre are refused.
                if (zoneDist > 60)
                {
                    return false;
                }

                zone = zoneAbs;

                var converter = new LatLngUtmConverter("WGS 84");
                result = converter.ConvertLatLngToUtm(lat, lon, zoneCenterLon, zone);
            }
            else
            {
                var converter = new LatLngUtmConverter("WGS 84");
                result = converter.ConvertLatLngToUtm(lat, lon);
            }

            // The converter's zone number replaces the one set above and is made negative only for
            // latitudes below 0.
            zone = result.ZoneNumber * ((lat < 0) ? -1 : 1);
            easting = result.Easting;
            northing = result.Northing;

            return true;
            
        }

        public int StandardZone(double lat, double lon)
        {
            return GetStandardZone(lat, lon);
        }
    }

}
