using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using Point = System.Windows.Point;

namespace ELREVEX.Model
{
    /// <summary>
    /// A set of caches containing data from low detail to high detail.
    /// We arbitrarily say 16 caches should always be enough.
    /// Upon request, we return the data that corresponds to the given scale.
    /// </summary>
    public class GeoPlotMultiScaleCache
    {
        /// <summary>
        /// Pixel thresholds are compared as squared distances: 4 px gives the 16 used in
        /// IsTooClose, and 40 px gives 1600.
        /// </summary>
        protected const double TooCloseToCache = 4.0; // in pixels; actual is sqrt 2 times this number
        protected const double TooFarToDecimate = 40.0; // in pixels; actual is sqrt 2 times this number
        protected const double TooFarToDecimateSquared = 1600.0;
        protected const int CacheSizeBreakPoint = 10000; // points; when costmap has 2000 casts, there are more than 4x10^6 points, which is too many for a full tree or tile at 8.3" scale!
        protected const double MinimumArea = 3.0; // pixels^2; actual is twice this value; threshold below which a triangle is considered collinear
        protected const Double MaxAngle = Math.PI / 2.0; // this determines how sloppy of a curve we can throw away

        protected IGeoPlotCache Cache0; // cache with singly decimated points to serve as input for others

        public bool IsSecondary { get; set; }  // whether we are looking at the slate sensor or the stinger sensor

        int pathEndCount = 0;
        int collinearCount = 0;
        int tooCloseCount = 0;
        int tooFarCount = 0;

        protected TimeSpan GapDefinition = TimeSpan.FromSeconds(30);

        /// <summary>
        /// 0.01 m per pixel is the finest decimated level; every level added later doubles the
        /// scale of the one before.
        /// </summary>
        protected double InitialScale = 0.01.MetersToDegrees();
        private List<IGeoPlotCache> Caches = new List<IGeoPlotCache>();

        public GeoPlotMultiScaleCache(bool isSecondary = false)
        {
            GapDefinition = Utils.SafeGetAppSetting("GapDefinition.Seconds", "30").ToTimeSpanFromSeconds();
            IsSecondary = isSecondary;
            InitCaches();
            Bounds = new GeoBounds();
        }

        private void InitCaches()
        {
            // double.Epsilon is the smallest positive value, so GetCache's search never picks
            // Cache0 for a positive scale unless nothing coarser qualifies.
            Cache0 = new GeoPlotCache { Scale = double.Epsilon };
            var originalCache = new GeoPlotCache { Scale = InitialScale };
            Caches.Clear();
            Caches.Add(Cache0);
            Caches.Add(originalCache);
        }

        public GeoBounds Bounds { get; private set; }

        public IGeoPlotCache GetUndecimatedCache()
        {
            return Cache0;
        }

        public IGeoPlotCache GetCache(double scale)
        {
            if (scale == 0.0)
            {
                return Cache0;  // undecimated
            }
            for (int i = 0; i < Caches.Count; i++ )
            {
                // Caches is in increasing scale order, so this returns the finest cache whose
                // scale does not exceed the request. Below InitialScale the max with 0 yields
                // Cache0, the undecimated points.
                if (Caches[i].Scale > scale)
                {
                    var index = Math.Max(i - 1, 0);
                    return Caches[index];
                }
            }
            // since we couldn't find it, we must have a scale that is even bigger than the default.
            // Just return the last one
            return Caches.Last();
        }

        public void Clear()
        {
            for (var i = 0; i < Caches.Count; i++)
            {
                Caches[i].Clear();
            }

            InitCaches();
            Bounds = new GeoBounds();
        }

        public GeoBounds Load()
        {
            Clear();
            List<GeoPlotPoint> points = GPSStorage.ReadGeoPlotPoints(out var bounds, IsSecondary);
            Bounds = bounds ?? Bounds;
            foreach (var point in points)
            {
                Add(point);
            }
            // Add keeps a point only when it is not decimated, so the final point could be missing
            // from the coarse caches; without this the drawn track would stop short of the true
            // end.
            ForcedAdd(points.LastOrDefault());  // make sure the last point gets added
            // The counters only track one load, so they are reset here.
            collinearCount = tooCloseCount = tooFarCount = pathEndCount = 0;
            return bounds;
        }

        public void ForcedAdd(GeoPlotPoint point)
        {
            if (point == null)
            {
                return;
            }
            for (int i = 1; i < Caches.Count; i++)
            {
                // Undecimated Cache0 already has the point
                if (Caches[i].Points.Last() != point)
                {
                    Caches[i].AddPoint(point);    
                }
                
            }
        }

        public void Add(GeoPlotPoint point)
        {
            var lastPoint = Cache0.Points.LastOrDefault();
            var delta = lastPoint?.DurationTo(point);
            // delta is null for the first point, and a null comparison is false, so no path end is
            // marked before there is a previous point.
            if(delta >= GapDefinition)
            {
                // force this to be an extra point in each cache to mark the end of a file or path
                lastPoint.IsPathEnd = true;
                ForcedAdd(lastPoint);
                pathEndCount++;
            }

            Bounds.UpdateBounds(point);
            Cache0.AddPoint(point);
            // Who cares about cache0, and the first (zeroth) cache is just cache0, which is set before calling this
            // so skip(1)!
            foreach (var cache in Caches.Skip(1))
            {
                if (!IsDecimated(cache, point) || point.IsPathEnd)
                {
                    cache.AddPoint(point);
                }
            }
            // Add a new cache once we get to 10,000 points
            // Break if there are already 16 caches, because otherwise we will spend a ton of time adding excess caches for no great benefit.
            if (Caches.Last().Points.Count > CacheSizeBreakPoint && Caches.Count < 16)
            {
                AddNewCache();
            }
        }

