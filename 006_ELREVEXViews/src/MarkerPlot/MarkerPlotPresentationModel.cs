/*
 * Drives the marker strip above the timeline by redrawing markers, survey-line start and end
 * flags, and targets into the view. It redraws whenever a marker, marker group, survey line or
 * marker-visibility event arrives. Positions are the fractions Timeline.CalcPosition returns,
 * which the view multiplies by its width. Drawing stays off until EnableDrawing is called, and
 * Timeline must be assigned from outside before Draw or AddMarker runs. The licence decides
 * whether targets are shown, both at construction and when the licence status changes.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Shared;
using Prism.Events;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace ELREVEX.Views.MarkerPlot
{
  public class MarkerPlotPresentationModel : DependencyObject, IMarkerPlotPresentationModel
  {
    /// <summary>
    /// Starts at 12; the FlagSize setter switches it between 12 and 24.
    /// </summary>
    public static readonly DependencyProperty MarkerHeightProperty = DependencyProperty.Register(nameof(MarkerHeight), typeof(double), typeof(MarkerPlotPresentationModel), new PropertyMetadata(12.0));
    private IEventAggregator EventAggregator;
    /// <summary>
    /// Pixel x of the last temporary marker: the relative position times the MarkerHolder width.
    /// </summary>
    protected double LastTempMarkerPosition;
    /// <summary>
    /// The four tokens let SubscribeToEvents skip any event it has already subscribed to.
    /// </summary>
    private SubscriptionToken MarkerDataEventSubscriptionToken;
    private SubscriptionToken MarkerGroupDataEventSubscriptionToken;
    private SubscriptionToken NotifyMarkerVisibilitySubscriptionToken;
    private ISurveyLine SurveyLine;
    private SubscriptionToken SurveyLineDataEventSubscriptionToken;
    private double _flagSize;

    /// <summary>
    /// View.Model is set first so the view's DataContext is this model. ShowTargets is then
    /// overwritten by SetLicensedUi. EventAggregator must be assigned before SubscribeToEvents uses
    /// it. FlagSize = 1 leaves MarkerHeight at 12.
    /// </summary>
    public MarkerPlotPresentationModel(IEventAggregator eventAggregator, IViewSelectionModel viewSelectionModel, IMarkerPlotView view, IMarker marker, ISurveyLine srvyLine, ITarget target, ILicence licence, ILaybackHistory laybackHistory)
    {
      ViewSelectionModel = viewSelectionModel;
      View = view;
      View.Model = this;
      Marker = marker;
      Target = target;
      Licence = licence;
      SurveyLine = srvyLine;
      LaybackHistory = laybackHistory;
      ShowLineMarkers = true;
      ShowMarkers = true;
      ShowTargets = true;
      SetLicensedUi();
      EventAggregator = eventAggregator;
      SubscribeToEvents();
      FlagSize = 1;
    }

    /// <summary>
    /// Runs again on every licence status change, so any ShowTargets value set since then is
    /// replaced by the licence result.
    /// </summary>
    private void SetLicensedUi()
    {
      ShowTargets = Licence.HasPermission(LicenceFeature.TargetMarkers);
    }

    public IMarker Marker { get; set; }

    public ITarget Target { get; }

    public ILicence Licence { get; }

    public ILaybackHistory LaybackHistory { get; set; }

    public double MarkerHeight
    {
      get => (double)GetValue(MarkerHeightProperty);
      set => SetValue(MarkerHeightProperty, value);
    }
    /// <summary>
    /// Any value above 1 gives 24-pixel markers, otherwise 12. For example, 1.5 gives 24 and 1
    /// gives 12.
    /// </summary>
    public double FlagSize
    {
      get => _flagSize;
      set
      {
        _flagSize = value;
        MarkerHeight = _flagSize > 1 ? 24 : 12;
      }
    }
    /// <summary>
    /// Starts false, so every Draw returns at once until EnableDrawing is called.
    /// </summary>
    private bool DrawEnabled { get; set; }

    public IViewSelectionModel ViewSelectionModel { get; set; }

    public IMarkerPlotView View { get; set; }

    public ITimeline Timeline { get; set; }

    public bool ShowLineMarkers { get; set; }

    public bool ShowMarkers { get; set; }

    public bool ShowTargets { get; set; }

    public void DisableDrawing()
    {
      DrawEnabled = false;
    }

    public void EnableDrawing()
    {
      DrawEnabled = true;
    }

    /// <summary>
    /// Clears the view and then redraws in a fixed order: markers, then survey-line flags, then
    /// targets. Later layers are added to the canvas after earlier ones. Targets also need the
    /// licence permission, not just ShowTargets.
    /// </summary>
    public void Draw()
    {
      if (!DrawEnabled)
      {
        return;
      }

      var watch = new Stopwatch();
      watch.Start();

      View.ClearMarkers();

      if (ShowMarkers)
      {
        DrawMarkers();
      }

      if (ShowLineMarkers)
      {
        DrawLineMarkers();
      }

      if (ShowTargets && Licence.HasPermission(LicenceFeature.TargetMarkers))
      {
        DrawTargets();
      }

      watch.Stop();
    }

    /// <summary>
    /// Converts the time to a fraction of the timeline, e.g. 0.25 on an 800-pixel holder gives 200.
    /// It renders a translucent pink placeholder labelled "New Marker" with white text.
    /// </summary>
    public MarkerControl DrawTempMarker(DateTime time)
    {
      var relativePosition = Timeline.CalcPosition(time);
      var screenPosition = relativePosition * View.MarkerHolder.ActualWidth;
      LastTempMarkerPosition = screenPosition;
      var marker = new MarkerVO(time, "New Marker", false, "", -1, -1)
      {
        GroupColor = System.Windows.Media.Color.FromArgb(128, 255, 200, 200)
      };
      var mrkr = View.RenderMarker(marker, relativePosition);
      mrkr.Foreground = Brushes.White;
      // Forces a render so the placeholder is visible before the command that follows in AddMarker
      // runs.
      Utils.UpdateTheUIRightNow(View.MarkerHolder);
      return mrkr;
    }

    public void CreateNewSurveyLine()
    {
      ViewCommands.ShowChangeSurveyLineDialogCommand.Execute(null);
    }

    public void NotifyPointSelectionChanged(double position)
    {
      var time = Timeline.CalcTime(position);

      var ev = new PointSelectionChangedEventArgs(this, time);
      EventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(ev);
    }

    /// <summary>
    /// Turns a timeline fraction into a time and shows a placeholder there. It builds a MarkerVO
    /// numbered -1, located by Marker and put in the selected group, and attaches it to the
    /// placeholder. It then adds the marker at once or opens the edit dialog. The closing Draw
    /// clears the placeholder, but only if drawing is enabled.
    /// </summary>
    public MarkerVO AddMarker(double timelinePosition, bool instantAdd)
    {
      var time = Timeline.CalcTime(timelinePosition);

      var ctrl = DrawTempMarker(time);

      var newMarker = new MarkerVO { Time = time, Label = "Marker", MarkerNumber = -1 };
      Marker.SetLocation(newMarker);
      newMarker.SetGroup(ViewSelectionModel.SelectedMarkerGroup);

      ctrl.Marker = newMarker;

      if (instantAdd)
      {
        SurveyCommands.AddMarkerCommand.Execute(newMarker);
      }
      else
      {
        ViewCommands.ShowChangeMarkerDialogCommand.Execute(newMarker);
      }
      Draw();
      return newMarker;
    }

    /// <summary>
    /// The four data events are handled on the UI thread because each handler calls Draw, which
    /// touches WPF controls; the licence event uses the default thread option.
    /// </summary>
    private void SubscribeToEvents()
    {
      if (MarkerDataEventSubscriptionToken == null)
      {
        MarkerDataEventSubscriptionToken = EventAggregator.GetEvent<MarkerDataEvent>().Subscribe(OnMarkerDataEvent, ThreadOption.UIThread);
      }

      if (NotifyMarkerVisibilitySubscriptionToken == null)
      {
        NotifyMarkerVisibilitySubscriptionToken = EventAggregator.GetEvent<NotifyMarkerVisibilityEvent>().Subscribe(OnNotifyMarkerVisibility, ThreadOption.UIThread);
      }

      if (MarkerGroupDataEventSubscriptionToken == null)
      {
        MarkerGroupDataEventSubscriptionToken = EventAggregator.GetEvent<MarkerGroupDataEvent>().Subscribe(OnMarkerGroupDataEvent, ThreadOption.UIThread);
      }

      if (SurveyLineDataEventSubscriptionToken == null)
      {
        SurveyLineDataEventSubscriptionToken = EventAggregator.GetEvent<SurveyLineDataEvent>().Subscribe(OnSurveyLineDataEvent, ThreadOption.UIThread);
      }

      EventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(OnLicensedStatusChanged);

    }

    private void OnLicensedStatusChanged(EventArgs obj)
    {
      SetLicensedUi();
    }

    private void OnSurveyLineDataEvent(SurveyLineDataEventArgs args)
    {
      Draw();
    }

    private void OnMarkerDataEvent(MarkerDataEventArgs args)
    {
      Draw();
    }

    private void OnMarkerGroupDataEvent(MarkerGroupDataEventArgs args)
    {
      Draw();
    }

    private void OnNotifyMarkerVisibility(NotifyMarkerVisibilityEventArgs args)
    {
      Draw();
    }

    /// <summary>
    /// Draws only markers whose time lies within the timeline range, whose group is visible, and
    /// whose SnapToPath is true.
    /// </summary>
    public void DrawMarkers()
    {
      if (Marker.Markers != null)
      {
        Marker.Markers.ForEach(vo =>
        {
          if (IsMarkerVisible(vo) && vo.SnapToPath)
          {
            View.RenderMarker(vo, Timeline.CalcPosition(vo.Time));
          }
        });
      }
    }

    /// <summary>
    /// Draws every target with no time-range filter; returns without drawing when the list is null
    /// or the licence lacks target permission.
    /// </summary>
    public void DrawTargets()
    {
      if ((Target.Targets == null) || !Licence.HasPermission(LicenceFeature.TargetMarkers))
      {
        return;
      }

      foreach (var target in Target.Targets)
      {
        View.RenderTarget(target, Timeline.CalcPosition(target.TargetTime));
      }
    }

    private bool IsMarkerVisible(MarkerVO marker)
    {
      return marker.Time.IsBetween(Timeline.Start, Timeline.End)
       && ViewSelectionModel.IsMarkerGroupVisible(marker.GroupID);
    }

    /// <summary>
    /// Skips survey lines that don't overlap the visible range. For example, a line from 10:00 to
    /// 12:00 with a view from 11:00 to 13:00 passes the overlap test.
    /// </summary>
    public void DrawLineMarkers()
    {
      if (SurveyLine.SurveyLines != null)
      {
        foreach (var marker in SurveyLine.SurveyLines)
        {
          // Don't bother to draw if not in view
          if ((marker.Start <= Timeline.End) && (marker.End >= Timeline.Start))
          {
            DrawLineMarker(marker);
          }
        }
      }
    }

    /// <summary>
    /// Draws each end on its own: in the 10:00–12:00 example with an 11:00–13:00 view, only the end
    /// flag (isStart false) is drawn.
    /// </summary>
    public void DrawLineMarker(SurveyLineVO surveyLine)
    {
      if (surveyLine.Start.IsBetween(Timeline.Start, Timeline.End))
      {
        var relativePosition = Timeline.CalcPosition(surveyLine.Start);
        View.RenderLineMarker(surveyLine, relativePosition, true);
      }

      if (surveyLine.End.IsBetween(Timeline.Start, Timeline.End))
      {
        var relativePosition = Timeline.CalcPosition(surveyLine.End);
        View.RenderLineMarker(surveyLine, relativePosition, false);
      }
    }
  }
}
