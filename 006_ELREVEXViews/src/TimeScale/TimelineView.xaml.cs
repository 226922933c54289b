/*
 * Draws a horizontal time ruler for a timeline made of logged segments with gaps between them,
 * plus a presentation model that redraws it when the timeline moves. Drawing clears four panels,
 * derives Resolution (seconds per pixel) from the logged duration and the control width, and the
 * Resolution change callback picks a readable label interval and a finer tick interval. Segments
 * are laid end to end, so a gap takes no width and appears only as a marker and optional label at
 * the segment boundary. Ticks and labels fall on whole multiples of the interval counted from
 * midnight within each segment. Once its timer is running, the presentation model checks on each
 * tick whether the timeline start or end has moved by more than one pixel's worth of time, and
 * redraws if so.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Views.Shared;

namespace ELREVEX.Views.TimeScale
{
    /// <summary>
    /// Interaction logic for TimelineView.xaml
    /// </summary>
    public partial class TimelineView : UserControl, ITimelineView
    {
        #region Public Statics

        /// <summary>
        /// Extra pixels added to LabelWidth when working out how much time one label needs on
        /// screen.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register("LabelMargin", typeof(double), typeof(TimelineView),
                new FrameworkPropertyMetadata(10.0));

        /// <summary>
        /// Pixel width of a time label, used both to choose the label interval and to keep drawn
        /// labels from overlapping.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(TimelineView),
                new FrameworkPropertyMetadata(35.0));

        /// <summary>
        /// Seconds of logged time per pixel. Each change recomputes the label and tick intervals
        /// through OnResolutionChanged.
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty =
            DependencyProperty.Register("Resolution", typeof(double), typeof(TimelineView),
                new FrameworkPropertyMetadata((double)1, OnResolutionChanged));

        /// <summary>
        /// Candidate label intervals in seconds, in ascending order. LookupPrecisionLevel takes the
        /// first entry at least as large as the time one label covers.
        /// </summary>
        public static int[] PrecisionLevels = new[]
        {
            1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 14400, 18000, 21600, 28800, 36600, 43200, 86400
        };


        /// <summary>
        /// Ways to split a label interval into ticks, tried from the most ticks to the fewest. The
        /// last entry, 1, makes ticks coincide with labels.
        /// </summary>
        protected static int[] AllowedSubdivisionsBetweenLabels = { 10, 5, 3, 2, 1 };

        #endregion
        private const double DefaultLabelWidth = 70;
        private const double DefaultLabelMargin = 4.0;
        private DropShadowEffect LabelDropShadowEffect;


        public bool SnapTicksToPixels;
        private const double CollapsedGapWidth = 0.000001;
        /// <summary>
        /// Seconds between labelled ticks and between plain ticks. Both are recomputed whenever
        /// Resolution changes.
        /// </summary>
        private int LabelInterval = 1;
        /// <summary>
        /// X position of the last label drawn. Clear resets it to -LabelWidth, so a first label at
        /// x = 0 still passes the spacing test.
        /// </summary>
        private double LastLabelPosition;
        private Boolean Resizing;
        private int TickInterval = 1;
        private Brush TickBrush;
        private double TickTop = 0;

        #region Constructor

        /// <summary>
        /// Every line this control creates shares the frozen tick brush and drop-shadow effect made
        /// here. Redraws are triggered by width changes.
        /// </summary>
        public TimelineView()
        {
            InitializeComponent();
            DateTimeScale = DateTimeScales.Second;
            CreateResources();
            SizeChanged += TimelineView_SizeChanged;
        }

        #endregion

        #region Public Properties

        public double LabelMargin
        {
            get => (double)GetValue(LabelMarginProperty);
            set => SetValue(LabelMarginProperty, value);
        }

        public double LabelWidth
        {
            get => (double)GetValue(LabelWidthProperty);
            set => SetValue(LabelWidthProperty, value);
        }

        public double Resolution
        {
            get => (double)GetValue(ResolutionProperty);
            set => SetValue(ResolutionProperty, value);
        }

        private static void OnResolutionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineView)d).OnResolutionChanged(e);
        }

        /// <summary>
        /// The label interval is computed first because the tick interval is derived from it.
        /// Example: Resolution 10 s/px with LabelWidth 35 and LabelMargin 10 gives 450 s. The
        /// lookup picks the level 600, which rounds the interval up to 600. A MinimumTickSpacing of
        /// 0 gives a minimum tick interval of 1, so 600/10 = 60 is whole and becomes the tick
        /// interval.
        /// </summary>
        protected virtual void OnResolutionChanged(DependencyPropertyChangedEventArgs e)
        {
            LabelInterval = CalculateLabelInterval();
            TickInterval = CalculateTickInterval(LabelInterval);
        }

        public System.Windows.Style LabelStyle { get; set; }
        public System.Windows.Style GapLabelStyle { get; set; }

        Color DayColor = Colors.Gray;
        Color HourColor = Colors.Gray;
        double MinimumLabelWidth = 70;
        Color MinuteColor = Colors.Gray;
        Color SecondColor = Colors.Gray;


        public bool SnapLabelsToPixels = true;
        string dateFormat = "dd-MMM-yyyy";

        public string DateFormat
        {
            get => dateFormat;
            set => dateFormat = value;
        }

        string timeFormat = "HH:mm:ss";

        public string TimeFormat
        {
            get => timeFormat;
            set => timeFormat = value;
        }

        public bool HasDropShadow { get; set; }
        public double MinimumTickSpacing { get; set; }

        #endregion

        #region Public Methods

        public DateTimeScales DateTimeScale { get; set; }
        public bool ShowSeconds { get; set; }

        private double MaxX => LayoutRoot.ActualWidth;

        private double MaxY => LayoutRoot.ActualHeight;

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public ITimelineViewPresentationModel Model { get; set; }

        public Brush TimeScaleBackground
        {
            get => TimeLabelHolder.Background;
            set => TimeLabelHolder.Background = value;
        }

        #endregion

        /// <summary>
        /// A redraw happens only when the width changes by more than 3 pixels. Height changes and
        /// sub-pixel layout jitter are ignored, which avoids rebuilding every element for nothing.
        /// </summary>
        void TimelineView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var changedSize = Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 3;
            if (e.WidthChanged && changedSize)
            {
                var wasAlreadyResizing = Resizing;
                Resizing = true;
                Draw();
                Resizing = false;
            }
        }

        /// <summary>
        /// The brush and effect are frozen so they become immutable and can be shared by every path
        /// and label that this control creates.
        /// </summary>
        private void CreateResources()
        {
            TickBrush = new SolidColorBrush(SecondColor);
            TickBrush.Freeze();
            LabelDropShadowEffect = new DropShadowEffect();
            LabelDropShadowEffect.Opacity = 0.4;
            LabelDropShadowEffect.Direction = 45;
            LabelDropShadowEffect.Freeze();
        }

        /// <summary>
        /// Converts a duration into pixels by dividing by Resolution, then adds it to the starting
        /// x. Example: 120 s at 2 s/px starting from x = 100 gives 160.
        /// </summary>
        private double CalcPosition(double startPos, TimeSpan duration)
        {
            var width = duration.TotalSeconds / Resolution;
            return startPos + width;
        }

        /// <summary>
        /// Calculate an appropriate label interval based on the ideal label width for the current resolution.
        /// </summary>
        /// <returns></returns>
        private int CalculateLabelInterval()
        {
            // The label interval is the seconds one label plus its margin spans, rounded up to a
            // readable precision. If the rounding throws, the control's pixel width is used
            // instead. Unless seconds are shown, the result is never below 60.
            int interval;
            try
            {
                var time = (LabelWidth + LabelMargin) * Resolution;
                interval = RoundUpIntervalToReadablePrecision(time);
            }
            catch (Exception)
            {
                interval = (int)Math.Ceiling(ActualWidth);
            }
            return ShowSeconds ? interval : Math.Max(60, interval);
        }

        private int CalculateTickInterval(int labelInterval)
        {
            // The minimum tick interval is the number of seconds MinimumTickSpacing pixels cover,
            // and at least 1.
            var minimumTickInterval = Math.Max(1, Convert.ToInt32(Math.Floor(Resolution * MinimumTickSpacing)));
            var tickInterval = 0;
            double exactTickInterval = 0;
            // The loop stops at the first subdivision that gives a whole number of seconds no
            // smaller than the minimum. If none does, it ends on ratio 1, which leaves the label
            // interval itself. Example: label interval 45 with minimum 4 gives 45/10 = 4.5, which
            // is not whole, then 45/5 = 9, which is accepted.
            foreach (int subdivisionRatio in AllowedSubdivisionsBetweenLabels)
            {
                exactTickInterval = Convert.ToDouble(labelInterval) / Convert.ToDouble(subdivisionRatio);
                tickInterval = Convert.ToInt32(Math.Floor(exactTickInterval));
                if (tickInterval == exactTickInterval && tickInterval >= minimumTickInterval)
                {
                    break;
                }
            }
            // This fallback is reached only when the label interval is itself zero.
            if (tickInterval == 0)
            {
                tickInterval = labelInterval;
            }
            return tickInterval;
        }

        /// <summary>
        /// Truncates a time to the start of its second, minute, hour, day, month or year. The
        /// result is always marked as UTC, whatever Kind the input had.
        /// </summary>
        private DateTime RoundDownDateTime(DateTime theTime, DateTimeScales scale)
        {
            var date = theTime;
            switch (scale)
            {
                case DateTimeScales.Second:
                    date = new DateTime(theTime.Year, theTime.Month, theTime.Day, theTime.Hour, theTime.Minute, theTime.Second, DateTimeKind.Utc);
                    break;
                case DateTimeScales.Minute:
                    date = new DateTime(theTime.Year, theTime.Month, theTime.Day, theTime.Hour, theTime.Minute, 0, DateTimeKind.Utc);
                    break;
                case DateTimeScales.Hour:
                    date = new DateTime(theTime.Year, theTime.Month, theTime.Day, theTime.Hour, 0, 0, DateTimeKind.Utc);
                    break;
                case DateTimeScales.Day:
                    date = DateTime.SpecifyKind(theTime.Date, DateTimeKind.Utc);
                    break;
                case DateTimeScales.Month:
                    date = new DateTime(theTime.Year, theTime.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                    break;
                case DateTimeScales.Year:
                    date = new DateTime(theTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    break;
            }
            return date;
        }

        /// <summary>
        /// Only Second and Day are supported, and any other scale throws. Example: 12:00:00.250 at
        /// Second scale becomes 12:00:01.000. A time already on the boundary is returned unchanged.
        /// </summary>
        private DateTime RoundUpDateTime(DateTime theTime, DateTimeScales scale)
        {
            switch (scale)
            {
                case DateTimeScales.Second:
                    if (theTime.Millisecond == 0)
                    {
                        return theTime;
                    }
                    return theTime + TimeSpan.FromMilliseconds((1000 - theTime.Millisecond));
                case DateTimeScales.Day:
                    if (theTime.TimeOfDay == TimeSpan.Zero)
                    {
                        return theTime;
                    }
                    return theTime.Date + TimeSpan.FromDays(1);
            }
            throw new NotImplementedException("TimelineView: No support for DateTimeScales other than Second or Day.");
        }

        private int FloorToPrecision(int x, int precision)
        {
            // The integer division truncates before the conversion, so Math.Floor has nothing left
            // to drop. Example: x = 17 with precision 5 gives 3 * 5 = 15.
            return Convert.ToInt32(Math.Floor(Convert.ToDouble(x / precision)) * precision);
        }

        private int RoundUpSeconds(double seconds, int precision)
        {
            return RoundUpToPrecision(seconds, precision);
        }

        private int RoundUpIntervalToReadablePrecision(double seconds)
        {
            try
            {
                var precision = LookupPrecisionLevel(seconds);
                return RoundUpToPrecision(seconds, precision);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A precision of zero is treated as 1 to avoid dividing by zero. The rounded value is
        /// capped at Int32.MaxValue before conversion, so very large intervals do not overflow.
        /// Example: 450 at precision 600 gives ceil(0.75) * 600 = 600.
        /// </summary>
        private int RoundUpToPrecision(double x, int precision)
        {
            try
            {
                if (precision == 0)
                {
                    precision = 1;
                }
                return Convert.ToInt32(Math.Min(Int32.MaxValue, Math.Ceiling(x / precision) * precision));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first precision level at or above the input. Past the largest level, that
        /// largest level is returned, and RoundUpToPrecision then rounds to a multiple of it.
        /// Example: 100000 maps to 86400, which rounds up to 172800.
        /// </summary>
        private int LookupPrecisionLevel(double resolution)
        {
            for (var i = 0; i < (PrecisionLevels.Count()); i++)
            {
                if (PrecisionLevels[i] >= resolution)
                {
                    return PrecisionLevels[i];
                }
            }
            return PrecisionLevels.Last();
        }

        /// <summary>
        /// Empties all four drawing panels. LastLabelPosition must be reset here, otherwise labels
        /// from the previous pass would block the new ones.
        /// </summary>
        public void Clear()
        {
            GapLabelHolder.Children.Clear();
            GapMarkerHolder.Children.Clear();
            TickHolder.Children.Clear();
            TimeLabelHolder.Children.Clear();
            LastLabelPosition = -LabelWidth;
        }

        /// <summary>
        /// Nothing is drawn when the logged duration is zero or negative, so Resolution is never
        /// derived from an empty timeline. This pass draws ticks only at the label interval; finer
        /// ticks come from DrawTicks. Gap labels are drawn only when gaps are shown, and after the
        /// markers.
        /// </summary>
        public void Draw()
        {
            var sw = new Stopwatch();
            sw.Start();
            Clear();
            if (Model.Timeline.LoggedDuration > TimeSpan.Zero)
            {
                UpdateResolution();
                if (Model.ShowTime)
                {
                    Draw(LabelInterval, true);
                }
                if (Model.ShowGaps)
                {
                    DrawGaps(true, false);
                    if (Model.ShowGapLabels)
                    {
                        DrawGaps(false, true);
                    }
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Resolution is the logged duration spread across the layout width. Example: 3600 s over
        /// 720 px gives 5 s/px. When the control has no width yet, 1 s/px is used.
        /// </summary>
        public void UpdateResolution()
        {
            if (ActualWidth > 0)
            {
                var duration = Model.Timeline.LoggedDuration;
                Resolution = duration.TotalSeconds / LayoutRoot.ActualWidth;
            }
            else
            {
                Resolution = 1;
            }
        }

        /// <summary>
        /// nextXPos advances only by segment lengths, so each gap collapses to the single x where
        /// the next segment starts. The first marker sits at x = 0 and covers the time between the
        /// timeline start and the first segment.
        /// </summary>
        public void DrawGaps(bool drawMarkers, bool drawLabels)
        {
            var timeline = Model.Timeline;
            double nextXPos = 0;
            DateTime nextStartTime = timeline.Start;
            foreach (var segment in timeline.Segments)
            {
                if (drawMarkers)
                {
                    DrawGapMarker(nextXPos, nextStartTime, segment.Start);
                }
                if (drawLabels)
                {
                    RenderGapLabel(nextXPos, nextStartTime, segment.Start);
                }
                nextXPos = CalcPosition(nextXPos, segment.End - segment.Start);
                nextStartTime = segment.End;
            }
        }

        public void DrawTicks()
        {
            Draw(TickInterval, false);
        }

        public void DrawLabels()
        {
            Draw(LabelInterval, true);
        }

        /// <summary>
        /// sx is the screen x of the current segment's start. Times inside a segment step from the
        /// first interval boundary up to the segment end. The whole method returns at the first
        /// position past the right edge, because every later segment lies further right.
        /// </summary>
        public void Draw(double interval, bool drawLabels)
        {
            double sx = 0;
            UpdateResolution();
            foreach (var segment in Model.Timeline.Segments)
            {
                for (var currentTime = CalcFirstIntervalEnd(interval, segment.Start); currentTime <= segment.End; currentTime += TimeSpan.FromSeconds(interval))
                {
                    var screenPosition = CalcPosition(sx, currentTime - segment.Start);
                    if (screenPosition > ActualWidth)
                    {
                        return;
                    }
                    var tickHeight = CalcTickHeight(currentTime);
                    RenderTick(screenPosition, tickHeight);
                    if (drawLabels)
                    {
                        DrawLabel(screenPosition, TickTop + tickHeight + 1, currentTime);
                    }
                }
                sx = CalcPosition(sx, segment.Duration);
            }
        }

        /// <summary>
        /// Rounds the segment start up to the next multiple of the interval since midnight.
        /// Example: 10:07:20 is 36440 s; with interval 600 that is 60.73, which rounds up to 61,
        /// giving 36600 s, which is 10:10:00. A start already on a boundary is kept.
        /// </summary>
        private DateTime CalcFirstIntervalEnd(double interval, DateTime start)
        {
            var distance = Math.Ceiling(start.TimeOfDay.TotalSeconds / interval) * interval;
            distance = Math.Floor(distance);
            return start.Date + TimeSpan.FromSeconds(distance);
        }

        private void DEBUG_ShowDrawParameters(ITimeline timeline)
        {
        }


        /// <summary>
        /// Every tick is 7 pixels tall, whatever the time.
        /// </summary>
        private double CalcTickHeight(DateTime StartTime)
        {
            return 7;
        }

        /// <summary>
        /// Walks the segments the same way as DrawGaps, but places only the labels.
        /// </summary>
        public void DrawGapLabels()
        {
            var timeline = Model.Timeline;
            double nextXPos = 0;
            DateTime nextStartTime = timeline.Start;
            foreach (var segment in timeline.Segments)
            {
                RenderGapLabel(nextXPos, nextStartTime, segment.Start);
                nextXPos = CalcPosition(nextXPos, segment.End - segment.Start);
                nextStartTime = segment.End;
            }
        }

        /// <summary>
        /// Builds a marker from four 1-pixel lines around sx: tick colour, white, white, tick
        /// colour. The lines start 5 pixels above the top. CreateLinePath drops any line that
        /// begins left of zero, so a marker at x = 0 keeps only its right half.
        /// </summary>
        private void DrawGapMarker(double sx, DateTime start, DateTime end)
        {
            var y1 = -5;
            var y2 = ActualHeight;
            var marker1 = CreateLinePath(sx - 1.5, y1, sx - 1, y2, TickBrush);
            var marker2 = CreateLinePath(sx - 0.5, y1, sx + 0.0, y2, Brushes.White);
            var marker3 = CreateLinePath(sx + 0.5, y1, sx + 0.0, y2, Brushes.White);
            var marker4 = CreateLinePath(sx + 1.5, y1, sx + 1.0, y2, TickBrush);
            AddPathToView(GapMarkerHolder, marker1);
            AddPathToView(GapMarkerHolder, marker2);
            AddPathToView(GapMarkerHolder, marker3);
            AddPathToView(GapMarkerHolder, marker4);
        }

        private void AddPathToView(Panel holder, System.Windows.Shapes.Path path)
        {
            if (path != null)
            {
                holder.Children.Add(path);
            }
        }

        private void RenderGapLabel(double startX, DateTime startTime, DateTime endTime)
        {
            // A gap label is added only when a full label plus its margin fits to the right. Its
            // text shows when logging resumed, and its tooltip shows the gap's start and length.
            if (startX >= 0 && ActualWidth - startX > LabelWidth + LabelMargin)
            {
                var gapLabel = new GapLabel();
                gapLabel.Margin = new Thickness(startX, 0, 0, 0);
                gapLabel.ToolTip = "Start at " + startTime.ToString(DateFormat + " " + TimeFormat) + " Duration " + (endTime - startTime).ToShortString();
                gapLabel.Effect = LabelDropShadowEffect;
                gapLabel.TimeLabelTextBlock.Text = endTime.ToString(TimeFormat);
                gapLabel.DateLabelTextBlock.Text = endTime.ToString(DateFormat).ToUpper();
                gapLabel.TimeLabelTextBlock.Style = GapLabelStyle;
                GapLabelHolder.Children.Add(gapLabel);
            }
        }

        private void RenderTick(double tickScreenPosition, double height)
        {
            var tick = CreateLinePath(tickScreenPosition, TickTop, tickScreenPosition, TickTop + height, TickBrush);
            AddPathToView(TickHolder, tick);
        }

        private Path CreateLinePath(double x1, double y1, double x2, double y2, Brush brush)
        {
            // Returning null for lines that start left of the control or end past its right edge
            // lets AddPathToView skip them without creating any elements.
            if (x1 < 0 || x2 > ActualWidth)
            {
                //Don't bother if the tick cannot be seen
                return null;
            }
            var result = new Path();
            var data = new StreamGeometry();
            var ctx = data.Open();
            ctx.BeginFigure(new Point(x1, y1), false, false);
            ctx.LineTo(new Point(x2, y2), true, false);
            ctx.Close();
            // The geometry and the stroke are frozen so these many small paths stay immutable and
            // cheap to render.
            data.Freeze();
            result.Data = data;
            result.Data.Freeze();
            result.Stroke = brush;
            result.StrokeThickness = 1;
            result.Stroke.Freeze();
            result.SnapsToDevicePixels = SnapTicksToPixels;
            return result;
        }

        private void DrawLabel(double tickPosition, double top, DateTime theTime)
        {
            // The text depends on how round the time is. Midnight gives "dd-MMM", a whole hour
            // gives "14h", a whole minute gives "14:05", and anything else gives only seconds,
            // such as ":30". LastLabelPosition moves only when a label is actually drawn.
            if (CanDrawLabelAtTime(theTime, tickPosition))
            {
                string timeText;
                if (theTime == theTime.Date)
                {
                    timeText = theTime.ToString("dd-MMM");
                }
                else if (theTime.TimeOfDay.Minutes == 0 && theTime.TimeOfDay.Seconds == 0)
                {
                    timeText = theTime.ToString("HH") + "h";
                }
                else if (theTime.TimeOfDay.Seconds == 0)
                {
                    timeText = theTime.ToString("HH:mm");
                }
                else
                {
                    timeText = theTime.ToString(":ss");
                }
                RenderTimeLabel(tickPosition, top, theTime, timeText);
                LastLabelPosition = tickPosition;
            }
        }

        private bool CanDrawLabelAtTime(DateTime theTime, double position)
        {
            /*
             * Abbreviation Alert:
             * ts = timescale (generic name for timeline/positioning bar)
             * tic = Vertical lines on the timebar. Tick will be the preffered abbreviation
             */

            //If the label position, plus enough room for the label text, goes beyond the width of the ts
            //then don't render.  This is so that when you have your ts close to the center, it wont
            //draw the labels in an ugly position.
            if (this.ActualWidth - position > this.MinimumLabelWidth)
            {
                if (this.DateTimeScale == DateTimeScales.Day)
                {
                    //The days don't need any space between them
                    return true;
                }
                if (position > LastLabelPosition + LabelWidth)
                {
                    //It fits in the space available
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the time of day is a whole multiple of LabelInterval. A fractional second
        /// never matches, because the rounded-up value is an integer.
        /// </summary>
        private bool TimeIsAtLabelInterval(DateTime theTime)
        {
            var currentSeconds = theTime.TimeOfDay.TotalSeconds;
            var roundedUpSeconds = RoundUpSeconds(currentSeconds, LabelInterval);
            return currentSeconds == roundedUpSeconds;
        }

        private void RenderTimeLabel(double position, double top, DateTime theTime, string TimeText)
        {
            var TextBlock = new TextBlock();

            double widthAtPosition = this.ActualWidth - position;

            // Near the right edge the label narrows to the space left, but never below 10 pixels.
            // It sits 2 pixels right of its tick and starts just below the tick.
            TextBlock.Width = Math.Max(10, Math.Min(widthAtPosition, this.LabelWidth));
            TextBlock.Text = TimeText;
            TextBlock.Style = LabelStyle;
            TextBlock.TextAlignment = TextAlignment.Left;
            TextBlock.Padding = new Thickness(0.0, 0.0, 1.0, 0.0);
            TextBlock.SnapsToDevicePixels = SnapLabelsToPixels;
            TextBlock.Background = Brushes.Transparent;
            if (HasDropShadow)
            {
                TextBlock.Effect = LabelDropShadowEffect;
            }
            TextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            TextBlock.VerticalAlignment = VerticalAlignment.Top;
            TextBlock.Margin = new Thickness(position + 2, top, 0, 0);
            TextBlock.ToolTip = theTime.ToString(DateFormat);

            TimeLabelHolder.Children.Add(TextBlock);
        }
    }

    /// <summary>
    /// Owns when and how often the timeline view redraws. DrawEnabled starts false, so nothing
    /// draws until EnableDrawing is called.
    /// </summary>
    public class TimelineViewPresentationModel : ITimelineViewPresentationModel
    {
        protected System.Windows.Threading.DispatcherTimer RedrawTimer;
        /// <summary>
        /// Both values start at the current time, so the first timer tick compares the timeline
        /// against the moment of construction.
        /// </summary>
        protected DateTime LastDrawnEnd = DateTime.UtcNow;
        protected DateTime LastDrawnStart = DateTime.UtcNow;

        public TimelineViewPresentationModel(ITimelineView view, ELREVEX.Model.IMag mag)
        {
            View = view;
            Mag = mag;
            View.Model = this;
            ShowGaps = true;
            ShowGapLabels = false;
            ShowTime = true;
        }

        private ELREVEX.Model.IMag Mag { get; set; }

        private Boolean DrawEnabled { get; set; }

        public EventHandler TimelineChanged { get; set; }

        public void DisableDrawing()
        {
            this.DrawEnabled = false;
        }

        public void EnableDrawing()
        {
            this.DrawEnabled = true;
        }

        public bool ShowGaps { get; set; }

        public bool ShowGapLabels { get; set; }

        public bool ShowTime { get; set; }

        /// <summary>
        /// Reading or writing this property creates the timer on first use, which also starts it.
        /// The setter restarts the timer so the new interval applies straight away.
        /// </summary>
        public TimeSpan RedrawInterval
        {
            get
            {
                if (this.RedrawTimer == null)
                {
                    this.CreateRedrawTimer();
                }
                return this.RedrawTimer.Interval;
            }

            set
            {
                if (this.RedrawTimer == null)
                {
                    this.CreateRedrawTimer();
                }
                this.RedrawTimer.Stop();
                this.RedrawTimer.Interval = value;
                this.RedrawTimer.Start();
            }
        }

        public ITimelineView View { get; set; }

        public ITimeline Timeline { get; set; }

        /// <summary>
        /// The drawn start and end are recorded only when a draw really happens. The timer compares
        /// against these values.
        /// </summary>
        public void Draw()
        {
            if (this.DrawEnabled)
            {
                View.Draw();
                this.LastDrawnEnd = this.Timeline.End;
                this.LastDrawnStart = this.Timeline.Start;
            }
        }

        /// <summary>
        /// The timer defaults to one second and starts as soon as it is created.
        /// </summary>
        private void CreateRedrawTimer()
        {
            this.RedrawTimer = new System.Windows.Threading.DispatcherTimer();
            this.RedrawTimer.Interval = TimeSpan.FromMilliseconds(1000);
            this.RedrawTimer.Tick += RedrawTimer_Tick;
            this.RedrawTimer.Start();
        }

        private void RedrawTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the work and restarted at the end, so the next interval
            // counts from the end of this tick. Example: at 5 s/px, an end that moved 4 s causes
            // no redraw, while 6 s does. When drawing is disabled, the recorded bounds stay put,
            // so this check stays true and TimelineChanged fires on every tick until drawing
            // resumes.
            this.RedrawTimer.Stop();
            var differenceBetweenRedraws = this.Timeline.End - this.LastDrawnEnd;
            differenceBetweenRedraws = differenceBetweenRedraws.Duration();
            var redrawNeeded = differenceBetweenRedraws.TotalSeconds > this.View.Resolution;

            if (!redrawNeeded)
            {
                differenceBetweenRedraws = LastDrawnStart - Timeline.Start;
                differenceBetweenRedraws = differenceBetweenRedraws.Duration();
                redrawNeeded = differenceBetweenRedraws.TotalSeconds > this.View.Resolution;
            }

            if (redrawNeeded)
            {
                this.Draw();
                if (this.TimelineChanged != null)
                {
                    this.TimelineChanged(this, null);
                }
            }

            this.RedrawTimer.Start();
        }
    }
}