        private void AddNewCache()
        {
            // double the last cache's scale, and populate it with points from the cache
            var cache = Caches.Last();
            // The new cache shares the Bounds object with this class, so later UpdateBounds calls
            // on either one change both.
            var newCache = new GeoPlotCache { Scale = cache.Scale * 2, Bounds = Bounds };
            // Clone won't work here, because it gets all the points,
            // but we want to decimate them like we add them.
            for (int i = 0; i < cache.Points.Count - 1; i++) // skip last point in case it isn't a pathEnd
            {
                var point = cache.Points[i];
                if (!IsDecimated(newCache, point) || point.IsPathEnd)
                {
                    newCache.AddPoint(point);
                }
            }

            if (newCache.Points.Last() != Caches.Last().Points.Last())
            {
                newCache.AddPoint(Caches.Last().Points.Last());
            }
            // The new most decimated cache keeps getting new points,
            // so the most decimated cache will always have less data than the
            // second most decimated, but it (and only it) will get fed data that wasn't decimated last time
            Caches.Add(newCache);
        }

        private bool IsDecimated(IGeoPlotCache cache, GeoPlotPoint newPoint)
        {
            // we can't decimate yet if there are not enough points
            if (cache.Points.Count < 3)
            {
                return false;
            }
            var mPerPx = cache.Scale.DegreesToMeters();
            var lastPoint = newPoint;
            // Distances are taken from the last kept point, not the last raw point, so slow drift
            // still produces a point once it adds up to 4 px.
            var beforeLastPoint = cache.Points[cache.Points.Count - 1];
            if (IsTooClose(mPerPx, beforeLastPoint, lastPoint))
            {
                return true;
            }

            var beforebeforeLastPoint = cache.Points[cache.Points.Count - 2];
            return IsCollinear(mPerPx,
                beforebeforeLastPoint, beforeLastPoint,
                lastPoint);
        }

        private bool IsTooFarToDecimate(double mPerPx,
            GeoPoint lastGeoPoint, GeoPoint newGeoPoint)
        {
            var lastPoint = new Point(lastGeoPoint.Easting / mPerPx,
                lastGeoPoint.TrueNorthing / mPerPx);
            var newPoint = new Point(newGeoPoint.Easting / mPerPx,
                newGeoPoint.TrueNorthing / mPerPx);
            var result = lastPoint.DistanceSquared(newPoint) > TooFarToDecimateSquared;
            if (result)
            {
                tooFarCount++;
            }

            return result;
        }

        private bool IsTooClose(double mPerPx,
            GeoPoint lastGeoPoint, GeoPoint newGeoPoint)
        {
            var lastPoint = new Point(lastGeoPoint.Easting / mPerPx,
                lastGeoPoint.TrueNorthing / mPerPx);
            var newPoint = new Point(newGeoPoint.Easting / mPerPx,
                newGeoPoint.TrueNorthing / mPerPx);
            var result = lastPoint.DistanceSquared(newPoint) < 16;
            if (result)
            {
                tooCloseCount++;
            }

            return result;
        }

        public bool IsCollinear(double mPerPx, GeoPoint beforeLastGeoPoint, GeoPoint lastGeoPoint, GeoPoint geoPoint)
        {
            if (beforeLastGeoPoint == null || lastGeoPoint == null || geoPoint == null)
            {
                return false;
            }
            var beforeLastPoint = new Point(beforeLastGeoPoint.Easting / mPerPx,
                beforeLastGeoPoint.TrueNorthing / mPerPx);
            var lastPoint = new Point(lastGeoPoint.Easting / mPerPx,
                lastGeoPoint.TrueNorthing / mPerPx);
            var point = new Point(geoPoint.Easting / mPerPx,
                geoPoint.TrueNorthing / mPerPx);
            // This is half the absolute cross product, the area of the triangle in pixel units;
            // under 3 px² means the middle point barely changes the shape.
            var linearArea = Math.Abs(beforeLastPoint.X * (lastPoint.Y - point.Y) +
                                      lastPoint.X * (point.Y - beforeLastPoint.Y) +
                                      point.X * (beforeLastPoint.Y - lastPoint.Y))/2.0;
            var scaledAngle = Math.Abs(lastPoint.AngleBetween(beforeLastPoint, point));
            // Both conditions must hold: the angle test at the middle point keeps sharp reversals
            // that still enclose little area, such as a turn back on the same line.
            var result = linearArea < MinimumArea && scaledAngle >= MaxAngle;
            if (result)
            {
                collinearCount++;
            }
            return result;
        }
    }

    public class GeoPlotPointTimeComparer : IComparer<GeoPlotPoint>
    {
        public int Compare(GeoPlotPoint first, GeoPlotPoint second)
        {
            // Orders by ReadingTime only, so two points with the same time compare as equal and
            // BinarySearch may return either one.
            if (first.ReadingTime > second.ReadingTime)
            {
                return 1;
            }

            if (first.ReadingTime < second.ReadingTime)
            {
                return -1;
            }
            return 0;
        }
    }
}
