/*
 * Holds one view's selection state: a time range over the magnetometer readings' timeline, plus a
 * selected point, marker, marker group, survey line, guide line, grid and geo image. Other views
 * share this state through the Prism event aggregator. Each range change is published as a
 * PlotSelectionChangedEvent with this instance as its scope, and incoming events of that kind are
 * applied only when they carry this instance as scope and come from another sender. The
 * constructor resolves helpers from the Unity container, subscribes to events, reads the default
 * selection width and then builds the first selection. A survey reload clears the selections
 * before the load and rebuilds them after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Prism.Events;
using Unity;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Events;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views
{
    /// <summary>
    /// The debugger shows Name, which is "Default VSM" unless a caller sets it.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class ViewSelectionModel : DependencyObject, IViewSelectionModel
    {
        #region fields

        /// <summary>
        /// Used as the initial selection width, and as the fallback width when a computed range
        /// collapses to a single instant.
        /// </summary>
        protected TimeSpan DefaultSelectionDuration;

        /// <summary>
        /// Every publish and subscribe in this class goes through this aggregator.
        /// </summary>
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Subscription tokens are kept so a repeated subscribe can be skipped and the finalizer
        /// can unsubscribe.
        /// </summary>
        private SubscriptionToken _plotSelectionChangedSubscriptionToken;
        private SubscriptionToken _pointSelectionChangedSubscriptionToken;
        private SubscriptionToken _reloadSurveyEventSubscriptionToken;

        #endregion // fields

        #region ctor

        /// <summary>
        /// Supplies the readings timeline behind SurveyTimeline and the time offset added to UtcNow
        /// when no data has been logged.
        /// </summary>
        public IMag Mag { get; set; }

        /// <summary>
        /// The six threshold properties read and write AppSettings directly and hold no value on
        /// this instance; SetVerticalZoneThreshold writes the same settings in good/bad pairs.
        /// </summary>
        public double AltitudeBadThreshold
        {
            get => AppSettings.SensorThresholdAltitudeBad;
            set => AppSettings.SensorThresholdAltitudeBad = value;
        }

        public double AltitudeGoodThreshold
        {
            get => AppSettings.SensorThresholdAltitudeGood;
            set => AppSettings.SensorThresholdAltitudeGood = value;
        }

        public double DepthBadThreshold
        {
            get => AppSettings.SensorThresholdDepthBad;
            set => AppSettings.SensorThresholdDepthBad = value;
        }

        public double DepthGoodThreshold
        {
            get => AppSettings.SensorThresholdDepthGood;
            set => AppSettings.SensorThresholdDepthGood = value;
        }

        public double BottomBadThreshold
        {
            get => AppSettings.SensorThresholdBottomBad;
            set => AppSettings.SensorThresholdBottomBad = value;
        }

        public double BottomGoodThreshold
        {
            get => AppSettings.SensorThresholdBottomGood;
            set => AppSettings.SensorThresholdBottomGood = value;
        }


        public IUnityContainer Container { get; set; }
        /// <summary>
        /// May be null, since it is an optional constructor argument; every use goes through ?. for
        /// that reason.
        /// </summary>
        public IGuideLine GuideLine { get; }
        /// <summary>
        /// Its StartTime and EndTime bound SelectAll and SelectPoint.
        /// </summary>
        public ISurvey Survey { get; }
        public IMarker Marker { get; set; }
        public IMarkerGroup MarkerGroup { get; set; }
        public string Name { get; set; } = "Default VSM";

        /// <summary>
        /// The order matters here. MarkerGroupVisibility exists before the handlers are subscribed,
        /// and DefaultSelectionDuration is parsed before InitSelection, which depends on it, Mag,
        /// MarkerGroup and GuideLine.
        /// </summary>
        public ViewSelectionModel(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, ISurvey survey, IGuideLine guideLine=null)
        {
            Container = container;
            GuideLine = guideLine;
            Survey = survey;
            Mag = mag;
            this.eventAggregator = eventAggregator;

            PrintStatus = container.Resolve<IPrintStatus>();


            Marker = container.Resolve<IMarker>();
            MarkerGroup = container.Resolve<IMarkerGroup>();
            MarkerGroupVisibility = new Dictionary<int, Visibility>();
            SubscribeToEvents();
            // The setting is parsed as milliseconds in the app settings culture, and Double.Parse
            // throws on text that is not a number. With 180000 the width is 3 minutes.
            DefaultSelectionDuration = TimeSpan.FromMilliseconds(Double.Parse(Utils.SafeGetAppSetting("MagPlot.DefaultSelectedDuration", "180000"), Utils.AppSettingsCulture));

            InitSelection();
        }

        #endregion

        #region Properties

        public IPrintStatus PrintStatus { get; set; }
        #endregion // Properties

        /// <summary>
        /// This is read through Mag on every access, so replacing Mag or its readings changes the
        /// timeline every method here works against.
        /// </summary>
        public ITimeline SurveyTimeline => Mag.MagReadings.Timeline;

        /// <summary>
        /// Places a range at the end of the logged data that covers `duration` of logged time. When
        /// nothing is logged, the current selection is kept, unless both ends are
        /// DateTime.MinValue; in that case a default-width window ending at now plus the Mag offset
        /// is used. It publishes only if an end actually moved.
        /// </summary>
        public void SelectRangeAtEnd(object sender, TimeSpan duration, bool notifyAll = false)
        {
            var endT = SelectionEndTime;
            var startT = SelectionStartTime;

            if (SurveyTimeline.LoggedDuration == TimeSpan.Zero)
            {
                if (SelectionEndTime == DateTime.MinValue && SelectionStartTime == DateTime.MinValue)
                {
                    endT = DateTime.UtcNow + (Mag?.MagTimeOffset ?? TimeSpan.Zero);
                    startT = endT.SafeAdd(-DefaultSelectionDuration);
                }
            }
            else
            {
                endT = SurveyTimeline.End;
                // SubtractLogged counts back from the end of the timeline, which may differ from
                // plain time subtraction.
                startT = SurveyTimeline.SubtractLogged(endT, duration);
            }

            // Unchanged requests publish nothing, so repeated calls do not flood subscribers.
            if (endT != SelectionEndTime || startT != SelectionStartTime )
            {
                // For example, a zero duration gives start equal to end; start then becomes end
                // minus 3 minutes with the default width.
                if (endT == startT)
                {
                    startT = endT - DefaultSelectionDuration;
                }

                SelectionStartTime = startT;
                SelectionEndTime = endT;

                NotifyPlotSelectionChanged(sender, notifyAll);
            }
        }

        /// <summary>
        /// Covers the whole survey. notifyAll makes this model the sender, so a view that skips
        /// events it sent itself still receives this one.
        /// </summary>
        public void SelectAll()
        {
            SelectRange(this, Survey.StartTime, Survey.EndTime, true);
        }
        public void SelectRange(object sender, DateRange range, bool notifyAll = false)
        {

            SelectRange(sender, range.Start, range.End, notifyAll);
        }
      
        /// <summary>
        /// Does nothing when both ends already equal the requested times. The comparison uses the
        /// times before they are rounded through the timeline. A null sender becomes this model.
        /// </summary>
        public void SelectRange(object sender, System.DateTime start, DateTime end, bool notifyAll = false)
        {
            if (SelectionStartTime != start
                || SelectionEndTime != end)
            {
                sender = sender ?? this;

                // Round-trip both times through timeline positions so the stored selection lands
                // on times the timeline itself produces. Other views then compare equal values.
                // keepInBounds false lets a range reaching past the logged data, such as a live "now"
                // end, survive the conversion.
                double startPos = SurveyTimeline.CalcPosition(start, keepInBounds: false);
                double endPos = SurveyTimeline.CalcPosition(end, keepInBounds: false);

                start = SurveyTimeline.CalcTime(startPos, keepInBounds: false);
                end = SurveyTimeline.CalcTime(endPos, keepInBounds: false);

                // Both ends are stored before the event goes out, so the event carries the new
                // start and end together.
                SelectionStartTime = start;
                SelectionEndTime = end;
                    
                NotifyPlotSelectionChanged(sender, notifyAll);
            }
        }

        /// <summary>
        /// Set by SelectPoint only for times inside the survey; it also has a public setter.
        /// </summary>
        public DateTime SelectedTime { get; set; }
        /// <summary>
        /// Times outside the survey's start and end are dropped without an event. Accepted times
        /// are published as a PointSelectionChangedEvent with this model as sender.
        /// </summary>
        public void SelectPoint(DateTime time)
        {
            if (time.IsBetween(Survey.StartTime, Survey.EndTime))
            {
                SelectedTime = time;
                var args = new PointSelectionChangedEventArgs(this, time);
                eventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(args);
            }
        }

        /// <summary>
        /// Works in timeline positions from 0 to 1. It centres a window of `duration` on the time,
        /// caps the end at 1 and shifts the window right when it starts below 0. Example: width 0.2
        /// at position 0.05 gives end 0.15 and start -0.05, which becomes 0 to 0.2. At position
        /// 0.95 it gives 0.8 to 1.
        /// </summary>
        public void SelectRangeAroundTime(DateTime selectedDateTime, TimeSpan duration, bool notifyAll = false)
        {
            var logDur = SurveyTimeline.LoggedDuration;
            if (logDur == TimeSpan.Zero)
            {
                logDur = SurveyTimeline.Duration;
            }
            // The width as a fraction of the logged time: 3 minutes of 60 logged gives 0.05. When
            // no time is logged, the full Duration is used instead; when that is zero too, the
            // width is 1, the whole timeline.
            var durationPercent = logDur == TimeSpan.Zero ? 1 :  duration.TotalSeconds / logDur.TotalSeconds;

            var pos = SurveyTimeline.CalcPosition(selectedDateTime, true);
            var end = Math.Min(1, pos + durationPercent/2);
            var start = end - durationPercent;

            // The shift runs only when the end is below 1. A width over 1 leaves start negative,
            // and it is passed on unclamped.
            if (start < 0 && end < 1)
            {
                end = Math.Min(1, end - start);
                start = 0;
            }
            SelectRange(this, SurveyTimeline.CalcTime(start, false), SurveyTimeline.CalcTime(end, false), notifyAll);
        }

        /// <summary>
        /// Re-centres the current selection on a time and keeps its width in positions. Example:
        /// width 0.1 centred at 0.98 would end at 1.03, so the range becomes 0.9 to 1. The result
        /// goes through SelectRange without notifyAll.
        /// </summary>
        public void SelectRangeAroundTime(DateTime selectedDateTime)
        {
            var pos = SurveyTimeline.CalcPosition(selectedDateTime, true);

            var startPos = SurveyTimeline.CalcPosition(SelectionStartTime);
            var endPos = SurveyTimeline.CalcPosition(SelectionEndTime);
            var dur = endPos - startPos;

            startPos = pos - dur / 2;
            endPos = pos + dur / 2;

            // Only one edge is clamped. When dur exceeds 1, the start clamp applies and the end
            // stays past 1.
            if (startPos < 0)
            {
                startPos = 0;
                endPos = dur;
            }
            else if (endPos > 1)
            {
                endPos = 1;
                startPos = 1 - dur;
            }

            var start = SurveyTimeline.CalcTime(startPos, false);
            var end = SurveyTimeline.CalcTime(endPos, false);

            // A zero-width result, for example from an empty selection, is widened to the default
            // width so views never get an empty range.
            if (end == start)
            {
                end = start + DefaultSelectionDuration;
            }

            SelectRange(this, start, end);
        }

        /// <summary>
        /// Averages the two positions rather than the two times, and converts the average back
        /// through CalcTime, so the result is a time the timeline produces.
        /// </summary>
        public DateTime MidSelectionTime
        {
            get
            {
                // maintain times that are mostly micro-seconds to allow merge with Navigation lines
                //   MagRPi only logs up to 10 hz data

                var startPos = SurveyTimeline.CalcPosition(SelectionStartTime);
                var endPos = SurveyTimeline.CalcPosition(SelectionEndTime);
                var pos = (startPos + endPos) / 2;

                return SurveyTimeline.CalcTime(pos);
            }
        }
        /// <summary>
        /// Only the logged time inside the selection is counted, as summed by the timeline.
        /// </summary>
        public TimeSpan SelectionLoggedDuration => SurveyTimeline.SumLoggedDuration(SelectionStartTime, SelectionEndTime);
        /// <summary>
        /// Adds the part of the selection that lies before the timeline starts. Example: the
        /// timeline starts at 10:05, the selection starts at 10:00 and covers 2 logged minutes,
        /// giving 7 minutes. A MinValue start is excluded from this addition.
        /// </summary>
        public TimeSpan SelectionDuration
        {
            get
            {
                var ignoredDuration = TimeSpan.Zero;
                if (SurveyTimeline.Start > SelectionStartTime && SelectionStartTime != DateTime.MinValue)
                {
                    ignoredDuration = SurveyTimeline.Start - SelectionStartTime;
                }

                return SelectionLoggedDuration + ignoredDuration;
            }
        }
       
        // since markers are shared by all ViewSelectionModel's
        // this ViewSelectionModel needs to know whether particular markerGroup is visible
        // we don't want to keep adding this property to every Marker so adding this Dictionary here
        public Dictionary<int, Visibility> MarkerGroupVisibility { get; set; }
        /// <summary>
        /// A new DateRange is built on each read, so it is a snapshot that later selection changes
        /// do not alter.
        /// </summary>
        public DateRange SelectionRange => new DateRange(SelectionStartTime, SelectionEndTime);

        /// <summary>
        /// Adds the group's entry or overwrites the existing one. ClearSelections empties the
        /// dictionary on survey reload.
        /// </summary>
        public void SetMarkerGroupVisibility(NotifyMarkerVisibilityEventArgs args)
        {
            MarkerGroupVisibility[args.MarkerGroupID] = args.Visibility;
        }   

        #region Event subscriptions

        /// <summary>
        /// The reload and selection subscriptions are guarded by their tokens. The marker group,
        /// guide line and geo image subscriptions are made on each call, and the constructor makes
        /// that call once.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_reloadSurveyEventSubscriptionToken == null)
            {
                _reloadSurveyEventSubscriptionToken = eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent);
            }

            eventAggregator.GetEvent<MarkerGroupDataEvent>().Subscribe(OnMarkerGroupDataEvent);
            eventAggregator.GetEvent<GuideLineLoadedEvent>().Subscribe(OnGuideLineLoaded);

            SubscribeToSelectionEvents();

            eventAggregator.GetEvent<GeoImageChangedEvent>().Subscribe(OnGeoImageChanged);
        }

        /// <summary>
        /// Clears the selection when the selected image is deleted or edited. The Select events
        /// that SelectGeoImage publishes do not match Delete or Edit, so this handler does not loop
        /// on its own publishes.
        /// </summary>
        private void OnGeoImageChanged(GeoImageChangedEventArgs args)
        {
            // The `as` cast gives null for a payload that is not an IGeoImageModel, and a null
            // payload is ignored.
            var removedGim = args.GeoImageModel as IGeoImageModel;
            if (removedGim != null &&
                removedGim.ImageId == SelectedGeoImage?.ImageId &&
                (args.Action == DataAction.Delete || args.Action == DataAction.Edit)
            )
            {
                SelectGeoImage(null);
            }
        }

        /// <summary>
        /// Only a payload whose magnitude exceeds 1 selects the first guide line. SelectGuideLine
        /// then returns early if that line's Id is already selected.
        /// </summary>
        private void OnGuideLineLoaded(int obj)
        {
            if (Math.Abs(obj) > 1)
            {
                SelectGuideLine(GuideLine?.GuideLines.FirstOrDefault());
            }
        }

        private void SubscribeToSelectionEvents()
        {
            if (_plotSelectionChangedSubscriptionToken == null)
                _plotSelectionChangedSubscriptionToken = eventAggregator.GetEvent<PlotSelectionChangedEvent>().Subscribe(OnPlotSelectionChanged);

            if (_pointSelectionChangedSubscriptionToken == null)
                _pointSelectionChangedSubscriptionToken = eventAggregator.GetEvent<PointSelectionChangedEvent>().Subscribe(OnPointSelectionChanged, false);
        }

        /// <summary>
        /// Runs when the garbage collector finalizes this object, and removes the subscriptions
        /// that have tokens.
        /// </summary>
        ~ViewSelectionModel()
        {
            UnsubscribeFromEvents();
 
       }

        private void UnsubscribeFromEvents()
        {
            if (_plotSelectionChangedSubscriptionToken != null)
                eventAggregator.GetEvent<PlotSelectionChangedEvent>()
               .Unsubscribe(_plotSelectionChangedSubscriptionToken);
            if (_pointSelectionChangedSubscriptionToken != null)
                eventAggregator.GetEvent<PointSelectionChangedEvent>()
               .Unsubscribe(_pointSelectionChangedSubscriptionToken);
            if (_reloadSurveyEventSubscriptionToken != null)
                eventAggregator.GetEvent<ReloadSurveyEvent>().Unsubscribe(_reloadSurveyEventSubscriptionToken);
        }

        #endregion // Event subscriptions

        #region Helpers

        /// <summary>
        /// called during ctor
        /// </summary>
        private void InitSelection()
        {
            // Called from the constructor and after each survey reload. With no logged data, the
            // range is set and published directly, so it is not rounded through the timeline the
            // way SelectRange rounds it.
            if (SurveyTimeline.IsEmpty || SurveyTimeline.LoggedDuration == TimeSpan.Zero)
            {   // no survey line samples yet..
                // we dont want to select the whole timeline, just the first few min of the timeline
                // mag might be in the car or elsewhere where its first few min doensnt count
                SelectionEndTime = DateTime.UtcNow + (Mag?.MagTimeOffset ?? TimeSpan.Zero);
                SelectionStartTime = SelectionEndTime - DefaultSelectionDuration;
                // notifyAll false keeps this model as the sender.
                NotifyPlotSelectionChanged(this, false);
            }
            else
            {

                // select the last 3 min
                SelectRangeAtEnd(this, DefaultSelectionDuration);
            }

            // A DependencyProperty callback fires only on a real change, so these lines publish a
            // selection event only when the group or guide line differs from the current one.
            SelectedMarkerGroup = MarkerGroup.GetDefaultMarkerGroup();
            // Gives null when GuideLine is null or has no lines. SelectGuideLine treats null as
            // clearing the guide line selection.
            SelectGuideLine(GuideLine?.GuideLines.FirstOrDefault());

        }

        /// <summary>
        /// Matching is by lower-case substring and is tested in the order altitude, depth, bottom,
        /// so the first match wins. For example, "Altitude Depth" sets only the altitude pair. An
        /// unmatched name changes nothing, and a null name throws.
        /// </summary>
        public void SetVerticalZoneThreshold(string position, double good, double bad)
        {
            if (position.ToLower().Contains("altitude"))
            {
                AppSettings.SensorThresholdAltitudeGood = good;
                AppSettings.SensorThresholdAltitudeBad = bad;
            }
            else if (position.ToLower().Contains("depth"))
            {
                AppSettings.SensorThresholdDepthGood = good;
                AppSettings.SensorThresholdDepthBad = bad;
            }
            else if (position.ToLower().Contains("bottom"))
            {
                AppSettings.SensorThresholdBottomGood = good;
                AppSettings.SensorThresholdBottomBad = bad;
            }
        }
        private void OnPointSelectionChanged(PointSelectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Applies a range published by another party for this model. The scope check skips events
        /// for other models, and the sender check skips this model's own publishes. It sets the
        /// properties without publishing, so applying an event does not echo it back.
        /// </summary>
        private void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args)
        {
            if ((args.Scope as IViewSelectionModel) != this)
                return;
            if (this.Equals(args.Sender))
                return;

            SelectionEndTime = args.EndTime;
            SelectionStartTime = args.StartTime;
        }

        /// <summary>
        /// The scope is always this model, which is what OnPlotSelectionChanged in each instance
        /// filters on. notifyAll replaces the sender with this model.
        /// </summary>
        private void NotifyPlotSelectionChanged(object sender, bool notifyAll)
        {

            sender = notifyAll ? this : sender;

            // notify plot of changes
            var eventArgs =
                new PlotSelectionChangedEventArgs(sender, SelectionStartTime,
                    SelectionEndTime, this);
            eventAggregator.GetEvent<PlotSelectionChangedEvent>().Publish(eventArgs);
        }

        /// <summary>
        /// When the selected group is deleted, selection falls back to the default group. The
        /// Select events this class publishes reach this handler too, but only Delete is acted on.
        /// </summary>
        private void OnMarkerGroupDataEvent(MarkerGroupDataEventArgs args)
        {
            if (args.Action == MarkerGroupDataAction.Delete && args.MarkerGroup.ID == SelectedMarkerGroup.ID)
            {
                SelectedMarkerGroup = MarkerGroup.GetDefaultMarkerGroup();
            }
        }

        /// <summary>
        /// A single event may have both flags set; clearing then runs before re-initialising.
        /// </summary>
        private void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
        {
            if (args.IsBeforeLoad)
            {
                ClearSelections();
            }

            if (args.IsAfterLoad)
            {
                InitSelection();
            }
        }

        /// <summary>
        /// Replacing the values with new empty objects runs their change callbacks, so an empty
        /// survey line is published as selected. Emptying the dictionary makes every group visible
        /// again. The time range is not touched here; InitSelection resets it after the load.
        /// </summary>
        private void ClearSelections()
        {
            SelectedSurveyLine = new SurveyLineVO();
            SelectedMarker = new MarkerVO();
            MarkerGroupVisibility.Clear();
        }
        #endregion // Helpers

        #region Dependency properties

        /// <summary>
        /// The null descriptor given to the metadata is the default for every instance until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty SelectedTerminalDeviceProperty =
          DependencyProperty.Register("SelectedTerminalDevice", typeof(IDeviceDescriptor), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(DeviceDescriptor.GetNullDescriptor()));

        /// <summary>
        /// Views push the chosen terminal device in; the error monitor reads it back.
        /// </summary>
        public IDeviceDescriptor SelectedTerminalDevice
        {
            get { return (IDeviceDescriptor)GetValue(SelectedTerminalDeviceProperty); }
            set { SetValue(SelectedTerminalDeviceProperty, value); }
        }

        #region SelectionStartTime

        /// <summary>
        /// Reads DateTime.MaxValue until a selection is made. The setter is private, so only this
        /// class changes the range.
        /// </summary>
        public static readonly DependencyProperty SelectionStartTimeProperty =
          DependencyProperty.Register("SelectionStartTime", typeof(DateTime), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectionStartTimeChanged)));

        public DateTime SelectionStartTime
        {
            get { return (DateTime)GetValue(SelectionStartTimeProperty); }
            private set { SetValue(SelectionStartTimeProperty, value); }
        }

        private static void OnSelectionStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelectionModel)d).OnSelectionStartTimeChanged(e);
        }
        /// <summary>
        /// Overridable hook that runs after each start time change; the base version only reads the
        /// old and new values.
        /// </summary>
        protected virtual void OnSelectionStartTimeChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldStart = (DateTime)e.OldValue;
            var newStart = (DateTime)e.NewValue;
        }
        #endregion // SelectionStartTime

        #region SelectionEndTime

        public static readonly DependencyProperty SelectionEndTimeProperty =
          DependencyProperty.Register("SelectionEndTime", typeof(DateTime), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectionEndTimeChanged)));

        public DateTime SelectionEndTime
        {
            get { return (DateTime)GetValue(SelectionEndTimeProperty); }
            private set { SetValue(SelectionEndTimeProperty, value); }
        }

        private static void OnSelectionEndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelectionModel)d).OnSelectionEndTimeChanged(e);
        }
        protected virtual void OnSelectionEndTimeChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldEnd = (DateTime)e.OldValue;
            var newEnd = (DateTime)e.NewValue;
        }

        #endregion // SelectionEndTime

        #region IsNowMode

        /// <summary>
        /// Setting the same value again does not run the callback, so NowModeChangedEvent goes out
        /// only on a real toggle.
        /// </summary>
        public static readonly DependencyProperty IsNowModeProperty =
          DependencyProperty.Register("IsNowMode", typeof(bool), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIsNowModeChanged)));

        public bool IsNowMode
        {
            get { return (bool)GetValue(IsNowModeProperty); }
            set { SetValue(IsNowModeProperty, value); }
        }
        /// <summary>
        /// A group without an entry counts as visible. An entry of Hidden or Collapsed makes the
        /// group not visible.
        /// </summary>
        public bool IsMarkerGroupVisible(int groupID)
        {
            return !MarkerGroupVisibility.ContainsKey(groupID) || MarkerGroupVisibility[groupID] == Visibility.Visible;
        }

        private static void OnIsNowModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelectionModel)d).OnIsNowModeChanged(e);
        }
        protected virtual void OnIsNowModeChanged(DependencyPropertyChangedEventArgs e)
        {
            eventAggregator.GetEvent<NowModeChangedEvent>().Publish(new NowModeChangedEventArgs(this, this));
        }

        /// <summary>
        /// Moves the selection to the end of the logged data and keeps its width as
        /// SelectionDuration measures it, including any part before the timeline start. It
        /// publishes with notifyAll.
        /// </summary>
        private void MoveSelectionToEnd()
        {
            if (SurveyTimeline.IsEmpty || SurveyTimeline.Duration == TimeSpan.Zero)
                return;

            SelectRangeAtEnd(this, SelectionDuration, true);
        }
        #endregion // IsNowMode

        #region Selected

        #region SelectedSurveyLine

        /// <summary>
        /// The metadata default is one SurveyLineVO object shared by all instances until each sets
        /// its own value.
        /// </summary>
        public static readonly DependencyProperty SelectedSurveyLineProperty =
          DependencyProperty.Register("SelectedSurveyLine", typeof(SurveyLineVO), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(new SurveyLineVO(), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectedSurveyLineChanged)));

        public SurveyLineVO SelectedSurveyLine
        {
            get { return (SurveyLineVO)GetValue(SelectedSurveyLineProperty); }
            set { SetValue(SelectedSurveyLineProperty, value); }
        }

        private static void OnSelectedSurveyLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelectionModel)d).OnSelectedSurveyLineChanged(e);
        }
        /// <summary>
        /// Publishes the new line, possibly the empty one from ClearSelections, as a Select action.
        /// </summary>
        protected virtual void OnSelectedSurveyLineChanged(DependencyPropertyChangedEventArgs e)
        {

            eventAggregator.GetEvent<SurveyLineDataEvent>()
                .Publish(new SurveyLineDataEventArgs((SurveyLineVO)e.NewValue, DataAction.Select));
        }
        #endregion // SelectedSurveyLine

        #region SelectedMarker

        /// <summary>
        /// As with the survey line, the default MarkerVO is one object shared by all instances.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerProperty =
          DependencyProperty.Register("SelectedMarker", typeof(MarkerVO), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(new MarkerVO(), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectedMarkerChanged)));

        public MarkerVO SelectedMarker
        {
            get { return (MarkerVO)GetValue(SelectedMarkerProperty); }
            set { SetValue(SelectedMarkerProperty, value); }
        }

        private static void OnSelectedMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewSelectionModel)d).OnSelectedMarkerChanged(e);
        }
        /// <summary>
        /// Only markers whose GroupID is not -1 publish a ViewSelectionChangedEvent and move the
        /// group selection. A marker in the group named "Layback Changes" selects the default group
        /// instead. If the lookup gives null, null is stored as the selected group.
        /// </summary>
        protected virtual void OnSelectedMarkerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is MarkerVO nm && nm.GroupID != -1)
            {
                var args = new ViewSelectionChangedEventArgs(this, nm);
                eventAggregator.GetEvent<ViewSelectionChangedEvent>().Publish(args);

                var markerGroup = MarkerGroup.GetByID(nm.GroupID);

                if (markerGroup?.Name == "Layback Changes")
                {
                    SelectedMarkerGroup = MarkerGroup.GetDefaultMarkerGroup();
                }
                else
                {
                    SelectedMarkerGroup = markerGroup;
                }
            }
        }
        #endregion // SelectedMarker

        #region SelectedMarkerGroup

        /// <summary>
        /// Null until InitSelection sets the default group.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerGroupProperty =
          DependencyProperty.Register("SelectedMarkerGroup", typeof(MarkerGroupVO), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectedMarkerGroupChanged)));

        public MarkerGroupVO SelectedMarkerGroup
        {
            get { return (MarkerGroupVO)GetValue(SelectedMarkerGroupProperty); }
            set { SetValue(SelectedMarkerGroupProperty, value); }
        }

        private static void OnSelectedMarkerGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewSelectionModel target = (ViewSelectionModel)d;
            MarkerGroupVO oldSelectedMarkerGroup = (MarkerGroupVO)e.OldValue;
            MarkerGroupVO newSelectedMarkerGroup = target.SelectedMarkerGroup;
            target.OnSelectedMarkerGroupChanged(oldSelectedMarkerGroup, newSelectedMarkerGroup);
        }
        /// <summary>
        /// Publishes the new group, possibly null, as a Select action.
        /// </summary>
        protected virtual void OnSelectedMarkerGroupChanged(MarkerGroupVO oldSelectedMarkerGroup, MarkerGroupVO newSelectedMarkerGroup)
        {
            var args = new MarkerGroupDataEventArgs(newSelectedMarkerGroup, MarkerGroupDataAction.Select);
            eventAggregator.GetEvent<MarkerGroupDataEvent>().Publish(args);
        }
        #endregion // SelectedMarkerGroup

        #region SelectedGuideLine

        public static readonly DependencyProperty SelectedGuideLineProperty =
          DependencyProperty.Register("SelectedGuideLine", typeof(GuideLineVO), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectedGuideLineChanged)));

        public GuideLineVO SelectedGuideLine
        {
            get { return (GuideLineVO)GetValue(SelectedGuideLineProperty); }
            set { SetValue(SelectedGuideLineProperty, value); }
        }

        private static void OnSelectedGuideLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewSelectionModel target = (ViewSelectionModel)d;
            GuideLineVO oldSelectedGuideLine = (GuideLineVO)e.OldValue;
            GuideLineVO newSelectedGuideLine = target.SelectedGuideLine;
            target.OnSelectedGuideLineChanged(oldSelectedGuideLine, newSelectedGuideLine);
        }
        /// <summary>
        /// Publishes the new guide line, which is null after a clear.
        /// </summary>
        protected virtual void OnSelectedGuideLineChanged(GuideLineVO oldSelectedGuideLine, GuideLineVO newSelectedGuideLine)
        {
            eventAggregator.GetEvent<GuideLineSelectedEvent>().Publish(newSelectedGuideLine);
        }

        /// <summary>
        /// Acts as a toggle. A new image is selected and published with its id and type. Null, or
        /// the image already selected (compared by reference), clears the selection. A Select event
        /// goes out in every case, even when nothing was selected before.
        /// </summary>
        public void SelectGeoImage(IGeoImageModel gim)
        {
            GeoImageChangedEventArgs args;

            if (gim != null && SelectedGeoImage != gim)
            {
                SelectedGeoImage = gim;

                args = new GeoImageChangedEventArgs()
                { Action = DataAction.Select, GeoImageModel = gim, ImageId = gim.ImageId, ImageType = gim.ImageType };
            }
            else
            {
                args = new GeoImageChangedEventArgs()
                    { Action = DataAction.Select, GeoImageModel = null};

                SelectedGeoImage = null;
            }


            eventAggregator.GetEvent<GeoImageChangedEvent>().Publish( args) ;
        }

        /// <summary>
        /// Setting this property directly publishes nothing; SelectGeoImage is what publishes the
        /// change.
        /// </summary>
        public IGeoImageModel SelectedGeoImage
        {
            get
            {
                return (IGeoImageModel)GetValue(SelectedGeoImageProperty);
            }
            set
            {
                SetValue(SelectedGeoImageProperty, value);
            }
        }
        private static void OnSelectedGeoImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewSelectionModel target = (ViewSelectionModel)d;
            IGeoImageModel oldSelectedGeoImage = (IGeoImageModel)e.OldValue;
            IGeoImageModel newSelectedGeoImage = target.SelectedGeoImage;
            target.OnSelectedGeoImageChanged(oldSelectedGeoImage, newSelectedGeoImage);
        }
        protected virtual void OnSelectedGeoImageChanged(IGeoImageModel oldSelectedGeoImage, IGeoImageModel newSelectedGeoImage)
        {
        }

        public static readonly DependencyProperty SelectedGeoImageProperty =
          DependencyProperty.Register("SelectedGeoImage", typeof(IGeoImageModel), typeof(ViewSelectionModel),
              new FrameworkPropertyMetadata(null,
                  FrameworkPropertyMetadataOptions.None, OnSelectedGeoImageChanged));


        /// <summary>
        /// Starts as NullGrid. When GuideLine is null, the ?. in the selection methods stores null
        /// here instead.
        /// </summary>
        public static readonly DependencyProperty SelectedGridProperty =
         DependencyProperty.Register("SelectedGrid", typeof(GuideGridVO), typeof(ViewSelectionModel),
             new FrameworkPropertyMetadata(GuideGridVO.NullGrid,
                 FrameworkPropertyMetadataOptions.None, OnSelectedGridChanged));

        public GuideGridVO SelectedGrid
        {
            get
            {
                return (GuideGridVO)GetValue(SelectedGridProperty);
            }
            set
            {
                SetValue(SelectedGridProperty, value);
            }
        }
        private static void OnSelectedGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewSelectionModel target = (ViewSelectionModel)d;
            GuideGridVO oldSelectedGrid = (GuideGridVO)e.OldValue;
            GuideGridVO newSelectedGrid = target.SelectedGrid;
            target.OnSelectedGridChanged(oldSelectedGrid, newSelectedGrid);
        }
        protected virtual void OnSelectedGridChanged(GuideGridVO oldSelectedGrid, GuideGridVO newSelectedGrid)
        {
        }
        /// <summary>
        /// The grid is fetched only when none is selected or its Id differs from the line's GridId.
        /// guideLine must not be null, because its GridId is read.
        /// </summary>
        public void SelectGuideGrid(GuideLineVO guideLine)
        {
            if (SelectedGrid == GuideGridVO.NullGrid || SelectedGrid.Id != guideLine.GridId)
            {
                SelectedGrid = GuideLine?.GetGuideGridVO(guideLine.GridId);
            }
        }
        /// <summary>
        /// Lines are compared by Id, so two nulls count as equal and nothing happens. The grid is
        /// set before the line, so handlers of GuideLineSelectedEvent that read SelectedGrid see
        /// the matching grid. Selecting null leaves the grid unchanged.
        /// </summary>
        public void SelectGuideLine(GuideLineVO guideLine)
        {
            if (guideLine?.Id == SelectedGuideLine?.Id)
                return;

            if (guideLine != null)
            {
                SelectedGrid = GuideLine?.GetGuideGridVO(guideLine.GridId);
            }

            SelectedGuideLine = guideLine;
        }

        #endregion // SelectedGuideLine

        #endregion

        #region Zoom

        #region MainFullScale

        /// <summary>
        /// Defaults to 0.0. The change hook below takes no action in this class.
        /// </summary>
        public static readonly DependencyProperty MainFullScaleProperty =
          DependencyProperty.Register("MainFullScale", typeof(double), typeof(ViewSelectionModel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMainFullScaleChanged)));

        public double MainFullScale
        {
            get { return (double)GetValue(MainFullScaleProperty); }
            set { SetValue(MainFullScaleProperty, value); }
        }

        private static void OnMainFullScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewSelectionModel target = (ViewSelectionModel)d;
            double oldMainFullScale = (double)e.OldValue;
            double newMainFullScale = target.MainFullScale;
            target.OnMainFullScaleChanged(oldMainFullScale, newMainFullScale);
        }
        protected virtual void OnMainFullScaleChanged(double oldMainFullScale, double newMainFullScale)
        {
        }

        #endregion // MainFullScale

        #endregion

        #endregion // Dependency Properties
    }
}
