using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Model
{
    public class GeoPlotCache : IGeoPlotCache
    {
        public GeoPlotCache()
        {
            Points = new List<GeoPlotPoint>();
            Bounds = new GeoBounds();
            Scale = double.NaN;
        }

        public List<GeoPlotPoint> Points { get; protected set; }
        public GeoBounds Bounds { get; set; }
        protected double MinDeltaD { get; set; }
        public double Scale { get; set; }
        public double OverSampleFactor { get; set; } = 1.0;

        public IGeoPlotCache Clone()
        {
            var answer = new GeoPlotCache();
            // Points are copied by reference into a new list: both caches share the same
            // GeoPlotPoint objects, so flags such as IsPathEnd set on one show in the other.
            answer.Points.AddRange(Points);
            answer.Bounds.UpdateBounds(Bounds);
            answer.Scale = Scale;
            answer.OverSampleFactor = OverSampleFactor;
            answer.MinDeltaD = MinDeltaD;
            return answer;
        }

        /// <summary>
        /// Creates a clone that does not copy the list of plot points.
        /// </summary>
        /// <returns></returns>
        public IGeoPlotCache CloneMetadata()
        {
            var answer = new GeoPlotCache();
            answer.Scale = Scale;
            answer.OverSampleFactor = OverSampleFactor;
            answer.MinDeltaD = MinDeltaD;
            return answer;
        }

        public bool HasData
        {
            get
            {
                return Points != null && Points.Count > 0;
            }
        }

        public void AddPoint(GeoPlotPoint gpsPoint)
        {
            if (gpsPoint == null)
            {
                return;
            }
            Points.Add(gpsPoint);
            Bounds.UpdateBounds(gpsPoint.BoatGeoPoint);
            Bounds.UpdateBounds(gpsPoint.FishGeoPoint);
        }

        /// <summary>
        /// Bounds is left as it was, so it still covers the cleared points until it is replaced.
        /// </summary>
        public void Clear()
        {
            Points.Clear();
        }

        public GeoPlotPoint FindPointAtTime(DateTime time)
        {
            var index = FindPointIndexAtTime(time);
            if (index == -1)
            {
                return null;
            }

            return Points[index];
        }

        public int FindPointIndexAtTime(DateTime time)
        {
            if (Points == null || Points.Count == 0)
            {
                return -1;
            }

            // BinarySearch needs Points sorted by ReadingTime; AddPoint only appends, so points
            // must arrive in time order or the search result is meaningless.
            var index = Points.BinarySearch(new GeoPlotPoint(time), new GeoPlotPointTimeComparer());
            if (index < 0)
            {
                // BinarySearch inverts the result to indicate key not found,
                // i.e. the Complement of the potential position
                index = ~index;
                // When the time is later than every point, the complement equals Count, so it is
                // clamped to the last point; a time between two points returns the later of the
                // two.
                index = Math.Min(index, Points.Count - 1);
            }

            return index;
        }

        public int FindPointIndexAtTimeOrEarlier(DateTime time)
        {
            if (Points == null || Points.Count == 0)
            {
                return -1;
            }

            var index = Points.BinarySearch(new GeoPlotPoint(time), new GeoPlotPointTimeComparer());
            if (index < 0)
            {
                // BinarySearch inverts the result to indicate key not found,
                // i.e. the Complement of the potential position
                index = ~index;
                // Between two points this steps back to the earlier one. A time before the first
                // point still returns index 0 and one after the last returns the last, so callers
                // can get a point later than the time asked for.
                if (index != 0 && index != Points.Count)
                {
                    // Only subtract if we are in the middle of the list.
                    // If we are at the edges, keep the index so we don't
                    // go off the edge of the list!
                    index--;
                }
                index = Math.Min(index, Points.Count - 1);
            }

            return index;
        }


        public GeoBounds LoadAll(bool isSecondary = false)
        {
            Points.Clear();
            GeoBounds bounds;
            // The list is replaced rather than refilled, so any list obtained earlier from Points
            // keeps its old contents after this call.
            Points = GPSStorage.ReadGeoPlotPoints(out bounds, isSecondary);
            Bounds = bounds;
            return Bounds;
        }

        public DateTime FindTimeNearPoint(GeoPoint geoPoint)
        {
            GeoPlotPoint nearestpoint = FindPointNearestTo(geoPoint);
            if (nearestpoint == null)
            {
                return DateTime.MinValue;
            }
            return nearestpoint.ReadingTime;
        }

        public int FindPointIndexNearestTo(GeoPoint geoPoint)
        {
            // if we were to start a new survey on an old file, the new point could be farther away than the first
            // point in the old file, so we have to set nearest to the first point, not geoPoint!
            if (Points.Count == 0)
            {
                return -1;
            }
            var nearestindex = 0;
            // Squared distance is enough for ranking and avoids a square root per point; the scan
            // is linear in the number of points.
            var smallestdistance = geoPoint.DistanceSquared(Points[0]);
            for (int i = 1; i < Points.Count; i++)
            {
                GeoPlotPoint point = Points[i];
                var distBetween = geoPoint.DistanceSquared(point);
                // Using <= means that on equal distances the later point wins, so a revisited spot
                // resolves to the most recent pass.
                if (distBetween <= smallestdistance)
                {
                    smallestdistance = distBetween;
                    nearestindex = i;
                }
            }

            return nearestindex;
        }

        public GeoPlotPoint FindPointNearestTo(GeoPoint geoPoint)
        {
            if (Points.Count == 0)
            {
                return null;
            }
            return Points[FindPointIndexNearestTo(geoPoint)];
        }

        private GeoPlotPoint AddGeoPlotPoint(List<GeoPlotPoint> gpsPlotPoints, GeoPlotPoint plotPoint, GeoBounds bounds)
        {
            gpsPlotPoints.Add(plotPoint);
            bounds.UpdateBounds(plotPoint);
            return plotPoint;
        }

    }
}
