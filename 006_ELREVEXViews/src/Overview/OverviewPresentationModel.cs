/*
 * Backs an overview strip of the survey timeline. It points three child presentation models (a
 * time scale, a gap-marker layer and a marker plot) at the selection model's SurveyTimeline and
 * places their views in the layers of its own view. It converts between relative positions on the
 * strip and times, so clicks and drags change the selection, and it moves the selection and "now"
 * indicators in the view. Redraws are triggered by aggregator events, Mag property changes, size
 * changes and a periodic timer that redraws only when the timeline's ends have moved far enough to
 * show. The constructor runs first; InitializeView must follow before the now indicator, the child
 * layers or the redraw timer are usable.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model;
using ELREVEX.Views.MarkerPlot;
using ELREVEX.Views.Shared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Prism.Events;
using ELREVEX.Views.TimeScale;

namespace ELREVEX.Views.Overview
{
  public class OverviewPresentationModel : DependencyObject, IOverviewPresentationModel
  {
    #region Private Fields

    private IEventAggregator EventAggregator;
    private SubscriptionToken NowModeChangedSubscriptionToken;
    private SubscriptionToken PlotSelectionChangedSubscriptionToken;
    /// <summary>
    /// Timeline bounds recorded at the end of the last Draw, which ChangeIsNoticeable compares
    /// against; both start at construction time.
    /// </summary>
    private DateTime LastDrawnEnd = DateTime.UtcNow;
    private DateTime LastDrawnStart = DateTime.UtcNow;
    /// <summary>
    /// Created only by CreateRedrawTimer during InitializeView, so RedrawInterval cannot be read or
    /// set before that.
    /// </summary>
    private DispatcherTimer RedrawTimer;
    private SubscriptionToken ReloadSurveyEventSubscriptionToken;
    /// <summary>
    /// Number of pixels the timeline ends must move before a timer tick redraws; the value here is
    /// replaced by the app setting in the constructor.
    /// </summary>
    private double RedrawMinPixelsChange = 3.0;

    #endregion

    #region Constructors

    /// <summary>
    /// All three child models get the same SurveyTimeline, so a time maps to the same relative
    /// position in every layer; tlpm becomes the time scale and gmpm the gap-marker layer, though
    /// both share one interface.
    /// </summary>
    public OverviewPresentationModel(IEventAggregator eventAggregator, IOverviewView view, IViewSelectionModel viewSelectionModel, ITimelineViewPresentationModel tlpm, ITimelineViewPresentationModel gmpm, IMarkerPlotPresentationModel mppm, IMag mag, ISurvey survey)
    {
      this.EventAggregator = eventAggregator;

      this.View = view;
      this.ViewSelectionModel = viewSelectionModel;

      this.TimelineViewPresentationModel = tlpm;
      this.TimelineViewPresentationModel.Timeline = viewSelectionModel.SurveyTimeline;

      this.GapMarkerViewPresentationModel = gmpm;
      this.GapMarkerViewPresentationModel.Timeline = viewSelectionModel.SurveyTimeline;

      this.MarkerPlotPresentationModel = mppm;
      this.MarkerPlotPresentationModel.Timeline = viewSelectionModel.SurveyTimeline;

      RedrawMinPixelsChange = Convert.ToDouble(Infrastructure.Utils.SafeGetAppSetting("Overview.RedrawMinimumPixelsChange", "3.0"));
      
      Survey = survey;
      Mag = mag;
      
      // The view gets its model before SubscribeToEvents runs, because that method casts View to a
      // UserControl to hook SizeChanged.
      View.Model = this;

      SubscribeToEvents();

      View.ExitNowMode();
    }
    #endregion  Constructors

    #region Dependency Properties/INotifyPropertyChanged properties

    /// <summary>
    /// Setting ShowGaps sets ShowGapLabels to the same value, which runs that property's callback,
    /// so ShowGaps drives the gap-marker layer indirectly.
    /// </summary>
    public static readonly DependencyProperty ShowGapsProperty =
      DependencyProperty.Register("ShowGaps", typeof(bool?), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnShowGapsChanged));

    public bool? ShowGaps
    {
      get { return (bool?)GetValue(ShowGapsProperty); }
      set { SetValue(ShowGapsProperty, value); }
    }

    private static void OnShowGapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      model.OnShowGapsChanged(e);
    }

    protected virtual void OnShowGapsChanged(DependencyPropertyChangedEventArgs e)
    {
      // WPF raises a property's callback only when its value actually changes, so if ShowGapLabels
      // already holds this value, nothing is redrawn.
      ShowGapLabels = ShowGaps;
    }

    public static readonly DependencyProperty ShowGapMarkersProperty =
    DependencyProperty.Register("ShowGapMarkers", typeof(bool?), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(false, OnShowGapMarkersChanged));

    public bool? ShowGapMarkers
    {
      get { return (bool?)GetValue(ShowGapMarkersProperty); }
      set { SetValue(ShowGapMarkersProperty, value); }
    }

    private static void OnShowGapMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      model.OnShowGapMarkersChanged(e);
    }

    protected virtual void OnShowGapMarkersChanged(DependencyPropertyChangedEventArgs e)
    {
      // Null is treated as false; both the gap-marker layer and the time scale take the flag, then
      // both redraw.
      GapMarkerViewPresentationModel.ShowGaps = ShowGapMarkers ?? false;
      TimelineViewPresentationModel.ShowGaps = ShowGapMarkers ?? false;
      TimelineViewPresentationModel.Draw();
      GapMarkerViewPresentationModel.Draw();
    }

    public static readonly DependencyProperty ShowGapLabelsProperty =
    DependencyProperty.Register("ShowGapLabels", typeof(bool?), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(false, OnShowGapLabelsChanged));

    public bool? ShowGapLabels
    {
      get { return (bool?)GetValue(ShowGapLabelsProperty); }
      set { SetValue(ShowGapLabelsProperty, value); }
    }

    private static void OnShowGapLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      model.OnShowGapLabelsChanged(e);
    }

    protected virtual void OnShowGapLabelsChanged(DependencyPropertyChangedEventArgs e)
    {
      // The gap-marker model's ShowGaps is written here as well, which overwrites what
      // OnShowGapMarkersChanged set; whichever callback ran last decides whether that layer shows
      // gaps.
      GapMarkerViewPresentationModel.ShowGapLabels = ShowGapLabels ?? false;
      GapMarkerViewPresentationModel.ShowGaps = ShowGapLabels ?? false;
      GapMarkerViewPresentationModel.Draw();
    }

    public static readonly DependencyProperty ShowMarkersProperty =
     DependencyProperty.Register("ShowMarkers", typeof(bool?), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(true, OnShowMarkersChanged));

    public bool? ShowMarkers
    {
      get { return (bool?)GetValue(ShowMarkersProperty); }
      set { SetValue(ShowMarkersProperty, value); }
    }

    private static void OnShowMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      model.OnShowMarkersChanged(e);
    }

    protected virtual void OnShowMarkersChanged(DependencyPropertyChangedEventArgs e)
    {
      MarkerPlotPresentationModel.ShowMarkers = ShowMarkers ?? false;
      MarkerPlotPresentationModel.Draw();
    }

    /// <summary>
    /// Unlike the other flags this property is a plain bool, which is why its callback can cast
    /// OldValue to bool directly.
    /// </summary>
    public static readonly DependencyProperty ShowTargetsProperty =
    DependencyProperty.Register("ShowTargets", typeof(bool), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnShowTargetsChanged));

    public bool ShowTargets
    {
      get { return (bool)GetValue(ShowTargetsProperty); }
      set { SetValue(ShowTargetsProperty, value); }
    }

    private static void OnShowTargetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      // The new value is read back from the property, which already holds it when the callback
      // runs, instead of from e.NewValue.
      model.OnShowTargetsChanged((bool)e.OldValue, model.ShowTargets);
    }

    protected virtual void OnShowTargetsChanged(bool oldShowTargets, bool newShowTargets)
    {
      MarkerPlotPresentationModel.ShowTargets = newShowTargets;
      MarkerPlotPresentationModel.Draw();
    }

    public static readonly DependencyProperty ShowLineMarkersProperty =
      DependencyProperty.Register("ShowLineMarkers", typeof(bool?), typeof(OverviewPresentationModel),
      new FrameworkPropertyMetadata(true, OnShowLineMarkersChanged));

    public bool? ShowLineMarkers
    {
      get { return (bool?)GetValue(ShowLineMarkersProperty); }
      set { SetValue(ShowLineMarkersProperty, value); }
    }

    private static void OnShowLineMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var model = (OverviewPresentationModel)d;

      model.OnShowLineMarkersChanged(e);
    }

    protected virtual void OnShowLineMarkersChanged(DependencyPropertyChangedEventArgs e)
    {
      MarkerPlotPresentationModel.ShowLineMarkers = ShowLineMarkers ?? false;
      MarkerPlotPresentationModel.Draw();
    }
    #endregion Dependency Properties

    #region IOverviewPlotPresentationModel Implementation

    public ITimelineViewPresentationModel GapMarkerViewPresentationModel { get; set; }
    
    public IMarkerPlotPresentationModel MarkerPlotPresentationModel { get; set; }

    /// <summary>
    /// Setting the interval stops and restarts the timer, so the new interval counts from the
    /// moment it is set.
    /// </summary>
    public TimeSpan RedrawInterval
    {
      get { return RedrawTimer.Interval; }
      set
      {
        RedrawTimer.Stop();
        RedrawTimer.Interval = value;
        RedrawTimer.Start();
      }
    }

    public IViewSelectionModel ViewSelectionModel { get; set; }

    public IViewSelectionModel NowViewSelectionModel { get; set; }
    
    public ITimelineViewPresentationModel TimelineViewPresentationModel { get; set; }

    public ISurvey Survey { get; set; }
    public IMag Mag { get; set; }
    public ELREVEX.Infrastructure.ITimeline Timeline
    {
      get { return ViewSelectionModel.SurveyTimeline; }
    }

    /// <summary>
    /// Moves the selection without resizing it, so that it ends at the given relative position. For
    /// example, with a 10-minute selection, the end goes to the time CalcTime returns for that
    /// position and the start lands 10 minutes earlier. Nothing happens when the whole logged
    /// duration already fits inside the selection.
    /// </summary>
    public void ShiftSelection(double relEndPosition)
    {
      if (ViewSelectionModel.SurveyTimeline.LoggedDuration <= ViewSelectionModel.SelectionDuration)
        return;
      DateTime endTime = ViewSelectionModel.SurveyTimeline.CalcTime(relEndPosition, true);
      DateTime startTime = endTime - ViewSelectionModel.SelectionDuration;
      ViewSelectionModel.SelectRange(this, startTime, endTime, true);
    }

    /// <summary>
    /// Sets both ends from relative positions and selects the time at their midpoint; for example,
    /// 0.2 and 0.6 select the point at 0.4. This method has no logged-duration guard, and
    /// SelectRange is called with notifyAll false before SelectPoint.
    /// </summary>
    public void ChangeSelection(double relStartPosition, double relEndPosition)
    {
      var startTime = Timeline.CalcTime(relStartPosition, true);
      var endTime = Timeline.CalcTime(relEndPosition, true);
      var time = Timeline.CalcTime((relEndPosition + relStartPosition)/2, true);

      ViewSelectionModel.SelectRange(this, startTime, endTime, notifyAll: false);
      ViewSelectionModel.SelectPoint(time);
    }

    /// <summary>
    /// Centres the selection range on the clicked time and selects that time, with the same guard
    /// as ShiftSelection.
    /// </summary>
    public void SelectPoint(double position)
    {
      if (ViewSelectionModel.SurveyTimeline.LoggedDuration <= ViewSelectionModel.SelectionDuration)
        return;
      DateTime pointTime = ViewSelectionModel.SurveyTimeline.CalcTime(position, true);
      ViewSelectionModel.SelectRangeAroundTime(pointTime);
      ViewSelectionModel.SelectPoint(pointTime);
    }

    #endregion

    #region IOverviewPresentationModel Implementation

    public IOverviewView View { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// NowViewSelectionModel must be set first, because UpdateNowIndicatorInView (called below and
    /// from the event handlers) reads its SelectionStartTime.
    /// </summary>
    public void InitializeView(IViewSelectionModel nowViewSelectionModel)
    {
      NowViewSelectionModel = nowViewSelectionModel;
      this.TimelineViewPresentationModel.Timeline = this.Timeline;
      this.TimelineViewPresentationModel.ShowGaps = true;
      this.TimelineViewPresentationModel.ShowGapLabels = false;
      this.TimelineViewPresentationModel.ShowTime = true;
      // The child views are cast to UIElement or UserControl to be added to the layers, so they
      // must be WPF elements.
      View.TimeScaleLayer.Children.Add((UIElement)this.TimelineViewPresentationModel.View);

      this.GapMarkerViewPresentationModel.Timeline = this.Timeline;
      this.GapMarkerViewPresentationModel.ShowTime = false;
      View.GapMarkerLayer.Children.Add((UIElement)this.GapMarkerViewPresentationModel.View);

      UpdateSelectionInView(ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
      UpdateNowIndicatorInView();
      View.MarkerLayer.Children.Add((UserControl)this.MarkerPlotPresentationModel.View);

      // While a marker is being dragged, the time scale and gap layers stop drawing; the drop
      // handler turns drawing back on.
      MarkerPlotPresentationModel.View.MarkerHolder.OnMarkerStartDrag += MarkerHolder_OnMarkerStartDrag;
      MarkerPlotPresentationModel.View.MarkerHolder.OnMarkerDrop += MarkerHolder_OnMarkerDrop;

      MarkerPlotPresentationModel.FlagSize = 1.0;

      // Drawing is enabled only after the child views are placed and their flags set.
      TimelineViewPresentationModel.EnableDrawing();
      MarkerPlotPresentationModel.EnableDrawing();
      GapMarkerViewPresentationModel.EnableDrawing();
      
      // The timer is created last, so timer-driven redraws can only begin once the view is fully
      // set up.
      CreateRedrawTimer();
    }
    #endregion //Public Methods

    #region Event Handlers

    private void SubscribeToEvents()
    {
      (View as UserControl).SizeChanged += OverviewModel_SizeChanged;
      ((INotifyPropertyChanged)Mag).PropertyChanged += Mag_PropertyChanged;
      // The token checks stop these three events from being subscribed twice; the subscriptions
      // deliver on the UI thread and hold weak references to this object
      // (keepSubscriberReferenceAlive false).
      if (NowModeChangedSubscriptionToken == null)
      {
        NowModeChangedSubscriptionToken = EventAggregator.GetEvent<NowModeChangedEvent>().Subscribe(OnNowModeChanged, ThreadOption.UIThread, false);
      }
      if (PlotSelectionChangedSubscriptionToken == null)
      {
        PlotSelectionChangedSubscriptionToken = EventAggregator.GetEvent<PlotSelectionChangedEvent>().Subscribe(OnPlotSelectionChanged, ThreadOption.UIThread, false);
      }
      if (this.ReloadSurveyEventSubscriptionToken == null)
      {
        this.ReloadSurveyEventSubscriptionToken = EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent, ThreadOption.UIThread, false);
      }
      // Unlike the three events above, this subscription keeps no token and is not guarded by a
      // check.
      EventAggregator.GetEvent<MagReadingListChangedEvent>().Subscribe(OnMagReadingListChanged, ThreadOption.UIThread, false);
    }

    private void OnMagReadingListChanged(EventArgs obj)
    {
      Draw();
    }

    private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Of Mag's property changes, only IsSampling moves the now indicator.
      if (e.PropertyName == "IsSampling")
      {
        UpdateNowIndicatorInView();
      }

    }
    private void OverviewModel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The selection is repositioned only when the height or width changes by more than one
      // pixel.
      if (Math.Abs(e.NewSize.Height - e.PreviousSize.Height) > 1.0 || Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 1.0)
      {
        UpdateSelectionInView(ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
      }
    }


    private void OnNowModeChanged(NowModeChangedEventArgs args)
    {
    }

    private void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
    {
      // Only the notification raised after a survey load triggers a redraw.
      if (args.IsAfterLoad)
      {
        this.Draw();
      }
    }

    #endregion // Event Handlers

    #region Private Methods

    /// <summary>
    /// The children draw first, then the selection indicator is re-placed. Only after that are the
    /// timeline bounds recorded, so ChangeIsNoticeable measures drift from this drawing.
    /// </summary>
    public void Draw()
    {
      Stopwatch w = new Stopwatch();
      w.Start();
      TimelineViewPresentationModel.Draw();
      GapMarkerViewPresentationModel.Draw();
      MarkerPlotPresentationModel.Draw();
      UpdateSelectionInView(ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
      LastDrawnEnd = this.Timeline.End;
      LastDrawnStart = this.Timeline.Start;

      w.Stop();
    }

    private void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args)
    {
      // Events raised by this model are skipped. Otherwise Scope is compared by reference: the
      // main selection model moves the selection indicator, and the now selection model moves the
      // now indicator.
      if (this.Equals(args.Sender))
        return;  // no need to refresh this view

      // update selection position/duration in this view
      if (args.Scope as IViewSelectionModel == this.ViewSelectionModel)
        UpdateSelectionInView(args.StartTime, args.EndTime);
      else if (args.Scope as IViewSelectionModel == this.NowViewSelectionModel)
      {
        UpdateNowIndicatorInView();
      }
    }

    private void UpdateNowIndicatorInView()
    {
      // The now indicator runs from the start of the now selection to the right edge of the strip
      // (relative 1.0).
      double start = Timeline.CalcPosition(this.NowViewSelectionModel.SelectionStartTime, true);
      double end = 1.0;
      View.UpdateNowIndicator(start, end);
    }

    private void UpdateSelectionInView(DateTime start, DateTime end)
    {
      // Both times are turned into relative positions on the survey timeline, and the now
      // indicator is refreshed with the selection.
      var startPosition = Timeline.CalcPosition(start, true);
      var endPosition = Timeline.CalcPosition(end, true);
      View.UpdateSelectionIndicator(startPosition, endPosition);
      UpdateNowIndicatorInView();
    }

    private void MarkerHolder_OnMarkerDrop(object sender, MarkerDragEventArgs e)
    {
      TimelineViewPresentationModel.EnableDrawing();
      GapMarkerViewPresentationModel.EnableDrawing();
    }

    private void MarkerHolder_OnMarkerStartDrag(object sender, MarkerDragEventArgs e)
    {
      TimelineViewPresentationModel.DisableDrawing();
      GapMarkerViewPresentationModel.DisableDrawing();
    }

    private void CreateRedrawTimer()
    {
      RedrawTimer = new DispatcherTimer();
      // The default tick is one second; RedrawInterval can change it later.
      RedrawTimer.Interval = TimeSpan.FromMilliseconds(1000);
      RedrawTimer.Tick += RedrawTimer_Tick;
      RedrawTimer.Start();
    }

    private bool ChangeIsNoticeable()
    {
      // Gives the seconds that RedrawMinPixelsChange pixels represent. For example, a 3600 s log
      // across 1200 px is 3 s/px, and with 3 pixels the threshold is 9 s. A width of 0 gives an
      // infinite threshold (or NaN for a zero log), so neither comparison is true and no redraw
      // occurs.
      double noticeableChange = (Timeline.LoggedDuration.TotalSeconds/View.TimeScaleLayer.ActualWidth*RedrawMinPixelsChange);
      if ((Timeline.End - LastDrawnEnd).Duration().TotalSeconds > noticeableChange) return true;
      if ((LastDrawnStart - Timeline.Start).Duration().TotalSeconds > noticeableChange) return true;
      return false;
    }

    private void RedrawTimer_Tick(object sender, EventArgs e)
    {
      // Ticks do nothing until the survey is loaded, but the timer keeps running.
      if (!Survey.IsLoaded)
        return;

      // The timer is stopped while the check and the Draw run, then restarted, so the next
      // interval counts from the end of this tick's work.
      RedrawTimer.Stop();

      if (ChangeIsNoticeable())
        Draw();

      RedrawTimer.Start();
    }

    #endregion //Private Methods
  }
}
