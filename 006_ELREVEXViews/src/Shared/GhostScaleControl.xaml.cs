/*
 * A measurement overlay whose one label, StringValue, is written from two sources. A Value change
 * divides the control's height by Value and formats the result with StringFormat. A TimelineSpan
 * change writes the span's tidy text once it moves more than 300 ms from the span last shown.
 * Orientation decides which of two dimension lines is visible and how the scale is aligned. Show,
 * Hide and IsShowing toggle the overlay, and ShowAndFadeOut plays a storyboard that the
 * constructor looks up from resources.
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
/// Interaction logic for GhostScaleControl.xaml
/// </summary>
public partial class GhostScaleControl : UserControl
{
   #region Dependency Properties

   /// <summary>
   /// Units only stores text, and its change hook is empty, so a subclass must override
   /// OnUnitsChanged to react to it.
   /// </summary>
   public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
      "Units",
      typeof(string),
      typeof(GhostScaleControl),
      new FrameworkPropertyMetadata("", OnUnitsChanged));

   public string Units
   {
      get => (string)GetValue(UnitsProperty);
      set => SetValue(UnitsProperty, value);
   }

   private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((GhostScaleControl)d).OnUnitsChanged(e);
   }

   protected virtual void OnUnitsChanged(DependencyPropertyChangedEventArgs e) { }

   public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value",
      typeof(double),
      typeof(GhostScaleControl),
      new FrameworkPropertyMetadata(1.0d, OnValueChanged));

   public double Value
   {
      get => (double)GetValue(ValueProperty);
      set => SetValue(ValueProperty, value);
   }

   private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((GhostScaleControl)d).OnValueChanged(e);
   }

   protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
   {
      // The label is ActualHeight divided by Value: Value 2 and ActualHeight 100 give 50, shown as
      // "50.0" with the default format. Before the first layout ActualHeight is 0, so the label
      // reads "0.0". A Value of 0 makes 1 / Value infinity rather than throwing.
      StringValue = ((1 / Value) * ActualHeight).ToString(StringFormat);
   }

   /// <summary>
   /// StringValue is shared output: both Value and TimelineSpan changes overwrite it, so whichever
   /// changed last decides the displayed text.
   /// </summary>
   public static readonly DependencyProperty StringValueProperty = DependencyProperty.Register(
      "StringValue",
      typeof(string),
      typeof(GhostScaleControl),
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
      ((GhostScaleControl)d).OnStringValueChanged(e);
   }

   protected virtual void OnStringValueChanged(DependencyPropertyChangedEventArgs e) { }

   /// <summary>
   /// The coerce callback returns the value unchanged, so any string, null included, is accepted as
   /// set.
   /// </summary>
   private static object CoerceStringValueValue(DependencyObject d, object value)
   {
      return (value);
   }

   /// <summary>
   /// Changing StringFormat does not reformat StringValue by itself; the new format only takes
   /// effect on the next Value change.
   /// </summary>
   public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
      "StringFormat",
      typeof(string),
      typeof(GhostScaleControl),
      new FrameworkPropertyMetadata("0.0", OnStringFormatChanged));

   public string StringFormat
   {
      get => (string)GetValue(StringFormatProperty);
      set => SetValue(StringFormatProperty, value);
   }

   /// <summary>
   /// Called when StringFormat is changed on a (GhostScaleControl) object.
   /// </summary>
   /// <param name="d">
   /// The (GhostScaleControl) on which the property has changed value.
   /// </param>
   /// <param name="e">
   /// Event data that is issued by any event that tracks changes to the effective value of this property.
   /// </param>
   private static void OnStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((GhostScaleControl)d).OnStringFormatChanged(e);
   }

   /// <summary>
   /// Called when StringFormat is changed on a (GhostScaleControl) object.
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
      typeof(GhostScaleControl),
      new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnTimelineSpanChanged));

   public TimeSpan TimelineSpan
   {
      get => (TimeSpan)GetValue(TimelineSpanProperty);
      set => SetValue(TimelineSpanProperty, value);
   }

   private static void OnTimelineSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((GhostScaleControl)d).OnTimelineSpanChanged(e);
   }

   protected virtual void OnTimelineSpanChanged(DependencyPropertyChangedEventArgs e)
   {
      TimeSpan newSpan = (TimeSpan)e.NewValue;
      // Duration makes the difference absolute, so shrinking spans count like growing ones. The
      // comparison is against shownSpan, the last span actually displayed, so small steps add up:
      // 10.0, then 10.2, then 10.4 s updates at 10.4 s, which is 400 ms from the shown 10.0 s.
      TimeSpan delta = (newSpan - shownSpan).Duration();
      // Span changes of 300 ms or less from the shown span leave the text as it was, so small moves do not redraw the
      // label. Going from 10.0 s to 10.2 s keeps the old text, while going to 10.5 s updates it.
      if (delta > TimeSpan.FromMilliseconds(300))
      {
         string str = newSpan.ToTidyString();
         // shownSpan starts at TimeSpan.Zero, the same as the property default, so a first span
         // within 300 ms of zero leaves StringValue as it was.
         shownSpan = newSpan;
         StringValue = str;
      }
   }

   /// <summary>
   /// The default is Vertical, and no change callback fires for a default value, so the constructor
   /// applies that layout itself.
   /// </summary>
   public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
        "Orientation",
        typeof(Orientation),
        typeof(GhostScaleControl),
        new FrameworkPropertyMetadata(Orientation.Vertical,OnOrientationChanged));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

   private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((GhostScaleControl)d).OnOrientationChanged(e);
   }

   protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
   {
      SetOrientation();
   }

   #endregion

   private void SetOrientation()
   {
      // Horizontal centres the scale and shows only the horizontal dimension line; any other value
      // left-aligns it and shows only the vertical line, so exactly one line is visible after each
      // call.
      if (Orientation == Orientation.Horizontal)
      {
         GhostScale.HorizontalAlignment = HorizontalAlignment.Center;
         VerticalDimensionLine.Visibility = Visibility.Collapsed;
         HorizontalDimensionLine.Visibility = Visibility.Visible;
      }
      else
      {
         GhostScale.HorizontalAlignment = HorizontalAlignment.Left;
         VerticalDimensionLine.Visibility = Visibility.Visible;
         HorizontalDimensionLine.Visibility = Visibility.Collapsed;
      }
   }

   #region Constructor

   public GhostScaleControl()
   {
      InitializeComponent();
        // This must follow InitializeComponent because it touches named elements from the markup.
        // Without it, the default Vertical layout would never be applied, since the property never
        // changes.
        SetOrientation();
      // FindResource throws if no resource has this key, so the markup must define FadeStoryboard.
      // Caching the storyboard here lets ShowAndFadeOut reuse one instance.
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
      // True only when the control is visible and not fully transparent. Setting the property just
      // forwards to Show or Hide.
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
        // Hide leaves Opacity untouched, so IsShowing turns false through Visibility alone, and a
        // later Show sets Opacity back to 0.8.
        Visibility = Visibility.Collapsed;
    }

    public void ShowAndFadeOut()
    {
        // With FillBehavior.Stop, every property the storyboard animates returns to its own value
        // once the storyboard ends, instead of holding the last animated value.
        FadeOutStoryboard.FillBehavior = FillBehavior.Stop;
        FadeOutStoryboard.Begin();
    }
      #endregion

   }
