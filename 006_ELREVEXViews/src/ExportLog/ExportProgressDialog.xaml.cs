/*
 * Runs an export in a modal progress window and reports the outcome through DialogResult. The
 * caller must set ExportCommand and Options, and optionally Canceller, before the window loads. On
 * load, the window starts a stopwatch and executes the command with the options. The export then
 * pushes progress through UpdateExportProgress, which throttles repaints, estimates the remaining
 * time and, on cancel or completion, swaps Cancel for OK. Closing the window or pressing Cancel
 * signals the shared Canceller.
 */
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model.Export;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ELREVEX.Views.ExportLog
{
    /// <summary>
    /// Interaction logic for ExportProgressDialog.xaml
    /// </summary>
    public partial class ExportProgressDialog : Window
    {
        /// <summary>
        /// Created in the Loaded handler; UpdateExportProgress reads it, so progress reports must
        /// only arrive after the window has loaded.
        /// </summary>
        private Stopwatch Stopwatch;
        /// <summary>
        /// Set to true only once progress reaches 100, so a cancelled export closes through OK with
        /// DialogResult false.
        /// </summary>
        private bool Result;


        public ExportProgressDialog()
        {
            this.InitializeComponent();
            this.Loaded += ExportProgressDialog_Loaded;
            this.Closed += ExportProgressDialog_Closed;
        }

        private void ExportProgressDialog_Closed(object? sender, EventArgs e)
        {
            // Any way of closing the window, including mid-export, requests cancellation if a
            // source was supplied.
            this.Canceller?.Cancel();
        }

        private void ExportProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Stopwatch = new Stopwatch();

            // If either is missing, nothing runs and the dialog closes itself with false.
            if (this.ExportCommand != null && this.Options != null)
            {
                // Started just before Execute, so the elapsed time covers only the export.
                this.Stopwatch.Start();
                this.ExportCommand.Execute(this.Options);
            }
            else
            {
                MessageBox.Show("not ready to export.");
                this.DialogResult = false;
                this.Close();
            }

        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ExportProgressDialog),
            new FrameworkPropertyMetadata(
                "",
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnDescriptionChanged)));

        /// <summary>
        /// The static callback casts the sender and forwards to the virtual overload, which is
        /// empty here so subclasses can react.
        /// </summary>
        private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (ExportProgressDialog)d;
            var oldValue = (string)e.OldValue;
            var newValue = target.Description;
            target.OnDescriptionChanged(oldValue, newValue);
        }

        protected virtual void OnDescriptionChanged(string oldDescription, string newDescription)
        {

        }

        public ICommand? ExportCommand { get; set; }
        public ExportOptions? Options { get; set; }

        public CancellationTokenSource? Canceller { get; set; }

        /// <summary>
        /// Elapsed milliseconds when a report was last applied, used to skip reports closer than
        /// 200 ms apart.
        /// </summary>
        long msAtLastUpdate;

        public void UpdateExportProgress(ProgressEventArgs args)
        {

            // don't update the progress bar more often than every 200 ms unless the export is complete
            if ((Stopwatch.ElapsedMilliseconds - msAtLastUpdate) < 200 && args.Percent < 100 && !args.Cancelled)
                return;

            msAtLastUpdate = Stopwatch.ElapsedMilliseconds;

            ExportProgressBar.Value = args.Percent;
            // Projects the total time from the fraction done and subtracts the time spent: 10,000
            // ms at 25% gives 40,000 - 10,000 = 30,000 ms. At 0% this is infinite or NaN, and
            // timeToGo falls back to 0.
            var msToGo = Stopwatch.ElapsedMilliseconds / (args.Percent / 100d) - Stopwatch.ElapsedMilliseconds;
            var timeToGo = TimeSpan.FromMilliseconds(double.IsFinite(msToGo) ? msToGo : 0);

            // The bands are under 1.5 s, under a minute, under an hour and over an hour; the
            // hh:mm:ss branch is reached only at exactly one hour or when msToGo is NaN.
            if (msToGo < 1500)
            {
                Description = "1 second to go";
            }
            else if (msToGo < 60000)
            {
                // F0 rounds, so 45,600 ms shows as "46 seconds to go".
                Description = $"{msToGo / 1000:F0} seconds to go";
            }
            else if (msToGo < (60000 * 60))
            {
                Description = $"{msToGo / 1000 / 60:F0} minutes to go";
            }
            else if (msToGo > (60000 * 60))
            {
                Description = $"{msToGo / 1000 / 60 / 60:F0} hours to go";
            }
            else
            {
                Description = $"{timeToGo:hh\\:mm\\:ss} to go";
            }
            PercentTB.Text = $"{args.Percent:F0}" + "%";
            // Checked after the estimate so the cancel and completion texts replace it.
            if (args.Cancelled)
            {
                ExportProgressBar.Value = 0;
                ExportProgressBarPanel.Visibility = Visibility.Hidden;
                Description = "Export cancelled";
                ShowOkButton();
            }
            if (args.Percent == 100)
            {
                Title = "Export complete";
                Description = $"Click ok to open report";
                ShowOkButton();
                Result = true;
            }
        }

        private void ShowOkButton()
        {
            OkButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Hidden;
            OkButton.Focus();
        }

        /// <summary>
        /// Only requests cancellation; the dialog stays open until a report with Cancelled arrives
        /// and shows OK.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Canceller?.Cancel();
            Description = "Cancel requested. Waiting for response";
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Result;
            this.Close();
        }

    }
}
