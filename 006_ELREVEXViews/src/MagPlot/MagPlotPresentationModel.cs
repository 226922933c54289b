/*
 * Presentation model for the mag plot. It extends MagPlotPresentationModelBase and wires in the
 * plot view, a control layer and a marker plot presentation model. Show* dependency properties
 * hold visibility flags: the marker, target and line-marker flags push their values into the
 * marker plot and redraw it, while the altitude, depth and bottom flags are set from the
 * magnetometer's sensor structure. Drawing, survey reloads, marker adds and marker drags are
 * wrapped in StopRedrawing/StartRedrawing or Disable/EnableDrawing pairs. Clicks on the timeline
 * are mapped to a chunk of readings and published as a PointSelectionChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Prism.Events;
using System.Reflection;
using System.Windows;
using Unity;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.MarkerPlot;
using ELREVEX.Views.Shared;
using static ELREVEX.Views.Shared.MarkerCanvas;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using MagnetometerModel = ELREVEX.Model.IMag;
using ELREVEX.Views.SeriesSelector;
using ELREVEX.Views.TimeScale;

namespace ELREVEX.Views.MagPlot;

public class MagPlotPresentationModel : MagPlotPresentationModelBase, IMagPlotPresentationModel
{
    /// <summary>
    /// Altitude, depth, bottom, markers and line markers default to visible; targets default to
    /// hidden.
    /// </summary>
    public static readonly DependencyProperty ShowAltitudeProperty = DependencyProperty.Register("ShowAltitude", typeof(bool), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(true, OnShowAltitudeChanged));

    public static readonly DependencyProperty ShowDepthProperty = DependencyProperty.Register("ShowDepth", typeof(bool), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(true, OnShowDepthChanged));

    public static readonly DependencyProperty ShowBottomProperty = DependencyProperty.Register("ShowBottom", typeof(bool), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(true, OnShowBottomChanged));

    /// <summary>
    /// Typed bool? with a bool default. The change handler turns null into false before passing it
    /// to the marker plot.
    /// </summary>
    public static readonly DependencyProperty ShowMarkersProperty = DependencyProperty.Register("ShowMarkers", typeof(bool?), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(true, OnShowMarkersChanged));

    public static readonly DependencyProperty ShowTargetsProperty = DependencyProperty.Register("ShowTargets", typeof(bool), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(false, OnShowTargetsChanged));

    public static readonly DependencyProperty ShowLineMarkersProperty = DependencyProperty.Register("ShowLineMarkers", typeof(bool?), typeof(MagPlotPresentationModel), new FrameworkPropertyMetadata(true, OnShowLineMarkersChanged));

    public MagPlotPresentationModel(IUnityContainer container, IEventAggregator eventAggregator,
        IMagPlotView magPlotView, IMagPlotControlLayer magPlotControlLayer, IMagGraphPresentationModel graphPm,
        IViewSelectionModel viewSelectionModel, ITimelineViewPresentationModel timelineViewPM,
        ITimelineViewPresentationModel gapMarkerViewPM, IMarkerPlotPresentationModel markerPlotPM,
        ISeriesSelectorPresentationModel sspm, MagnetometerModel mag, ISurvey survey, ILicence licence) : 
    base(container, eventAggregator, graphPm, viewSelectionModel, timelineViewPM, gapMarkerViewPM, sspm, mag, survey, licence)
    {
        view = magPlotView;
        MarkerPlotPresentationModel = markerPlotPM;
        MagPlotControlLayer = magPlotControlLayer;
        // The limit is read from app settings in milliseconds using the app settings culture. The
        // fallback "180000" gives 180000 ms, which is three minutes. A setting that double.Parse
        // cannot read throws during construction.
        NowModeSelectionLimit = TimeSpan.FromMilliseconds(
            double.Parse(ELREVEX.Infrastructure.Utils.SafeGetAppSetting("MagPlot.NowModeSelectionLimit", "180000"), Infrastructure.Utils.AppSettingsCulture));

        // Deleting and undeleting readings both lead to UpdateGraph.
        ReadingsDeleted += OnReadingsListChanged;
        ReadingsUndeleted += OnReadingsListChanged;
    }

    private void OnReadingsListChanged(object sender, EventArgs e)
    {
        UpdateGraph();
    }

    public IMarkerPlotPresentationModel MarkerPlotPresentationModel { get; set; }

    protected override void OnSeriesVisibilityChanged(SeriesVisibilityEventArgs args)
    {
        // Check if the sender of the event was our series selector.  We don't want or need to
        // respond to a visibility change sent by one of the other presentation models.
        if (args.Sender == SeriesSelectorPresentationModel)
        {
            // Each setter below fires its own dependency-property callback only when the value
            // actually changes. DrawGraph then redraws once for the whole update.
            ShowGapLabels = SeriesSelectorPresentationModel.ShowGaps;
            ShowLineMarkers = SeriesSelectorPresentationModel.ShowLineMarkers;
            ShowMarkers = SeriesSelectorPresentationModel.ShowMarkers;
            ShowTargets = SeriesSelectorPresentationModel.ShowTargets;
            DrawGraph();
        }
    }

    public void CreateNewSurveyLine()
    {
        // Builds a survey line with id -1 and an empty name that spans the current view selection,
        // and hands it to the change-survey-line dialog command.
        var surveyLine = new SurveyLineVO(-1, "", ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
        ShowChangeSurveyLineDialogCommand.Execute(surveyLine);
    }

    public void AddMarkerAtTimelinePosition(double timelinePosition, bool instantAdd)
    {
        // The marker add is bracketed by StopRedrawing/StartRedrawing, the same pairing Draw and
        // survey reload use.
        StopRedrawing();
        MarkerPlotPresentationModel.AddMarker(timelinePosition, instantAdd);
        StartRedrawing();
    }

    public override void InitializeView()
    {
        // The order here matters. The view gets this model as its Model, and the control layer is
        // added to the view before base.InitializeView runs. The marker plot's view and its drag
        // handlers are attached after it. Each call adds these children and handlers again.
        View = base.view;
        View.Model = this;
        MagReadingsModel = Mag;
        ExitNowMode();
        View.ControlLayer.Children.Add((UIElement)MagPlotControlLayer);

        base.InitializeView();
        View.MarkerLayer.Children.Add((UIElement)MarkerPlotPresentationModel.View);
        MarkerPlotPresentationModel.View.MarkerHolder.OnMarkerStartDrag += MarkerHolder_OnMarkerStartDrag;
        MarkerPlotPresentationModel.View.MarkerHolder.OnMarkerDrop += MarkerHolder_OnMarkerDrop;
        MarkerPlotPresentationModel.FlagSize = 2.0;
    }

    public void InstantAddMarkerAtEnd()
    {
        // Uses the same redraw bracketing as a manual add, with timeline position 1.0 and
        // instantAdd set.
        AddMarkerAtTimelinePosition(1.0, true);
    }

    public bool ShowAltitude
    {
        get => (bool)GetValue(ShowAltitudeProperty);
        set => SetValue(ShowAltitudeProperty, value);
    }

    private static void OnShowAltitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MagPlotPresentationModel)d).OnShowAltitudeChanged(e);
    }

    /// <summary>
    /// Empty hook, so a change only updates the stored value. The depth and bottom hooks below are
    /// empty as well.
    /// </summary>
    protected virtual void OnShowAltitudeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool ShowDepth
    {
        get => (bool)GetValue(ShowDepthProperty);
        set => SetValue(ShowDepthProperty, value);
    }

    private static void OnShowDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MagPlotPresentationModel)d).OnShowDepthChanged(e);
    }

    protected virtual void OnShowDepthChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool ShowBottom
    {
        get => (bool)GetValue(ShowBottomProperty);
        set => SetValue(ShowBottomProperty, value);
    }

    private static void OnShowBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MagPlotPresentationModel)d).OnShowBottomChanged(e);
    }

    protected virtual void OnShowBottomChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool? ShowMarkers
    {
        get => (bool?)GetValue(ShowMarkersProperty);
        set => SetValue(ShowMarkersProperty, value);
    }

    private static void OnShowMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MagPlotPresentationModel)d).OnShowMarkersChanged(e);
    }

    protected virtual void OnShowMarkersChanged(DependencyPropertyChangedEventArgs e)
    {
        // A null ShowMarkers is passed on as false.
        MarkerPlotPresentationModel.ShowMarkers = this.ShowMarkers.GetValueOrDefault();
        MarkerPlotPresentationModel.Draw();
    }

    public bool ShowTargets
    {
        get => (bool)GetValue(ShowTargetsProperty);
        set => SetValue(ShowTargetsProperty, value);
    }

    private static void OnShowTargetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var model = (MagPlotPresentationModel)d;
        // The old value comes from the event args. The new value is read back from the property,
        // so it is the value now in effect.
        bool oldValue = (bool)e.OldValue;
        bool newValue = model.ShowTargets;
        model.OnShowTargetsChanged(oldValue, newValue);
    }

    protected virtual void OnShowTargetsChanged(bool oldShowTargets, bool newShowTargets)
    {
        MarkerPlotPresentationModel.ShowTargets = newShowTargets;
        MarkerPlotPresentationModel.Draw();
    }

    public bool? ShowLineMarkers
    {
        get => (bool?)GetValue(ShowLineMarkersProperty);
        set => SetValue(ShowLineMarkersProperty, value);
    }

    private static void OnShowLineMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MagPlotPresentationModel)d).OnShowLineMarkersChanged(e);
    }

    protected virtual void OnShowLineMarkersChanged(DependencyPropertyChangedEventArgs e)
    {
        MarkerPlotPresentationModel.ShowLineMarkers = this.ShowLineMarkers.GetValueOrDefault();
        MarkerPlotPresentationModel.Draw();
    }

    ~MagPlotPresentationModel()
    {
        // Only the Mag.PropertyChanged handler is detached here, as UnsubscribeFromEvents below
        // shows.
        UnsubscribeFromEvents();
    }

    protected override void SubscribeToEvents()
    {
        base.SubscribeToEvents();
        Mag.PropertyChanged += Mag_PropertyChanged;

        // The token check keeps the reload-survey handler subscribed once even if
        // SubscribeToEvents is called again.
        if (ReloadSurveyEventSubscriptionToken == null)
        {
            ReloadSurveyEventSubscriptionToken = EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent, ThreadOption.UIThread);
            
        }
        EventAggregator.GetEvent<ShellActivatedEvent>().Subscribe(OnShellActivated, ThreadOption.UIThread);
    }

    protected virtual void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Structure")
        {
            // Bottom is shown only when both the altimeter and the pressure sensor are used. For
            // example, altimeter used and pressure not gives ShowAltitude true, ShowDepth false
            // and ShowBottom false.
            ShowAltitude = Mag.Structure.HasUsed(SensorType.Altimeter);
            ShowDepth = Mag.Structure.HasUsed(SensorType.Pressure);
            ShowBottom = ShowDepth && ShowAltitude;
            // After a structure change, pending chunking is cancelled and a new Chunker is
            // created. Later lookups such as NotifyPointSelectionChanged then use the new Chunker.
            ChunkerFactory.Cancel();
            Chunker = new Chunker();
        }
    }
    protected override void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
    {
        if (args.IsBeforeLoad)
        {
            // Redrawing stops before the base reload handling and resumes only once an after-load
            // event arrives. Events that are neither before- nor after-load pass straight to the
            // base.
            StopRedrawing();
        }

        base.OnReloadSurveyEvent(args);

        if (args.IsAfterLoad)
        {
            StartRedrawing();
        }
    }

    protected override void SetTimelineOnOtherLayers()
    {
        base.SetTimelineOnOtherLayers();
        // The marker plot is given the same Timeline object, so markers line up with the graph.
        MarkerPlotPresentationModel.Timeline = Timeline;
    }

    private void MarkerHolder_OnMarkerDrop(object sender, MarkerDragEventArgs e)
    {
        // Drawing is disabled for the whole drag and re-enabled on drop, then the markers are
        // redrawn at their new positions.
        EnableDrawing();
        MarkerPlotPresentationModel.Draw();
    }

    private void MarkerHolder_OnMarkerStartDrag(object sender, MarkerDragEventArgs e)
    {
        DisableDrawing();
    }

    public override void Draw()
    {
        try
        {
            // Any exception from the base draw is logged as a warning with its message and is not
            // rethrown.
            StopRedrawing();
            base.Draw();
            StartRedrawing();
        }
        catch (Exception ex)
        {
            Logger.WriteLine("Error occurred while drawing mag plot layers. " + ex.Message, LogCategory.Warning);
        }
    }

    protected override void DrawAllLayers()
    {
        base.DrawAllLayers();
        // The marker plot is drawn after all the base layers.
        MarkerPlotPresentationModel.Draw();
    }

    public override void UnsubscribeFromEvents()
    {
        Mag.PropertyChanged -= Mag_PropertyChanged;
    }

    public override void EnableDrawing()
    {
        // EnableDrawing and DisableDrawing mirror each other. Enable goes base, then marker plot,
        // then StartRedrawing; Disable goes StopRedrawing, then marker plot, then base.
        base.EnableDrawing();
        MarkerPlotPresentationModel.EnableDrawing();
        StartRedrawing();
    }

    public override void DisableDrawing()
    {
        StopRedrawing();
        MarkerPlotPresentationModel.DisableDrawing();
        base.DisableDrawing();
    }

    public override void NotifyPointSelectionChanged(double timelinePosition)
    {
        // The timeline position is converted to a time, then to the chunk of readings covering
        // that time. When no chunk covers the time, nothing is published.
        var time = Timeline.CalcTime(timelinePosition, true);
        var chunk = Chunker.FindChunkAtTime(time);

        if (chunk != null)
        {
            // The event carries the chunk's reading-index range and time range, with this model as
            // sender.
            var e = new PointSelectionChangedEventArgs(this, chunk.StartReadingIndex, chunk.EndReadingIndex, chunk.StartTime, chunk.EndTime);
            EventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(e);
        }
    }
}
