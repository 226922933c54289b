/*
 * Handles parsed magnetometer responses during a file import instead of from a live device. It
 * turns LongReadingRO and SynReadingRO responses into a MagReadingVO held in MagReading, and
 * passes node-list responses to the base handler. ApplyMagReading adjusts the reading's times with
 * the import's offset and time zone, then accepts a reading only if its time is strictly later
 * than the last accepted one and it passes the range limits in ImportSettings. ImportSettings must
 * be set before ApplyMagReading or IsExcluded is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using Prism.Events;
using Unity;

namespace ELREVEX.Communication.Responders
{
    public class MagImportedResponder : MagSyn1Responder, IDeviceResponder
    {
        public GPSGGAReadingVO GpsReading { get; set; }
        public GPSGGAReadingVO LastGpsReading { get; set; }
        public MagReadingVO MagReading { get; set; }
        protected MagReadingVO LastMagReading;
        public MagDataImportArgs ImportSettings { get; set; }

        public MagImportedResponder(IUnityContainer container, IMag mag, IFishGPS fishGps, IGPS boatGps, IProtocolDetector protocolDetector)
            : base(container, mag, fishGps, boatGps, null, null, protocolDetector)
        {
            // Both "last" readings start as Null objects, so the first reading is compared against
            // the Null reading's time.
            LastMagReading = MagReadingVO.Null;
            LastGpsReading = GPSGGAReadingVO.Null;
        }

        public override void HandleResponses( Collection<IDeviceRO>  responses )
        {
            // Both results are cleared before each batch, so any value left afterwards came from
            // this batch.
            MagReading = null;
            GpsReading = null;
            // The base handling runs on the UI dispatcher, and Invoke blocks until it has
            // finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                base.HandleResponses(responses);
            });
        }

        public override bool HandleResponse(IDeviceRO deviceRO)
        {
            // Responses are matched by name. Only the two reading types return true; node lists
            // are handled but return false, like unrecognized or checksum-failed responses.
            switch( deviceRO.ResponseName )
            {
                case "LongReadingRO":
                    ImportLongReadingRO(deviceRO as LongReadingRO);
                    return true;
                case "SynReadingRO":
                    ImportMagArrayReadingRO(deviceRO as SynReadingRO);
                    return true;
                case "SynNodeListRO":
                    HandleMagArrayNodeListResponse(deviceRO as SynNodeListRO);
                    break;
                case "UnrecognizedResponseRO":
                    break;
                case "ResponseChecksumErrorVO":
                    break;
            }

            return false;
        }

        private void ImportLongReadingRO(LongReadingRO rsp)
        {
            // The reading time and received time are set first, then filled out from the response;
            // any exception leaves MagReading null, so a bad response produces no reading.
            MagReadingVO magReading = new MagReadingVO(rsp.ReadingTime) { ReadingTime = rsp.ReadingTime, SystemTime = rsp.TimeReceived };
            try
            {
                CreateMagReadingFromResponse(ref magReading, rsp);
            }
            catch (Exception )
            {
				MagReading = null;
                return;
            }

            MagReading = magReading;
        }

        protected void ImportMagArrayReadingRO(SynReadingRO rsp)
        {
            MagReadingVO magReading = new MagReadingVO(rsp.ReadingTime) { ReadingTime = rsp.ReadingTime, SystemTime = rsp.TimeReceived };
            try
            {
                CreateMagReadingFromResponse(ref magReading, rsp);
            }
            catch (Exception)
            {
				MagReading = null;
                return;
            }

            MagReading = magReading;
        }

        protected bool ApplyMagReading(MagReadingVO mr)
        {
            mr.ReadingTime.AdjustToUtc(ImportSettings.TimeOffset, ImportSettings.TimeZoneInfo);
            mr.GPSTime.AdjustToUtc(ImportSettings.TimeOffset, ImportSettings.TimeZoneInfo);
            mr.SystemTime.AdjustToUtc(ImportSettings.TimeOffset, ImportSettings.TimeZoneInfo);
            // A reading at or before the last accepted time is dropped, so accepted readings are
            // strictly increasing in time and duplicates are skipped.
            if (mr.ReadingTime <= LastMagReading.ReadingTime)
            {
                return false;

            }
            if (IsExcluded(mr))
            {
                return false;
            }
            // The accepted reading becomes the comparison point for the next reading.
            MagReading = mr;
            LastMagReading = mr;
            return true;
        }

        protected bool IsExcluded(MagReadingVO reading)
        {
            // All bounds are inclusive. For example, with MinField 100 and MaxField 200, a field
            // of 200 is kept and 200.1 is excluded; the same holds for StartTime and EndTime.
            return (reading.MagneticField > ImportSettings.MaxField) || (reading.MagneticField < ImportSettings.MinField) ||
                (reading.ReadingTime > ImportSettings.EndTime) || reading.ReadingTime < ImportSettings.StartTime;
        }
    }
}
