/*
 * Shows a base station's magnetometer readings as a plot, with an extra flat "Average" series that
 * tracks the mean of the non-deleted readings. InitializeView must run first: it computes the
 * average, takes a selection model registered as "BaseStation" that spans the whole survey,
 * attaches the control layer, then inserts the average series ahead of the others. The Average
 * dependency property mirrors each new value into a plain field, and the series' value function
 * reads that field. UpdateGraph recomputes the average, restarts chunking and redraws.
 * DrawAllLayers stops early on a tiny layout or a very short survey, otherwise drawing timelines,
 * grey-outs over data gaps and the graph.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.SeriesSelector;
using ELREVEX.Views.TimeScale;
using Prism.Events;
using Unity;
using Path = System.Windows.Shapes.Path;

namespace ELREVEX.Views.MagPlot;
public partial class BaseStationMagPlotPresentationModel : MagPlotPresentationModelBase, IBaseStationMagPlotPresentationModel
{
    public static readonly DependencyProperty AverageProperty = DependencyProperty.Register(
        nameof(Average),
         typeof(double),
         typeof(BaseStationMagPlotPresentationModel),
         new FrameworkPropertyMetadata(0.0, OnAverageChanged));

    /// <summary>
    /// Holds the last Average value as a plain field, so GetAverage avoids the dispatcher-thread
    /// check that GetValue performs.
    /// </summary>
    protected double AverageCopy;

    public BaseStationMagPlotPresentationModel(
        IUnityContainer container,
        IEventAggregator eventAggregator,
        IBaseStationMagPlotView magPlotView,
        IBaseStationMagPlotControlLayer magPlotControlLayer,
        IMagGraphPresentationModel graphPm,
        IViewSelectionModel viewSelectionModel,
        ITimelineViewPresentationModel timelineViewPM,
        ITimelineViewPresentationModel gapMarkerViewPM,
        ISeriesSelectorPresentationModel sspm,
        IMag mag,
        ISurvey survey,
        IBaseStation baseStation,
        ILicence licence) :
        base(container, eventAggregator, graphPm, viewSelectionModel, timelineViewPM, gapMarkerViewPM,
            sspm, mag, survey, licence)
    {
        view = magPlotView;
        BaseStation = baseStation;
        MagPlotControlLayer = magPlotControlLayer;
        RedrawPending = true;

        CreateResources();
    }

    public bool ShowAverage { get; set; } = true;

    protected IBaseStation BaseStation { get; set; }

    #region IBaseStationMagPlotView Members

    public IBaseStationMagPlotView View => (IBaseStationMagPlotView)view;
    /// <summary>
    /// Readings come from the base station passed to the constructor.
    /// </summary>
    public override IDataAccumulatorMagReading MagReadings => BaseStation.MagReadings;

    public override void InitializeView()
    {
        View.Model = this;
        View.HideShadows();

        // The average is computed before the average series exists, so the series has a value on
        // its first draw.
        UpdateAverage();

        // The named registration replaces the selection model that was passed to the constructor.
        ViewSelectionModel = Container.Resolve<IViewSelectionModel>("BaseStation");
        ViewSelectionModel.Name = "BaseStation VSM";
        ViewSelectionModel.Mag = Mag;
        ViewSelectionModel.SelectRange(this, SurveyTimeline.Start, SurveyTimeline.End);
        View.ControlLayer.Children.Add((UIElement)MagPlotControlLayer);

        // The base setup runs after the selection model and control layer are in place, and before
        // the graph and series selector are pointed at that selection model.
        base.InitializeView();

        MagReadingsModel = BaseStation;
        GraphPresentationModel.ViewSelectionModel = ViewSelectionModel;
        GraphPresentationModel.IsOffsetAdjustedWhenScaling = true;
        SeriesSelectorPresentationModel.ViewSelectionModel = ViewSelectionModel;

        // The average series borrows the vertical full scale of the first real series, or 1.0 when
        // there is none.
        var baseSeriesFullScaleY = SeriesList.Count > 0
            ? SeriesList.First().DefaultFullScaleY
            : 1.0;

        // The new id is one more than the highest existing id, so ids 0, 1 and 4 give 5, and an
        // empty list gives 0.
        AnalysisSeriesId.BaseStationAvg = SeriesList.Count == 0 ? 0 : SeriesList.Max(s => s.Id) + 1;

        // The value function ignores its argument and returns the cached average, so the series
        // draws as a flat line.
        var averageSeries = new AnalysisSeries(_ => GetAverage())
        {
            DefaultFullScaleY = baseSeriesFullScaleY,
            Id = AnalysisSeriesId.BaseStationAvg,
            UniqueName = AnalysisSeriesName.BaseStationAvg,
            DisplayName = "Average",
            PenBrush = Brushes.LimeGreen,
            IsVisible = true,
            Units = "nT",
            SlotId = SlotId.None
        };

        // Inserting at index 0 puts the average first, and this runs after First() was read, so
        // the scale came from a real series.
        SeriesList.Insert(0, averageSeries);

        StartRedrawing();
    }

    public double Average
    {
        get => (double)GetValue(AverageProperty);
        set => SetValue(AverageProperty, value);
    }

    private static void OnAverageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var vm = (BaseStationMagPlotPresentationModel)d;
        var oldValue = (double)e.OldValue;
        // vm.Average already holds the new value here, matching e.NewValue.
        var newValue = vm.Average;
        vm.OnAverageChanged(oldValue, newValue);
    }

    protected virtual void OnAverageChanged(double oldAverage, double newAverage)
    {
        AverageCopy = newAverage;
    }

    public double GetAverage() { return AverageCopy; }

    public double UpdateAverage()
    {
        // Both cases return 0 rather than calling Average() on an empty sequence, which would
        // throw.
        if (MagReadings.Count == 0 || MagReadings.Readings.All(r => r.Deleted.HasValue))
        {
            Average = 0;
            return Average;
        }

        // Deleted readings are skipped, so readings of 50000 and 50010 with a deleted 60000 give
        // 50005.
        Average = MagReadings.Readings.Where(r => !r.Deleted.HasValue).Average(r => r.MagneticField);

        return Average;
    }

    #endregion

    #region Drawing Methods

    /// <summary>
    /// Pending chunk work is cancelled and a fresh Chunker is made before drawing, so the redraw
    /// does not reuse chunks built for the previous range.
    /// </summary>
    public override void UpdateGraph()
    {
        SyncTimelinesToSelection();
        UpdateAverage();
        ChunkerFactory.Cancel();
        Chunker = new Chunker();
        DrawAllLayers();
    }

    protected override void DrawAllLayers()
    {
        // If the layers aren't set up, the position calcualtions will
        // produce a divide by 0
        if (View.PlotLayer.ActualWidth < 2 || View.PlotLayer.ActualHeight < 2)
            return;

        // Surveys shorter than half a second are not drawn.
        if (SurveyTimeline.Duration < TimeSpan.FromMilliseconds(500))
            return;

        SyncTimelinesToSelection();
        TimelineViewPresentationModel.Draw();
        GapMarkerViewPresentationModel.Draw();
        DrawMissingDataHighlight(BaseStation.MagReadings.Timeline);
        DrawGraph();

        MagPlotControlLayer.UpdateHairlineCursorLabel();
    }

    /// <summary>
    /// Old rectangles are cleared first, then each gap's ends are turned into fractions of the plot
    /// width; for example, 0.25 and 0.5 on an 800 px layer shade 200 to 400 px.
    /// </summary>
    protected void DrawMissingDataHighlight(ITimeline baseTimeline)
    {
        View.MissingDataHighlightLayer.Children.Clear();

        foreach (var segment in Timeline.GetGaps(baseTimeline).Segments)
        {
            var left = Timeline.CalcPosition(segment.Start, true);
            var right = Timeline.CalcPosition(segment.End, true);
            HighlightMissingRegions(left * View.PlotLayer.ActualWidth, right * View.PlotLayer.ActualWidth);
        }
    }

    protected void HighlightMissingRegions(double left, double right)
    {
        // Each shaded rectangle spans the full plot height.
        var maxAvailableHeight = View.PlotLayer.ActualHeight;

        MissingHighlightBrush.Freeze();
        var rect = new RectangleGeometry(new Rect(new Point(left, 0), new Point(right, maxAvailableHeight)));
        rect.Freeze();
        var path = new Path { Data = rect, Fill = MissingHighlightBrush };
        path.Fill.Freeze();
        path.Data.Freeze();
        View.MissingDataHighlightLayer.Children.Add(path);
    }

    #endregion
}
