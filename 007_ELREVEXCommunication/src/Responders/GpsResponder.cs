/*
 * Routes parsed GPS responses by their response name. Event responses become markers while
 * logging. RMC and GGA sentences are copied into reading value objects and handed to the GPS
 * model. ZDA time responses update the GPS time offset, which GGA loading later uses to date its
 * readings. Each handled response triggers a status refresh, while any other response returns
 * false without one.
 */
using System;
using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using RespGPSMsgs = ELREVEX.Parsing.Responses.Gps;

namespace ELREVEX.Communication.Responders
{
    /// <summary>
    /// Handles GPS related responses
    /// </summary>
    public class GpsResponder : ResponderBase, IGpsResponder
    {
        protected IGPS Gps;
        protected IMarker Marker;

        public GpsResponder(IGPS gps, IMarker marker)
        {
            Gps = gps;
            Marker = marker;
        }

        /// <summary>
        /// Returns true only for the four GPS names, and only after Gps.UpdateStatus has run;
        /// unrecognized, checksum-error and unknown names return false and leave the status
        /// untouched.
        /// </summary>
        public override bool HandleResponse(IDeviceRO rsp)
        {
            switch (rsp.ResponseName)
            {
                case "GPSEVTRO":
                    HandleGpsEvent(rsp);
                    break;
                case "GPSRMCRO":
                    HandleGPSReading(LoadRMCFromResponse(rsp));
                    break;
                case "GPSGGARO":
                    HandleGPSReading(LoadGGAFromResponse(rsp));
                    break;
                case "GPSZdaRO":
                    HandleZdaResponse(rsp as RespGPSMsgs.GPSZdaRO);
                    break;
                case "UnrecognizedResponseRO":
                case "ResponseChecksumErrorVO":
                    return false;
                default:
                    return false;
            }

            Gps.UpdateStatus();
            return true;
        }

        /// <summary>
        /// ZDA response has time, optional. The only useful fields are the gmt time and the time received.
        /// </summary>
        /// <param name="vo"></param>
        private void HandleZdaResponse(RespGPSMsgs.GPSZdaRO vo)
        {
            // A zero month or day would make the DateTime constructor throw, so the previous
            // offset is kept instead.
            if (vo.Month == 0 || vo.Day == 0)
            {
                // GPS sometimes returns empty time. If so, calculation doesn't make sense.
                return;
            }

            DateTime gpsTime = new DateTime(vo.Year, vo.Month, vo.Day, vo.Time.Hours, vo.Time.Minutes, vo.Time.Seconds, vo.Time.Milliseconds);
            DateTime.SpecifyKind(gpsTime, DateTimeKind.Utc);

            // The offset is the GPS time minus the local receipt time: GPS 12:00:05 received at
            // 12:00:03 gives +2 seconds, which GGA loading adds to the current UTC clock.
            Gps.GPSTimeOffset = gpsTime.Subtract(vo.TimeReceived);
        }

        private void HandleGpsEvent(IDeviceRO rsp)
        {
            // Markers are added only while logging is on, and nothing happens when no marker
            // service was supplied.
            if (Gps.IsLogging)
            {
                if (rsp is RespGPSMsgs.GPSEVTRO evt)
                {
                    Marker?.AddGPSEventMarker(evt.MarkerText, evt.TimeReceived);
                }
            }
        }

        private void HandleGPSReading(GPSReadingVO gpsReading)
        {
            Gps.AddReading(gpsReading);
        }

        public GPSGGAReadingVO LoadGGAFromResponse(IDeviceRO rsp)
        {
            GPSGGAReadingVO gpsReading = new GPSGGAReadingVO();

            // The direct cast requires that the caller pass a GGA response; any other type throws
            // InvalidCastException.
            RespGPSMsgs.GPSGGARO response = (RespGPSMsgs.GPSGGARO)rsp;

            gpsReading.Altitude = response.Altitude;
            gpsReading.AltitudeUnit = response.AltitudeUnit;
            gpsReading.DGPSStationID = response.DGPSStationID;
            gpsReading.FixQuality = response.FixQuality;
            gpsReading.GeoidHeight = response.GeoidHeight;
            gpsReading.GeoidHeightUnit = response.GeoidHeightUnit;
            gpsReading.HorizontalDilution = response.HorizontalDilution;
            gpsReading.LastDGPSUpdate = response.LastDGPSUpdate;
            // The sign comes from the direction field rather than the stored value, so an already
            // negative number is not flipped twice.
            gpsReading.Latitude = Math.Abs(response.Latitude) * response.LatitudeSign(response.LatitudeDirection);
            gpsReading.Longitude = Math.Abs(response.Longitude) * response.LongitudeSign(response.LongitudeDirection);
            gpsReading.SatelliteCount = response.SatelliteCount;

            // The GPS time is based on UTC, not GMT, and is only precise to the second. Adjust to the current time, and account for day rollover.
            DateTime gpsLocalTime = DateTime.UtcNow + Gps.GPSTimeOffset;
            DateTime gpsDate = gpsLocalTime.Date;
            // GGA carries only a time of day, so the date comes from the offset-corrected clock.
            // If that clock is just past midnight while the sentence is late evening, the sentence
            // is from the previous day: clock 00:00:02 on day D with sentence time 23:59:59 gives
            // D-1 23:59:59.
            if (gpsLocalTime.TimeOfDay.IsBetween(TimeSpan.FromHours(0), TimeSpan.FromHours(6)) && response.Time.TimeOfDay.IsBetween(TimeSpan.FromHours(18), TimeSpan.FromHours(24)))
            {
                gpsDate = gpsLocalTime.Date.Subtract(TimeSpan.FromDays(1));
            }
            // This is the reverse case: clock 23:59:58 on day D with sentence time 00:00:01 dates
            // the reading to D+1.
            if (gpsLocalTime.TimeOfDay.IsBetween(TimeSpan.FromHours(18), TimeSpan.FromHours(24)) && response.Time.TimeOfDay.IsBetween(TimeSpan.FromHours(0), TimeSpan.FromHours(6)))
            {
                gpsDate = gpsLocalTime.Date.Add(TimeSpan.FromDays(1));
            }
            gpsReading.ReadingTime = gpsDate + response.Time.TimeOfDay;

            // SystemTime keeps the local receipt time, separate from the GPS-derived ReadingTime.
            gpsReading.SystemTime = rsp.TimeReceived;

            return gpsReading;
        }

        public GPSRMCReadingVO LoadRMCFromResponse(IDeviceRO rsp)
        {
            GPSRMCReadingVO gpsReading = new GPSRMCReadingVO();

            RespGPSMsgs.GPSRMCRO response = (RespGPSMsgs.GPSRMCRO)rsp;

            gpsReading.Latitude = Math.Abs(response.Latitude) * response.LatitudeSign(response.LatitudeDirection);
            gpsReading.Longitude = Math.Abs(response.Longitude) * response.LongitudeSign(response.LongitudeDirection);
            // RMC supplies its own date, so Date and Time are copied as given, without the
            // rollover adjustment GGA needs.
            gpsReading.Date = response.Date;
            gpsReading.Time = response.Time;
            gpsReading.Speed = response.Speed;
            gpsReading.Track = response.Track;
            gpsReading.Status = response.Status;
            gpsReading.MagneticVariation = response.MagneticVariation;
            gpsReading.MagneticVariationDirection = response.MagneticVariationDirection;
            gpsReading.SystemTime = rsp.TimeReceived;
            return gpsReading;
        }
    }
}
