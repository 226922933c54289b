/*
 * A measurement overlay whose one displayed text, StringValue, is rewritten from two sources. A
 * Value change divides the control's height by Value and formats the result with StringFormat. A
 * TimelineSpan change writes the span's tidy text once it differs by more than 300 ms from the
 * span last shown. It has no orientation property, so its layout comes from its markup alone.
 * Show, Hide and IsShowing toggle it, and ShowAndFadeOut replays a storyboard fetched from
 * resources during construction.
 */
namespace ELREVEX.Views.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

/// <summary>
/// Interaction logic for GhostScaleControlH.xaml
/// </summary>
public partial class GhostScaleControlH : UserControl
{
    #region Dependency Properties

    /// <summary>
    /// Units is stored only; OnUnitsChanged does nothing unless a subclass overrides it.
    /// </summary>
    public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
       "Units",
       typeof(string),
       typeof(GhostScaleControlH),
       new FrameworkPropertyMetadata("", OnUnitsChanged));

    public string Units
    {
        get => (string)GetValue(UnitsProperty);
        set => SetValue(UnitsProperty, value);
    }

    private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GhostScaleControlH)d).OnUnitsChanged(e);
    }

    protected virtual void OnUnitsChanged(DependencyPropertyChangedEventArgs e) { }

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
       "Value",
       typeof(double),
       typeof(GhostScaleControlH),
       new FrameworkPropertyMetadata(1.0d, OnValueChanged));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GhostScaleControlH)d).OnValueChanged(e);
    }

    protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
    {
        // The text is ActualHeight divided by Value: Value 4 with ActualHeight 50 gives 12.5,
        // shown as "12.5". Before layout ActualHeight is 0, which yields "0.0", and Value 0 gives
        // infinity instead of an exception.
        StringValue = ((1 / Value) * ActualHeight).ToString(StringFormat);
    }

    /// <summary>
    /// Value and TimelineSpan changes both write this property, so the most recent of the two wins.
    /// </summary>
    public static readonly DependencyProperty StringValueProperty = DependencyProperty.Register(
       "StringValue",
       typeof(string),
       typeof(GhostScaleControlH),
       new FrameworkPropertyMetadata(
          "",
          OnStringValueChanged,
          CoerceStringValueValue));

    public string StringValue
    {
        get => (string)GetValue(StringValueProperty);
        set => SetValue(StringValueProperty, value);
    }

    private static void OnStringValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GhostScaleControlH)d).OnStringValueChanged(e);
    }

    protected virtual void OnStringValueChanged(DependencyPropertyChangedEventArgs e) { }

    /// <summary>
    /// Returns the incoming value untouched, so no string is rejected or altered.
    /// </summary>
    private static object CoerceStringValueValue(DependencyObject d, object value)
    {
        return (value);
    }

    /// <summary>
    /// A new StringFormat is not applied to the current text; it is used the next time Value
    /// changes.
    /// </summary>
    public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
       "StringFormat",
       typeof(string),
       typeof(GhostScaleControlH),
       new FrameworkPropertyMetadata("0.0", OnStringFormatChanged));

    public string StringFormat
    {
        get => (string)GetValue(StringFormatProperty);
        set => SetValue(StringFormatProperty, value);
    }

    /// <summary>
    /// Called when StringFormat is changed on a (GhostScaleControlH) object.
    /// </summary>
    /// <param name="d">
    /// The (GhostScaleControlH) on which the property has changed value.
    /// </param>
    /// <param name="e">
    /// Event data that is issued by any event that tracks changes to the effective value of this property.
    /// </param>
    private static void OnStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GhostScaleControlH)d).OnStringFormatChanged(e);
    }

    /// <summary>
    /// Called when StringFormat is changed on a (GhostScaleControlH) object.
    /// </summary>
    /// <param name="e">
    /// Event data that is issued by any event that tracks changes to the effective value of this property.
    /// </param>
    protected virtual void OnStringFormatChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public static readonly DependencyProperty TimelineSpanProperty = DependencyProperty.Register(
      "TimelineSpan",
      typeof(TimeSpan),
      typeof(GhostScaleControlH),
      new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnTimelineSpanChanged));

    public TimeSpan TimelineSpan
    {
        get => (TimeSpan)GetValue(TimelineSpanProperty);
        set => SetValue(TimelineSpanProperty, value);
    }

    private static void OnTimelineSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GhostScaleControlH)d).OnTimelineSpanChanged(e);
    }

    protected virtual void OnTimelineSpanChanged(DependencyPropertyChangedEventArgs e)
    {
        TimeSpan newSpan = (TimeSpan)e.NewValue;
        // Duration takes the absolute difference. Because it is measured from shownSpan rather
        // than from the previous value, small steps accumulate: 5.0, 5.2 and then 5.35 s updates
        // the label at 5.35 s, which is 350 ms from the shown 5.0 s.
        TimeSpan delta = (newSpan - shownSpan).Duration();
        // Span changes of 300 ms or less from the shown span are ignored, so going from 10.0 s to
        // 10.2 s keeps the old label.
        if (delta > TimeSpan.FromMilliseconds(300))
        {
            string str = newSpan.ToTidyString();
            // shownSpan starts at TimeSpan.Zero, so spans within 300 ms of zero never replace the
            // initial text.
            shownSpan = newSpan;
            StringValue = str;
        }
    }
    #endregion

    #region Constructor

    public GhostScaleControlH()
    {
        InitializeComponent();
        // FindResource throws when the key is missing, so the markup must provide FadeStoryboard;
        // it is looked up once and reused.
        FadeOutStoryboard = (Storyboard)FindResource("FadeStoryboard");
    }

    #endregion

    #region Fields

    private Storyboard FadeOutStoryboard;

    private TimeSpan shownSpan;

    #endregion

    #region Properties

    public bool IsShowing
    {
        // False when the control is collapsed or hidden, or has zero opacity; the setter simply
        // calls Show or Hide.
        get => Visibility == Visibility.Visible && Opacity > 0;

        set
        {
            if (value)
                Show();
            else
                Hide();
        }
    }

    #endregion



    #region Public Methods
    public void Show()
    {
        Visibility = Visibility.Visible;
        Opacity = 0.8;
    }

    public void Hide()
    {
        // Only Visibility changes here; Show restores Opacity to 0.8 on the next call.
        Visibility = Visibility.Collapsed;
    }

    public void ShowAndFadeOut()
    {
        // FillBehavior.Stop makes the animated properties fall back to their own values when the
        // storyboard completes.
        FadeOutStoryboard.FillBehavior = FillBehavior.Stop;
        FadeOutStoryboard.Begin();
    }
    #endregion

}
