using System.ComponentModel;
using System.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Model
{
    public class CacheArgs
    {
        public GeoBounds Bounds;
        public double Scale;
        public IGeoPlotCache Cache;
        public bool IsSecondary;

        public CacheArgs(IGeoPlotCache cache, GeoBounds bounds, double scale, bool isSecondary)
        {
            Bounds = bounds;
            Scale = scale;
            Cache = cache;
            IsSecondary = isSecondary;
        }
    }

    public class GeoPlotCacheFactory : BackgroundWorker
    {
        public GeoPlotCacheFactory(bool isSecondary = false)
        {
            IsSecondary = isSecondary;
        }

        protected bool IsSecondary { get; set; }

        public void GetCacheAsync(IGeoPlotCache cache, double scale, GeoBounds desiredBounds, GeoBounds surveyBounds)
        {
            if (!desiredBounds.IsValid())
            {
                return;
            }

            // scale may be NaN if desiredBounds is too narrow, such that width or height is zero.
            var ratio = scale / cache.Scale;
            if (!ratio.IsNaN() && ratio.IsBetween(2.0, 0.5) && cache.HasData)
            {
                return;
            }
            // begin this heavy lifting on another thread
            IGeoPlotCache newCache = cache.CloneMetadata();
            // RunWorkerAsync throws if the worker is still busy with an earlier request.
            RunWorkerAsync(new CacheArgs(newCache, desiredBounds, scale, IsSecondary));
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // The worker thread does not take the UI thread's culture, so it is set here before
            // any parsing or formatting during the load.
            Thread.CurrentThread.CurrentCulture = Utils.MagCulture;

            var args = (CacheArgs)e.Argument;
            IGeoPlotCache newCache = new GeoPlotCache { Scale = args.Scale };
            // attempt to estimate whether we already have the points we need. We can't assume anything if the
            // current scale is NaN
            var ratio = args.Scale / args.Cache.Scale;
            // Repeats the check from GetCacheAsync on the worker thread; when the cache is judged
            // usable, the result is an empty new cache, not the one passed in.
            if (ratio.IsNaN() || !ratio.IsBetween( 2.0, 0.5) || args.Cache.Points.Count == 0)
            {
                newCache.LoadAll(IsSecondary);
            }
            sw.Stop();
            e.Result = newCache;
            // e.Result has to be set before the base call so the completion handler sees the
            // loaded cache.
            base.OnDoWork(e);
        }
    }
}
