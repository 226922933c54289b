/*
 * Exposes a power-of-ten scale control in which Value is an exponent that divides Extent, giving
 * ExtendedValue = Extent / 10^Value, which is then formatted into ExtendedValueString with
 * StringFormat. Changes flow through the dependency property callbacks: a change to Value or
 * Extent calls UpdateExtendedValue, which sets ExtendedValue. That change in turn fires its own
 * callback, which refreshes ExtendedValueString. A change to StringFormat only reformats the
 * existing ExtendedValue. Minimum and Maximum carry default bounds of -10 and 10, but nothing in
 * this class clamps Value to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace ELREVEX.Views.MagPlot
{
    public partial class ScaleSlider : UserControl
    {
        public ScaleSlider()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value defaults to 0, and Extent also defaults to 0, so ExtendedValue stays 0 until one
        /// of them changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata(0.0, OnValueChanged));

        /// <summary>
        /// Each static callback casts the owner and forwards to a protected virtual instance
        /// method, so subclasses can hook the change by overriding.
        /// </summary>
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnValueChanged(e);
        }

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateExtendedValue();
        }
        
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        /// <summary>
        /// The default "#.#" is a custom numeric format with at most one decimal place, which
        /// ExtendedValue.ToString applies on every reformat.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata("#.#", OnStringFormatChanged));

        static void OnStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnStringFormatChanged(e);
        }
        
        protected virtual void OnStringFormatChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateExtendedValueString();
        }

        public double ExtendedValue
        {
            get { return (double)GetValue(ExtendedValueProperty); }
            set { SetValue(ExtendedValueProperty, value); }
        }

        public static readonly DependencyProperty ExtendedValueProperty =
            DependencyProperty.Register("ExtendedValue", typeof(double), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata(0.0, OnExtendedValueChanged));

        static void OnExtendedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnExtendedValueChanged(e);
        }

        protected virtual void OnExtendedValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateExtendedValueString();
        }

        public double Extent
        {
            get { return (double)GetValue(ExtentProperty); }
            set { SetValue(ExtentProperty, value); }
        }

        public static readonly DependencyProperty ExtentProperty =
            DependencyProperty.Register("Extent", typeof(double), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata(0.0, OnExtentChanged));

        static void OnExtentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnExtentChanged(e);
        }

        /// <summary>
        /// A new Extent rescales ExtendedValue in the same way as a new exponent does.
        /// </summary>
        protected virtual void OnExtentChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateExtendedValue();
        }

        public string ExtendedValueString
        {
            get { return (string)GetValue(ExtendedValueStringProperty); }
            set { SetValue(ExtendedValueStringProperty, value); }
        }

        public static readonly DependencyProperty ExtendedValueStringProperty =
            DependencyProperty.Register("ExtendedValueString", typeof(string), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata("", OnExtendedValueStringChanged));

        static void OnExtendedValueStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnExtendedValueStringChanged(e);
        }

        /// <summary>
        /// This is an empty hook; nothing here reacts to the formatted string changing.
        /// </summary>
        protected virtual void OnExtendedValueStringChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private void UpdateExtendedValueString()
        {
            // This uses the current culture. WPF raises the ExtendedValue callback only when the
            // value actually changes, so setting the same number again does not reformat.
            ExtendedValueString = ExtendedValue.ToString(StringFormat);
        }

        private void UpdateExtendedValue()
        {
            // For example, Value 2 and Extent 500 give 500 / 100 = 5, and Value -1 gives 500 * 10
            // = 5000. Negative exponents enlarge the extent and positive ones shrink it, and an
            // Extent of 0 always yields 0.
            ExtendedValue = (1 / Math.Pow(10, Value)) * Extent;
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum have empty change hooks, so changing them triggers no recalculation
        /// here.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata(-10.0, OnMinimumChanged));

        static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnMinimumChanged(e);
        }

        protected virtual void OnMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ScaleSlider), 
                new FrameworkPropertyMetadata(10.0, OnMaximumChanged));

        static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleSlider)d).OnMaximumChanged(e);
        }

        protected virtual void OnMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
