/*
 * Draws a row of small ellipses in a canvas from the markup and highlights one of them each time
 * Pulse is accepted, stepping the highlight along the row. The ellipses are built in the Loaded
 * handler, sized from Thickness and spread evenly across the control's width. Pulse is throttled:
 * it advances EventCount, which is both the highlight index and a public dependency property, then
 * resets every ellipse and fills the one at that index with HighlightFill. Pulses before the
 * control loads still advance the count but draw nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.IdentityModel.Tokens;

namespace ELREVEX.Views.Shared
{
    public partial class PulseIndicatorBig : UserControl
    {
        /// <summary>
        /// Blips must hold exactly this many ellipses once loaded, because Pulse indexes from 0 to
        /// BlipCount-1.
        /// </summary>
        protected int BlipCount = 7;
        protected List<Ellipse> Blips = new List<Ellipse>();

        /// <summary>
        /// Starts at MinValue so the first Pulse always passes the throttle.
        /// </summary>
        protected DateTime LastPulseTime = DateTime.MinValue;

        public PulseIndicatorBig()
        {
            this.InitializeComponent();

            this.DefaultFill = Brushes.Silver;
            this.HighlightFill = Brushes.Orange;

            this.Loaded += this.PulseIndicatorBig_Loaded;
        }

        public Brush DefaultFill { get; set; }
        public Brush HighlightFill { get; set; }

        private void PulseIndicatorBig_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree, so the list
            // and the canvas are rebuilt from empty instead of being appended to.
            this.Blips = new List<Ellipse>();
            this.BlipHolder.Children.Clear();

            for (int i = 0; i < BlipCount; i++)
            {
                var blip = new Ellipse
                {
                    Width = this.Thickness,
                    Height = this.Thickness,
                    Fill = this.DefaultFill
                };

                this.Blips.Add(blip);
                this.BlipHolder.Children.Add(blip);
                // For example, with seven blips and an ActualWidth of 140, the blips sit at left
                // 0, 20, 40 and so on up to 120. Horizontal spacing uses this control's width,
                // while vertical centring uses the canvas height.
                Canvas.SetLeft(blip, i * this.ActualWidth / BlipCount);
                Canvas.SetTop(blip, (this.BlipHolder.ActualHeight - this.Thickness) / 2);
            }
        }

        public static readonly DependencyProperty EventCountProperty = DependencyProperty.Register(
            name: nameof(EventCount),
            propertyType: typeof(int),
            ownerType: typeof(PulseIndicatorBig),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 0,
                flags: FrameworkPropertyMetadataOptions.None,
                propertyChangedCallback: OnEventCountChanged
            )
        );

        public int EventCount
        {
            get => (int)GetValue(EventCountProperty);
            set => SetValue(EventCountProperty, value);
        }

        private static void OnEventCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PulseIndicatorBig)d).OnEventCountChanged(e);
        protected virtual void OnEventCountChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public void Pulse()
        {
            // Calls within 200 ms of the last accepted one are dropped entirely, so EventCount
            // does not advance either.
            if (DateTime.UtcNow - this.LastPulseTime < TimeSpan.FromMilliseconds(200))
                return;

            this.LastPulseTime = DateTime.UtcNow;
            // Wraps into the range 0 to BlipCount-1 so the value can index Blips; with seven
            // blips, 6 + 1 becomes 0. The setter goes through the dependency property and runs its
            // change hook.
            this.EventCount = (this.EventCount + 1) % this.BlipCount;

            // Before Loaded runs, Blips is the empty list set by the field initialiser, so only
            // the count moves.
            if (this.Blips.IsNullOrEmpty())
                return;

            // Every blip is reset first, so exactly one ellipse is highlighted afterwards. Sizes
            // are re-applied here too, which is where a changed Thickness first shows.
            for (int i = 0; i < this.BlipCount; i++)
            {
                this.Blips[i].Width = this.Thickness;
                this.Blips[i].Height = this.Thickness;
                this.Blips[i].Fill = this.DefaultFill;
            }

            var size = this.Thickness;

            var blip = this.Blips[this.EventCount];
            blip.Width = size;
            blip.Height = size;
            blip.Fill = this.HighlightFill;

            Canvas.SetTop(blip, (this.BlipHolder.ActualHeight - size) / 2);
        }

        /// <summary>
        /// Registered under the name Thickness, so markup and bindings refer to Thickness. The
        /// default must be a double literal to match the property type. Its change hook is empty,
        /// so a new value only takes effect at the next accepted Pulse.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            name: nameof(Thickness),
            propertyType: typeof(double),
            ownerType: typeof(PulseIndicatorBig),
            typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: 3.0,
                flags: FrameworkPropertyMetadataOptions.None,
                propertyChangedCallback: OnStrokeThicknessChanged
            )
        );

        public double Thickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PulseIndicatorBig)d).OnStrokeThicknessChanged(e);
        protected virtual void OnStrokeThicknessChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
