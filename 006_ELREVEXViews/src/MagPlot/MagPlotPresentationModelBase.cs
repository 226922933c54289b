/*
 * Drives a time-based plot of mag readings made of four stacked layers: a time scale, gap markers,
 * the graph and a control layer. Each redraw copies the shared view selection into a local
 * Timeline and derives a seconds-per-pixel Resolution from the plot width. Graph data is bucketed
 * into a Chunker by a background ChunkerFactory, and the completion handler draws the graph.
 * LastDrawTime and maxDrawInterval throttle repeated draws, and a DispatcherTimer retries any
 * redraw flagged by RedrawPending. View and MagPlotControlLayer must be assigned before
 * InitializeView, which builds the factory, wires the layers and subscribes to the aggregated
 * events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Unity;
using ELREVEX.Model;
using ELREVEX.Infrastructure;
using Prism.Events;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure.VO;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Views.Events;
using ELREVEX.Model.Analysis;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Views.TimeScale;
using ELREVEX.Views.SeriesSelector;
using ELREVEX.Infrastructure.Events;

namespace ELREVEX.Views.MagPlot
{
    public abstract class MagPlotPresentationModelBase : DependencyObject, IMagPlotPresentationModelBase
    {
        /// <summary>
        /// Read from app settings in the constructor (default false).
        /// </summary>
        bool autosyncToHairlineCursor;
        

        protected IMagPlotView view;
        public ISeriesController SeriesController { get; set; }
        /// <summary>
        /// Minimum gap between draws, checked against LastDrawTime in DrawAllLayers and
        /// DrawGraphAsync; defaults to 10 ms.
        /// </summary>
        private TimeSpan maxDrawInterval;

        /// <summary>
        /// Tokens are kept only for the subscriptions that UnsubscribeFromEvents removes.
        /// </summary>
        SubscriptionToken seriesSelectionEventToken;
        SubscriptionToken seriesVisibilityEventToken;
        SubscriptionToken pointSelectionChangedSubscriptionToken;
        SubscriptionToken plotSelectionChangedSubscriptionToken;
        private SubscriptionToken baseStationCorrectionAppliedEventToken;

        #region CTORs ---------------------------------------------------------------------------
        protected MagPlotPresentationModelBase(IUnityContainer container, 
            IEventAggregator eventAggregator, 
            IMagGraphPresentationModel graphPm, 
            IViewSelectionModel viewSelectionModel,
            ITimelineViewPresentationModel timelineViewPm,
            ITimelineViewPresentationModel gapMarkerViewPm,
            ISeriesSelectorPresentationModel sspm, 
            IMag mag, 
            ISurvey survey,
            ILicence licence)
        {
            // The order matters: the redraw timer must exist before RedrawInterval is used, and
            // SetLicensedUi runs last because it reads Licence.
            Container = container;
            EventAggregator = eventAggregator;
            Mag = mag;
            Survey = survey;
            Licence = licence;
            ViewSelectionModel = viewSelectionModel;
            TimelineViewPresentationModel = timelineViewPm;
            GapMarkerViewPresentationModel = gapMarkerViewPm;
            GraphPresentationModel = graphPm;
            // Gives the graph model a back-reference to this plot, so it can read the plot's
            // timeline and series.
            GraphPresentationModel.Model = this;
            GraphPresentationModel.IsOffsetAdjustedWhenScaling = true;
            GraphView = graphPm.View;

            SeriesSelectorPresentationModel = sspm;

            maxDrawInterval = TimeSpan.FromMilliseconds(Double.Parse(Utils.SafeGetAppSetting("MagPlot.MaxDrawInterval", "10")));
            autosyncToHairlineCursor = Utils.SafeGetAppSetting("MagPlot.AutosyncToHairlineCursor", "False").ToUpper() == "TRUE";
            // Default span of the view selection after a load and for an empty timeline; 180000 ms
            // is three minutes. Unlike MaxDrawInterval, this value is parsed with the app-settings
            // culture.
            DefaultSelectedDuration = TimeSpan.FromMilliseconds(Double.Parse(Utils.SafeGetAppSetting("MagPlot.DefaultSelectedDuration", "180000"), Utils.AppSettingsCulture));
            // Seconds per pixel; SyncTimelinesToSelection replaces it once the plot layer has a
            // width.
            Resolution = 0.125;
            SeriesController = container.Resolve<ISeriesController>();
            // The timer is created but not started here; StartRedrawing or the RedrawInterval
            // setter starts it.
            CreateRedrawTimer();
            CreateResources();
            SetLicensedUi();
        }

        /// <summary>
        /// Shows or collapses the target UI according to the licence. The null-conditional call
        /// lets this run from the constructor, before MagPlotControlLayer is assigned;
        /// OnLicenseStatusChanged calls it again later.
        /// </summary>
        protected void SetLicensedUi()
        {
            this.TargetAnalysisUiVisibility = Licence.HasPermission(LicenceFeature.TargetAnalysis) ? Visibility.Visible : Visibility.Collapsed;
            this.TargetMarkerUiVisibility = Licence.HasPermission(LicenceFeature.TargetMarkers) ? Visibility.Visible : Visibility.Collapsed;
            this.MagPlotControlLayer?.UpdateLicensedUi();
        }

        public Visibility TargetMarkerUiVisibility { get; set; }
        public Visibility TargetAnalysisUiVisibility { get; set; }
        
        #endregion
        //---------------------------------------------------------------------------------------

        #region Events ------------------------------------------------------------------------
        public event EventHandler ReadingsDeleted;
        /// <summary>
        /// Both events are raised with null event args, after the graph is cleared and before
        /// UpdateGraph recomputes it.
        /// </summary>
        public event EventHandler ReadingsUndeleted;
        #endregion
        //---------------------------------------------------------------------------------------

        #region Properties --------------------------------------------------------------------
        public virtual IDataAccumulatorMagReading MagReadings { get { return Mag.MagReadings; } }
        /// <summary>
        /// Reached through Mag.MagReadings each time, so it reflects whatever accumulator Mag holds
        /// at the moment.
        /// </summary>
        public List<MagReadingVO> Readings { get { return MagReadings.Readings; } }
        public IMag Mag { get; set; }
        public ITimelineViewPresentationModel GapMarkerViewPresentationModel { get; set; }
        public IMagGraphPresentationModel GraphPresentationModel { get; set; }
        protected IMagPlotControlLayer MagPlotControlLayer { get; set; }
        public IMagGraphView GraphView { get; set; }
        /// <summary>
        /// Timeline of the whole survey; Timeline holds only the copy for the visible selection.
        /// </summary>
        public ITimeline SurveyTimeline { get { return Mag.MagReadings.Timeline; } }
        protected double Resolution { get; set; }
        public TimeSpan DefaultSelectedDuration { get; set; }
        public virtual IMagPlotView View
        {
            get { return view; }
            set
            {
                view = value;
            }
        }
        public ISeriesSelectorPresentationModel SeriesSelectorPresentationModel { get; set; }
      
        public ISurvey Survey { get; set; }
        public ILicence Licence { get; }
        public ITimeline Timeline { get; set; }
        /// <summary>
        /// Cache of bucketed readings for the visible timeline. It is replaced by a fresh instance
        /// whenever the cached data becomes stale, and by the worker's result when a computation
        /// completes.
        /// </summary>
        public Chunker Chunker { get; set; }
        public AnalysisSeriesList SeriesList { get { return SeriesSelectorPresentationModel.SeriesList; } }
        public bool IgnoreSeriesSelection { get { return SeriesSelectorPresentationModel.IgnoreSeriesSelection; } }
        public ITimelineViewPresentationModel TimelineViewPresentationModel { get; set; }
        public IViewSelectionModel ViewSelectionModel { get; set; }

        public bool? ShowGapMarkers
        {
            get { return (bool?)GetValue(ShowGapMarkersProperty); }
            set { SetValue(ShowGapMarkersProperty, value); }
        }

        public bool? ShowGapLabels
        {
            get { return (bool?)GetValue(ShowGapLabelsProperty); }
            set { SetValue(ShowGapLabelsProperty, value); }
        }

        #endregion
        //---------------------------------------------------------------------------------------

        #region Public Methods ----------------------------------------------------------------
        public virtual void GraphHeightChanged(double previousHeight, double newHeight)
        {
            // Takes the plot layer's actual height, not newHeight, as the full-scale height. It
            // then rescales every series to it before redrawing.
            SeriesSelectorPresentationModel.FullScaleHeight = View.PlotLayer.ActualHeight;
            SeriesSelectorPresentationModel.ScaleAllSeriesToFullScale();
            Draw();
        }

        public virtual void GraphWidthChanged(double previousWidth, double newWidth)
        {
        }

        /// <summary>
        /// Changing the interval stops and restarts the timer, so the new interval counts from this
        /// moment.
        /// </summary>
        public TimeSpan RedrawInterval
        {
            get { return RedrawTimer.Interval; }
            set
            {
                StopRedrawing();
                RedrawTimer.Interval = value;
                StartRedrawing();
            }
        }
        /// <summary>
        /// Precondition: MagPlotControlLayer and View are set. The factory must exist before the
        /// first chunker is built, and the child views must be in their layers before the first
        /// sync and draw.
        /// </summary>
        public virtual void InitializeView()
        {
            MagPlotControlLayer.Model = this;
            InitChunkerFactory();
            Chunker = GetChunkerFromTimeline();

            TimelineViewPresentationModel.ShowGaps = true;
            TimelineViewPresentationModel.ShowGapLabels = false;
            TimelineViewPresentationModel.ShowTime = true;
            View.TimeScaleLayer.Children.Add(TimelineViewPresentationModel.View as UIElement);

            GapMarkerViewPresentationModel.ShowTime = false;
            View.GapMarkerLayer.Children.Add(GapMarkerViewPresentationModel.View as UIElement);

            View.PlotLayer.Children.Add(GraphPresentationModel.View as UIElement);

            SubscribeToEvents();
            SyncTimelinesToSelection();
            EnableDrawing();
        }

        /// <summary>
        /// The UI-thread subscriptions run on the dispatcher even when the event is published
        /// elsewhere. The point-selection subscription keeps a strong reference to this subscriber.
        /// </summary>
        protected virtual void SubscribeToEvents()
        {
            ((UserControl)GraphView).SizeChanged += GraphView_SizeChanged;
            seriesVisibilityEventToken = EventAggregator.GetEvent<SeriesVisibilityEvent>().Subscribe(OnSeriesVisibilityChanged);
            seriesSelectionEventToken = EventAggregator.GetEvent<SeriesSelectionEvent>().Subscribe(OnSeriesSelectionChanged);
            plotSelectionChangedSubscriptionToken = EventAggregator.GetEvent<PlotSelectionChangedEvent>().Subscribe(OnPlotSelectionChanged, ThreadOption.UIThread);
            pointSelectionChangedSubscriptionToken = EventAggregator.GetEvent<PointSelectionChangedEvent>().Subscribe(OnPointSelectionChanged, ThreadOption.UIThread, true);
            baseStationCorrectionAppliedEventToken = EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Subscribe(OnBaseStationCorrectionApplied);
            
            EventAggregator.GetEvent<MagReadingListChangedEvent>().Subscribe(OnMagReadingListChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<MagPlotToolChangedEvent>().Subscribe(OnMagPlotToolChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(OnLicenseStatusChanged, ThreadOption.UIThread);
        }

        private void OnLicenseStatusChanged(EventArgs obj)
        {
            this.SetLicensedUi();
        }

        /// <summary>
        /// The selected tool is cloned so that the control layer works on its own instance. A null
        /// tool clears the current tool and skips the wiring.
        /// </summary>
        private void OnMagPlotToolChanged(MagPlotChangeToolEventArgs args)
        {
            MagPlotControlLayer.Tool = args?.SelectedTool?.Clone();
            if (MagPlotControlLayer.Tool == null)
            {
                return;
            }

            MagPlotControlLayer.Tool.Model = this;
            MagPlotControlLayer.Tool.View = MagPlotControlLayer as IMagPlotToolClient;
        }

        protected void OnMagReadingListChanged(EventArgs obj)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Corrected values make cached chunk sums stale. Any running computation is cancelled, the
        /// cache is replaced and the graph is cleared before a full redraw.
        /// </summary>
        private void OnBaseStationCorrectionApplied(EventArgs obj)
        {
            
            ChunkerFactory.Cancel();
            
            Chunker = new Chunker();
            GraphPresentationModel.Clear();
            Draw();
        }

        public void OnSeriesChanged()
        {
            // Publishes with this as sender, so this plot's own OnSeriesSelectionChanged ignores
            // the event and only other plots in the same ViewSelectionModel scope react.
            EventAggregator.GetEvent<SeriesSelectionEvent>().Publish(new SeriesSelectionEventArgs(this, ViewSelectionModel));
        }

        public virtual void Draw()
        {
            // Nothing is drawn until the survey has loaded.
            if (!Survey.IsLoaded)
            {
                return;
            }
            // Errors are logged at debug level and swallowed. The LastDrawn fields are then left
            // as they were.
            try
            {
                DrawAllLayers();
                LastDrawnEnd = Timeline.End;
                LastDrawnStart = Timeline.Start;
                // Stamped after DrawAllLayers, so another Draw within maxDrawInterval returns
                // early from the throttle check.
                LastDrawTime = DateTime.UtcNow;
            }
            catch(Exception e)
            {
                Logger.WriteLine("Error occurred while drawing mag plot layers. " + e.Message, LogCategory.Debug);
            }

        }
        /// <summary>
        /// Only starts the background chunk computation; the graph itself is drawn later in
        /// ChunkerFactory_RunWorkerCompleted.
        /// </summary>
        public void DrawGraph()
        {
            try
            {
                DrawGraphAsync();
            }
            catch (Exception e)
            {
                Logger.WriteLine("Error occurred while drawing mag graph." + e.Message, LogCategory.Debug);
            }

        }
        /// <summary>
        /// The result is used as the new span itself, not added to the current span. For example, a
        /// 120 s view with deltaScale 0.5 gives a 60 s span centred on the current middle.
        /// </summary>
        public virtual void ChangeTimeScale(double deltaScale)
        {
            if (deltaScale == 0)
            {
                return;
            }
            var deltaSpan = TimeSpan.FromSeconds(Timeline.LoggedDuration.TotalSeconds * deltaScale);
            ChangeTimeScale(deltaSpan);
        }
        public virtual void ZoomToTimeScale(double proportion)
        {
            if (proportion == 0)
            {
                return;
            }
            // In now mode the proportion is taken of NowModeSelectionLimit instead of the survey's
            // logged duration; for example, 0.25 of a 600 s survey gives 150 s.
            var loggedSeconds = this.IsNowMode ? NowModeSelectionLimit.TotalSeconds : SurveyTimeline.LoggedDuration.TotalSeconds;

            var deltaSpan = TimeSpan.FromSeconds(proportion * loggedSeconds);
            ChangeTimeScale(deltaSpan);
        }
        /// <summary>
        /// The span is clamped to between 5 s and the survey's logged duration. The selection is
        /// then re-centred on the time at the middle of the current view.
        /// </summary>
        public virtual void ChangeTimeScale(TimeSpan newSpan)
        {
            newSpan = newSpan.ConstrainTo(TimeSpan.FromSeconds(5), SurveyTimeline.LoggedDuration);
            var mid = Timeline.CalcTime(0.5, true);
            ViewSelectionModel.SelectRangeAroundTime(mid, newSpan, true);
        }
        public void ShowCursorLine()
        {
            MagPlotControlLayer.ShowHairlineCursor();
        }
        public void HideCursorLine()
        {
            MagPlotControlLayer.HideHairlineCursor();
        }
        /// <summary>
        /// Moves the selection by dx pixels. Drags under one pixel, or before the plot has a width,
        /// are ignored, and the selection cannot move right once it reaches the survey end.
        /// </summary>
        public virtual void ShiftSelection(double dx)
        {
            if (View.PlotLayer.ActualWidth < 1 || Math.Abs(dx) < 1)
                return;

            if (dx > 0 && this.ViewSelectionModel.SelectionEndTime >= this.ViewSelectionModel.SurveyTimeline.End)
                return;

            var proportion = dx / View.PlotLayer.ActualWidth;

            // Converts pixels into a fraction of the whole survey. For example, width 1000 and dx
            // 100 give 0.1 of the view; with a 60 s view in a 600 s survey that is 0.01 of the
            // survey.
            var deltaMagnitude = proportion * Timeline.LoggedDuration.TotalSeconds / SurveyTimeline.LoggedDuration.TotalSeconds;

            // Both ends are normalised positions in the survey timeline; with start 0.5 and end
            // 0.6, the example delta gives 0.51 and 0.61.
            var startNorm = SurveyTimeline.CalcPosition(this.ViewSelectionModel.SelectionStartTime, false);
            var endNorm = SurveyTimeline.CalcPosition(this.ViewSelectionModel.SelectionEndTime, false);

            // Past the end, the selection is pinned so that it ends at 1 and keeps its width: with
            // width 0.1 it becomes 0.9 to 1.
            if (endNorm + deltaMagnitude > 1)
            {
                var sw = endNorm - startNorm;
                startNorm = 1 - sw;
                endNorm = 1;
            }
            else if (endNorm + deltaMagnitude < 0)
            {
                var sw = endNorm - startNorm;
                endNorm = 0;
                startNorm = -sw;
            }
            else
            {
                // If the start would cross 0, the start is pinned at 0 and the width is kept,
                // instead of being shifted.
                if ((startNorm >= 0) && (startNorm + deltaMagnitude < 0))
                {
                    endNorm = endNorm - startNorm;
                    startNorm = 0;

                }
                else
                {
                    startNorm = startNorm + deltaMagnitude;
                    endNorm = endNorm + deltaMagnitude;
                }
              
            }

            var start = SurveyTimeline.CalcTime(startNorm, false);
            var end = SurveyTimeline.CalcTime(endNorm, true);
            // The trailing true is passed here as in the other shifts and zooms, while
            // ZoomToSelected and load-time selections pass false.
            this.ViewSelectionModel.SelectRange(this, start, end, true);

            this.Draw();
        }
        public bool ShowTimelineSpan 
        { 
            get { return (bool)GetValue(ShowTimelineSpanProperty); }
            set { SetValue(ShowTimelineSpanProperty, value); }
        }

        private static void OnShowTimelineSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagPlotPresentationModelBase)d).OnShowTimelineSpanChanged(e);
        }
        /// <summary>
        /// Shows or hides the timeline span on the view when the ShowTimelineSpan property changes.
        /// </summary>
        protected virtual void OnShowTimelineSpanChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                View.ShowTimelineSpan();
            }
            else
            {
                View.HideTimelineSpan();
            } 
        }

        /// <summary>
        /// Defaults to false, so the span stays hidden until the property is set.
        /// </summary>
        public static readonly DependencyProperty ShowTimelineSpanProperty =
            DependencyProperty.Register("ShowTimelineSpan", typeof(bool),
                typeof(MagPlotPresentationModelBase), new FrameworkPropertyMetadata(false, OnShowTimelineSpanChanged));

         #endregion
        //---------------------------------------------------------------------------------------

        #region Private Methods ---------------------------------------------------------------
        public virtual void UnsubscribeFromEvents()
        {
            // Each token is checked because this may run before SubscribeToEvents has set any of
            // them.
            if (seriesSelectionEventToken != null)
            {
                EventAggregator.GetEvent<SeriesSelectionEvent>().Unsubscribe(seriesSelectionEventToken);
            }
            if (plotSelectionChangedSubscriptionToken != null)
            {
                EventAggregator.GetEvent<PlotSelectionChangedEvent>().Unsubscribe(plotSelectionChangedSubscriptionToken);
            }
            if (pointSelectionChangedSubscriptionToken != null)
            {
                EventAggregator.GetEvent<PointSelectionChangedEvent>().Unsubscribe(pointSelectionChangedSubscriptionToken);
            }
            if (seriesVisibilityEventToken != null)
            {
                EventAggregator.GetEvent<SeriesVisibilityEvent>().Unsubscribe(seriesVisibilityEventToken);
            }
            if (baseStationCorrectionAppliedEventToken != null)
            {
                EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Unsubscribe(baseStationCorrectionAppliedEventToken);
            }
        }
        /// <summary>
        /// Reacts only to events from this plot's own series selector. It copies the selector's gap
        /// setting into ShowGapLabels and redraws only the graph.
        /// </summary>
        protected virtual void OnSeriesVisibilityChanged(SeriesVisibilityEventArgs args)
        {
            if (args.Sender != this.SeriesSelectorPresentationModel)
            {
                return;
            }
            this.ShowGapLabels = SeriesSelectorPresentationModel.ShowGaps;
            DrawGraph();
        }
        private void OnSeriesSelectionChanged(SeriesSelectionEventArgs args)
        {
            // Ignores events this plot published itself and events for other view-selection
            // scopes.
            if (args.Sender == this || args.Scope != this.ViewSelectionModel)
            {
                return;
            }
            // A change in the corrected state makes cached sums stale, so any running computation
            // is cancelled and the cache is reset.
            if (args.IsCorrectedChanged)
            {
                ChunkerFactory.Cancel();
                Chunker = new Chunker();
            }
            DrawGraph();
        }
        /// <summary>
        /// A width under one pixel turns drawing off on every layer until the width returns.
        /// </summary>
        protected void GraphView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width < 1)
            {
                DisableDrawing();
            }
            else
            {
                EnableDrawing();
            }

            // Changes under 0.01 pixel in both dimensions are treated as no change.
            if (Math.Abs(e.NewSize.Height - e.PreviousSize.Height) < 0.01)
            {
                if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) < 0.01)
                {
                    //do nothing when the size change is negligible.
                    return;
                }

            }
           
            // The height is stored on the AnalysisSeriesList type itself, so all series lists
            // share it.
            AnalysisSeriesList.GraphHeight = e.NewSize.Height;
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 0.01)
            {
                MaybeLimitSelection();
            }
            Draw();
        }
        /// <summary>
        /// The control layer only accepts input while the shell is active.
        /// </summary>
        protected void OnShellActivated(bool isActivated)
        {
            View.ControlLayer.IsEnabled = isActivated;
        }
        protected virtual void DrawAllLayers()
        {
            // The throttle compares with the absolute difference, so a LastDrawTime in the future
            // also counts as recent. DateTime.MinValue always passes.
            if (LastDrawTime.Subtract(DateTime.UtcNow).Duration() < maxDrawInterval)
                return;
            // Layers smaller than 12 pixels in either dimension are not drawn.
            if (View.PlotLayer.ActualWidth < 12 || View.PlotLayer.ActualHeight < 12)
            {
                return;
            }

            // Syncing first means every layer below draws against the same fresh Timeline copy.
            SyncTimelinesToSelection();

            //No visible samples, so don't draw
            if (SurveyTimeline.Duration < TimeSpan.FromMilliseconds(500))
            {
                GraphPresentationModel.Clear();
                return;
            }
            // The time scale and gap markers are drawn synchronously. The graph only starts its
            // chunk computation here.
            TimelineViewPresentationModel.Draw();
            GapMarkerViewPresentationModel.Draw();
            DrawGraph();

            MagPlotControlLayer.UpdateHairlineCursorLabel();
        }
        /// <summary>
        /// Starts the chunk computation with the current width. If the factory is still busy the
        /// request is dropped, not queued.
        /// </summary>
        public virtual void DrawGraphAsync()
        {
            if (LastDrawTime.Subtract(DateTime.UtcNow).Duration() < maxDrawInterval)
                return;

            var startWidth = View.PlotLayer.ActualWidth;


            if (ChunkerFactory.IsBusy)
            {
                return;
            }

            ChunkerFactory.GetChunkerAsync(Chunker, MagReadings, Timeline, SeriesList, startWidth, false);
        }

        /// <summary>
        /// A failed computation leaves everything as it was. A cancelled one resets the cache and
        /// flags RedrawPending, so the timer redraws later.
        /// </summary>
        protected void ChunkerFactory_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
             if (e.Error == null)
            {
                if (e.Cancelled == true)
                {
                    Chunker = new Chunker();
                    RedrawPending = true;
                    return;
                }
                else
                {
                    Chunker = (Chunker)e.Result;

                    // A null chunk list has nothing to draw.
                    if (Chunker?.ChunkCache?.Chunks is null )
                    {
                        return;
                    }
                    // If the graph model is busy, a retry is flagged but the draw below still goes
                    // ahead.
                    if (GraphPresentationModel.IsBusy)
                    {
                        RedrawPending = true;
                    }

                    // The chunks are drawn only if they are empty or were summed for as many
                    // series as SeriesList now holds. For example, chunks with 3 sums while the
                    // list has 4 series are dropped and recomputed on the next timer tick.
                    if ((Chunker?.ChunkCache?.Chunks.Count == 0) || Chunker?.ChunkCache.Chunks[0].SeriesSums.Count == SeriesList.Count)
                    {
                        GraphPresentationModel.Draw();
                        LastDrawTime = DateTime.UtcNow;
                        return;
                    }
                    Chunker = new Chunker();
                    RedrawPending = true;
                }
            }
        }

        /// <summary>
        /// Builds a chunker synchronously for the current Timeline and plot width, unlike
        /// DrawGraphAsync.
        /// </summary>
        protected virtual Chunker GetChunkerFromTimeline()
        {
            var startWidth = View.PlotLayer.ActualWidth;
            return ChunkerFactory.GetChunker(MagReadings, Timeline, SeriesList, startWidth, false);
        }
        /// <summary>
        /// Runs in two phases around a survey reload. Before the load, drawing stops and every
        /// cache is emptied.
        /// </summary>
        protected virtual void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
        {
            if (args.IsBeforeLoad)
            {
                DisableDrawing();
                ChunkerFactory.Cancel();
                Chunker = new Chunker();
                Timeline.Clear();
                GraphPresentationModel.Clear();

                // Resets the throttle so that the first draw after the load is not skipped.
                LastDrawTime = DateTime.MinValue;
            }
            if (args.IsAfterLoad)
            {
                
                // After the load, the view selects the last DefaultSelectedDuration of the survey,
                // centres the series in the plot height and redraws.
                ViewSelectionModel.SelectRangeAtEnd(this, DefaultSelectedDuration, false);

                SyncTimelinesToSelection();
                SeriesList.CenterSeries(View.PlotLayer.ActualHeight);
                EnableDrawing();
                Draw();
            }

        }

        /// <summary>
        /// Moves the hairline cursor to point selections made by other subscribers. A selection
        /// time outside the visible timeline, or a zero-width control, leaves the cursor where it
        /// is.
        /// </summary>
        protected void OnPointSelectionChanged(PointSelectionChangedEventArgs args)
        {
            if (this.MagPlotControlLayer is not UserControl control)
            {
                return;
            }
            var controlWidth = control.ActualWidth;
            if (args.Sender != this)
            { 
                 if (args.StartTime.IsBetween(Timeline.Start, Timeline.End) && controlWidth > 0)
                {
                    // Maps time to pixels: a position of 0.4 in an 800 pixel control puts the
                    // cursor at x = 320.
                    var x = (Timeline.CalcPosition(args.StartTime, true) * controlWidth);
                    MagPlotControlLayer.MoveHairlineCursorTo(x);
                }
            }
        }

        /// <summary>
        /// Reacts only to selection changes in this plot's scope that were made by another sender.
        /// It hides any local highlight and redraws.
        /// </summary>
        protected virtual void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args)
        {
            if ((args.Scope as IViewSelectionModel) != this.ViewSelectionModel)
            {
                return;
            }
            if (args.Sender == this)
            {
                return;
            }
            MagPlotControlLayer.HideSelectionHighlight();
            Draw();
        }
        protected virtual void SyncTimelinesToSelection()
        {
            SyncTimelinesToSelection(this.ViewSelectionModel.SelectionStartTime, this.ViewSelectionModel.SelectionEndTime);
        }
        /// <summary>
        /// Copies the survey timeline between the two times and pads the copy. It then recomputes
        /// the seconds-per-pixel resolution and pushes the copy to the other layers and to the
        /// view's span display.
        /// </summary>
        protected virtual void SyncTimelinesToSelection(DateTime start, DateTime end)
        {

            Timeline = ViewSelectionModel.SurveyTimeline.Copy(start, end);
            Timeline.Name = "MPMBase copy for view selection";

            PadTimelineForViewSpan();
            if (View.PlotLayer.ActualWidth > 0)
            {
                if (Timeline.LoggedDuration.TotalSeconds > 0)
                {
                    // For example, 120 s over 960 pixels gives 0.125 s per pixel, the
                    // constructor's default.
                    var res = Timeline.LoggedDuration.TotalSeconds / View.PlotLayer.ActualWidth;
                    
                    // Changes smaller than 0.000001 s per pixel are ignored.
                    if (Math.Abs(res - Resolution) > .000001)
                    {
                        Resolution = res;
                    }
                }
            }
            this.SetTimelineOnOtherLayers();
            View.SetTimelineSpan(Timeline.LoggedDuration);
        }
        /// <summary>
        /// Returns true when the timeline was changed.
        /// </summary>
        protected bool PadTimelineForViewSpan()
        {
            var span = TimeSpan.FromSeconds(Resolution * View.PlotLayer.ActualWidth);
            // An empty copy gets a synthetic DefaultSelectedDuration segment. The resolution is
            // based on at least 10 pixels, so a zero width cannot divide by zero: 180 s over a
            // width of 0 gives 18 s per pixel.
            if (Timeline.IsEmpty)
            {
                span = DefaultSelectedDuration;
                Resolution = (span.TotalSeconds) / Math.Max(10, View.PlotLayer.ActualWidth);
                // With no survey start (MinValue), the segment runs forward from it; otherwise it
                // ends at the survey start. The view selection is then set to this segment.
                Timeline.Append(SurveyTimeline.Start == DateTime.MinValue
                    ? new TimeSegment(SurveyTimeline.Start, SurveyTimeline.Start + span)
                    : new TimeSegment(SurveyTimeline.Start - span, SurveyTimeline.Start));
                ViewSelectionModel.SelectRange(this, Timeline.Start, Timeline.End, true);
                return true;
            }
            // If the copy starts later than the selection, its start is extended back by the
            // difference so that it covers the whole selected span.
            if (Timeline.Start > ViewSelectionModel.SelectionStartTime)
            {
                return Timeline.AddToStart(Timeline.Start - ViewSelectionModel.SelectionStartTime);
            }
            return false;
        }
        /// <summary>
        /// The three layer models are always switched together, so they stay in step.
        /// </summary>
        public virtual void EnableDrawing()
        {
            GraphPresentationModel.EnableDrawing();
            TimelineViewPresentationModel.EnableDrawing();
            GapMarkerViewPresentationModel.EnableDrawing();
        }
        public virtual void DisableDrawing()
        {
            GraphPresentationModel.DisableDrawing();
            TimelineViewPresentationModel.DisableDrawing();
            GapMarkerViewPresentationModel.DisableDrawing();
        }
        /// <summary>
        /// Runs only once. Later calls keep the same factory and its handlers.
        /// </summary>
        void InitChunkerFactory()
        {
            if (this.ChunkerFactory is null)
            {
                this.ChunkerFactory = new ChunkerFactory { WorkerSupportsCancellation = true };
                this.ChunkerFactory.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ChunkerFactory_RunWorkerCompleted);
                this.ChunkerFactory.DoWork += new DoWorkEventHandler(ChunkerFactory_DoWork);
            }
        }

        private void ChunkerFactory_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Result is Chunker)
            {
                _ = this.Chunker.IsEmpty;
            }
        }

        /// <summary>
        /// All layers share the same Timeline instance, so each sync swaps one object on every
        /// layer.
        /// </summary>
        protected virtual void SetTimelineOnOtherLayers()
        {
            TimelineViewPresentationModel.Timeline = Timeline;
            GapMarkerViewPresentationModel.Timeline = Timeline;
        }

        private static void OnShowGapMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagPlotPresentationModel)d).OnShowGapMarkersChanged(e);
        }
        /// <summary>
        /// A single value controls gap visibility on both the gap-marker layer and the time scale.
        /// A null value counts as false.
        /// </summary>
        protected virtual void OnShowGapMarkersChanged(DependencyPropertyChangedEventArgs e)
        {
            GapMarkerViewPresentationModel.ShowGaps = ShowGapMarkers.GetValueOrDefault();
            TimelineViewPresentationModel.ShowGaps = ShowGapMarkers.GetValueOrDefault();

            TimelineViewPresentationModel.Draw();
            GapMarkerViewPresentationModel.Draw();
        }

        /// <summary>
        /// Defaults to true, while ShowGapLabels defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowGapMarkersProperty =
            DependencyProperty.Register("ShowGapMarkers", typeof(bool?),
                typeof(MagPlotPresentationModelBase), new FrameworkPropertyMetadata(true, OnShowGapMarkersChanged)); 


        private static void OnShowGapLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagPlotPresentationModel)d).OnShowGapLabelsChanged(e);
        }
        /// <summary>
        /// The one value sets both the labels and the gap visibility of the gap-marker layer, so
        /// turning labels off also hides its gaps.
        /// </summary>
        protected virtual void OnShowGapLabelsChanged(DependencyPropertyChangedEventArgs e)
        {
            GapMarkerViewPresentationModel.ShowGapLabels = ShowGapLabels.GetValueOrDefault();
            GapMarkerViewPresentationModel.ShowGaps = ShowGapLabels.GetValueOrDefault();
            GapMarkerViewPresentationModel.Draw();
        }

        public static readonly DependencyProperty ShowGapLabelsProperty =
            DependencyProperty.Register("ShowGapLabels", typeof(bool?),
                typeof(MagPlotPresentationModelBase), new FrameworkPropertyMetadata(false, OnShowGapLabelsChanged));

        /// <summary>
        /// Hook that runs on width changes before the redraw; it does nothing here.
        /// </summary>
        protected virtual void MaybeLimitSelection()
        {
        }
        public virtual Cursor GetScrollCursor()
        {
            return Cursors.ScrollAll;
        }

        public virtual void NotifyPointSelectionChanged(double timelinePosition)
        {
        }

        /// <summary>
        /// Turns a 0-to-1 position in the view into a time and makes it the selected point. The
        /// call is skipped while the timeline is empty.
        /// </summary>
        public void SelectPoint(double relativePosition)
        {
            if (!Timeline.IsEmpty)
            {
                DateTime newTime = Timeline.CalcTime(relativePosition, true);
                this.ViewSelectionModel.SelectPoint(newTime);
            }
        }

        /// <summary>
        /// The timer is stopped while a tick runs and started again afterwards, so the next tick
        /// comes a full interval after this draw ends.
        /// </summary>
        protected virtual void RedrawTimer_Tick(object sender, EventArgs e)
        {
            StopRedrawing();
            if (Survey.IsLoaded && RedrawPending)
            {
                RedrawPending = false;

                Draw();
            }
            StartRedrawing();
        }
        public virtual void StartRedrawing()
        {
            RedrawTimer.Start();
        }
        public virtual void StopRedrawing()
        {
            RedrawTimer.Stop();
        }
        /// <summary>
        /// The interval comes from the "MagPlot.RedrawInterval" setting in milliseconds (default
        /// 1000). It is parsed as an int, so a value with a decimal point throws.
        /// </summary>
        protected void CreateRedrawTimer()
        {
            RedrawTimer = new DispatcherTimer();
            var timerInterval = int.Parse(Utils.SafeGetAppSetting("MagPlot.RedrawInterval", "1000"));
            RedrawTimer.Interval = TimeSpan.FromMilliseconds(timerInterval);
            RedrawTimer.Tick += RedrawTimer_Tick;

            /*
             Config File Usage:
             <configuration>
                <appSettings>
                   <add key="MagPlot.RedrawInterval" value="2500" />
                </appSettings>
             </configuration>
            */
        }
        public IMagReadingsModel MagReadingsModel { get; set; }
        /// <summary>
        /// Switching this property calls EnterNowMode or ExitNowMode on the view.
        /// </summary>
        public bool IsNowMode
        {
            get { return (bool)GetValue(IsNowModeProperty); }
            set { SetValue(IsNowModeProperty, value); }
        }

        public static readonly DependencyProperty IsNowModeProperty =
           DependencyProperty.Register("IsNowMode", typeof(bool),
               typeof(MagPlotPresentationModelBase),
               new FrameworkPropertyMetadata(false, OnIsNowModeChanged));

        private static void OnIsNowModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var magPlot = (MagPlotPresentationModelBase)d;
            var oldIsNowMode = (bool)args.OldValue;
            var newIsNowMode = magPlot.IsNowMode;
            magPlot.OnIsNowModeChanged(oldIsNowMode, newIsNowMode);
        }

        protected virtual void OnIsNowModeChanged(bool oldIsNowMode, bool newIsNowMode)
        {
            if (newIsNowMode)
            {
                EnterNowMode();
                return;
            }
            ExitNowMode();
        }
        public virtual void EnterNowMode()
        {
            this.View.EnterNowMode();
        }
        public virtual void ExitNowMode()
        {
            this.View.ExitNowMode();
        }
        /// <summary>
        /// An alpha of 128 makes the brush half-transparent black. Freezing makes it immutable,
        /// which WPF requires before a brush can be shared across threads.
        /// </summary>
        protected void CreateResources()
        {
            MissingHighlightBrush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            MissingHighlightBrush.Freeze();
        }

        protected Brush MissingHighlightBrush;

        /// <summary>
        /// The range highlighted inside the plot. When it is null, the commands below fall back to
        /// the view selection or do nothing.
        /// </summary>
        public DateRange HighlitSelectionRange
        {
            get { return (DateRange)GetValue(HighlitSelectionRangeProperty); }
            set { SetValue(HighlitSelectionRangeProperty, value); }
        }

        public static readonly DependencyProperty HighlitSelectionRangeProperty =
           DependencyProperty.Register("HighlitSelectionRange", typeof(DateRange),
               typeof(MagPlotPresentationModelBase),
               new FrameworkPropertyMetadata(DateRange.MaxValue, OnHighlitSelectionRangeChanged));

        /// <summary>
        /// Used by ZoomToTimeScale while in now mode instead of the survey's logged duration.
        /// </summary>
        public TimeSpan NowModeSelectionLimit { get; set; }

        private static void OnHighlitSelectionRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var magPlot = (MagPlotPresentationModelBase)d;
            var oldSelectionRange = (DateRange)args.OldValue;
            var newSelectionRange = magPlot.HighlitSelectionRange;
            magPlot.OnHighlitSelectionRangeChanged(oldSelectionRange, newSelectionRange);
        }
        protected virtual void OnHighlitSelectionRangeChanged(DateRange oldSelectionRange, DateRange newSelectionRange)
        {
        }

        /// <summary>
        /// Converts pixel edges into times. For example, left 200 and right 600 in an 800 pixel
        /// width map to positions 0.25 and 0.75 of the view.
        /// </summary>
        public void SelectRange(double left, double right, double width)
        {
            DateTime start = Timeline.CalcTime(left / width, true);
            DateTime end = Timeline.CalcTime(right / width, true);
            HighlitSelectionRange = new DateRange(start, end);
        }

        /// <summary>
        /// The reverse of SelectRange: maps the highlighted times back to pixel offsets for the
        /// given width.
        /// </summary>
        public void GetSelectionRange(double width, out double left, out double right)
        {
            left = Timeline.CalcPosition(HighlitSelectionRange.Start, true) * width;
            right = Timeline.CalcPosition(HighlitSelectionRange.End, true) * width;
        }

        /// <summary>
        /// Readings are hidden, not removed, so UnhideSelected, UnhideAll or UndoDelete can restore
        /// them.
        /// </summary>
        public void DeleteSelected()
        {
            if (HighlitSelectionRange != null)
            {
                MagReadingsModel.HideReadings(HighlitSelectionRange);
                OnReadingsDeleted();
            }
        }

        /// <summary>
        /// Asks for confirmation first. Cancelling changes nothing and returns false.
        /// </summary>
        public virtual bool UnhideAll()
        {
            var msg = "Do you want to undelete all deleted readings in the whole survey? \n This cannot be undone.";
            var warning = MessageBox.Show(msg, "Undelete All", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (warning == MessageBoxResult.OK)
            {
                MagReadingsModel.UnhideReadings(new DateRange(DateTime.MinValue, DateTime.MaxValue));
                OnReadingsUndeleted();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other unhide methods, this raises no event and does not redraw.
        /// </summary>
        public void UnhideDateRange(DateRange range)
        {
            MagReadingsModel.UnhideReadings(range);
        }

        /// <summary>
        /// Without a highlight, the new target covers the whole view selection. Either way, the
        /// target is handed to the target dialog command.
        /// </summary>
        public void AddTarget()
        {
            if (HighlitSelectionRange is null)
            {
                var target = new TargetVO(-1, "Target", ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime, "", null);
                ShowChangeTargetDialogCommand.Execute(target);
                return;
            }
            var tSelection = new TargetVO(-1, "Target", HighlitSelectionRange.Start, HighlitSelectionRange.End, "", null);
            ShowChangeTargetDialogCommand.Execute(tSelection);
        }

        public void AnalyzeSelected()
        {
            // Uses the highlighted range if there is one, otherwise the whole view selection.
            var analysisSelection = HighlitSelectionRange ?? ViewSelectionModel.SelectionRange;
            ShowAnalysisDialogCommand.Execute(analysisSelection);
        }

        public void AddSurveyLine()
        {
            var selection = HighlitSelectionRange ?? ViewSelectionModel.SelectionRange;
            var line = new SurveyLineVO(-1, "Line", selection.Start, selection.End);
            ShowChangeSurveyLineDialogCommand.Execute(line);
        }

        public void UnhideSelected()
        {
            if (HighlitSelectionRange != null)
            {
                MagReadingsModel.UnhideReadings(HighlitSelectionRange);
                OnReadingsUndeleted();
            }
        }
        /// <summary>
        /// Makes the highlighted range the view selection, which in turn changes Timeline on the
        /// next sync.
        /// </summary>
        public void ZoomToSelected()
        {
            if (HighlitSelectionRange != null)
            {
                ViewSelectionModel.SelectRange(this, HighlitSelectionRange.Start, HighlitSelectionRange.End, false);   
            }
        }

        public void SelectAll()
        {
            ViewSelectionModel.SelectAll();
        }

        /// <summary>
        /// Clears the graph first, so stale points are not shown while UpdateGraph recomputes.
        /// </summary>
        protected void OnReadingsDeleted()
        {
            GraphPresentationModel.Clear();
            ReadingsDeleted?.Invoke(this, null);
            UpdateGraph();
        }

        protected void OnReadingsUndeleted()
        {
            GraphPresentationModel.Clear();
            ReadingsUndeleted?.Invoke(this, null);

            UpdateGraph();
        }

        public virtual void UndoDelete()
        {
            MagReadingsModel.UnhideLastHiddenReadings();
            OnReadingsUndeleted();
        }

        /// <summary>
        /// Discards the chunk cache and draws every layer directly. Unlike Draw, this skips the
        /// survey-loaded check and the exception logging.
        /// </summary>
        public virtual void UpdateGraph()
        {
            ChunkerFactory.Cancel();
            Chunker = new Chunker();
            DrawAllLayers();
        }
        #endregion
        //---------------------------------------------------------------------------------------    

        #region Field Declarations -

        protected IUnityContainer Container;
        protected IEventAggregator EventAggregator;
        /// <summary>
        /// Set nowhere in this class.
        /// </summary>
        protected SubscriptionToken ReloadSurveyEventSubscriptionToken;
        protected ChunkerFactory ChunkerFactory;

        protected DispatcherTimer RedrawTimer;
        /// <summary>
        /// Starts at MinValue so the first throttle check passes.
        /// </summary>
        protected DateTime LastDrawTime = DateTime.MinValue;
        /// <summary>
        /// Both start at construction time and are overwritten by each successful Draw.
        /// </summary>
        protected DateTime LastDrawnEnd = DateTime.UtcNow;
        protected DateTime LastDrawnStart = DateTime.UtcNow;
        /// <summary>
        /// Set by the completion handler when a draw could not finish, and cleared by the redraw
        /// timer when it retries.
        /// </summary>
        protected bool RedrawPending = false;
        #endregion
        //---------------------------------------------------------------------------------------
    }
}
