/*
 * Shows a signed time span as text, coloured by a connection flag and by how the span's magnitude
 * compares with two thresholds. Any change of IndicatedValue, IsConnected, GoodThreshold or
 * BadThreshold runs UpdateDisplay, which formats the value into Text and picks the foreground
 * brush. IsBad is tested before IsGood, and a value that is neither gets MediumBrush. The
 * thresholds work in either direction: when GoodThreshold is below BadThreshold small values are
 * good, and when it is above, large values are good. The brushes are plain properties, so a new
 * brush shows only at the next update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
  public partial class TimeSpanIndicator : UserControl
  {
    public TimeSpanIndicator()
    {
      InitializeComponent();
      Loaded += TimeSpanIndicator_Loaded;
    }

    private void TimeSpanIndicator_Loaded(object sender, RoutedEventArgs e)
    {
    }

    public Brush GoodBrush { get; set; } = Brushes.Black;

    public Brush MediumBrush { get; set; } = Brushes.Orange;

    public Brush BadBrush { get; set; } = Brushes.Red;

    public Brush DisconnectedBrush { get; set; } = Brushes.DarkGray;

    public static readonly DependencyProperty IsConnectedProperty =
      DependencyProperty.Register("IsConnected", typeof(bool), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata(false, OnIsConnectedChanged));

    public bool IsConnected
    {
      get { return (bool)GetValue(IsConnectedProperty); }
      set { SetValue(IsConnectedProperty, value); }
    }

    private static void OnIsConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      var oldIsConnected = (bool)e.OldValue;
      var newIsConnected = target.IsConnected;
      target.OnIsConnectedChanged(oldIsConnected, newIsConnected);
    }

    protected virtual void OnIsConnectedChanged(bool oldIsConnected, bool newIsConnected)
    {
      UpdateDisplay(IndicatedValue);
    }

    /// <summary>
    /// Changing Prefix does not call UpdateDisplay, and this class never reads it when building the
    /// text.
    /// </summary>
    public static readonly DependencyProperty PrefixProperty =
      DependencyProperty.Register("Prefix", typeof(string), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata("", OnPrefixChanged));

    public string Prefix
    {
      get { return (string)GetValue(PrefixProperty); }
      set { SetValue(PrefixProperty, value); }
    }


    private static void OnPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      var oldPrefix = (string)e.OldValue;
      var newPrefix = target.Prefix;
      target.OnPrefixChanged(oldPrefix, newPrefix);
    }

    protected virtual void OnPrefixChanged(string oldPrefix, string newPrefix) 
    {
    }

    public static readonly DependencyProperty GoodThresholdProperty =
      DependencyProperty.Register("GoodThreshold", typeof(TimeSpan), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.3), OnGoodThresholdChanged));

    public TimeSpan GoodThreshold
    {
      get { return (TimeSpan)GetValue(GoodThresholdProperty); }
      set { SetValue(GoodThresholdProperty, value); }
    }

    private static void OnGoodThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      var oldGoodThreshold = (TimeSpan)e.OldValue;
      var newGoodThreshold = target.GoodThreshold;
      target.OnGoodThresholdChanged(oldGoodThreshold, newGoodThreshold);
    }

    protected virtual void OnGoodThresholdChanged(TimeSpan oldGoodThreshold, TimeSpan newGoodThreshold)
    {
      UpdateDisplay(IndicatedValue);
    }

    public static readonly DependencyProperty BadThresholdProperty =
      DependencyProperty.Register("BadThreshold", typeof(TimeSpan), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.8), OnBadThresholdChanged));

    public TimeSpan BadThreshold
    {
      get { return (TimeSpan)GetValue(BadThresholdProperty); }
      set { SetValue(BadThresholdProperty, value); }
    }

    private static void OnBadThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      var oldBadThreshold = (TimeSpan)e.OldValue;
      var newBadThreshold = target.BadThreshold;
      target.OnBadThresholdChanged(oldBadThreshold, newBadThreshold);
    }

    protected virtual void OnBadThresholdChanged(TimeSpan oldBadThreshold, TimeSpan newBadThreshold)
    {
      UpdateDisplay(IndicatedValue);
    }

    public static readonly DependencyProperty IndicatedValueProperty =
      DependencyProperty.Register("IndicatedValue", typeof(TimeSpan), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata(TimeSpan.Zero, OnIndicatedValueChanged));

    public TimeSpan IndicatedValue
    {
      get { return (TimeSpan)GetValue(IndicatedValueProperty); }
      set { SetValue(IndicatedValueProperty, value); }
    }

    private static void OnIndicatedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      target.OnIndicatedValueChanged(e);
    }

    protected virtual void OnIndicatedValueChanged(DependencyPropertyChangedEventArgs e)
    {
      var newValue = (TimeSpan)e.NewValue;
      UpdateDisplay(newValue);
    }

    private void UpdateDisplay(TimeSpan newValue)
    {
      // A disconnected state overrides any threshold colour. On every update the text block's
      // background is reset to transparent before the text and colour are set.
      ValueTextBlock.Background = Brushes.Transparent;
      Text = TimeSpanToString(newValue);
      if (!IsConnected)
        Foreground = DisconnectedBrush;
      else if (IsBad(newValue, GoodThreshold, BadThreshold))
        Foreground = BadBrush;
      else if (IsGood(newValue, GoodThreshold, BadThreshold))
        Foreground = GoodBrush;
      else
        Foreground = MediumBrush;
    }

    /// <summary>
    /// Magnitudes above one minute go through ToShortString, with '+' added for values of zero or
    /// more. Up to one minute, the sign is written explicitly and the seconds are shown with one
    /// decimal. So 42.06 s gives +42.1s, -42.06 s gives -42.1s, and exactly one minute gives
    /// +60.0s. The number uses the current culture's separators.
    /// </summary>
    private string TimeSpanToString(TimeSpan theTimeSpan)
    {
      var theString = "";
      if (theTimeSpan.Duration() > TimeSpan.FromMinutes(1))
      {
        if (theTimeSpan >= TimeSpan.Zero)
          theString = "+";
        theString += theTimeSpan.ToShortString();
      }
      else
      {
        theString = (theTimeSpan < TimeSpan.Zero ? "-" : "+");
        theString += theTimeSpan.Duration().TotalSeconds.ToString("#,##0.0") + "s";
      }
      return theString;
    }

    /// <summary>
    /// Works on the magnitude, so -0.2 s is judged like 0.2 s. When GoodThreshold is below
    /// BadThreshold, a value is good if it is under GoodThreshold; when above, if it is over
    /// GoodThreshold. Equal thresholds give false. The comparisons read the GoodThreshold property,
    /// which is the same value UpdateDisplay passes in.
    /// </summary>
    private bool IsGood(TimeSpan value, TimeSpan goodThreshold, TimeSpan badThreshold)
    {
      value = value.Duration();
      var invertedBetween = goodThreshold < badThreshold;
      return
        (goodThreshold > badThreshold && value > GoodThreshold)
          ||
        (invertedBetween && value < GoodThreshold);
    }

    /// <summary>
    /// Mirrors IsGood around BadThreshold: bad means over it when BadThreshold is the larger, and
    /// under it when BadThreshold is the smaller. Equal thresholds give false, so a connected
    /// control with equal thresholds always uses MediumBrush.
    /// </summary>
    private bool IsBad(TimeSpan value, TimeSpan goodThreshold, TimeSpan badThreshold)
    {
      value = value.Duration();
      var invertedBetween = goodThreshold > badThreshold;
      return
        (badThreshold > goodThreshold && value > BadThreshold)
          ||
        (invertedBetween && value < BadThreshold);
    }

    /// <summary>
    /// The " - " placeholder stays until the first update. IndicatedValue already defaults to zero,
    /// so setting zero first raises no change and leaves the placeholder showing.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string), typeof(TimeSpanIndicator), 
        new FrameworkPropertyMetadata(" - ", OnTextChanged));

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var target = (TimeSpanIndicator)d;
      target.OnTextChanged(e);
    }

    protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e) { }
  }

}
