/*
 * Shows a distance value in metres, colouring it red, yellow or transparent against two
 * thresholds. Every input that can change the picture funnels into UpdateDisplay: the
 * IndicatedValue change callback, the two threshold setters, IsEnabled changes and Loaded.
 * UpdateDisplay writes the formatted number into the Text dependency property and recolours the
 * control background and three named text elements. The relative order of GoodThreshold and
 * BadThreshold decides whether small or large values count as good.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    public partial class DistanceIndicatorSmall : UserControl
    {
        #region constructors
        public DistanceIndicatorSmall()
        {
            // Named elements such as ValueTextBlock and UnitLabel exist only after this call, so
            // it must run before anything that can reach UpdateDisplay.
            InitializeComponent();
            IsEnabledChanged += DistanceIndicatorSmall_IsEnabledChanged;
            // A dependency property's change callback does not fire while IndicatedValue keeps its
            // default 0.0, so this handler applies the first colouring and replaces the " - "
            // default text.
            Loaded += DistanceIndicatorSmall_Loaded;
        }
        #endregion constructors

        #region event handlers
        private void DistanceIndicatorSmall_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDisplay(IndicatedValue);
        }

        /// <summary>
        /// While disabled, UpdateDisplay returns early, so re-enabling is what restores the value's
        /// proper colours.
        /// </summary>
        private void DistanceIndicatorSmall_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateDisplay(IndicatedValue);
        }
        #endregion event handlers

        #region dependency properties
        /// <summary>
        /// A changed value goes through the static callback to UpdateDisplay, which reads
        /// e.NewValue rather than the property.
        /// </summary>
        public static readonly DependencyProperty IndicatedValueProperty = DependencyProperty.Register(
            nameof(IndicatedValue),
            typeof(double),
            typeof(DistanceIndicatorSmall),
            new FrameworkPropertyMetadata(
                0.0,
                OnIndicatedValueChanged
            )
        );
        #endregion dependency properties

        #region properties
        /// <summary>
        /// Both thresholds default to 0.0. With equal thresholds, IsGood and IsBad both return
        /// false, so every non-NaN value is drawn with the medium colours.
        /// </summary>
        private double badThreshold;
        private double goodThreshold;
        public double GoodThreshold
        {
            get
            {
                return goodThreshold;
            }
            set
            {
                goodThreshold = value;
                // The display is redrawn at once with the current value, so setting the two
                // thresholds one after the other can briefly show an intermediate state.
                UpdateDisplay(IndicatedValue);
            }
        }

        public double BadThreshold
        {
            get
            {
                return badThreshold;
            }
            set
            {
                badThreshold = value;
                UpdateDisplay(IndicatedValue);
            }
        }
        #endregion properties

        #region fields
        private Brush badBrush = Brushes.Red;
        private Brush badBrushForeground = Brushes.White;

        /// <summary>
        /// A transparent good background lets whatever is behind the control show through in the
        /// good state.
        /// </summary>
        private Brush goodBrush = Brushes.Transparent;
        private Brush goodBrushForeground = Brushes.White;

        private Brush mediumBrush = Brushes.Yellow;
        private Brush mediumBrushForeground = Brushes.Black;

        private Brush labelBrushForeground = Brushes.White;

        private Brush disabledBrush = Brushes.Transparent;
        private Brush disabledBrushForeground = Brushes.LightGray;
        #endregion fields

        #region brushes
        private Brush GoodBrush
        {
            get { return goodBrush; }
            set { goodBrush = value; }
        }

        private Brush MediumBrush
        {
            get { return mediumBrush; }
            set { mediumBrush = value; }
        }

        private Brush BadBrush
        {
            get { return badBrush; }
            set { badBrush = value; }
        }
        #endregion brushes

        #region the display code
        private static void OnIndicatedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (DistanceIndicatorSmall)d;
            item.OnIndicatedValueChanged(e);
        }

        protected virtual void OnIndicatedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateDisplay((double)e.NewValue);
        }

        private void ShowDisabled()
        {
            Background = disabledBrush;
            ValueTextBlock.Foreground = disabledBrushForeground;
            UnitLabel.Foreground = disabledBrushForeground;
            DimensionLabel.Foreground = disabledBrushForeground;
        }


        private void UpdateDisplay(double newValue)
        {
            // The disabled state leaves Text and UnitLabel.Text as they were and only greys the
            // colours.
            if (!IsEnabled)
            {
                ShowDisabled();
                return;
            }

            // NaN cannot be compared against the thresholds, so it gets the bad background, the
            // NaN placeholder text and a blank unit.
            if(double.IsNaN(newValue))
            {
                Text = Infrastructure.Utils.NaNString;    
                Background = BadBrush;
                UnitLabel.Text = " ";
                ValueTextBlock.Foreground = badBrushForeground;
                UnitLabel.Foreground = labelBrushForeground;
                DimensionLabel.Foreground = labelBrushForeground;
                return;
            }

            // Formats to one decimal using the current culture, e.g. 3.14 becomes "3.1" and 12
            // becomes "12.0".
            Text = newValue.ToString("0.0");
            UnitLabel.Text = "m";
            UnitLabel.Foreground = labelBrushForeground;
            // These reset the label colours before the branch, so a later branch can override
            // them.
            DimensionLabel.Foreground = labelBrushForeground;

            // Bad is checked first and wins. Example with GoodThreshold 5 and BadThreshold 10: 12
            // is bad, 3 is good, and 7 falls through to medium.
            if(IsBad(newValue, GoodThreshold, BadThreshold))
            {
                Background = BadBrush;
                ValueTextBlock.Foreground = badBrushForeground;
                DimensionLabel.Foreground = badBrushForeground;
                UnitLabel.Foreground = badBrushForeground;
            }
            else if(IsGood(newValue, GoodThreshold, BadThreshold))
            {
                Background = GoodBrush;
                ValueTextBlock.Foreground = goodBrushForeground;
                UnitLabel.Foreground = goodBrushForeground;
                DimensionLabel.Foreground = goodBrushForeground;
            }
            else
            {
                Background = MediumBrush;
                ValueTextBlock.Foreground = mediumBrushForeground;
                UnitLabel.Foreground = mediumBrushForeground;
                DimensionLabel.Foreground = mediumBrushForeground;
            }
        }
        private bool IsBetween(double value, double goodThreshold, double badThreshold)
        {
            return !IsGood(value, goodThreshold, badThreshold) && !IsBad(value, goodThreshold, badThreshold);
        }

        /// <summary>
        /// A bad threshold below the good one means large values are good. Example with good 10 and
        /// bad 5: 11 is good and 4 is bad.
        /// </summary>
        private bool IsGood(double value, double goodThreshold, double badThreshold)
        {
            bool smallIsGoodScenario = goodThreshold < badThreshold;
            if (badThreshold < goodThreshold)
            {
                return value > GoodThreshold;
            }
            else if (smallIsGoodScenario)
            {
                return value < GoodThreshold;
            }
            else
            {
                // This branch is reached when the thresholds are equal, or when a comparison with
                // NaN fails.
                return false;
            }
        }

        private bool IsBad(double value, double goodThreshold, double badThreshold)
        {
            bool smallIsGoodScenario = goodThreshold < badThreshold;
            if (badThreshold < goodThreshold)
            {
                return value < BadThreshold;
            }
            else if (smallIsGoodScenario)
            {
                return value > BadThreshold;
            }
            else
            {
                return false;
            }
        }

        public double IndicatedValue
        {
            get { return (double)GetValue(IndicatedValueProperty); }
            set { SetValue(IndicatedValueProperty, value); }
        }
        #endregion the display code

        /// <summary>
        /// Holds the displayed string and is set only by UpdateDisplay here. The default " - "
        /// remains until the first update.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(DistanceIndicatorSmall),
            new FrameworkPropertyMetadata(
                " - ",
                OnTextChanged
            )
        );
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (DistanceIndicatorSmall)d;
            item.OnTextChanged(e);
        }

        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label),
            typeof(string),
            typeof(DistanceIndicatorSmall),
            new FrameworkPropertyMetadata(
                "",
                OnLabelChanged
            )
        );

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (DistanceIndicatorSmall)d;
            item.OnLabelChanged(e);
        }

        protected virtual void OnLabelChanged(DependencyPropertyChangedEventArgs e)
        {
            // Copies the new label straight into DimensionLabel. The default "" never triggers
            // this callback.
            DimensionLabel.Text = Label;
        }
    }
}
