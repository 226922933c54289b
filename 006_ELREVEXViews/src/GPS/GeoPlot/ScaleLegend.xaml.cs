/*
 * Shows a scale bar that stands for a rounded ground length. When Scale changes, the bar's outline
 * is resized so that it matches that rounded length, and the label shows the length in m or km.
 * GridSpacing (default 90) is the bar width for one unit, and Scale defaults to 1. GridSpacing has
 * no change callback, so the bar is recomputed only when Scale changes.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.GPS.GeoPlot {
    public partial class ScaleLegend : UserControl {
        public ScaleLegend() {
            InitializeComponent();
        }

        public ScaleLegend (double scale) {
            InitializeComponent();
            Scale = scale;
        }

        #region GridSpacing Dependancy

        public double GridSpacing {
            get => (double)GetValue(GridSpacingProperty);
            set => SetValue(GridSpacingProperty, value);
        }

        // Using a DependencyProperty as the backing store for GridSpacing.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GridSpacingProperty =
            DependencyProperty.Register(nameof(GridSpacing), typeof(double), typeof(ScaleLegend), new FrameworkPropertyMetadata(90d, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region Scale Dependancy

        public double Scale {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        // Using a DependencyProperty as the backing store for Scale.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(nameof(Scale), typeof(double), typeof(ScaleLegend), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.None, OnScaleChanged));

        private static void OnScaleChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ScaleLegend)d).OnScaleChanged(e);
        }

        protected virtual void OnScaleChanged (DependencyPropertyChangedEventArgs e) {
            AdjustLengthToFitRoundedScale((double)e.NewValue);
        }

        #endregion

        public UIElement ScaleSkeleton => ScaleOutline;

        /// <summary>
        /// Scale rounded by the RoundToHalfPrecision extension; the label shows this value rather
        /// than the exact scale.
        /// </summary>
        public double RoundedScale => Scale.RoundToHalfPrecision(1d);

        void AdjustLengthToFitRoundedScale (double scale) {
            // For a NaN or infinite scale, the label reads "n/a" and the outline keeps its
            // previous width.
            if (double.IsNaN (scale) || double.IsInfinity(scale)) {
                ScaleLabel.Text = "n/a";
                return;
            }
            // Width is GridSpacing × rounded ÷ scale. For example, if GridSpacing is 90, scale is
            // 2 and the rounded value is 2.5, the width is 112.5 and the label reads " =225m".
            ScaleOutline.Width = GridSpacing * RoundedScale / scale;
            ScaleLabel.Text = FormattedScale (GridSpacing * RoundedScale);
        }

        string FormattedScale (double length) {
            var units = "m";
            var format = "0.#";
            // The km conversion happens before the under-10 check. So 1500 becomes 1.5 and prints
            // as " =1.5km", and 4 m prints as " =4.0m".
            if (length >= 1000) { units = "km"; length /= 1000; }
            if (length < 10) format = "0.0";

            return " =" + length.ToString(format) + units;
        }
    }
}
