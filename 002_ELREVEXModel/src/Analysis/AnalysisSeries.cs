/*
 * AnalysisSeries extends Series with two delegates: one reads a value from a MagReadingVO, and one
 * folds readings into a running sum. It also has copy helpers and vertical scale and shift
 * handling for plotting. The delegate-taking constructor builds its aggregator on
 * GetCorrectedReadingValue, so base-station correction applies whenever IsCorrected is set. Copy
 * brings over identity, attributes, transient display state and, for AnalysisSeries sources, the
 * delegates. Zooming keeps the product FullScale * ScaleY fixed, so the plotted span stays the
 * same height.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using System;
using System.CodeDom;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Model.Analysis {
    [DebuggerDisplay("Series = {UniqueName}")]
    public class AnalysisSeries : Series {

        // Constructors
        public AnalysisSeries(GetMagReadingValueDelegate getValueFunc) {
            SetDefaults();
            SlotId = 0;
            SensorType = SensorType.None;
            GetValue = getValueFunc;
            // A reading for which IsNaN holds is skipped, and a NaN sum counts as empty, so the
            // first valid value replaces it: sum NaN with value 5 gives 5, sum 5 with NaN gives 5,
            // and sum 5 with 3 gives 8.
            SeriesAggregator = (mrList, idx, sum) => {
                var val = GetCorrectedReadingValue(mrList[idx]);
                if (val.IsNaN()) {
                    return sum;
                } else if (sum.IsNaN()) {
                    return val;
                } else {
                    return sum + val;
                }
            };
        }

        /// <summary>
        /// SetDefaults is not run here, so GetValue stays null and SeriesAggregator returns NaN
        /// until they are assigned or copied in.
        /// </summary>
        public AnalysisSeries() {
            //Do Nothing
        }

        public AnalysisSeries(Series series) {
            Copy(series);
        }

        public AnalysisSeries(AnalysisSeries series) {
            Copy(series);
        }

        /// <summary>
        /// The order matters: Copy overwrites IsCorrected through CopyAttributes, so SetIsCorrected
        /// has to run afterwards for the flag to hold.
        /// </summary>
        public AnalysisSeries(AnalysisSeries series, bool isBaseStationCorrected) {
            Copy(series);
            SetIsCorrected(isBaseStationCorrected);
        }



        // Static Members
        public static double MinFullScale { get; set; } = 1.0;
        /// <summary>
        /// These two bounds limit the FullScale that ScaleSeriesByLogDelta may produce; a zoom step
        /// outside them is dropped.
        /// </summary>
        public static double MaxFullScale { get; set; } = 200000.0;

        public static string GradientUnits = "nT/m";
        public static string FieldUnits = "nT";
        public static string PositionUnits = "m";
        public static string AttitudeUnits = "°";
        public static string NoUnits = "";



        // Properties
        [XmlIgnore]
        public SeriesAggregatorDelegate SeriesAggregator { get; set; } = (lmr, idx, sum) => { return double.NaN; };

        /// <summary>
        /// GetValue must be set before GetValueAsString or GetCorrectedReadingValue is called,
        /// since both invoke it directly.
        /// </summary>
        [XmlIgnore]
        public GetMagReadingValueDelegate GetValue { get; set; }

        // Methods
        public string GetValueAsString(MagReadingVO mr) {
            return GetValue(mr).ToString(FormatString);
        }

        public double GetCorrectedReadingValue(MagReadingVO mr) {
            // The correction is subtracted only when IsCorrected is set: a value of 50000 with a
            // correction of 12 gives 49988.
            return GetValue(mr) + (IsCorrected ? -mr.BaseStationCorrection : 0.0);
        }
        /// <summary>
        /// The request is honoured only for a series in field units ("nT") that is not derived and
        /// is not the BaseStationCorrection series itself, so a "nT/m" gradient series always ends
        /// up uncorrected.
        /// </summary>
        public AnalysisSeries SetIsCorrected(bool isCorrected) {
            // can't mark as corrected if someone attempts to correct an already computed series, or it can not be corrected
            // this bit of logic will happen well downstream from a person's intent or desire to have a series corrected
            IsCorrected = isCorrected && Units == FieldUnits && !IsDerived && UniqueName != "BaseStationCorrection";
            return this;
        }

        public AnalysisSeries Copy(Series series) {
            Id = series.Id;
            UniqueName = series.UniqueName;
            PropertyName = series.PropertyName;
            SensorType = series.SensorType;
            SlotId = series.SlotId;
            Offset = series.Offset?.Copy();

            Note = series.Note;
            Derivation = series.Derivation;
            Units = series.Units;

            CopyAttributes(series);
            CopyTransientProperties(series);

            // Delegates come across only from an AnalysisSeries source; a plain Series leaves this
            // instance's existing delegates in place.
            if (series is AnalysisSeries aSeries) {
                CopyDelegates(aSeries);
            }
            return this;
        }

        /// <summary>
        /// A null source is ignored. Otherwise the delegate references are shared rather than
        /// rebuilt, so the copy reads values exactly as the source does.
        /// </summary>
        public AnalysisSeries CopyDelegates(AnalysisSeries series) {
            if (series != null) {
                SeriesAggregator = series.SeriesAggregator;
                GetValue = series.GetValue;
            }
            return this;
        }

        // Copy Attributes other than delegates
        public AnalysisSeries CopyAttributes(Series series) {
            IsCorrected = series.IsCorrected;
            DisplayName = series.DisplayName;
            PropertyName = series.PropertyName;
            FormatString = series.FormatString;
            Units = series.Units;
            Note = series.Note;
            Derivation = series.Derivation;
            IsWrapped = series.IsWrapped;
            IsFilled = series.IsFilled;
            DefaultShiftY = series.DefaultShiftY;
            DefaultFullScaleY = series.DefaultFullScaleY;
            CanShiftY = series.CanShiftY;
            IsInverted = series.IsInverted;
            IsDerived = series.IsDerived;
            Fill = series.Fill;
            FillColor = series.FillColor;
            Offset = series.Offset;
            PenColor = series.PenColor;
            PenThickness = series.PenThickness; 
            PenDashStyle = series.PenDashStyle;
            HighlightColor = series.HighlightColor;
            HighlightThickness = series.HighlightThickness;
            return this;
        }
        /// <summary>
        /// This copies view state (zoom, shift, selection, visibility, highlight), kept apart from
        /// CopyAttributes so callers can copy appearance without it.
        /// </summary>
        public AnalysisSeries CopyTransientProperties(Series series) {
            FullScale = series.FullScale;
            ScaleY = series.ScaleY;
            ShiftY = series.ShiftY;
            IsSelected = series.IsSelected;
            IsVisible = series.IsVisible;
            IsHighlighted = series.IsHighlighted;
            return this;
        }

        #region Graphical Interface Code 

        protected void SetDefaults() {
            CanShiftY = true;
            IsWrapped = true;
            IsInverted = false;
            FullScale = 100.0;
            DefaultFullScaleY = 100.0;
            DefaultShiftY = 0.0;
            // ScaleY follows the same height-over-full-scale rule as SetDefaultScaleAndShift, here
            // with a fixed height: 267.5 / 100 gives 2.675.
            ScaleY = 267.5 / DefaultFullScaleY;
            ShiftY = DefaultShiftY;
            Fill = System.Windows.Media.Brushes.Transparent;
            IsFilled = false;
            IsHighlighted = false;
            PenDashStyle = System.Windows.Media.DashStyles.Solid;
            PenThickness = 1;
            PenColor = System.Windows.Media.Colors.White;
            PenBrush = new System.Windows.Media.SolidColorBrush(PenColor);
            Units = "";
        }

        public void ResetShiftY() {
            ShiftY = DefaultShiftY;
        }
        /// <summary>
        /// After this, ScaleY * FullScale equals graphHeight, so the default full scale spans the
        /// whole graph height.
        /// </summary>
        public void SetDefaultScaleAndShift(double graphHeight) {
            ScaleY = graphHeight / DefaultFullScaleY;
            FullScale = DefaultFullScaleY;
            ResetYOffset(graphHeight);
        }

        public void ResetYOffset(double scaleHeight) {
            ShiftY = DefaultShiftY;
        }

        public void ZeroYOffset() {
            ShiftY = 0.0;
        }

        /// <summary>
        /// Delta is in decades of ScaleY, clamped to 10^-3 through 10^5. With ScaleY 2.675,
        /// FullScale 100 and delta 0.1, log 0.427 becomes 0.527, newScale is about 3.368 and
        /// FullScale becomes about 79.4.
        /// </summary>
        public void ScaleSeriesByLogDelta(double delta) {
            double logScale = Math.Log10(ScaleY);
            logScale += delta;
            logScale = Math.Min(logScale, 5);
            logScale = Math.Max(logScale, -3);
            double newScale = Math.Pow(10, logScale);
            double newFullScale = FullScale * ScaleY / newScale;
            // Neither property changes when the new full scale falls outside the bounds, so the
            // product FullScale * ScaleY stays intact.
            if (newFullScale < MinFullScale || newFullScale > MaxFullScale) {
                return;
            }
            FullScale = newFullScale;
            ScaleY = newScale;
        }

        #endregion
    }
}
