using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.Model
{
    /// <summary>
    /// Holds GPS readings in the order they were added; the time lookups below binary search this
    /// list, so readings must be added in time order.
    /// </summary>
    public class DataAccumulatorGPSReading : IDataAccumulatorGPSReading
    {

        private IUnityContainer _container;
        protected IGeoCalculator GeoCalculator { get; set; }
        public IGPSStorage GpsStorage { get; }
        public List<GPSReadingVO> Readings { get; set; }

        public DataAccumulatorGPSReading(IGeoCalculator geoCalculator, IGPSStorage gpsStorage, IUnityContainer container)
        {
            _container = container;
            GeoCalculator = geoCalculator;
            GpsStorage = gpsStorage;

            // Because the cap is int.MaxValue, the RemoveAt(0) trim in AddReading never fires in
            // practice, and every reading is kept.
            maxReadings = int.MaxValue; //no longer circular.  needs all

            Readings = new List<GPSReadingVO>();
       }

        public GPSReadingVO this[int index]
        {
            get
            {
                // The index is clamped, so an out-of-range index returns the first or last reading
                // instead of throwing. An empty list still throws, because the clamp range becomes
                // 0..-1.
                return Readings[int.Clamp(index, 0, Readings.Count-1)];
            }
            set
            {
                Readings[int.Clamp(index, 0, Readings.Count - 1)] = value;
            }
        }

        public GPSReadingVO LastReading => Readings.LastOrDefault() ?? GPSReadingVO.Null;

        public GPSReadingVO PenultimateReading
        {
            get
            {
                int count = Readings.Count;
                return count > 1 ? Readings[count - 2] : GPSReadingVO.Null;
            }
        }

        public GPSReadingVO FirstReading => Readings.FirstOrDefault() ?? GPSReadingVO.Null;
        
        
        private int maxReadings;//This is the maximum number of readings to be stored in memory at once
        public int Count { get { return Readings.Count; } }

        public List<GPSReadingVO> AddReading(GPSReadingVO gpsReading)
        {
            try
            {
                // Invalid readings are silently skipped, so Count can be lower than the number of
                // calls made.
                if (gpsReading.IsValid)
                    Readings.Add(gpsReading);

                //if the new reading has us overflowing the max allowed readings,
                //then remove the first reading from the list.  we no longer save the latest 50 readings, but ALL of them - no max
                if (Readings.Count > maxReadings)
                {
                    Readings.RemoveAt(0);
                }
            }
            catch (Exception ae)
            {
                Logger.WriteLine("Exception raised in DataAccumulator.Add() for GPS; " + ae.Message, LogCategory.Error);

                User.Tell("Error recording gps reading.", Infrastructure.Events.Errors.MessageTypes.Error);
                // Failures are reported to the user rather than thrown, and the caller still gets
                // the current list.
                return Readings;
            }

            return Readings;
        }

        public GeoPoint GetFishLocation(DateTime theTime)
        {
            // With two or more fixes only the first two are used. A single fix is returned as is,
            // and no fixes gives null, so callers must handle null.
            var fixes = GpsStorage.GetFixesAroundTime(theTime);
            if(fixes.Count >= 2)
            {
                GeoPlotPoint fix1 = fixes[0];
                GeoPlotPoint fix2 = fixes[1];
                return InterpolatePositionBetween(theTime, fix1, fix2);
            }
            else if(fixes.Count == 1)
            {
                return fixes[0].FishGeoPoint;
            }
            return null;
        }
        /// <summary>
        /// Return the fish location from our collection of gps readings
        /// that is closest to the input GeoPoint
        /// </summary>
        public GeoPlotPoint FindClosest(GeoPoint gp)
        {
            // Throws on an empty list. If no reading is valid, the first reading is returned even
            // though it is invalid.
            GPSReadingVO closest = Readings[0];//default to first in list.  Only returned if no reading is valid.
            var diff = double.MaxValue;
            foreach(GPSReadingVO gpsReading in Readings)
            {
                if (gpsReading.IsValid)
                {
                    var fishGeoPoint = gpsReading.ToFishGeoPoint();
                    // Squared distance is enough here because only the ordering matters, which
                    // saves a square root per reading.
                    var d = fishGeoPoint.DistanceSquared(gp);
                    if (d < diff)
                    {
                        diff = d;
                        closest = gpsReading;
                    }
                }
            }
            return closest.ToGeoPlotPoint();
        }

        public GeoPoint CalculateRecentFishPosition(DateTime theTime)
        {
            //outside the gps readings.  use the two readings at that end to get the position
            if (theTime >= LastReading.ReadingTime)
                return ExtrapolateFishPosition(theTime, Readings[Readings.Count - 2], LastReading);

            // For times before the first reading, the first reading's position is used.
            if (theTime < Readings[0].ReadingTime)
                return Readings[0].ToFishGeoPoint();

            var idx = FindIndexAtTime(theTime);
            // FindIndexAtTime returns the first reading at or after the time. Index 0 means there
            // is no earlier reading to interpolate from.
            if (idx <= 0)
                return Readings[0].ToFishGeoPoint();

            GPSReadingVO fix1 = Readings[idx - 1];
            GPSReadingVO fix2 = Readings[idx];

            return InterpolatePositionBetween(theTime, fix1, fix2);
        }

        private GeoPoint InterpolatePositionBetween(DateTime theTime, GPSReadingVO fix1, GPSReadingVO fix2)//we want the mag timeline to tell us the TIME we need to look up
        {
            var gpsPlotPoint1 = fix1.ToGeoPlotPoint();
            var gpsPlotPoint2 = fix2.ToGeoPlotPoint();

            return InterpolatePositionBetween(theTime, gpsPlotPoint1, gpsPlotPoint2);

        }

        private GeoPoint InterpolatePositionBetween(DateTime theTime, GeoPlotPoint fix1, GeoPlotPoint fix2)//we want the mag timeline to tell us the TIME we need to look up
        {
            //timelineGap = our mag timeline tells us what our magTimelineGap is set to.  it is essentially the 
            //refresh rate.  if our time lookup was to a value precisely listed on our magTimeline, then our
            //time delta (from the previous timeline reading to the next timeline reading) would equal our
            //magTimelineGap refresh rate

            if (fix1.ReadingTime > fix2.ReadingTime)
            {
                //make sure their chronological order is right otherwise logic will be all off
                GeoPlotPoint swap = fix1;
                fix1 = fix2;
                fix2 = swap;
            }

            // The gap is floored at 1 ms so the division below can never be by zero. Fixes that
            // are 1 ms or less apart snap to the later fix.
            var timelineGap = Math.Max(1, (fix2.ReadingTime - fix1.ReadingTime).TotalMilliseconds);
            if (timelineGap <= 1) return fix2.FishGeoPoint;

            var delta = (theTime - fix1.ReadingTime).TotalMilliseconds;
            // Times within 1 ms of the start, or earlier, snap to fix1, and times within 1 ms of
            // the end snap to fix2. This keeps the fraction strictly between 0 and 1.
            if (delta <= 1) return fix1.FishGeoPoint;

            if ((timelineGap - delta) < 1) return fix2.FishGeoPoint;

            //when we generate our internal points, we can look at that point as being partway between our readings.
            //we can take the delta, the distance, and multiply our overall distance times delta/magTimelineGap to find
            //out where on the line between the two points that point should be.  as time approaches halfway between
            //the two readings (as time approaches timelineRange) then the lerpMultiplier should approach
            //    distance/2 / distance   or     1/2 . at 10 seconds, lerpMultiplier should equal 10/15 which is .666666
            double lerpMultiplier = delta / timelineGap;

            return GeoCalculator.IntermediatePoint(lerpMultiplier, fix1.FishGeoPoint, fix2.FishGeoPoint);
        }

        /// <summary>
        /// We need to project in the future after our plot ends, so that we're prepared for a new reading.  Otherwise
        /// we'll have a jump from the last reading to the new reading.  
        /// 
        /// To achieve this, we take the last two readings, project the fish's trajectory based on projection from those
        /// two points, and match the speed of travel between the two earlier points.
        /// </summary>
        private GeoPoint ExtrapolateFishPosition(DateTime theTime, GPSReadingVO fix1, GPSReadingVO fix2)//we want the mag timeline to tell us the TIME we need to look up
        {
            if (fix1.ReadingTime > fix2.ReadingTime)
            {
                //make sure their chronological order is right otherwise logic will be all off
                var swap = fix1;
                fix1 = fix2;
                fix2 = swap;
            }

            var start = fix1.ToFishGeoPoint();
            var stop = fix2.ToFishGeoPoint();
            var dist = GeoCalculator.Distance(start, stop);

            // Fixes less than 0.001 apart in distance, or with a NaN distance, give no usable
            // direction, so the later fix is returned.
            if (double.IsNaN(dist) || dist < 0.001) return stop;

            var t1 = fix1.ReadingTime;
            var t2 = fix2.ReadingTime;
            var timeDiff = (t2 - t1).TotalSeconds;

            // Times not past t2 by at least 1 ms return stop.
            if (timeDiff == 0 || (theTime - t2).TotalSeconds < 0.001) return stop;

            var bearing = GeoCalculator.Bearing(fix1.ToFishGeoPoint(), fix2.ToFishGeoPoint());
            if (double.IsNaN(bearing)) return stop;

            // This is a distance, not a speed. It is the average rate between the fixes times the
            // seconds from t2 to theTime. Example: 100 over 10 s with theTime 5 s after t2 gives
            // 10 × 5 = 50.
            var speed = dist / (timeDiff) * (theTime - t2).TotalSeconds;

            return GeoCalculator.PointAtADistanceAlongABearing(stop, bearing, speed);
        }

        public int FindIndexAtTime(DateTime theTime)
        {
            int index;
            // Returns -1 for times outside the range of readings. Otherwise it returns the exact
            // match, or the index of the next later reading.
            if (LastReading.ReadingTime < theTime || Readings[0].ReadingTime > theTime)
            {
                index = -1;
            }
            else
            {
                GPSReadingVO valueToCompareTo = new GPSReadingVO { ReadingTime = theTime };
                // The binary search is only correct while Readings stays sorted by ReadingTime.
                index = Readings.BinarySearch(valueToCompareTo, new GPSReadingTimeComparer());
                if (index < 0)
                {
                    index = ~index;
                }
                //an index outside the list means there is no reading at that time
                if (index > Readings.Count - 1 || index < 0)
                {
                    index = -1;
                }
            }

            return index;
        }

        public GeoBounds GetGeoBounds(DateRange range)
        {
            // Reads the bounds from a GPSStorage resolved from the container, not from the
            // injected GpsStorage or from the readings held here.
            return _container.Resolve<GPSStorage>().GetGeoBounds(range);
        }

        public double GetPathDistance(DateRange selectionRange)
        {
            return _container.Resolve<GPSStorage>().GetPathLength(selectionRange);
        }

    }
}
