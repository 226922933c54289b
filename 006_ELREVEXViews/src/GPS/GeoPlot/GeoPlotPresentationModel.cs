using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Analysis;
using ELREVEX.Views.Dialogs.ExportMap;
using ELREVEX.Views.GPS.GeoPlot.Tools;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// Model of the map plot. It holds the survey's track in a multi-scale cache (the level drawn
/// follows the zoom), the display toggles, the tools and the five geo image layers, follows live
/// GPS, selection and survey changes, and does the plot's editing actions (markers, survey lines,
/// cuts, surface plots, export).
/// </summary>
public class GeoPlotPresentationModel : DependencyObject, IGeoPlotPresentationModel
{
    /// <summary>
    /// A click further than this many pixels from the track does not pick a point of it.
    /// </summary>
    private const double FarFromPlotPixels = 20;

    private readonly IUnityContainer _container;
    private readonly IEventAggregator _eventAggregator;
    private readonly ISeriesController _seriesController;
    private readonly GeoPlotMultiScaleCache _multiScaleCache;
    private readonly GeoPlotMultiScaleCache _secondaryMultiScaleCache;
    private readonly Stack<Tuple<CompositeCommand, object>> _undoCommands = new();
    private GeoPoint _contextMenuLocation;

    public GeoPlotPresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IGPS gps,
        IFishGPS fishGps, ISurvey survey, IMarker marker, IMarkerGroup markerGroup, ISurveyLine surveyLine,
        IGuideLine guideLine, ITarget target, IViewSelectionModel viewSelectionModel, IProjection projection,
        IMapMeasurement measurement, ILicence licence, ILaybackHistory laybackHistory, IBaseStation baseStation,
        IGeoCalculator geoCalculator, ISeriesController seriesController, IGeoPlotView view,
        IGeoPlotControlPanelView controlPanelView)
    {
        _container = container;
        _eventAggregator = eventAggregator;
        _seriesController = seriesController;
        Mag = mag;
        BoatGps = gps;
        FishGps = fishGps;
        HasInternalGPS = mag.Structure.Has(Infrastructure.Mag.SensorType.GPS);
        // With a GPS in the tow body the fish fixes are the track; the boat GPS draws the boat.
        Gps = HasInternalGPS ? fishGps : gps;
        Survey = survey;
        Marker = marker;
        MarkerGroup = markerGroup;
        SurveyLine = surveyLine;
        GuideLine = guideLine;
        Target = target;
        ViewSelectionModel = viewSelectionModel;
        Measurement = measurement;
        Licence = licence;
        LaybackHistory = laybackHistory;
        BaseStation = baseStation;
        GeoCalculator = geoCalculator;
        Layback = container.Resolve<ILayback>("Main");
        Projection = projection;

        _multiScaleCache = new GeoPlotMultiScaleCache();
        _secondaryMultiScaleCache = new GeoPlotMultiScaleCache(true);
        Cache = _multiScaleCache.GetCache(Projection.DegreesPerPixel);
        SecondaryCache = _secondaryMultiScaleCache.GetCache(Projection.DegreesPerPixel);

        View = view;
        View.Model = this;
        ControlPanelView = controlPanelView;
        ControlPanelView.Model = this;

        BackgroundImagePm = CreateImagePm(GeoImageTypes.Background, View.BackgroundImageLayer, View.BackgroundImageThumbnailPanel, null);
        FieldSurfacePlotPm = CreateImagePm(GeoImageTypes.Field, View.FieldSurfacePlotLayer, View.FieldSurfacePlotThumbnailPanel, View.FieldSurfacePlotScaleLayer);
        GradientSurfacePlotPm = CreateImagePm(GeoImageTypes.Gradient, View.GradientSurfacePlotLayer, View.GradientPlotThumbnailPanel, View.GradientSurfacePlotScaleLayer);
        PartialGradientSurfacePlotPm = CreateImagePm(GeoImageTypes.PartialGradient, View.PartialGradientSurfacePlotLayer, View.PartialGradientPlotThumbnailPanel, View.PartialGradientSurfacePlotScaleLayer);
        CustomSeriesSurfacePlotPm = CreateImagePm(GeoImageTypes.CustomSeries, View.CustomSeriesSurfacePlotLayer, View.CustomSeriesPlotThumbnailPanel, View.CustomSeriesSurfacePlotScaleLayer);

        UpdateSurfacePlotUiVisibility();
        SubscribeToEvents();
    }

    #region Dependency properties

    /// <summary>
    /// The projection can be replaced as a whole (ChangeGeoPlotProjection); watchers follow this
    /// property's change notification.
    /// </summary>
    public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register(
        nameof(Projection), typeof(IProjection), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(null, OnProjectionChanged));

    public static readonly DependencyProperty SurfacePlotUiVisibilityProperty = DependencyProperty.Register(
        nameof(SurfacePlotUiVisibility), typeof(Visibility), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty ShowBoatProperty = RegisterShow(nameof(ShowBoat));
    public static readonly DependencyProperty ShowGPSPathProperty = RegisterShow(nameof(ShowGPSPath));
    public static readonly DependencyProperty ShowMagPathProperty = RegisterShow(nameof(ShowMagPath));
    public static readonly DependencyProperty ShowMagProperty = RegisterShow(nameof(ShowMag));
    public static readonly DependencyProperty ShowCableProperty = RegisterShow(nameof(ShowCable));
    public static readonly DependencyProperty ShowMarkersProperty = RegisterShow(nameof(ShowMarkers));
    public static readonly DependencyProperty ShowLineMarkersProperty = RegisterShow(nameof(ShowLineMarkers));
    public static readonly DependencyProperty ShowGuideLinesProperty = RegisterShow(nameof(ShowGuideLines));
    public static readonly DependencyProperty ShowTargetsProperty = RegisterShow(nameof(ShowTargets));
    public static readonly DependencyProperty ShowGridProperty = RegisterShow(nameof(ShowGrid));
    public static readonly DependencyProperty ShowSelectedRangeProperty = RegisterShow(nameof(ShowSelectedRange));
    public static readonly DependencyProperty ShowSelectedPointCursorProperty = RegisterShow(nameof(ShowSelectedPointCursor));

    public static readonly DependencyProperty ClipToSurveyLinesProperty = DependencyProperty.Register(
        nameof(ClipToSurveyLines), typeof(bool), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

    public static readonly DependencyProperty ShowTargetNamesProperty = DependencyProperty.Register(
        nameof(ShowTargetNames), typeof(bool), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

    public static readonly DependencyProperty IsNowModeProperty = DependencyProperty.Register(
        nameof(IsNowMode), typeof(bool), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((GeoPlotPresentationModel)d).View?.NowModeReset()));

    public static readonly DependencyProperty IsFieldSurfacePlotVisibilityDesiredProperty = DependencyProperty.Register(
        nameof(IsFieldSurfacePlotVisibilityDesired), typeof(bool?), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((GeoPlotPresentationModel)d).FieldSurfacePlotPm?.SetVisibility((bool?)e.NewValue, true, true)));

    public static readonly DependencyProperty IsGradientSurfacePlotVisibilityDesiredProperty = DependencyProperty.Register(
        nameof(IsGradientSurfacePlotVisibilityDesired), typeof(bool?), typeof(GeoPlotPresentationModel),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((GeoPlotPresentationModel)d).GradientSurfacePlotPm?.SetVisibility((bool?)e.NewValue, true, true)));

    private static DependencyProperty RegisterShow(string name) =>
        DependencyProperty.Register(name, typeof(bool?), typeof(GeoPlotPresentationModel),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

    private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((GeoPlotPresentationModel)d).View?.InvalidatePlot();

    private static void OnProjectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var model = (GeoPlotPresentationModel)d;
        foreach (var pm in model.ImagePms)
            pm.Projection = (IProjection)e.NewValue;
        model.IsUtmMode = e.NewValue is ProjectionUtm;
        model.IsCacheValid = false;
        model.View?.InvalidatePlot();
    }

    #endregion

    #region Properties

    public IProjection Projection
    {
        get => (IProjection)GetValue(ProjectionProperty);
        set => SetValue(ProjectionProperty, value);
    }

    public Visibility SurfacePlotUiVisibility
    {
        get => (Visibility)GetValue(SurfacePlotUiVisibilityProperty);
        set => SetValue(SurfacePlotUiVisibilityProperty, value);
    }

    public bool? ShowBoat { get => (bool?)GetValue(ShowBoatProperty); set => SetValue(ShowBoatProperty, value); }
    public bool? ShowGPSPath { get => (bool?)GetValue(ShowGPSPathProperty); set => SetValue(ShowGPSPathProperty, value); }
    public bool? ShowMagPath { get => (bool?)GetValue(ShowMagPathProperty); set => SetValue(ShowMagPathProperty, value); }
    public bool? ShowMag { get => (bool?)GetValue(ShowMagProperty); set => SetValue(ShowMagProperty, value); }
    public bool? ShowCable { get => (bool?)GetValue(ShowCableProperty); set => SetValue(ShowCableProperty, value); }
    public bool? ShowMarkers { get => (bool?)GetValue(ShowMarkersProperty); set => SetValue(ShowMarkersProperty, value); }
    public bool? ShowLineMarkers { get => (bool?)GetValue(ShowLineMarkersProperty); set => SetValue(ShowLineMarkersProperty, value); }
    public bool? ShowGuideLines { get => (bool?)GetValue(ShowGuideLinesProperty); set => SetValue(ShowGuideLinesProperty, value); }
    public bool? ShowTargets { get => (bool?)GetValue(ShowTargetsProperty); set => SetValue(ShowTargetsProperty, value); }
    public bool? ShowGrid { get => (bool?)GetValue(ShowGridProperty); set => SetValue(ShowGridProperty, value); }
    public bool? ShowSelectedRange { get => (bool?)GetValue(ShowSelectedRangeProperty); set => SetValue(ShowSelectedRangeProperty, value); }
    public bool? ShowSelectedPointCursor { get => (bool?)GetValue(ShowSelectedPointCursorProperty); set => SetValue(ShowSelectedPointCursorProperty, value); }

    public bool ClipToSurveyLines
    {
        get => (bool)GetValue(ClipToSurveyLinesProperty);
        set => SetValue(ClipToSurveyLinesProperty, value);
    }

    public bool ShowTargetNames
    {
        get => (bool)GetValue(ShowTargetNamesProperty);
        set => SetValue(ShowTargetNamesProperty, value);
    }

    public bool IsNowMode
    {
        get => (bool)GetValue(IsNowModeProperty);
        set => SetValue(IsNowModeProperty, value);
    }

    public bool? IsFieldSurfacePlotVisibilityDesired
    {
        get => (bool?)GetValue(IsFieldSurfacePlotVisibilityDesiredProperty);
        set => SetValue(IsFieldSurfacePlotVisibilityDesiredProperty, value);
    }

    public bool? IsGradientSurfacePlotVisibilityDesired
    {
        get => (bool?)GetValue(IsGradientSurfacePlotVisibilityDesiredProperty);
        set => SetValue(IsGradientSurfacePlotVisibilityDesiredProperty, value);
    }

    public IGeoPlotView View { get; set; }

    public IGeoPlotControlPanelView ControlPanelView { get; set; }
    public IViewSelectionModel ViewSelectionModel { get; set; }
    public IMag Mag { get; set; }
    public IMarker Marker { get; set; }
    public IMarkerGroup MarkerGroup { get; set; }
    public ISurveyLine SurveyLine { get; }
    public ISurvey Survey { get; }
    public IGuideLine GuideLine { get; set; }
    public ITarget Target { get; set; }
    public IGPS BoatGps { get; set; }
    public IGPSBase Gps { get; set; }
    public IFishGPS FishGps { get; set; }
    public bool HasInternalGPS { get; set; }
    public ILayback Layback { get; set; }
    public ILaybackHistory LaybackHistory { get; set; }
    public IMapMeasurement Measurement { get; }
    public IBaseStation BaseStation { get; set; }
    public ILicence Licence { get; }
    public IGeoCalculator GeoCalculator { get; set; }

    public IGeoImagePresentationModel BackgroundImagePm { get; set; }
    public IGeoImagePresentationModel FieldSurfacePlotPm { get; set; }
    public IGeoImagePresentationModel GradientSurfacePlotPm { get; set; }
    public IGeoImagePresentationModel PartialGradientSurfacePlotPm { get; set; }
    public IGeoImagePresentationModel CustomSeriesSurfacePlotPm { get; set; }

    private IEnumerable<IGeoImagePresentationModel> ImagePms =>
        new[] { BackgroundImagePm, FieldSurfacePlotPm, GradientSurfacePlotPm, PartialGradientSurfacePlotPm, CustomSeriesSurfacePlotPm }
            .Where(pm => pm != null);

    public List<MarkerVO> MarkerList => Marker.Markers;
    public List<GuideLineVO> GuideLines => GuideLine.GuideLines;

    /// <summary>
    /// The layback's cable, from the boat to the fish.
    /// </summary>
    public List<GeoPlotPoint> CableGeoPlotPoints => Layback.CableGeoPlotPoints;

    public IGeoPlotCache Cache { get; set; }
    public IGeoPlotCache SecondaryCache { get; set; }
    public IGeoPlotCache UndecimatedCache => _multiScaleCache.GetUndecimatedCache();
    public bool IsCacheValid { get; set; }

    /// <summary>
    /// The geographic area the plot shows now.
    /// </summary>
    public GeoBounds PlotBounds => Projection.CalcGeoBounds(View.PlotWidth, View.PlotHeight);

    public bool IsDrawingEnabled { get; set; } = true;
    public GeoPoint SelectedGeoPoint { get; set; }
    public DateTime SelectedTime { get; set; }
    public TimeSpan GpsLag { get; set; }
    public bool IsNumb { get; set; }
    public double RulerDistance { get; set; }
    public bool IsUtmMode { get; set; }
    public bool IsCreatingNewLine { get; set; }
    public bool IsDraggingNewLine { get; set; }
    public double MapAngle { get; set; }
    public GeoPoint ToolLocation { get; set; }

    /// <summary>
    /// Bound two-way by the marker controls, so selecting a marker on the map selects it
    /// everywhere.
    /// </summary>
    public MarkerVO SelectedMarker
    {
        get => ViewSelectionModel.SelectedMarker;
        set => ViewSelectionModel.SelectedMarker = value;
    }

    #endregion

    #region Set-up and events

    private IGeoImagePresentationModel CreateImagePm(GeoImageType type, System.Windows.Controls.Panel layer,
        System.Windows.Controls.Panel thumbnails, System.Windows.Controls.Panel scale)
    {
        var pm = _container.Resolve<IGeoImagePresentationModel>();
        pm.View = View;
        pm.Projection = Projection;
        pm.AllowMultipleImages = true;
        pm.ScaleLayer = scale;
        pm.ThumbnailLayer = thumbnails;
        pm.ImageLayer = layer;
        pm.Load(type);
        return pm;
    }

    private void SubscribeToEvents()
    {
        _eventAggregator.GetEvent<GPSDataReceivedEvent>().Subscribe(OnGpsDataReceived, ThreadOption.UIThread);
        _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey, ThreadOption.UIThread);
        _eventAggregator.GetEvent<PointSelectionChangedEvent>().Subscribe(OnPointSelectionChanged, ThreadOption.UIThread);
        _eventAggregator.GetEvent<PlotSelectionChangedEvent>().Subscribe(_ => DrawSelectedRange(), ThreadOption.UIThread);
        _eventAggregator.GetEvent<MarkerDataEvent>().Subscribe(_ => View.DrawMarkers(), ThreadOption.UIThread);
        _eventAggregator.GetEvent<SurveyLineDataEvent>().Subscribe(_ => View.DrawLineMarkers(), ThreadOption.UIThread);
        _eventAggregator.GetEvent<TargetDataEvent>().Subscribe(_ => View.DrawTargets(), ThreadOption.UIThread);
        _eventAggregator.GetEvent<GuideLineLoadedEvent>().Subscribe(_ => View.DrawGuideLines(), ThreadOption.UIThread);
        _eventAggregator.GetEvent<GuideLineSelectedEvent>().Subscribe(_ => View.DrawGuideLines(), ThreadOption.UIThread);
        // The map follows the now mode of the selection it shares with the other views.
        _eventAggregator.GetEvent<NowModeChangedEvent>().Subscribe(_ => IsNowMode = ViewSelectionModel.IsNowMode, ThreadOption.UIThread,
            false, args => args.Scope == ViewSelectionModel);
        _eventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(_ => UpdateSurfacePlotUiVisibility(), ThreadOption.UIThread);
        ViewCommands.ChangeGeoPlotProjection.RegisterCommand(new DelegateCommand<Tuple<ProjectionTypes>>(ChangeProjection));
    }

    /// <summary>
    /// The surface plot controls show only while the licence grants surface plots.
    /// </summary>
    private void UpdateSurfacePlotUiVisibility()
    {
        SurfacePlotUiVisibility = Licence.HasPermission(LicenceFeature.SurfacePlot) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A live fix extends the track; the boat and fish follow it.
    /// </summary>
    private void OnGpsDataReceived(GPSDataEventArgs args)
    {
        if (args.GPSReading == null || args.Action != DataAction.Add)
            return;

        var point = args.GPSReading.ToGeoPlotPoint();
        if (!point.IsValid())
            return;

        // With a GPS in the tow body the boat's own fixes go to the secondary (boat path) cache.
        var cache = HasInternalGPS && args.Sender == BoatGps ? _secondaryMultiScaleCache : _multiScaleCache;
        cache.Add(point);

        if (!IsDrawingEnabled)
            return;

        View.UpdateBoatAndFish();
        if (IsNowMode)
            View.NowModeReset();
    }

    private void OnReloadSurvey(ReloadSurveyEventArgs args)
    {
        if (!args.IsAfterLoad || args.IsLoadCancelled)
            return;

        _undoCommands.Clear();
        RefreshCacheWithWholeSurvey();
    }

    private void OnPointSelectionChanged(PointSelectionChangedEventArgs args)
    {
        SelectedTime = args.StartTime;
        SelectedGeoPoint = GetFishPositionAtTime(args.StartTime);
        View.DrawSelectedPointCursor(SelectedGeoPoint);
    }

    /// <summary>
    /// Replaces the projection by one of the type asked for (a geo-referenced image needs the
    /// projection it was made in), keeping the view's centre and ground scale.
    /// </summary>
    private void ChangeProjection(Tuple<ProjectionTypes> projectionType)
    {
        if (projectionType == null || projectionType.Item1 == Projection.ProjectionType)
            return;

        IProjection newProjection;
        if (projectionType.Item1 == ProjectionTypes.Utm)
            newProjection = _container.Resolve<ProjectionUtm>();
        else if (projectionType.Item1 == ProjectionTypes.Naive)
            newProjection = new Projection();
        else
            return;

        var center = Projection.GetViewGeoCenter(View.PlotWidth, View.PlotHeight);
        newProjection.Scale *= Projection.MetersPerPixel / newProjection.MetersPerPixel;
        newProjection.SetCenter(center, View.PlotWidth, View.PlotHeight);
        Projection = newProjection;
        RefreshAndDraw();
    }

    #endregion

    #region Cache and drawing

    /// <summary>
    /// Picks the cache level that suits the current zoom (the cache is kept in degrees per pixel).
    /// </summary>
    public void ValidateCache()
    {
        Cache = _multiScaleCache.GetCache(Projection.DegreesPerPixel);
        SecondaryCache = _secondaryMultiScaleCache.GetCache(Projection.DegreesPerPixel);
        IsCacheValid = true;
    }

    public void RefreshAndDraw()
    {
        ValidateCache();
        if (!IsDrawingEnabled)
            return;
        View.InvalidatePlot();
        View.DrawAllLayers();
    }

    /// <summary>
    /// Loads the survey's whole track and fits the plot to it.
    /// </summary>
    public void RefreshCacheWithWholeSurvey()
    {
        var bounds = _multiScaleCache.Load();
        if (HasInternalGPS)
            _secondaryMultiScaleCache.Load();

        if (bounds == null || !bounds.IsValid())
            bounds = Survey.Bounds;

        if (bounds != null && bounds.IsValid() && View.PlotWidth > 0 && View.PlotHeight > 0)
        {
            if (Projection is ProjectionUtm projUtm)
                bounds.UtmZone = projUtm.Zone;
            Projection.SetFromBounds(bounds, View.PlotWidth, View.PlotHeight);
        }

        foreach (var pm in ImagePms)
            pm.UpdateView();
        RefreshAndDraw();
    }

    public void EnableDrawing()
    {
        IsDrawingEnabled = true;
        View.InvalidatePlot();
    }

    public void DisableDrawing()
    {
        IsDrawingEnabled = false;
    }

    /// <summary>
    /// Draws the selected time range over the tow-body path.
    /// </summary>
    public void DrawSelectedRange()
    {
        View.ClearSelectedRange();
        if (ShowSelectedRange != true || Cache.Points.Count < 2)
            return;

        var start = ViewSelectionModel.SelectionStartTime;
        var end = ViewSelectionModel.SelectionEndTime;
        int startIndex = Cache.FindPointIndexAtTime(start);
        int endIndex = Cache.FindPointIndexAtTimeOrEarlier(end);
        if (startIndex < 0 || endIndex < startIndex)
            return;

        var point0 = Projection.ToPoint(GetFishPositionAtTime(start));
        var lastPoint = Projection.ToPoint(GetFishPositionAtTime(end));
        View.DrawSelectionPath(point0, startIndex, endIndex, Cache.Points, lastPoint);
    }

    public void RaisePointSelectionChangedEvent(PointSelectionChangedEventArgs args)
    {
        _eventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(args);
    }

    public GeoPoint GetFishPositionAtTime(DateTime time)
    {
        return UndecimatedCache.FindPointAtTime(time)?.FishGeoPoint;
    }

    public bool IsFarFromPlot(Point pointHit)
    {
        var nearest = UndecimatedCache.FindPointNearestTo(Projection.ToGeoPoint(pointHit));
        if (nearest == null)
            return true;
        return (Projection.ToPoint(nearest.FishGeoPoint) - pointHit).Length > FarFromPlotPixels;
    }

    private DateTime TimeNearPoint(Point point) => UndecimatedCache.FindTimeNearPoint(Projection.ToGeoPoint(point));

    public void Load()
    {
        foreach (var pm in ImagePms)
            pm.Load();
        RefreshCacheWithWholeSurvey();
    }

    #endregion

    #region Navigation and selection

    public void Goto(DateTime time)
    {
        RaisePointSelectionChangedEvent(new PointSelectionChangedEventArgs(this, time));
        var position = GetFishPositionAtTime(time);
        if (position != null && !PlotBounds.Contains(position))
            Goto(position);
    }

    public void Goto(Point point)
    {
        RaisePointSelectionChangedEvent(new PointSelectionChangedEventArgs(this, TimeNearPoint(point)));
    }

    public void Goto(GeoPoint point)
    {
        if (point == null || !point.IsValid())
            return;
        Projection.SetCenter(point, View.PlotWidth, View.PlotHeight);
        RefreshAndDraw();
    }

    public void SelectAll()
    {
        ViewSelectionModel.SelectAll();
    }

    public MarkerVO SelectMarkerAtTime(DateTime dt)
    {
        var marker = Marker.GetMarkerAtTime(dt);
        ViewSelectionModel.SelectedMarker = marker;
        return marker;
    }

    public void UpdateToolLocation(Point toolPos)
    {
        ToolLocation = Projection.ToGeoPoint(toolPos);
    }

    public void UpdateContextMenuLocation(Point menuPos)
    {
        _contextMenuLocation = Projection.ToGeoPoint(menuPos);
        ToolLocation = _contextMenuLocation;
    }

    public string CopyContextMenuLocationToClipboard()
    {
        if (_contextMenuLocation == null)
            return string.Empty;
        var text = $"{_contextMenuLocation.LatLonString}\t{_contextMenuLocation.UtmString}";
        Clipboard.SetText(text);
        return text;
    }

    public void UpdateRulerMeasurement(Point start, Point end)
    {
        RulerDistance = Measurement.Distance(Projection, Projection.ToGeoPoint(start), Projection.ToGeoPoint(end));
    }

    public void CaptureMouse() => View.ControlCaptureMouse();

    public void ReleaseMouseCapture() => View.ControlReleaseMouseCapture();

    #endregion

    #region Tools

    /// <summary>
    /// Tools in the order of the control panel's tool index.
    /// </summary>
    private IGeoPlotTool CreateTool(int index)
    {
        var client = (IGeoPlotMultiToolClient)View;
        return index switch
        {
            1 => new ZoomTool(client, this),
            2 => new RulerTool(client, this),
            3 => new SurveyLineTool(client, this),
            4 => new LineCuttingTool(client, this),
            5 => new GuideLineTool(client, this),
            6 => new GuideGridTool(client, this, _container.Resolve<IGuideGridEditSessionFactory>()),
            7 => new AnalysisTool(client, this),
            8 => new SurfacePlotTool(client, this),
            _ => new GeoPlotMultiTool(client, this)
        };
    }

    /// <summary>
    /// Shift plus a letter picks a tool: Z zoom, R ruler, L survey line, C cut lines, G guide line,
    /// D guide grid, A analysis, S surface plot; Escape (or no key) goes back to the default tool.
    /// Other keys leave the tool as it is.
    /// </summary>
    public void SelectTool(Key key)
    {
        int index = key switch
        {
            Key.None or Key.Escape or Key.M => 0,
            Key.Z => 1,
            Key.R => 2,
            Key.L => 3,
            Key.C => 4,
            Key.G => 5,
            Key.D => 6,
            Key.A => 7,
            Key.S => 8,
            _ => -1
        };
        if (index >= 0)
            SelectTool(index);
    }

    public void SelectTool(int selectedIndex)
    {
        View.Tool = CreateTool(selectedIndex);
        View.Tool.UpdateCursor();
        if (ControlPanelView != null && ControlPanelView.ToolIndex != selectedIndex)
            ControlPanelView.ToolIndex = selectedIndex;
    }

    #endregion

    #region Markers, lines and undo

    private MarkerVO NewMarkerAt(DateTime time)
    {
        var newMarker = new MarkerVO { Time = time, Label = "Marker", MarkerNumber = -1 };
        Marker.SetLocation(newMarker);
        newMarker.SetGroup(ViewSelectionModel.SelectedMarkerGroup);
        return newMarker;
    }

    private static void AddOrEditMarker(MarkerVO marker, bool instantAdd)
    {
        if (instantAdd)
            SurveyCommands.AddMarkerCommand.Execute(marker);
        else
            ViewCommands.ShowChangeMarkerDialogCommand.Execute(marker);
    }

    public void AddMarkerNearPoint(Point pointHit, bool instantAdd = false)
    {
        AddOrEditMarker(NewMarkerAt(TimeNearPoint(pointHit)), instantAdd);
    }

    /// <summary>
    /// A geo marker stands where it was put, not on the track.
    /// </summary>
    public void AddGeoMarkerNearPoint(Point pointHit, bool instantAdd = false)
    {
        var marker = NewMarkerAt(TimeNearPoint(pointHit));
        marker.SnapToPath = false;
        marker.Location = Projection.ToGeoPoint(pointHit);
        AddOrEditMarker(marker, instantAdd);
    }

    public void AddLaybackMarkerNearPoint(Point pointHit, bool instantAdd = false)
    {
        var vo = new LaybackChangeVO(TimeNearPoint(pointHit), 10.0, 0);
        if (instantAdd)
            SurveyCommands.AddLaybackChangeCommand.Execute(vo);
        else
            ViewCommands.ShowLaybackDistanceWindowCommand.Execute(vo);
    }

    public void InstantAddMarkerAtTime(DateTime dt)
    {
        AddOrEditMarker(NewMarkerAt(dt), true);
    }

    public void StartNewLine(Point currentPoint) => View.StartNewLine(currentPoint);

    public void CancelNewLine() => View.CancelNewLine();

    public void FinishNewLine(Point position) => View.FinishNewLine(position);

    public void LineHighlightToPoint(Point point) => View.ExtendLineHighlightToTime(TimeNearPoint(point));

    /// <summary>
    /// Each survey line whose track inside the outline crosses the cut is split where it crosses:
    /// the line ends there and a new line takes the rest.
    /// </summary>
    public void CutLines(Shape outline, Point start, Point end)
    {
        var points = UndecimatedCache.Points;
        var area = outline?.RenderedGeometry;
        foreach (var line in SurveyLine.SurveyLines.ToList())
        {
            int i0 = UndecimatedCache.FindPointIndexAtTime(line.Start);
            int i1 = UndecimatedCache.FindPointIndexAtTimeOrEarlier(line.End);
            if (i0 < 0 || i1 <= i0)
                continue;

            for (int i = i0; i < i1; i++)
            {
                var a = Projection.ToPoint(points[i].FishGeoPoint);
                var b = Projection.ToPoint(points[i + 1].FishGeoPoint);
                if (area != null && !area.IsEmpty() && !area.Bounds.IsEmpty
                    && !(area.Bounds.Contains(a) || area.Bounds.Contains(b)))
                    continue;
                if (!SegmentsCross(a, b, start, end))
                    continue;

                var cutTime = points[i + 1].ReadingTime;
                if (cutTime <= line.Start || cutTime >= line.End)
                    break;

                var rest = new SurveyLineVO(SurveyLineVO.UnknownId, line.LineName + "b", cutTime, line.End);
                var first = line.Clone();
                first.End = cutTime;
                SurveyCommands.UpdateSurveyLineCommand.Execute(first);
                SurveyCommands.AddSurveyLineCommand.Execute(rest);
                break;
            }
        }
        RefreshAndDraw();
    }

    private static bool SegmentsCross(Point p1, Point p2, Point q1, Point q2)
    {
        static double Cross(Point o, Point a, Point b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        double d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
        return d1 * d2 < 0 && d3 * d4 < 0;
    }

    public void PushUndoCommand(CompositeCommand cmd, object param)
    {
        _undoCommands.Push(Tuple.Create(cmd, param));
    }

    public void Undo()
    {
        if (_undoCommands.Count == 0)
            return;
        var (cmd, param) = _undoCommands.Pop();
        cmd.Execute(param);
        RefreshAndDraw();
    }

    #endregion

    #region Surface plots and export

    private string SurveyFileStem => Survey.DatabaseName;

    private void ShowSurfacePlotDialog(SurfacePlotArgs args)
    {
        var dialog = new SurfacePlotDialog(Mag, BaseStation, _eventAggregator, Survey, _seriesController, args, SurveyFileStem)
        {
            Owner = Application.Current.MainWindow
        };
        if (dialog.ShowDialog() == true)
            ViewCommands.CreateSurfacePlot.Execute(dialog.SurfacePlotArgs);
    }

    public void CreateSurfacePlot(GeoImageType imageType)
    {
        ShowSurfacePlotDialog(SurfacePlotArgs.CreateFromFile(SurveyFileStem, imageType, SurveyLine.SurveyLines));
    }

    public void CreateSurfacePlot(SurfacePlotArgs area)
    {
        ShowSurfacePlotDialog(area);
    }

    public void CreateSurfacePlot(GeoBounds region)
    {
        var args = SurfacePlotArgs.CreateFromFile(SurveyFileStem, GeoImageTypes.Field, SurveyLine.SurveyLines);
        args.SelectedRegion = region;
        ShowSurfacePlotDialog(args);
    }

    public void CreateSurfacePlot()
    {
        CreateSurfacePlot(GeoImageTypes.Field);
    }

    /// <summary>
    /// Asks for the size and file, then renders the map as it is now into the file.
    /// </summary>
    public void ExportMap()
    {
        var args = new ExportMapArgs { PixelWidth = Math.Round(View.PlotWidth), PixelHeight = Math.Round(View.PlotHeight) };
        var dialog = new ExportMapDialog { Args = args, Owner = Application.Current.MainWindow };
        if (dialog.ShowDialog() != true)
            return;

        var saveDialog = new SaveFileDialog
        {
            Filter = GeoImageFormat.SupportedFileFilter,
            FileName = Survey.SurveyName
        };
        if (saveDialog.ShowDialog() != true)
            return;

        args.SelectedPath = saveDialog.FileName;
        var controller = new GeoPlotToFileController(_container) { Model = this };
        controller.ExportMap(args, PlotBounds, new Size(View.PlotWidth, View.PlotHeight));
    }

    #endregion
}
