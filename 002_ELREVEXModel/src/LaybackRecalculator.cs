/*
 * Recomputes the towed fish position for every stored GPS reading on a BackgroundWorker and writes
 * the results back. Recalculate starts the worker, and Bgw_DoWork calls RecalcLayback, which seeds
 * a new layback from the first GPS readings' bearing. RecalcLaybackPositions then applies, for
 * each valid reading, the latest layback change before that reading, moves the layback and sets
 * the fish latitude and longitude, before saving all readings in one pass. Cancellation comes
 * either from the caller's token, which throws OperationCanceledException, or from the worker's
 * own cancel flag, which makes the work return false. On success OnRecalcCompleted reloads
 * dependent models on the UI thread, marks the layback history applied and publishes
 * RecalculateLaybackCompletedEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Prism.Events;
using Unity;
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.Storages;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model
{
    public class LaybackRecalculator
    {
        public double Distance { get; private set; }
        public double Offset { get; private set; }

        /// <summary>
        /// Replaced from storage at the start of each run.
        /// </summary>
        public List<LaybackChangeVO> LaybackChanges { get; private set; } = new List<LaybackChangeVO>();

        public ILayback Layback { get; private set; }
        public IGPS Gps { get; private set; }
        public IMarker Marker { get; private set; }
        public GPSStorage GpsStorage { get; private set; }

        #region Dependencies
        public IUnityContainer Container { get; private set; }
        public IMag Mag { get; private set; }
        public IGeoCalculator GeoCalculator { get; }
        public ITarget Target { get; }
        public ISurveyLine SurveyLine { get; }

        private readonly IEventAggregator _eventAggregator;
        #endregion

        private BackgroundWorker bgw;
        private IProgress<ProgressReportArgs> _progress;
        private CancellationToken _cancellationToken;

        public LaybackRecalculator(IUnityContainer container, IEventAggregator eventAggregator, IMarker markerModel, IGPS gps, IMag mag, 
            IGeoCalculator geoCalculator, ITarget target, ISurveyLine surveyLine, GPSStorage gpsStorage)
        {
            _eventAggregator = eventAggregator;

            Container = container;
            Gps = gps;
            Mag = mag;
            GeoCalculator = geoCalculator;
            Target = target;
            SurveyLine = surveyLine;
            Marker = markerModel;
            GpsStorage = gpsStorage;

            bgw = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            bgw.DoWork += Bgw_DoWork;
            bgw.ProgressChanged += bgw_ProgressChanged;
            bgw.RunWorkerCompleted += OnRecalcCompleted;
        }

        /// <summary>
        /// Raised on the context that called RunWorkerAsync and forwarded to the caller's progress
        /// sink.
        /// </summary>
        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ReportProgress(e.ProgressPercentage);
        }

        private void ReportProgress(double percent)
        {
            if (_progress != null)
            {
                var args = new ProgressReportArgs()
                {
                    Message = "Updating Geo-Positions",
                    Percent = percent,
                    IsIndeterminate = false
                };

                _progress.Report(args);
            }
        }

        private void OnRecalcCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var args = new ProgressReportArgs()
            {
                Message = "Recalculation completed",
                Percent = 100,
                IsIndeterminate = false
            };
            // Any of three signals marks the run cancelled: the worker's Cancel result, a pending
            // CancelAsync (also requested after an exception in DoWork) or the caller's token.
            // Then nothing is reloaded or stamped applied, and the completion event is not
            // published.
            if (e.Cancelled || bgw.CancellationPending || _cancellationToken.IsCancellationRequested)
            {
                args.Message = "Recalculation cancelled";
                args.Cancelled = true;

                _progress?.Report(args);
                return;
            }

            args.Message = "Recalculation completed successfully";
            args.Completed = true;            

            // Reloads go through the UI dispatcher because these models feed the views; history is
            // loaded before SetApplied so the fresh list, and storage, get the new Applied time.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Reload Gps so that fish coords are updated
                Gps.Load();
                // Reload Target
                Target.Load();
                // Reload Line
                SurveyLine.Load();
                // Reload Markers                              
                Marker.Load();
                // And LaybackChangeMarker
                var laybackHistory = Container.Resolve<ILaybackHistory>();
                laybackHistory.Load();
                laybackHistory.SetApplied();
            });

            _progress?.Report(args);

            // Let shell know that it's done so that it can enable layback recalc button
            _eventAggregator.GetEvent<RecalculateLaybackCompletedEvent>().Publish();
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs workEventArgs)
        {
            // Without an argument the worker ends at once, and completion treats that as success.
            if (workEventArgs.Argument == null)
            {
                return;
            }
            RecalculateArgs args = (RecalculateArgs)workEventArgs.Argument;

            try
            {
                // False means the worker's cancel flag was seen or saving failed; both end as a
                // cancelled run.
                if (!RecalcLayback(args.Distance, args.Offset))
                {
                    workEventArgs.Cancel = true;
                }
            }
            catch (Exception e)
            {
                // A token cancellation and any other failure both end by requesting cancellation,
                // so OnRecalcCompleted reports the run as cancelled rather than the exception
                // surfacing.
                if (e is OperationCanceledException)
                {
                    User.Tell("Cancelling...", MessageTypes.Information);
                }
                else
                {
                    User.Tell("Error recalculating layback positions. Cancelling...", MessageTypes.Error);
                }
                bgw.CancelAsync();
                Console.WriteLine(workEventArgs);
            }
        }

        // Recalculate positions for all readings. The improved positions are used in downstream, average layback, layback speed etc
        public void Recalculate(RecalcLaybackCommandArgs args)
        {
            // Without args a fresh Progress and a default token, which is never cancelled, are
            // used.
            _progress = args?.Progress ?? new Progress<ProgressReportArgs>();
            _cancellationToken = args?.CancellationToken ?? new CancellationToken();

            if (bgw.IsBusy)
            {
                User.Tell(
                    "Recalculation is already in progress.",
                    MessageTypes.Warning);
                return;
            }
            // Starts from zero cable length and offset; the working values come from the stored
            // layback changes applied per reading.
            bgw.RunWorkerAsync(
                argument: new RecalculateArgs()
                {
                    Distance = 0, Offset = 0
                });
        }
        
        // Recalc whole track
        public bool RecalcLayback(double distance, double offset)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // Six readings feed the initial bearing; with none there is nothing to recalculate and
            // the run counts as done.
            var firstReadings = GpsStorage.FetchFirstNReadings(6, false);
            if (firstReadings.Count == 0) return true;
            _cancellationToken.ThrowIfCancellationRequested();
            var initBearing = Gps.GetInitBearing(firstReadings);
            // A fresh layback from the container, so the main layback used elsewhere keeps its
            // state.
            var newLayback = Container.Resolve<ILayback>();
            newLayback.CableLength = distance;
            newLayback.Offset = offset;
            newLayback.InitPosition(firstReadings.First().ToGeoPoint(), initBearing);
            _cancellationToken.ThrowIfCancellationRequested();
            return RecalcLaybackPositions(newLayback);
        }

        private bool RecalcLaybackPositions(ILayback newLayback)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var gpsReadings = GpsStorage.ReadGPSReadings(true);
            var count = gpsReadings.Count;
            if (count == 0) return true;

            _cancellationToken.ThrowIfCancellationRequested();
            LaybackChanges = LaybackStorage.ReadLaybackChanges();
            var first = gpsReadings[0];
            // If there are no changes, or the earliest comes after the first magnetometer reading,
            // a change at that reading's time is stored with the new layback's cable length and
            // offset, then the list is reread so it is included.
            if (LaybackChanges.Count == 0 || LaybackChanges.First().ChangeTime > Mag.MagReadings.FirstReading.ReadingTime)
            {
                var magStart = new LaybackChangeVO(Mag.MagReadings.FirstReading.ReadingTime, newLayback.CableLength, newLayback.Offset);
                LaybackStorage.CreateLaybackChange(ref magStart);
                
                LaybackChanges = LaybackStorage.ReadLaybackChanges();
            }

            // Stage 1 is the position loop and stage 2 the save, with at most one report per 500
            // ms.
            var cycleTime = TimeSpan.FromMilliseconds(500);
            var stage = 1;
            var reportProgress = CreateReportFunction(cycleTime, 2);
            reportProgress(stage, 5);

            var index = 1;
            foreach (var reading in gpsReadings)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // The worker's cancel flag returns false instead of throwing, which Bgw_DoWork
                // turns into a cancelled result.
                if(bgw.CancellationPending) return false;

                // Invalid readings keep their stored fish coordinates but still count toward
                // progress.
                if (reading.IsValid)
                {
                    // Strictly earlier change time, as in LaybackHistory.FindLayback.
                    var aLayback = LaybackChanges.FindLast(
                            s => s.ChangeTime < reading.ReadingTime);
                    newLayback.SetLayback(aLayback);
                    var depth = newLayback.UseCurrentDepth ? Mag.DepthAt(reading.ReadingTime) : 0;
                    newLayback.MoveTo(reading.ToGeoPoint(), depth);
                    reading.FishLatitude = newLayback.LaidbackPosition.Latitude;
                    reading.FishLongitude = newLayback.LaidbackPosition.Longitude;
                }

                // With 400 readings the 100th reports 25 percent of stage 1.
                reportProgress(stage, Math.Round((index * 100.0) / count));
                index++;
            }

            stage = 2;
            _cancellationToken.ThrowIfCancellationRequested();
            // Storage saves all readings, reporting its own percentage for stage 2 and checking
            // the worker; false ends the run with a message chosen by whether cancellation was
            // requested.
            if (!GpsStorage.UpdateFishPositions(gpsReadings, 
                    part=> 
                    {
                        reportProgress(stage, part);
                    }, bgw))
            {
                if (bgw.CancellationPending)
                {
                    User.Tell("Recalculating the layback cancelled.", MessageTypes.Warning);
                }
                else
                {
                    User.Tell("An error occurred while recalculating the layback.", MessageTypes.Error);
                }
                return false;
            }

            stage = 2;
            _cancellationToken.ThrowIfCancellationRequested();
            return true;
        }

        private Action<int, double> CreateReportFunction(TimeSpan reportingInterval, int stages)
        {
            // At least one stage, so the division below never divides by zero.
            stages = Math.Max(1, stages);
            // Captured by the closure, so a call within the interval of creation or of the last
            // report is dropped.
            var timeOfLastReport = DateTime.UtcNow;
            return (stage, percent) =>
            {
                // Floors the percent at 2, then reports percent × stage ÷ stages in integer
                // arithmetic: stage 1 at 25 gives 25 × 1 ÷ 2 = 12, and stage 2 at 100 gives 100.
                var partialNumerator = Math.Max(2, percent);
                if (DateTime.UtcNow - timeOfLastReport > reportingInterval)
                {
                    timeOfLastReport = DateTime.UtcNow;
                    bgw.ReportProgress((int)partialNumerator * stage / stages);
                }
            };
        }
    }
}
