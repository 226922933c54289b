/*
 * Holds GPS fixes and answers position and bearing questions for arbitrary times. FindIndexAtTime
 * uses BinarySearch, so the list must already be sorted in the order of GPSReadingTimeComparer;
 * the constructor keeps the order it is given. Times inside the covered range are interpolated
 * between neighbouring fixes with IGeoCalculator.IntermediatePoint. Times outside it are
 * extrapolated from the two end fixes along their bearing. "Fish" results use ToFishGeoPoint and
 * plain GPS results use ToGeoPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Model.Gps
{
    public class GpsReadingList : List<GPSReadingVO>
    {
        IGeoCalculator _geoCalculator;
        public GpsReadingList(IEnumerable<GPSReadingVO> baseList, IGeoCalculator geoCalc)
        {
            _geoCalculator = geoCalc;
            AddRange(baseList);
        }

        /// <summary>
        /// Returns the bearing from the earlier point (S) to the later one (N): 0 with fewer than
        /// two fixes. At exactly the first fix time it uses the first two fixes. Before the range
        /// it goes from an extrapolated point to the first fix. After the range it goes from the
        /// last fix to an extrapolated point. Inside the range it goes from the prior fix to the
        /// interpolated point.
        /// </summary>
        public double CalculateFishBearing(DateTime theTime)
        {
            GeoPoint fishPointN, fishPointS;
            var lastPoint = this.LastOrDefault();
            if (Count < 2)
            {
                return 0;
            }
            else if (theTime == this[0].ReadingTime)
            {
                fishPointS = this[0].ToFishGeoPoint();
                fishPointN = this[1].ToFishGeoPoint();
            }
            else if (theTime < this[0].ReadingTime)
            {
                fishPointN = this[0].ToFishGeoPoint();
                fishPointS = ExtrapolateFishPosition(theTime, this[1], this[0]);
            }
            else if (theTime > lastPoint.ReadingTime)
            {
                fishPointS = lastPoint.ToFishGeoPoint();
                fishPointN = ExtrapolateFishPosition(theTime, this[Count - 2], lastPoint);
            }
            else
            {
                // Within the range, this is the first fix at or after theTime; Math.Max keeps the
                // prior index at 0 or above.
                var theIndex = FindIndexAtTime(theTime);           
                var nextPoint = this[theIndex];
                var priorPoint = this[Math.Max(0, theIndex - 1)];
                fishPointS = priorPoint.ToFishGeoPoint();
                fishPointN = InterpolatePosition(theTime, priorPoint, nextPoint, true);
            }

            return _geoCalculator.Bearing(fishPointS, fishPointN);

        }
        public GeoPoint CalculateRecentFishPosition(DateTime theTime)
        {
            // Needs at least two fixes whenever theTime is outside the range; an empty list throws
            // in Last().
            var lastPoint = this.Last();
            if (theTime > lastPoint.ReadingTime)
            {
                return ExtrapolateFishPosition(theTime, this[Count - 2], lastPoint);
            }
            else if (theTime < this[0].ReadingTime)
            {
                return ExtrapolateFishPosition(theTime, this[1], this[0]);
            }
            else
            {
                var index = FindIndexAtTime(theTime);

                // Uses the fish position, with layback, as the out-of-range branches do.
                return InterpolatePosition(theTime, this[Math.Max(0, index - 1)], this[index], true);                
            }
        }

        /// <summary>
        /// Returns -1 for an empty list or a time outside the range. Otherwise it returns the exact
        /// match, or the first later fix. Example: with fixes at :00, :01 and :02 s, 00:01.5 yields
        /// the complement of 2, which is turned into 2.
        /// </summary>
        public int FindIndexAtTime(DateTime theTime)
        {
            if (!this.Any())
            {
                return -1;
            }               
            if (this.Last().ReadingTime < theTime || this.First().ReadingTime > theTime)
            {
                return -1; //if the value is out of the range of the data, then we will have to extrapolate  
            }

            var testItem = new GPSReadingVO() { ReadingTime = theTime };
            var theIndex = BinarySearch(testItem, new GPSReadingTimeComparer());
            if (theIndex < 0)
            {
                //http://msdn.microsoft.com/en-us/library/w4e7fxsh.aspx  learn how binary search works here.
                theIndex = ~theIndex;
            }
            //range is 0 to count-1`
            if (theIndex > Count - 1)
            {
                theIndex = -1;
            }
            return theIndex;
        }

        public GeoPoint GetFishLocation(DateTime theTime)
        {
            return InterpolatePosition(theTime, true);
        }
        public GeoPoint GetGpsLocation(DateTime theTime)
        {
            return InterpolatePosition(theTime, false);
        }

        /// <summary>
        /// Returns null when the time is out of range. At index 0 the time equals the first fix's
        /// time, so that fix is returned as is.
        /// </summary>
        private GeoPoint InterpolatePosition(DateTime theTime, bool useLayback)
        {
            var theIndex = FindIndexAtTime(theTime);

            if (theIndex == -1)
                return null;

            if (theIndex == 0)
                return useLayback ? this[0].ToFishGeoPoint() : this[0].ToGeoPoint();

            // OK, it's somewhere in between two fixes.
            var location1 = this[theIndex - 1];
            var location2 = this[theIndex];
            var point1 = useLayback ? location1.ToFishGeoPoint() : location1.ToGeoPoint();
            var point2 = useLayback ? location2.ToFishGeoPoint() : location2.ToGeoPoint();
            var time1 = location1.ReadingTime;
            // Within 1 ms of either neighbour, that fix's point is returned. Example: fixes at
            // .000 and 1.000 s and a time of 0.9995 s give 0.5 ms, so point2 is returned.
            var deltaTime = (location2.ReadingTime - theTime).TotalMilliseconds;

            if (deltaTime <= 1) return point2;

            deltaTime = (theTime - time1).TotalMilliseconds;
            if (deltaTime <= 1) return point1;

            return InterpolatePosition(theTime, location1, location2, useLayback);
        }

        /// <summary>
        /// This function should only be called by InterpolatePosition.  If you call it directly, you make cats cry.
        /// </summary>
        private GeoPoint InterpolatePosition(DateTime theTime, GPSReadingVO fix1, GPSReadingVO fix2, bool useLayback = false)
        {
            // The fixes are swapped so fix1 is always the earlier one.
            if (fix1.ReadingTime > fix2.ReadingTime)
            {
                var tempFix = fix1;
                fix1 = fix2;
                fix2 = tempFix;
            }

            var point1 = useLayback ? fix1.ToFishGeoPoint() : fix1.ToGeoPoint();
            var point2 = useLayback ? fix2.ToFishGeoPoint() : fix2.ToGeoPoint();

            // Points that practically coincide return point2 without calling the calculator.
            if (point1.Distance(point2) <= 0.0000001)
                return point2;

            var time1 = fix1.ReadingTime;
            var time2 = fix2.ReadingTime;
            var totalMilliseconds = (time2 - time1).TotalMilliseconds;
            var deltaMilliseconds = (theTime - time1).TotalMilliseconds;

            // A time at or before fix1, or fixes with equal times, give point1.
            if (totalMilliseconds <= 0 || deltaMilliseconds <= 0)
                return point1;

            // Times within 10 ms of fix2 snap to point2.
            if (totalMilliseconds - deltaMilliseconds < 10)
                return point2;

            // Fraction of the interval elapsed: fixes 1000 ms apart with theTime 250 ms after fix1
            // give f = 0.25.
            var f = deltaMilliseconds / totalMilliseconds;

            return _geoCalculator.IntermediatePoint(f, point1, point2);
        }

        /// <summary>
        /// Extrapolates linearly at the speed between the two fish points, along their bearing,
        /// anchored at the nearer fix.
        /// </summary>
        private GeoPoint ExtrapolateFishPosition(DateTime theTime, GPSReadingVO fix1, GPSReadingVO fix2)
        {
            if (fix1.ReadingTime > fix2.ReadingTime)
            {
                var tempFix = fix1;
                fix1 = fix2;
                fix2 = tempFix;
            }
            var fishPoint1 = fix1.ToFishGeoPoint();
            var fishPoint2 = fix2.ToFishGeoPoint();
            var distance = _geoCalculator.Distance(fishPoint1, fishPoint2);
            // A NaN distance, or fish points less than 0.001 apart, give fix2's point, because no
            // usable bearing exists.
            if (double.IsNaN(distance) || distance < 0.001)
            {
                return fishPoint2;
            }
            var time1 = fix1.ReadingTime;
            var time2 = fix2.ReadingTime;
            var totalSeconds = (time2 - time1).TotalSeconds;

            // Times within 1 ms of fix2 return fix2's fish point.
            if (totalSeconds == 0 || Math.Abs((theTime - time2).TotalSeconds) < 0.001)
            {
                return fishPoint2;
            }
            var bearing = _geoCalculator.Bearing(fix1.ToFishGeoPoint(), fix2.ToFishGeoPoint());
            if (double.IsNaN(bearing))
            {
                return fishPoint2;
            }

            //Calculate the total distance times the fraction of time difference, then add addtional distance 
            var anchorPoint = theTime < time1 ? fishPoint1 : fishPoint2;
            var anchorTime = theTime < time1 ? time1 : time2;
            var theDistance = (distance / totalSeconds) * (theTime - anchorTime).TotalSeconds;
            return _geoCalculator.PointAtADistanceAlongABearing(anchorPoint, bearing, theDistance);
        }

    }

}
