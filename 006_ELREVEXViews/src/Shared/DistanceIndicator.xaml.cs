/*
 * Shows a distance in metres, coloured by how it compares with two thresholds, next to a label and
 * one of three arrow images. Setting IndicatedValue or either threshold runs UpdateDisplay, which
 * writes the formatted value through the Text property into ValueTextBlock and picks the good,
 * medium or bad brush. The thresholds and brushes are plain properties, not dependency properties,
 * so they cannot be binding targets, and a replaced brush shows only on the next update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Shared;

public partial class DistanceIndicator : UserControl
{
    #region Members
    /// <summary>
    /// Both thresholds start at 0. Equal thresholds make every number neither good nor bad, so
    /// until they are set each non-NaN value is drawn with the medium brush.
    /// </summary>
    double badThreshold;

    double goodThreshold;

    Brush badBrush = Brushes.Red;

    Brush goodBrush = Brushes.Black;

    Brush mediumBrush = Brushes.Orange;
    #endregion

    #region Constructor
    public DistanceIndicator()
    {
        InitializeComponent();
    }
    #endregion

    #region Properties

    #region Indicator Thresholds
    public double GoodThreshold
    {
        get => goodThreshold;
        set
        {
            goodThreshold = value;
            UpdateDisplay(IndicatedValue);
        }
    }

    public double BadThreshold
    {
        get => badThreshold;
        set
        {
            badThreshold = value;
            UpdateDisplay(IndicatedValue);
        }
    }
    #endregion

    #region Indicator Brushes
    public Brush GoodBrush
    {
        get => goodBrush;
        set => goodBrush = value;
    }

    public Brush MediumBrush
    {
        get => mediumBrush;
        set => mediumBrush = value;
    }

    public Brush BadBrush
    {
        get => badBrush;
        set => badBrush = value;
    }
    #endregion

    #region Arrow
    /// <summary>
    /// The default is Both, but WPF does not call the change callback for a default value, so the
    /// images keep their markup visibility until Arrow is set to another value.
    /// </summary>
    public static readonly DependencyProperty ArrowProperty =
        DependencyProperty.Register(
        "Arrow", typeof(ArrowDirection), typeof(DistanceIndicator),
        new FrameworkPropertyMetadata(ArrowDirection.Both,
                 new PropertyChangedCallback(OnArrowChanged)));

    public ArrowDirection Arrow
    {
        get => (ArrowDirection)GetValue(ArrowProperty);
        set => SetValue(ArrowProperty, value);
    }

    private static void OnArrowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DistanceIndicator)d).OnArrowChanged(e);
    }

    protected virtual void OnArrowChanged(DependencyPropertyChangedEventArgs e)
    {
        SetArrowDirection((ArrowDirection)e.NewValue);
    }

    private void SetArrowDirection(ArrowDirection arrowDirection)
    {
        HideGradients();

        // All three images are hidden first so that at most one is visible afterwards; None or any
        // unlisted value leaves all of them hidden.
        altitudeImage.Visibility = Visibility.Hidden;
        depthImage.Visibility = Visibility.Hidden;
        bottomImage.Visibility = Visibility.Hidden;

        switch (arrowDirection)
        {
            case ArrowDirection.Up:
                altitudeImage.Visibility = Visibility.Visible;
                break;
            case ArrowDirection.Down:
                depthImage.Visibility = Visibility.Visible;
                break;
            case ArrowDirection.Both:
                bottomImage.Visibility = Visibility.Visible;
                break;
            case ArrowDirection.None:
            default:
                break;

        }
    }

    private void HideGradients()
    {
    }
    #endregion

    #region IndicatedValue
    public double IndicatedValue
    {
        get => (double)GetValue(IndicatedValueProperty);
        set => SetValue(IndicatedValueProperty, value);
    }

    public static readonly DependencyProperty IndicatedValueProperty =
        DependencyProperty.Register(
        "IndicatedValue", typeof(double), typeof(DistanceIndicator),
        new FrameworkPropertyMetadata(0d,
                 new PropertyChangedCallback(OnIndicatedValueChanged)));

    private static void OnIndicatedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DistanceIndicator)d).OnIndicatedValueChanged(e);
    }

    protected virtual void OnIndicatedValueChanged(
        DependencyPropertyChangedEventArgs e)
    {
        UpdateDisplay((double)e.NewValue);
    }

    void UpdateDisplay(double newValue)
    {
        // NaN shows Utils.NaNString with no unit in the bad brush and skips the threshold tests.
        // Those tests would otherwise class NaN as neither good nor bad, because every comparison
        // with NaN is false.
        if (double.IsNaN(newValue))
        {
            Text = Utils.NaNString;
            UnitLabel.Text = "";
            ValueTextBlock.Foreground = BadBrush;
            return;
        }

        // ToString uses the current culture without rounding, so 12.5 shows as "12.5" or "12,5"
        // depending on culture; the unit is always metres.
        Text = newValue.ToString();
        UnitLabel.Text = "m";

        // With GoodThreshold 5 and BadThreshold 20, the value 3 is good (black), 10 is medium
        // (orange) and 25 is bad (red). The values 5 and 20 themselves are medium because both
        // tests are strict.
        if (IsBad(newValue, GoodThreshold, BadThreshold))
        {
            ValueTextBlock.Foreground = BadBrush;
        }
        else
        {
            if (IsGood(newValue, GoodThreshold, BadThreshold))
            {
                ValueTextBlock.Foreground = GoodBrush;
            }
            else
            {
                ValueTextBlock.Foreground = MediumBrush;
            }
        }
    }

    bool IsBetween(double value, double goodThreshold, double badThreshold)
    {
        return !IsGood(value, goodThreshold, badThreshold) && !IsBad(value, goodThreshold, badThreshold);
    }

    bool IsGood(double value, double goodThreshold, double badThreshold)
    {
        // When good is below bad, values under GoodThreshold are good; when good is above bad,
        // values over it are good; equal thresholds make nothing good. The comparison reads the
        // GoodThreshold property rather than the parameter, and every call here passes that same
        // value.
        bool smallValuesAreGood = goodThreshold < badThreshold;
        return
            (goodThreshold > badThreshold && value > GoodThreshold) ||
            (smallValuesAreGood && value < GoodThreshold);
    }

    bool IsBad(double value, double goodThreshold, double badThreshold)
    {
        // The mirror of IsGood: when BadThreshold is the larger threshold, values above it are
        // bad; when it is the smaller, values below it are bad; when the two are equal, nothing is
        // bad.
        bool smallValuesAreBad = goodThreshold > badThreshold;
        return
            (badThreshold > goodThreshold && value > BadThreshold) ||
            (smallValuesAreBad && value < BadThreshold);
    }
    #endregion

    #region Text
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// The default " - " is not pushed through the callback, so ValueTextBlock shows its markup
    /// text until the first different value arrives.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
        "Text", typeof(string), typeof(DistanceIndicator),
        new FrameworkPropertyMetadata(" - ",
                 new PropertyChangedCallback(OnTextChanged)));

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DistanceIndicator)d).OnTextChanged(e);
    }

    protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
    {
        ValueTextBlock.Text = Text;
    }
    #endregion

    #region Label
    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(
        "Label", typeof(string), typeof(DistanceIndicator),
        new FrameworkPropertyMetadata("",
                 new PropertyChangedCallback(OnLabelChanged)));

    private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DistanceIndicator)d).OnLabelChanged(e);
    }

    protected virtual void OnLabelChanged(DependencyPropertyChangedEventArgs e)
    {
        DimensionLabel.Text = Label;
    }
    #endregion

    #endregion
}
