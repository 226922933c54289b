/*
 * Exposes pitch and roll as four bindable dependency properties: a raw and a smoothed value for
 * each axis. Callers feed readings through UpdatePitch and UpdateRoll. Each drops NaN input, keeps
 * a sliding window of recent values in a per-axis queue, publishes the window's mean as the
 * smoothed value and then sets the raw value. The window length comes from the presentation model
 * held in DataContext, so Model must be set before the first update.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace ELREVEX.Views.Attitude;

public partial class AttitudeIndicator: UserControl, IAttitudeView
{
  /// <summary>
  /// Each property's change callback forwards to a protected virtual handler that does nothing
  /// here, so derived controls can react to new values.
  /// </summary>
  public static readonly DependencyProperty RollProperty =
    DependencyProperty.Register("Roll", typeof (double), typeof (AttitudeIndicator),
                                new FrameworkPropertyMetadata(0.0, OnRollChanged));

  public static readonly DependencyProperty PitchProperty =
    DependencyProperty.Register("Pitch", typeof (double), typeof (AttitudeIndicator),
                                new FrameworkPropertyMetadata(0.0, OnPitchChanged));

  public static readonly DependencyProperty SmoothRollProperty =
    DependencyProperty.Register("SmoothRoll", typeof (double), typeof (AttitudeIndicator),
                                new FrameworkPropertyMetadata(0.0, OnSmoothRollChanged));

  public static readonly DependencyProperty SmoothPitchProperty =
    DependencyProperty.Register("SmoothPitch", typeof (double), typeof (AttitudeIndicator),
                                new FrameworkPropertyMetadata(0.0, OnSmoothPitchChanged));

  public AttitudeIndicator()
  {
    InitializeComponent();
    this.PitchValues = new Queue<double>();
    this.RollValues = new Queue<double>();
  }

  /// <summary>
  /// Holds recent pitch readings with the oldest at the head; after an update returns, its length
  /// never exceeds the model's configured count.
  /// </summary>
  private Queue<double> PitchValues { get; set; }
  private Queue<double> RollValues { get; set; }

  private static void OnSmoothPitchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    ((AttitudeIndicator)d).OnSmoothPitchChanged(e);
  }

  protected virtual void OnSmoothPitchChanged(DependencyPropertyChangedEventArgs e)
  {
  }

  private static void OnSmoothRollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    ((AttitudeIndicator)d).OnSmoothRollChanged(e);
  }

  protected virtual void OnSmoothRollChanged(DependencyPropertyChangedEventArgs e)
  {
  }

  public double Roll
  {
    get { return (double)GetValue(RollProperty); }
    set { SetValue(RollProperty, value); }
  }

  private static void OnRollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    ((AttitudeIndicator)d).OnRollChanged(e);
  }

  protected virtual void OnRollChanged(DependencyPropertyChangedEventArgs e)
  {
  }

  public double Pitch
  {
    get { return (double)GetValue(PitchProperty); }
    set { SetValue(PitchProperty, value); }
  }

  private static void OnPitchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    ((AttitudeIndicator)d).OnPitchChanged(e);
  }

  public double SmoothRoll
  {
    get { return (double)GetValue(SmoothRollProperty); }
    set { SetValue(SmoothRollProperty, value); }
  }

  public double SmoothPitch
  {
    get { return (double)GetValue(SmoothPitchProperty); }
    set { SetValue(SmoothPitchProperty, value); }
  }

  protected virtual void OnPitchChanged(DependencyPropertyChangedEventArgs e)
  {
  }

  public void UpdatePitch(double pitch)
  {
    if (double.IsNaN(pitch))
    {
      return;
    }

    this.PitchValues.Enqueue(pitch);
    // Trims from the oldest end so the window keeps at most the configured count. With a count of
    // 3 and readings 1, 2, 6, a next reading of 9 drops the 1, and SmoothPitch becomes (2 + 6 + 9)
    // / 3, about 5.67. A count of zero or less empties the queue, and Average then throws
    // InvalidOperationException.
    while (this.PitchValues.Count > this.Model.ReadingsToUseForAttitudeIndicator)
    {
      this.PitchValues.Dequeue();
    }
    this.SmoothPitch = this.PitchValues.Average();

    // The smoothed value is set before the raw one, so anything reacting to Pitch already sees the
    // matching SmoothPitch.
    this.Pitch = pitch;
  }

  public void UpdateRoll(double roll)
  {
    if (double.IsNaN(roll))
    {
      return;
    }

    // Uses the same sliding-window average as UpdatePitch, in a separate queue so the two axes
    // never mix.
    this.RollValues.Enqueue(roll);
    while (this.RollValues.Count > this.Model.ReadingsToUseForAttitudeIndicator)
    {
      this.RollValues.Dequeue();
    }
    this.SmoothRoll = this.RollValues.Average();

    this.Roll = roll;
  }

  public IAttitudePresentationModel Model
  {
    // A DataContext that is not an IAttitudePresentationModel makes this cast throw
    // InvalidCastException; a null DataContext returns null.
    get { return (IAttitudePresentationModel)DataContext; }
    set { DataContext = value; }
  }
}
