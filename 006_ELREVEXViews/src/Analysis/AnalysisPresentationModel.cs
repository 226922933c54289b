/*
 * Backs the analysis dialog for a selected time range. Calculate passes SelectionRange to the
 * analysis service and copies duration, bounds, path length, location and per-series results into
 * dependency properties the view binds to. GraphFftImage reuses the range and SeriesResultListVm
 * that Calculate filled, and renders the amplitude spectrum of the first "nT" series as a bitmap.
 * SaveTarget builds a note from the same results and hands a new target to the change-target
 * dialog command. PlotSelection publishes the selected times to the plots, and a survey reload
 * raises RequestClose.
 */
using MathNet.Numerics.IntegralTransforms;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Utilities;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELREVEX.Views.Analysis
{
    /// <summary>
    /// Includes all parameters and operations for the analysis of a selected time range
    /// </summary>
    class AnalysisPresentationModel : DependencyObject, IAnalysisPresentationModel
    {
        /// <summary>
        /// Used twice: the constructor subscribes to the survey reload event through it, and
        /// PlotSelection publishes the plot selection through it.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private readonly IViewSelectionModel viewSelectionModel;
        private readonly IAnalysis analysis;
        /// <summary>
        /// Backing field for GeoBounds, which is a plain property rather than a dependency
        /// property; its setter copies the edges into bindable properties.
        /// </summary>
        private GeoBounds geoBounds;

        /// <summary>
        /// Links the view back to this model before subscribing, so the view can bind as soon as it
        /// is shown; the reload subscription is what later raises RequestClose.
        /// </summary>
        public AnalysisPresentationModel(IEventAggregator eventAggregator, IGPS gps, IMag mag, IAnalysisDialog view, 
            IViewSelectionModel viewSelectionModel, IAnalysis analysis)
        {
            this.eventAggregator = eventAggregator;
            this.viewSelectionModel = viewSelectionModel;
            this.analysis = analysis;
            this.Gps = gps;
            this.Mag = mag;
            this.View = view;
            view.Model = this;
            eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey);
        }

        /// <summary>
        /// Raised only from OnReloadSurvey; whoever hosts the dialog listens to it to close the
        /// window.
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// Returns null while ShowFft is false. Otherwise it computes the selected samples of the
        /// series and runs an in-place real FFT, then turns the packed spectrum into bin
        /// magnitudes. It scales those magnitudes to 0..1 and draws them. As a side effect it sets
        /// FrequencyBuckets to the frequencies of those bins.
        /// </summary>
        public ImageSource GraphFftImage()
        {
            if (!this.ShowFft) return null;
            var selectionRange = SelectionRange;
            var mainMagSeries = SeriesResultListVm.FirstOrDefault(vm => vm.Series.Units == "nT");
            var result = analysis.CalculateSingleSeries(mainMagSeries?.Series, selectionRange);
            var data = result.ToArray();
            // ForwardReal works in place and packs real and imaginary parts in pairs, so the array
            // has to be longer than the transform size; using Length-2 leaves two slots of room,
            // e.g. 10 samples give n = 8.
            var n = data.Length-2;
            Fourier.ForwardReal(data, n);
            // Bin k has its real part at 2k and its imaginary part at 2k+1; starting at k = 1
            // skips the constant term. With n = 8 this reads bins 1..4 from indices 2..9.
            var fs = Enumerable.Range(1, n / 2)
                .Select(k => Math.Sqrt(data[2 * k] * data[2 * k] + data[2 * k + 1] * data[2 * k + 1]))
                .ToArray();
            var max = fs.Max();
            var min = fs.Min();
            var range = max - min;
            // Min-max scaling so the tallest bar fills the image, e.g. magnitudes {2, 4, 6} become
            // {0, 0.5, 1}.
            var fScaled = fs.Select(v => (v - min) / range).ToArray();
            // Samples per second across the selection, e.g. 12 samples over 6 s gives 2;
            // FrequencyScale uses it to label each bin in hertz.
            var fSeriesLength = data.Length / selectionRange.Duration.TotalSeconds;
            FrequencyBuckets = Fourier.FrequencyScale(n, fSeriesLength);
            return PlotFftImage(fScaled, n/2);
        }

        /// <summary>
        /// Gates GraphFftImage; defaults to false, so no spectrum is computed until the view
        /// enables it.
        /// </summary>
        public bool ShowFft
        {
            get { return (bool)GetValue(ShowFftProperty); }
            set
            {
                this.SetValue(ShowFftProperty, value);
            }
        }

        /// <summary>
        /// Only written by GraphFftImage, so it is stale or null until a spectrum has been drawn.
        /// </summary>
        public double[] FrequencyBuckets { get; set; }

        /// <summary>
        /// Draws one column per bin on a 500-pixel-high white canvas, each column a black vertical
        /// line rising from the bottom edge. A value of 0.5 draws from y = 500 up to y = 250. Width
        /// equals the bin count, so one pixel per bin. Freeze makes the bitmap read-only so WPF can
        /// share it with the rendering thread.
        /// </summary>
        private ImageSource PlotFftImage(double[] fSeries, int width)
        {
            const int height = 500;
            var writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            writeableBitmap.Lock();
            writeableBitmap.Clear(Colors.White);
            int i = 0;
            foreach (var v in fSeries)
            {
                var lineColor = Colors.Black;
                writeableBitmap.DrawLine(i, height, i, height - (int)(v * height), lineColor);
                i++;
            }
            writeableBitmap.Unlock();
            writeableBitmap.Freeze();
            return writeableBitmap;
        }


        public static readonly DependencyProperty ShowFftProperty = DependencyProperty.Register(nameof(ShowFft),
            typeof(bool), typeof(AnalysisPresentationModel), new PropertyMetadata(false));


        /// <summary>
        /// A reloaded survey replaces the data the results came from, so the dialog is asked to
        /// close.
        /// </summary>
        private void OnReloadSurvey(ReloadSurveyEventArgs args)
        {
            this.RequestClose?.Invoke(this, EventArgs.Empty);
        }

        public IGPS Gps { get; set; }
        public IMag Mag { get; }

        /// <summary>
        /// Set before ShowDialog when an existing target is analysed; it drives the caption and
        /// disables saving.
        /// </summary>
        public TargetVO Target { get; set; }

        /// <summary>
        /// Replaced on every Calculate call; GraphFftImage and SaveTarget both read it and assume
        /// it is filled.
        /// </summary>
        public AnalysisSeriesResultListVM SeriesResultListVm { get; set; }

        /// <summary>
        /// Gets or sets view
        /// </summary>
        public IAnalysisDialog View { get; set; }

        public bool AllowSaveTarget
        {
            get { return (bool)GetValue(AllowSaveTargetProperty); }
            set
            {
                this.SetValue(AllowSaveTargetProperty, value);
            }
        }

        public static readonly DependencyProperty AllowSaveTargetProperty = DependencyProperty.Register(nameof(AllowSaveTarget),
            typeof(bool), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(false, OnAllowSaveTargetChanged));

        /// <summary>
        /// Static callback that WPF calls on change; it casts the owner and forwards the old and
        /// new values to the virtual instance hook. Duration and SelectionRange use the same
        /// pattern.
        /// </summary>
        private static void OnAllowSaveTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (AnalysisPresentationModel)d;
            bool oldAllowSaveTarget = (bool)e.OldValue;
            bool newAllowSaveTarget = ctl.AllowSaveTarget;
            ctl.OnAllowSaveTargetChanged(oldAllowSaveTarget, newAllowSaveTarget);
        }

        protected virtual void OnAllowSaveTargetChanged(bool oldAllowSaveTarget, bool newAllowSaveTarget)
        {
        }

        /// <summary>
        /// Captions the dialog "Analysis", or "Analysis of Target " plus its name when a target is
        /// set. Saving is allowed only when no target is set.
        /// </summary>
        public void ShowDialog()
        {
            this.View.Caption = this.Target == null ? "Analysis" : "Analysis of Target " + this.Target.Name;
            this.AllowSaveTarget = this.Target == null;
            this.View.Show();
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set
            {
                this.SetValue(DurationProperty, value);
            }
        }

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(nameof(Duration),
            typeof(TimeSpan), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(TimeSpan.Zero, OnDurationChanged));

        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (AnalysisPresentationModel)d;
            TimeSpan oldDuration = (TimeSpan)e.OldValue;
            TimeSpan newDuration = ctl.Duration;
            ctl.OnDurationChanged(oldDuration, newDuration);
        }

        /// <summary>
        /// Keeps the text form in sync with every Duration change, e.g. 1 h 2 min 3 s shows as
        /// "01:02:03"; hh is the hours component, so whole days are not shown.
        /// </summary>
        protected virtual void OnDurationChanged(TimeSpan oldDuration, TimeSpan newDuration)
        {
            this.DurationText = this.Duration.ToString("hh\\:mm\\:ss");
        }

        public DateRange SelectionRange
        {
            get { return (DateRange)GetValue(SelectionRangeProperty); }
            set
            {
                this.SetValue(SelectionRangeProperty, value);
            }
        }

        public static readonly DependencyProperty SelectionRangeProperty = DependencyProperty.Register(nameof(SelectionRange),
            typeof(DateRange), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(null, OnSelectionRangeChanged));

        private static void OnSelectionRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (AnalysisPresentationModel)d;
            var oldSelectionRange = (DateRange)e.OldValue;
            var newSelectionRange = ctl.SelectionRange;
            ctl.OnSelectionRangeChanged(oldSelectionRange, newSelectionRange);
        }

        /// <summary>
        /// Splits the range into SelectionStart and SelectionEnd, which are the values
        /// PlotSelection publishes.
        /// </summary>
        protected virtual void OnSelectionRangeChanged(DateRange oldSelectionRange, DateRange newSelectionRange)
        {
            this.SelectionStart = newSelectionRange.Start;
            this.SelectionEnd = newSelectionRange.End;
        }

        public DateTime SelectionStart
        {
            get { return (DateTime)GetValue(SelectionStartProperty); }
            set
            {
                this.SetValue(SelectionStartProperty, value);
            }
        }

        /// <summary>
        /// MinValue here and MaxValue for SelectionEnd stand for an open range until a
        /// SelectionRange arrives.
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register(nameof(SelectionStart),
            typeof(DateTime), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(DateTime.MinValue));

        public DateTime SelectionEnd
        {
            get { return (DateTime)GetValue(SelectionEndProperty); }
            set
            {
                this.SetValue(SelectionEndProperty, value);
            }
        }

        public static readonly DependencyProperty SelectionEndProperty = DependencyProperty.Register(nameof(SelectionEnd),
            typeof(DateTime), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(DateTime.MaxValue));

        public string DurationText
        {
            get { return (string)GetValue(DurationTextProperty); }
            set
            {
                this.SetValue(DurationTextProperty, value);
            }
        }

        public string LocationText
        {
            get { return (string)GetValue(LocationTextProperty); }
            set
            {
                this.SetValue(LocationTextProperty, value);
            }
        }

        public GeoPoint Location 
        {
            get { return (GeoPoint)GetValue(LocationProperty); }
            set
            {
                this.SetValue(LocationProperty, value);
            }
        }

        public string UtmLocation
        {
            get { return (string)GetValue(UtmLocationProperty); }
            set
            {
                this.SetValue(UtmLocationProperty, value);
            }
        }

        /// <summary>
        /// Setting null keeps the previous North, South, East, West and Area values instead of
        /// clearing them.
        /// </summary>
        public GeoBounds GeoBounds
        {
            get { return geoBounds; }
            set
            {
                geoBounds = value;
                if (geoBounds != null)
                {
                    this.North = geoBounds.North;
                    this.South = geoBounds.South;
                    this.East = geoBounds.East;
                    this.West = geoBounds.West;
                    this.Area = geoBounds.UtmArea;
                }
            }
        }

        public double North
        {
            get { return (double)GetValue(NorthProperty); }
            set
            {
                this.SetValue(NorthProperty, value);
            }
        }

        public double South
        {
            get { return (double)GetValue(SouthProperty); }
            set
            {
                this.SetValue(SouthProperty, value);
            }
        }

        public double East
        {
            get { return (double)GetValue(EastProperty); }
            set
            {
                this.SetValue(EastProperty, value);
            }
        }

        public double West
        {
            get { return (double)GetValue(WestProperty); }
            set
            {
                this.SetValue(WestProperty, value);
            }
        }

        public double Area
        {
            get { return (double)GetValue(AreaProperty); }
            set
            {
                this.SetValue(AreaProperty, value);
            }
        }

        public double PathLength
        {
            get { return (double)GetValue(PathLengthProperty); }
            set
            {
                this.SetValue(PathLengthProperty, value);
            }
        }

        public static readonly DependencyProperty DurationTextProperty = DependencyProperty.Register(nameof(DurationText),
            typeof(string), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty LocationTextProperty = DependencyProperty.Register(nameof(LocationText),
            typeof(string), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(nameof(Location),
            typeof(GeoPoint), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty UtmLocationProperty = DependencyProperty.Register(nameof(UtmLocation),
            typeof(string), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty NorthProperty = DependencyProperty.Register(nameof(North),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty SouthProperty = DependencyProperty.Register(nameof(South),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty EastProperty = DependencyProperty.Register(nameof(East),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty WestProperty = DependencyProperty.Register(nameof(West),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty AreaProperty = DependencyProperty.Register(nameof(Area),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty PathLengthProperty = DependencyProperty.Register(nameof(PathLength),
            typeof(double), typeof(AnalysisPresentationModel), new FrameworkPropertyMetadata(default(double)));

        /// <summary>
        /// With no selection it only resets the result list to empty and leaves the other displayed
        /// values as they were. Otherwise a single CalculateByDate call fills duration, bounds,
        /// path length, location and the series list. Setting Duration also updates DurationText
        /// through its change callback. A missing location leaves LocationText and UtmLocation
        /// null.
        /// </summary>
        public AnalysisSeriesResultListVM Calculate()
        {
            if (this.SelectionRange is null)
            {
                this.SeriesResultListVm = new AnalysisSeriesResultListVM();
            }
            else
            {
                var analysisResult = this.analysis.CalculateByDate(this.SelectionRange);

                this.Duration = analysisResult.Duration;

                this.GeoBounds = analysisResult.GeoBounds;

                this.PathLength = analysisResult.PathLength;

                this.LocationText = analysisResult.Location?.ToString();
                this.Location = analysisResult.Location;
                this.UtmLocation = analysisResult.Location?.UtmString;

                this.SeriesResultListVm = new AnalysisSeriesResultListVM(analysisResult.SeriesResultList);
            }
            return this.SeriesResultListVm;
        }

        public void SaveTarget()
        {
            // Base-station series are dropped from both the field list and the per-axis gradient
            // list.
            var excludedSeries = new List<string> { AnalysisSeriesName.BaseStationAvg, AnalysisSeriesName.BaseStationCorrection, 
                AnalysisSeriesName.BaseStationMag };
            // One entry per field-units series: the first character of its display name, then the
            // amplitude to one decimal, then the units and a comma, e.g. "X: 12.3nT, ".
            string notes = this.SeriesResultListVm
                .Where(vm => vm.Series.Units == AnalysisSeries.FieldUnits && !excludedSeries.Contains(vm.Series.UniqueName))
                .Aggregate("", (s, vm) => s + $"{vm.Series.DisplayName[0]}: " +
                $"{vm.Amplitude:N1}{vm.Series.Units}, ");

            // A total-gradient series gives one "TG: …" entry; only when there is none does the
            // fallback list each gradient-units series with a "G" after its first letter.
            string tg = this.SeriesResultListVm.Where(vm => vm.Series.Id == AnalysisSeriesId.TotalGradient)
                .Aggregate("", (s, vm) => s + $"TG: " +
                $"{vm.Amplitude:N1}{vm.Series.Units}, ");
            if (String.IsNullOrWhiteSpace(tg))
            {
                tg = this.SeriesResultListVm
                .Where(vm => vm.Series.Units == AnalysisSeries.GradientUnits && !excludedSeries.Contains(vm.Series.UniqueName))
                .Aggregate("", (s, vm) => s + $"{vm.Series.DisplayName[0]}G: " +
                $"{vm.Amplitude:N1}{vm.Series.Units}, ");
            }
            // Uses the mean of the altitude series, not its amplitude, and adds no trailing comma.
            string alt = this.SeriesResultListVm.Where(vm => vm.Series.Id == AnalysisSeriesId.Altitude)
                .Aggregate("", (s, vm) => s + $"Alt: " + $"{vm.Mean:N1}{vm.Series.Units}");
            // Gradiometer setups report gradients, others report field values; the altitude part
            // is always appended.
            string note = (this.Mag.Structure.IsGradiometer ? tg : notes) + alt.Trim('\r','\n');
            TargetVO target = new TargetVO
            {
                Notes = note,
                Start = SelectionRange.Start,
                End = SelectionRange.End
            };
            // The target's location is where the GPS readings place the towed sensor at the
            // target's centre time.
            target.Location = this.Gps.GPSReadings.GetFishLocation(target.Center);

            // Hands the new target to the change-target dialog.
            ViewCommands.ShowChangeTargetDialogCommand.Execute(target);
        }

        /// <summary>
        /// Publishes the current start and end times, scoped to the shared view selection model, so
        /// the plots can update to match the analysed range.
        /// </summary>
        public void PlotSelection()
        {
            PlotSelectionChangedEventArgs args = new PlotSelectionChangedEventArgs
            (
                sender: this, 
                startTime: this.SelectionStart, 
                endTime: this.SelectionEnd, 
                scope: this.viewSelectionModel
            );
            eventAggregator.GetEvent<PlotSelectionChangedEvent>().Publish(args);
        }

        public string CopyLocationToClipboard()
        {
            // Returns an empty string when no location is known; otherwise returns whatever the
            // clipboard helper returns.
            if (this.Location == null) return "";
            return ClipboardHelper.CopyLocationToClipboard(this.Location);
        }

    }
}
