/*
 * Processes incoming GGA position readings for this GPS source. A reading may first be re-stamped
 * with the survey clock, then checked for time order. Out-of-sequence readings leave the pipeline
 * at that point. The rest update the time and the current position properties. Only valid readings
 * go on to update the last valid position, be stored and logged, and be published as an add event.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using Unity;
using Prism.Events;
using System;

namespace ELREVEX.Model
{
    public class FishGPS : GPSBase, IFishGPS
    {        
        public FishGPS(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, Infrastructure.Geodesy.IGeoCalculator geoCalculator, IDataAccumulatorGPSReading gpsReadings) 
            : base(container, eventAggregator, mag, geoCalculator, gpsReadings)
        {
            Name = "Fish GPS ";
        }
        public void AddReading(GPSGGAReadingVO ggaReading)
        {
            if (Mag.UseTopsideTimestamp)
            {
                // Replacing the device time before validation means the sequence check runs
                // against the topside survey time.
                ggaReading.ReadingTime = SyncMaster.SurveyTime;
            }

            ReadingTimeValidator.CheckReadingTime(ggaReading, out TimeSpan difference, out TimeErrorFlag flag);            
            if (flag != TimeErrorFlag.Ok)
            {                
                HandleOutOfSequenceReading(this, ggaReading, flag);
                return;
            }

            // Time and position properties are updated even when the reading turns out invalid,
            // and only the later steps are skipped.
            UpdateTime(ggaReading);
            UpdateReadingProperties(ggaReading);
            if (ggaReading.IsValid == false)
            {
                return;
            }

            UpdateLastValidPosition();
            // The strict greater-than test drops a reading whose time equals the last stored one
            // from storage and logging, though it is still published below.
            if (IsLogging && ggaReading.ReadingTime > GPSReadings.LastReading.ReadingTime)
            {
                GPSReadings.AddReading(ggaReading);                                                            
                LogReading(ggaReading);
            }

            RaiseGPSDataEvent(ggaReading, DataAction.Add);
        }

        public double GetDistanceBetweenRecentFixes(DateTime t1, DateTime t2)
        {
            // Positions are taken from the accumulated readings at each time, so the result
            // depends on what has been stored.
            GeoPoint point1 = GPSReadings.CalculateRecentFishPosition(t1);
            GeoPoint point2 = GPSReadings.CalculateRecentFishPosition(t2);
            return GeoCalculator.Distance(point1, point2);
        }
        protected void UpdateReadingProperties(GPSGGAReadingVO ggaReading)
        {
            GeoPoint = ggaReading.ToGeoPoint();
            FixQuality = ggaReading.FixQuality;
            SatelliteCount = ggaReading.SatelliteCount;
            // Speed and Track are calculated after GeoPoint has been replaced with this reading's
            // position.
            Speed = CalculateSpeed();
            Track = CalculateTrack();
            FishTrack = Track;
        }
        protected override void HandleOutOfSequenceReading(GPSBase sender, GPSReadingVO gpsReading, TimeErrorFlag flag)
        {
            if (IsLogging)
            {
                // A rejected reading is persisted with an error flag only while logging, and
                // otherwise it is discarded.
                GpsStorage.CreateGPSReading(ref gpsReading, ReadingFlags.Error);
            }
        }
    }
}
