/*
 * A WPF overlay that follows the pointer over the magnetometer plot and shows a vertical hairline
 * plus an info panel for the chunk or gap under it. The Position setter moves the overlay, and the
 * Show methods fill in text. UpdatePanelVisibility picks which of the gap, reading, reading-time
 * and base-station sub-panels are visible. It records the choice in State, while ShowPlaybackHead
 * decides whether the outer panel appears at all. Callers set ShowPlaybackHead before the Show
 * methods, because each one reads it when it rebuilds visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Model.Analysis;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Views.MagPlot
{
    public partial class HairlineCursor
    {
        private const string PositionFormat = "#,##0.0m";
        private const string DateFormat = "dd-MMM-yy";
        private const string DateTimeFormat = "dd-MMM-yy HH:mm:ss.f";
        private const string TimeFormat = "HH:mm:ss";
        private string MagFieldFormat = "#,##0.000";
        private double maxX;
        private Point position;
        private bool showPlaybackHead;
        private DateTime time;
        private enum ViewState { Gap, MagReading, BaseStationReading, None }
        
        #region Properties

        public bool ShowBaseLineAverage { get; set; }

        private ViewState State { get; set; }

        /// <summary>
        /// Setting the position moves the overlay at once, so callers only need to assign this
        /// property to keep the hairline under the pointer.
        /// </summary>
        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                PlacePlaybackHead();
            }
        }

        public string SelectedSeriesName { get; set; }

        /// <summary>
        /// Assigning the time also writes it into the reading-time text, so the displayed timestamp
        /// cannot lag the value.
        /// </summary>
        public DateTime Time {
            get {
                return time;
            }
            set {
                time = value;
                ReadingTimeTextBlock.Text = time.ToString(DateTimeFormat);
            }
        }

        public double MaxX
        {
            get { return maxX; }
            set { maxX = value; }
        }

        public double MaxY { get; set; }

        public double MinY { get; set; }

        /// <summary>
        /// The field is stored before ShowInfo or HideInfo runs, because both read the property
        /// back to decide the outer panel's visibility.
        /// </summary>
        public bool ShowPlaybackHead
        {
            get { return showPlaybackHead; }
            set {
                showPlaybackHead = value;
                if(showPlaybackHead)
                    ShowInfo();
                else
                    HideInfo();
            }
        }

        public bool IsInfoShowing { get { return PlayBackHeadPanel.Visibility == Visibility.Visible; } }

        #endregion
        
        public HairlineCursor()
        {
            State = ViewState.None;
            InitializeComponent();
            SelectedSeriesName = "Total Grad";
        }

        #region Placement and Geometry

        /// <summary>
        /// Centres the panel on the pointer, clamped horizontally to [0, maxX] and vertically to
        /// [0, MaxY], with the hairline offset inside the panel so it still lands on the pointer.
        /// </summary>
        public void PlacePlaybackHead()
        {
            #region Panel

            // Example with a panel 100 wide and maxX 500: pointer X 30 gives -20, clamped to 0, so
            // the hairline sits at 30; pointer X 480 gives 430, which overflows to 530 and is
            // pulled back to 400, so the hairline sits at 80.
            var x = position.X - PlayBackHeadPanel.ActualWidth/2;
            
            if(x < 0)
            {
                x = 0;
            }
            else if(x + PlayBackHeadPanel.ActualWidth > maxX)
            {
                x = maxX - PlayBackHeadPanel.ActualWidth;
            }

            // The hairline is positioned relative to the panel's left edge, so subtracting the
            // clamped panel offset keeps it on the pointer even when the panel is pushed against
            // an edge.
            var hairlineX = position.X - x;
            
            Hairline.Margin = new Thickness(hairlineX, -10, 0, -10);
            // Keeps the panel's bottom within MaxY, then clamps to 0 so a panel taller than MaxY
            // still starts at the top rather than going negative.
            var top = Math.Min(MaxY - PlayBackHeadPanel.ActualHeight, position.Y);
            top = Math.Max(0, top);
            PlayBackHeadPanel.Margin = new Thickness(0, top, 0, 0);
            SetValue(Canvas.LeftProperty, x);

            #endregion
        }

        /// <summary>
        /// A null gap clears every sub-panel; otherwise the gap start and end are split into date
        /// and time fields, and the duration is shown as text.
        /// </summary>
        public void ShowGap(TimeSegment gap)
        {
            if (gap == null)
            {
                UpdatePanelVisibility(ViewState.None);
                return;
            }
            UpdatePanelVisibility(ViewState.Gap);
            GapStartDate.Text = gap.Start.ToString(DateFormat);
            GapEndDate.Text = gap.End.ToString(DateFormat);
            GapStartTime.Text = gap.Start.ToString(TimeFormat);
            GapEndTime.Text = gap.End.ToString(TimeFormat);
            GapTimeSpan.Text = gap.Duration.ToTidyString();
        }

        /// <summary>
        /// Collapses every sub-panel first, so only the ones the chosen state turns back on stay
        /// visible and no leftovers from a previous state remain.
        /// </summary>
        private void UpdatePanelVisibility(ViewState state)
        {
            State = state;
            GapPanel.Visibility = Visibility.Collapsed;
            ReadingPanel.Visibility = Visibility.Collapsed;
            ReadingTimePanel.Visibility = Visibility.Collapsed;
            BaseStationReadingPanel.Visibility = Visibility.Collapsed;
            // The outer panel follows ShowPlaybackHead, not the state, so with the head hidden the
            // sub-panels are set but not seen.
            PlayBackHeadPanel.Visibility = ShowPlaybackHead ? Visibility.Visible : Visibility.Collapsed;
            switch(state)
            {
                case ViewState.Gap:
                    GapPanel.Visibility = Visibility.Visible;
                    break;
                case ViewState.MagReading:
                    ReadingPanel.Visibility = Visibility.Visible;
                    ReadingTimePanel.Visibility = Visibility.Visible;
                    break;
                case ViewState.BaseStationReading:
                    ReadingTimePanel.Visibility = Visibility.Visible;
                    BaseStationReadingPanel.Visibility = Visibility.Visible;
                    break;
                case ViewState.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        #endregion

        /// <summary>
        /// With ViewState.None no sub-panel is shown, and the outer panel collapses as well when
        /// ShowPlaybackHead is false.
        /// </summary>
        public void HideInfo()
        {
            UpdatePanelVisibility(ViewState.None);
        }

        /// <summary>
        /// Only toggles the outer panel; the sub-panels keep whatever the last Show call chose.
        /// </summary>
        public void ShowInfo()
        {
            PlayBackHeadPanel.Visibility = ShowPlaybackHead ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowReadingPanel()
        {
            UpdatePanelVisibility(ViewState.MagReading);
        }

        private void ShowBaseStationReadingPanel()
        {
            UpdatePanelVisibility(ViewState.BaseStationReading);
        }

        internal void ShowBaseStationSeriesData(Chunk chunk, IList<AnalysisSeries> seriesList, double overallAverage)
        {
            // The loop indexes the chunk's per-series arrays by list position, so a chunk with
            // fewer sums than listed series is not shown and the panel keeps its previous content.
            if (seriesList.Count > chunk.SeriesSums.Count)
                return; // Chunk is incomplete if it doesn't have the required number of series!

            ShowBaseStationReadingPanel();
            double average = 0d;
            double low = 0d;
            double high = 0d;
            // When several series match, the later ones overwrite the earlier, so the values shown
            // come from the last matching index.
            for (var i = 0; i < seriesList.Count; i++)
            {
                if (seriesList[i].UniqueName != AnalysisSeriesName.BaseStationAvg)
                {
                    average = overallAverage;
                    low = chunk.SeriesLows[i];
                    high = chunk.SeriesHighs[i];
                }
            }
            BSLoTextBox.Text = low.ToString(MagFieldFormat);
            BSHiTextBox.Text = high.ToString(MagFieldFormat);
            BSAverageTextBox.Text = average.ToString(MagFieldFormat);

            bool showHigh = low != high;
            UpdateFieldVisibility(baseStation: true, hi: true, lo: showHigh, avg: true);
        }

        /// <summary>
        /// Walks all series once and routes each chunk average into the field its role selects,
        /// then formats the results and sets which of the low, high and average fields are visible.
        /// </summary>
        public void ShowSeriesData(Chunk chunk, IList<AnalysisSeries> seriesList, AnalysisSeries mainSeries, int altSlotId, int depSlotId)
        {
            if (mainSeries == null) return; // Seems to happen on start up, so protect from it!

            // Same guard as the base-station path: every index used below must exist in the
            // chunk's series arrays.
            if (seriesList.Count > chunk.SeriesSums.Count)
                return; // Chunk is incomplete if it doesn't have the required number of series!

            ShowReadingPanel();

            double average = 0d;
            double low = 0d;
            double high = 0d;
            double depth = 0d;
            double altitude = 0d;
            double bottom = 0d;
            // The else-if chain gives each series one role at most, with the main series first, so
            // a series that is also in a depth or altitude slot still feeds low, high and average.
            for (var i = 0; i < seriesList.Count; i++)
            {
                var s = seriesList[i];
                double sliceAverage = chunk.CalcSeriesAverage(i);
                if (s.Id == mainSeries.Id)
                {
                    average = sliceAverage;
                    low = chunk.SeriesLows[i];
                    high = chunk.SeriesHighs[i];
                }
                else if (s.SlotId == depSlotId && s.SensorType == SensorType.Pressure)
                {
                    depth = sliceAverage;
                }
                else if (s.SlotId == altSlotId && s.SensorType == SensorType.Altimeter)
                {
                    altitude = sliceAverage;
                }
                else if (s.SlotId == altSlotId && s.PropertyName == "Bottom")
                {
                    bottom = sliceAverage;
                }
            }
            DepthTextBlock.Text = depth.ToString(PositionFormat);
            // An infinite bottom or altitude is shown as an infinity sign instead of the formatted
            // number.
            BottomTextBlock.Text = double.IsPositiveInfinity(bottom) ? " ∞ " : bottom.ToString(PositionFormat);
            AltitudeDepthBox.Text = double.IsPositiveInfinity(altitude) ? " ∞ " : altitude.ToString(PositionFormat);

            // A flat chunk, where low equals high, shows only the average; otherwise it shows low
            // and high and hides the average.
            if (low == high)
                UpdateFieldVisibility(baseStation: false, hi: false, lo: false, avg: true);
            else
                UpdateFieldVisibility(baseStation: false, hi: true, lo: true, avg: false);

            LoTextBox.Text = low.ToString(MagFieldFormat);
            HiTextBox.Text = high.ToString(MagFieldFormat);
            AverageTextBox.Text = average.ToString(MagFieldFormat);

            // All three values take the main series' pen brush, so the readout matches the colour
            // of the plotted line.
            LoTextBox.Foreground = mainSeries.PenBrush;
            HiTextBox.Foreground = mainSeries.PenBrush;
            AverageTextBox.Foreground = mainSeries.PenBrush;

            // Add the '*' to interpolated values
            if (chunk.IsInterpolated)
            {
                // The average text gets no asterisk, unlike the position and low or high texts.
                DepthTextBlock.Text += "*";
                BottomTextBlock.Text += "*";
                AltitudeDepthBox.Text += "*";
                LoTextBox.Text += "*";
                HiTextBox.Text += "*";
            }
        }

        private static void CalcAltitudeBottom(double depth, ref double altitude, ref double bottom)
        {
            if (bottom > depth)
            {
                altitude = bottom - depth;
            }
            else
            {
                altitude = 0;
                bottom = 0;
            }
        }

        private Visibility BoolToVisibility(bool b)
        {
            return b ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Labels appear only when both hi and lo are on, so a single value is shown without its
        /// Hi/Lo caption. The reading panel has no average label to toggle, unlike the base-station
        /// panel.
        /// </summary>
        private void UpdateFieldVisibility(bool baseStation, bool hi, bool lo, bool avg)
        {
            if (baseStation)
            {
                BSHiLabel.Visibility    = BoolToVisibility(hi & lo);
                BSHiTextBox.Visibility  = BoolToVisibility(hi);
                BSLoLabel.Visibility    = BoolToVisibility(hi & lo);
                BSLoTextBox.Visibility  = BoolToVisibility(lo);
                BSAvgLabel.Visibility   = BoolToVisibility(avg);
                BSAverageTextBox.Visibility = BoolToVisibility(avg);
            }
            else
            {
                HiLabel.Visibility      = BoolToVisibility(hi & lo);
                HiTextBox.Visibility    = BoolToVisibility(hi);
                LoLabel.Visibility      = BoolToVisibility(hi & lo);
                LoTextBox.Visibility    = BoolToVisibility(lo);
                AverageTextBox.Visibility = BoolToVisibility(avg);
            }
        }
    }
}
