/*
 * Runs one export at a time on a BackgroundWorker and relays its progress and outcome as
 * ExportProgressEvent through the Prism event aggregator. Export passes the ExportOptions to the
 * worker. DoWork then builds an exporter from the options' factory, gives it an IGeoCalculator
 * resolved from the Unity container, and connects the exporter's cancellation checks and progress
 * to the worker. Cancel only requests a stop; the run ends early only if the exporter polls its
 * CheckIfCancelRequested.
 */
using System;
using System.ComponentModel;
using Prism.Events;
using Unity;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.GPS;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure;

namespace ELREVEX.Model.Export
{
    public class xBackgroundExporter
    {
        protected IUnityContainer Container;
        protected IEventAggregator EventAggregator;
        protected IExporter Exporter;
        protected ILayback Layback;
        protected IMag Mag;
        /// <summary>
        /// Created and configured once in the constructor and reused for every export.
        /// </summary>
        protected BackgroundWorker BackgroundWorker { get; set; }

        public xBackgroundExporter(IUnityContainer container, IEventAggregator eventAggregator, IMag mag)
        {
            Container = container;
            EventAggregator = eventAggregator;
            Mag = mag;
            BackgroundWorker = new BackgroundWorker();
            BackgroundWorker.DoWork += bgw_DoWork;
            BackgroundWorker.WorkerSupportsCancellation = true;
            BackgroundWorker.WorkerReportsProgress = true;
            BackgroundWorker.ProgressChanged += BgWorker_ProgressChanged;
            BackgroundWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
        }

        public Func<bool> CheckIfCancelRequested { get; set; }

        /// <summary>
        /// CancelAsync only sets CancellationPending, which the exporter sees through the delegate
        /// assigned in DoWork.
        /// </summary>
        public void Cancel()
        {
            if (BackgroundWorker.IsBusy)
            {
                BackgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// RunWorkerAsync throws if the worker is already busy, so a second request shows a warning
        /// instead; it is never queued.
        /// </summary>
        public void Export(ExportOptions options)
        {
            if (!BackgroundWorker.IsBusy)
            {
                BackgroundWorker.RunWorkerAsync(options);
            }
            else
            {
                NotifyBusy();
            }
        }

        private void NotifyBusy()
        {
            System.Windows.MessageBox.Show("Export already in progress.", "Export Error",
                                           System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            var options = (ExportOptions)e.Argument;

            var geoCalc = Container.Resolve<IGeoCalculator>();
            // A new exporter is created for each run and replaces the one held in the Exporter
            // field.
            Exporter = options.ExporterFactory();

            Exporter.GeoCalculator = geoCalc;
            Exporter.ExportOptions = options;
            // The lambda reads CancellationPending at each call, so a Cancel made after the export
            // starts is still seen.
            Exporter.CheckIfCancelRequested = () => BackgroundWorker.CancellationPending;
            Exporter.ProgressChanged += Exporter_ProgressChanged;
            // A false result sets e.Cancel, so the completion handler treats it as cancelled even
            // when no one asked for cancellation.
            if (Exporter.Export())
            {
                e.Result = true;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void Exporter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ReportProgress works only because WorkerReportsProgress was set to true in the
            // constructor; otherwise it throws InvalidOperationException.
            BackgroundWorker.ReportProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Raised back on the thread that started the run. An exception thrown in DoWork ends the
        /// run without completion and is reported to the user.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed run ends like a cancelled one; only the message differs.
            if (e.Error != null || e.Cancelled)
            {
                // Cancelled and failed runs both publish 0 percent with Cancelled set.
                var cancelCompletedArgs = new ProgressEventArgs(0) { Cancelled = true };
                EventAggregator.GetEvent<ExportProgressEvent>().Publish(cancelCompletedArgs);
                User.Tell(e.Error != null ? "Export failed: " + e.Error.Message : "Export Cancelled.", MessageTypes.Warning, false);
            }
            else
            {
                // A successful run publishes 100 percent with Completed set.
                var completedArgs = new ProgressEventArgs(100) { Cancelled = false, Completed = true };
                EventAggregator.GetEvent<ExportProgressEvent>().Publish(completedArgs);
            }
        }

        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Publishes one event per progress report, carrying only the percentage.
            var args = new ProgressEventArgs(e.ProgressPercentage);
            EventAggregator.GetEvent<ExportProgressEvent>().Publish(args);
        }

    }


}
