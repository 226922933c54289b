/*
 * Draws a pulsing indicator by shifting the dash pattern of the GreenPath element in the markup.
 * Each Pulse call steps EventCount, and its change callback copies the count into the path's
 * StrokeDashOffset so the dashes appear to move. The default dash array is 1 and 1.3333 with a
 * stroke thickness of 3. Changing StrokeThickness resets the path's start cap to Square.
 * StrokeLineCap has no change callback here, so setting it only stores the value for whatever
 * binds to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for PulseIndicator.xaml
    /// </summary>
    public partial class PulseIndicator
    {
        #region Dependency Properties

        public static readonly DependencyProperty EventCountProperty =
            DependencyProperty.Register("EventCount", typeof(int), 
            typeof(PulseIndicator),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnEventCountChanged));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double),
            typeof(PulseIndicator),
            new FrameworkPropertyMetadata(3.0, FrameworkPropertyMetadataOptions.None, OnStrokeThicknessChanged));

        /// <summary>
        /// Dash and gap lengths are in units of stroke thickness, so at the default thickness of 3
        /// one repeat of dash and gap spans about 7 device-independent pixels.
        /// </summary>
        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyProperty.Register(
                nameof(StrokeDashArray), typeof(DoubleCollection), 
                typeof(PulseIndicator),
                new FrameworkPropertyMetadata(
                    new DoubleCollection(new []{1, 1.3333}), 
                    FrameworkPropertyMetadataOptions.None, 
                    OnStrokeDashArrayChanged));
        public static readonly DependencyProperty StrokeLineCapProperty =
            DependencyProperty.Register(nameof(StrokeLineCap), 
                typeof(PenLineCap), 
                typeof(PulseIndicator),
                new FrameworkPropertyMetadata(
                    PenLineCap.Square));

        #endregion

        #region Constructors

        public PulseIndicator()
        {
            InitializeComponent();
        }
        #endregion

        public int EventCount
        {
            get { return (int)GetValue(EventCountProperty); }
            set { SetValue(EventCountProperty, value); }
        }

        private static void OnEventCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (PulseIndicator)d;
            source.OnEventCountChanged(e);
        }

        protected virtual void OnEventCountChanged(DependencyPropertyChangedEventArgs e)
        {
            // The offset is in the same thickness units as the dash array, so each step moves the
            // pattern one stroke width along the path.
            GreenPath.StrokeDashOffset = EventCount;
        }


        public void Pulse()
        {
            // The C# remainder keeps the sign of the dividend, so from 0 the count runs 0, -1, -2,
            // then -3 % 3 gives 0 again. A count set externally to 5 gives 4 % 3 = 1, then 0, then
            // joins the same cycle.
            EventCount = (EventCount - 1)%3;
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (PulseIndicator)d;
            source.OnStrokeThicknessChanged(e);
        }
        protected virtual void OnStrokeThicknessChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only the start cap is reset here, and it is always set to Square whatever the new
            // thickness is.
            GreenPath.StrokeStartLineCap = PenLineCap.Square;
        }

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        private static void OnStrokeDashArrayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (PulseIndicator)d;
            source.OnStrokeDashArrayChanged(e);
        }

        protected virtual void OnStrokeDashArrayChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public PenLineCap StrokeLineCap
        {
            get { return (PenLineCap)GetValue(StrokeLineCapProperty); }
            set { SetValue(StrokeLineCapProperty, value); }
        }
    }
}
