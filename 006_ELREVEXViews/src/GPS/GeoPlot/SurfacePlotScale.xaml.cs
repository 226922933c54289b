using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model.Analysis;
using ELREVEX.Model.Annotations;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     Interaction logic for SurfacePlotScale.xaml
    /// </summary>
    public partial class SurfacePlotScale
    {
        #region Construction

        public SurfacePlotScale()
        {
            InitializeComponent();

            // Listen for the rendered event so we can draw.
            Loaded += SurfacePlotScale_Loaded;

            SizeChanged += SurfacePlotScale_SizeChanged;
        }

        private void SurfacePlotScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only do extensive work if the control has been rendered. This control is inside a ScrollViewer
            // and while it is being constructed the control goes through a session where it is sized at almost zero.
            // This causes the rendering to produce a bunch of error messages. It is much faster to launch the screen
            // when these renders are avoided.
            if (ActualWidth > 10 && ActualHeight > 10)
                Render();
        }

        private void SurfacePlotScale_Loaded(object sender, RoutedEventArgs e)
        {
            Render();
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SurfacePlotScale),
                new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scale = (SurfacePlotScale)d;

            var oldOrientation = (Orientation)e.OldValue;
            var newOrientation = scale.Orientation;
            scale.OnOrientationChanged(oldOrientation, newOrientation);
        }

        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
            // The inner panel runs across the scale direction, so a horizontal scale stacks its
            // swatch row above its label row, and a vertical scale puts them side by side.
            InnerPanel.Orientation = newOrientation == Orientation.Horizontal
                ? Orientation.Vertical
                : Orientation.Horizontal;
        }

        public static readonly DependencyProperty ScaleTitleProperty =
            DependencyProperty.Register("ScaleTitle", typeof(string), typeof(SurfacePlotScale),
                new FrameworkPropertyMetadata("", OnScaleTitleChanged));

        public string ScaleTitle
        {
            get => (string)GetValue(ScaleTitleProperty);
            set => SetValue(ScaleTitleProperty, value);
        }

        private static void OnScaleTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scale = (SurfacePlotScale)d;
            var oldScaleTitle = (string)e.OldValue;
            var newScaleTitle = scale.ScaleTitle;
            scale.OnScaleTitleChanged(oldScaleTitle, newScaleTitle);
        }

        protected virtual void OnScaleTitleChanged(string oldScaleTitle, string newScaleTitle)
        {
        }

        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units", typeof(string), typeof(SurfacePlotScale),
                new FrameworkPropertyMetadata("nT", OnUnitsChanged));

        public string Units
        {
            get => (string)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scale = (SurfacePlotScale)d;
            var oldUnits = (string)e.OldValue;
            var newUnits = scale.Units;
            scale.OnUnitsChanged(oldUnits, newUnits);
        }

        protected virtual void OnUnitsChanged(string oldUnits, string newUnits)
        {
        }

        public static readonly DependencyProperty IsGradientProperty =
            DependencyProperty.Register("IsGradient", typeof(bool), typeof(SurfacePlotScale),
                new FrameworkPropertyMetadata(false, OnIsGradientChanged));

        public bool IsGradient
        {
            get => (bool)GetValue(IsGradientProperty);
            set => SetValue(IsGradientProperty, value);
        }

        private static void OnIsGradientChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scale = (SurfacePlotScale)d;

            var oldIsGradient = (bool)e.OldValue;
            var newIsGradient = scale.IsGradient;
            scale.OnIsGradientChanged(oldIsGradient, newIsGradient);
        }

        protected virtual void OnIsGradientChanged(bool oldIsGradient, bool newIsGradient)
        {
        }

        #endregion

        /// <summary>
        /// Measures the size of the text of the <see cref="TextBlock"/> in its style so that we can know
        /// how big the TextBlock will really be when rendered.
        /// </summary>
        /// <param name="textBlock">The TextBlock to be measured.</param>
        /// <returns></returns>
        private static Size MeasureTextBlock(TextBlock textBlock)
        {
            var formattedText = new FormattedText(
                textBlock.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight,
                    textBlock.FontStretch),
                textBlock.FontSize,
                textBlock.Foreground);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Convenience function that returns the correct swatch height or width based on current orientation
        /// </summary>
        /// <returns></returns>
        private Size GetSwatchSize()
        {
            // In horizontal layout the swatches share the width left after the units text and a 5
            // pixel gap, floored to whole pixels and never below 1, so 200 stops in 300 free
            // pixels still draw at 1 pixel each and overflow. Empty ColorStops would divide by
            // zero here, which is why Render returns first.
            if (Orientation == Orientation.Horizontal)
            {
                return new Size(Math.Max(1, Math.Floor((ActualWidth - UnitsTB.ActualWidth - 5) / _colorStops.Count)),
                    15);
            }

            // Unlike the horizontal branch, Math.Floor is applied before the division, so vertical
            // swatch heights can be fractional; the Math.Max floor of 1 applies to the whole
            // height, not per swatch.
            return new Size(15, Math.Max(1, Math.Floor(ActualHeight - UnitsTB.ActualHeight - 5) / _colorStops.Count));
        }

        private Thickness GetSwatchMargin(double position)
        {
            if (Orientation == Orientation.Horizontal)
            {
                return new Thickness(position, 0, 0, 0);
            }

            return new Thickness(0, 0, 0, position);
        }


        private Thickness GetSwatchLabelMargin(double position, Size swatchSize, Size labelSize)
        {
            if (Orientation == Orientation.Horizontal)
            {
                return new Thickness(position, 0, 0, 0);
            }

            // Vertical labels are offset from the bottom and centred on their swatch: a 15 pixel
            // swatch at offset 30 with a 16 pixel label gives a bottom margin of 30 + 7.5 - 8 =
            // 29.5.
            return new Thickness(1, 0, 0, position + (swatchSize.Height / 2) - (labelSize.Height / 2));
        }

        [CanBeNull]
        private List<ColorStop> _colorStops;

        /// <summary>
        /// Sets the ColorStops property which determine which color to use to draw ranges of values
        /// </summary>
        /// <value>The color stops.</value>
        [CanBeNull]
        public List<ColorStop> ColorStops
        {
            get => _colorStops;
            set
            {
                _colorStops = value;
                // Setting stops before the control has any size is deferred; the Loaded and
                // SizeChanged handlers render later.
                if (ActualWidth != 0 && ActualHeight != 0)
                    Render();
            }
        }

        /// <summary>
        /// Draw the swatches and labels in the control
        /// </summary>
        public void Render()
        {
            if (ColorStops == null || ColorStops.Count == 0)
            {
                return;
            }

            SwatchHolder.Children.Clear();
            LabelHolder.Children.Clear();

            var i = 0;
            const int minLabelDistance = 5;
            // Starts below zero so the first swatch at offset 0 always passes the spacing check
            // and gets a label.
            double lastLabelPosition = -minLabelDistance - 1;

            // We want to show labels for both edges of each stop, but don't 
            // want to show the same number twice, so remember what we last showed and don't show it 
            // again if it happens again
            var lastLabel = "";
            var swatchSize = GetSwatchSize();

            if (Orientation == Orientation.Horizontal)
            {
                InnerPanel.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                // Vertical swatches are bottom-aligned with bottom margins, so the panel height
                // must hold every swatch for the stack to fit.
                InnerPanel.Height = swatchSize.Height * _colorStops.Count;
                HorizontalAlignment = HorizontalAlignment.Stretch;
            }

            var swatchRenderDimension = Orientation == Orientation.Horizontal ? swatchSize.Width : swatchSize.Height;

            var swatchAlignment = Orientation == Orientation.Horizontal
                ? VerticalAlignment.Top
                : VerticalAlignment.Bottom;

            foreach (var stop in _colorStops)
            {
                var tooltip = GetToolTip(stop);

                // Offsets assume equal swatches; stop i starts i swatch lengths from the origin,
                // e.g. stop 3 with 12 pixel swatches sits at 36.
                var marginOffset = i * swatchRenderDimension;
                var swatch = new Rectangle
                {
                    Height = swatchSize.Height,
                    Width = swatchSize.Width,
                    Margin = GetSwatchMargin(marginOffset),
                    Fill = new SolidColorBrush(stop.EndColor),
                    Stroke = Brushes.DarkGray,
                    StrokeThickness = 0.5,
                    ToolTip = tooltip,
                    VerticalAlignment = swatchAlignment,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                SwatchHolder.Children.Add(swatch);

                // Creating a new label for every swatch resulted in the message:
                //
                // Warning: No more room to add more entries to the renderer property storage table. 
                // Result will be rendered without this property.
                //
                // when the control is placed on a Window and there are ~200 color stops. 
                // As an optimization we will skip adding labels that are too close to the last one
                // The markers by definition are evenly spaced, so they have the same inter-label distance.
                if (marginOffset <= lastLabelPosition + minLabelDistance)
                {
                    i++;
                    continue;
                }

                var scaleLabel = new TextBlock
                {
                    Text = $"{stop.Start:F0}",
                    SnapsToDevicePixels = true,
                    ToolTip = tooltip,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = swatchAlignment
                };
                // Replaces the F0 text set just above, so the measured size is that of the final
                // label.
                scaleLabel.Text = GetLabelText(stop);

                var textBlockSize = MeasureTextBlock(scaleLabel);
                scaleLabel.Margin = GetSwatchLabelMargin(marginOffset, swatchSize, textBlockSize);

                // determine where to show the next label - after this one plus the size of this one
                var labelStep = GetLabelStep(textBlockSize);
                var nextLabelPosition = marginOffset + labelStep;

                // we won't add a label if a different text version of the same one has been shown already
                // e.g. don't want two "999" labels one after another though the tooltips explain the difference.
                // use this as a check to make sure we never actually have the same string twice in a row.
                if (scaleLabel.Text != lastLabel || stop == _colorStops.Last())
                {
                    LabelHolder.Children.Add(scaleLabel);
                    lastLabelPosition = nextLabelPosition;
                    lastLabel = scaleLabel.Text;
                }

                i++;
            }
        }

        private string GetLabelText(ColorStop stop)
        {
            // The first stop is shown by its upper bound since it covers everything below it;
            // values under 0.1 use significant digits because N1 would print 0.0.
            if (stop == _colorStops.First())
            {
                if (stop.End == 0)
                {
                    return "0";
                }

                if (stop.End < 0.1)
                {
                    return "< " + stop.End.ToStringSigDigs();
                }

                return $"< {stop.End:N1}";
            }

            // The last stop is open-ended and shown by its lower bound.
            if (stop == _colorStops.Last())
            {
                return $"> {stop.Start:N1}";
            }

            return $"{stop.Start:N1}";
        }

        private string GetToolTip(ColorStop stop)
        {
            if (stop == _colorStops.Last())
            {
                return $"> {stop.Start:N3}";
            }

            if (stop == _colorStops.First())
            {
                return "< " + stop.End.ToStringSigDigs();
            }

            return $"{stop.Start:N3} - {stop.End:N3}";
        }

        private double GetLabelStep(Size labelSize)
        {
            if (Orientation == Orientation.Horizontal)
            {
                return labelSize.Width;
            }
            else
            {
                return labelSize.Height;
            }
        }
    }
}
