/*
 * Renders a slide switch that shows and controls a sampling detector's state: Off, Starting, On,
 * Stopping or Unknown. Detector changes, Mag or AllowLogging changes and the Loaded event all lead
 * to UpdateVisualState, which copies the detector's state into a cached SamplingState and redraws
 * only when it differs. Clicks send StartSamplingCommand, with AllowLogging as its parameter, or
 * StopSamplingCommand; both must be set before the first click. After a stop, a two-second timer
 * keeps sending stop again while the detector still reports Stopping.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Model;

namespace ELREVEX.Views.Shared.FourStateOnOffButton;

public partial class MagSwitch
{
   /// <summary>
   /// Last state drawn; it starts as Unknown, so the first detector state other than Unknown is
   /// always drawn.
   /// </summary>
   protected SamplingState SamplingState { get; set; } = SamplingState.Unknown;
   private Storyboard _ellipsisStoryboard;
   /// <summary>
   /// Repeats the stop command while a stop is outstanding; it is created once and reused by
   /// StopSampling and StartSampling.
   /// </summary>
   private DispatcherTimer _stopResendTimer = new();

   public MagSwitch()
   {
      InitializeComponent();

      OffBrush = new SolidColorBrush(Colors.Red);
      OnBrush = new SolidColorBrush(Colors.Lime);
      StartingBrush = new SolidColorBrush(Colors.DarkGreen);
      StoppingBrush = new SolidColorBrush(Colors.DarkRed);
      UnknownBrush = new SolidColorBrush(Colors.DimGray);

      // TryFindResource returns null when no resource has this key; the lines below need the
      // storyboard to exist.
      _ellipsisStoryboard = (Storyboard) TryFindResource("EllipsisStoryboard");
      _ellipsisStoryboard.Name = "MagSwitchEllipsisStoryBoard";

      // Begun as controllable on DotsTB and stopped at once, so the dots start idle and later
      // Seek, Stop and GetCurrentState calls act on a clock for DotsTB.
      BeginWaitingAnimation();
      StopWaitingAnimation();

      Loaded += SlideSwitch_Loaded;
      _stopResendTimer.Tick += _stopResendTimer_Tick;
   }

   public ICommand? StopSamplingCommand { get; set; }
   public ICommand? StartSamplingCommand { get; set; }

   #region SamplingDetector Property

   public static readonly DependencyProperty SamplingDetectorProperty =
      DependencyProperty.Register(nameof(SamplingDetector), typeof(ISamplingDetector), typeof(MagSwitch),
                                  new FrameworkPropertyMetadata(null, OnSamplingDetectorChanged));

   public ISamplingDetector SamplingDetector
   {
      get { return (ISamplingDetector)GetValue(SamplingDetectorProperty); }
      set { SetValue(SamplingDetectorProperty, value); }
   }

   private static void OnSamplingDetectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      var source = (MagSwitch)d;
      var oldValue = (ISamplingDetector)e.OldValue;
      var newValue = source.SamplingDetector;
      source.OnSamplingDetectorChanged(oldValue, newValue);
   }

   protected virtual void OnSamplingDetectorChanged(ISamplingDetector? oldSamplingDetector, ISamplingDetector? newSamplingDetector)
   {
      // No redraw happens here; a newly bound detector's state is drawn at its next
      // PropertyChanged, on Loaded, or when Mag or AllowLogging changes.
      if (oldSamplingDetector != null)
      {
         oldSamplingDetector.PropertyChanged -= SamplingDetectorPropertyChanged;
      }

      if (newSamplingDetector != null)
      {
         newSamplingDetector.PropertyChanged += SamplingDetectorPropertyChanged;
      }
   }

   private void SamplingDetectorPropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (SamplingDetector != null || e.PropertyName == nameof(SamplingDetector.SamplingState))
      {
         UpdateVisualState();
      }
   }

   #endregion

   #region AllowLogging Property

   public static readonly DependencyProperty AllowLoggingProperty =
      DependencyProperty.Register(nameof(AllowLogging), typeof(bool), typeof(MagSwitch),
                                  new FrameworkPropertyMetadata(true, OnAllowLoggingChanged));

   public bool AllowLogging
   {
      get => (bool)GetValue(AllowLoggingProperty);
      set => SetValue(AllowLoggingProperty, value);
   }

   private static void OnAllowLoggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((MagSwitch)d).OnAllowLoggingChanged(e);
   }

   protected virtual void OnAllowLoggingChanged(DependencyPropertyChangedEventArgs e)
   {
      // AllowLogging selects the Off label and tooltip and is the parameter handed to the start
      // command.
      UpdateVisualState();
   }

   #endregion

   #region Mag Property

   public static readonly DependencyProperty MagProperty =
      DependencyProperty.Register(nameof(Mag), typeof(IMag), typeof(MagSwitch),
                                  new FrameworkPropertyMetadata(null, OnMagChanged));

   public IMag Mag
   {
      get { return (IMag)GetValue(MagProperty); }
      set { SetValue(MagProperty, value); }
   }

   private static void OnMagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      var source = (MagSwitch)d;
      var oldValue = (IMag)e.OldValue;
      var newValue = source.Mag;
      source.OnMagChanged(oldValue, newValue);
   }

   protected virtual void OnMagChanged(IMag? oldMag, IMag? newMag)
   {
      // Mag is read only for the On label, through IsLoggingWanted.
      UpdateVisualState();
   }

   #endregion

   private void SlideSwitch_Loaded(object sender, RoutedEventArgs e)
   {
      StopWaitingAnimation();
      UpdateVisualState();
   }

   private void ToggleSampling()
   {
      // Decides by the detector's IsSampling flag, not by the cached SamplingState.
      if (SamplingDetector.IsSampling)
      {
         StopSampling();
      }
      else
      {
         StartSampling();
      }
   }

   private void StartSampling()
   {
      // Cancels any pending stop resends so they cannot stop a fresh start.
      _stopResendTimer.Stop();

      StartSamplingCommand!.Execute(AllowLogging);
   }

   private void StopSampling()
   {
      _stopResendTimer.Stop();

      StopSamplingCommand!.Execute(null);
      // Example: stop sent at 0 s; if the detector still reports Stopping at 2 s and at 4 s, stop
      // is sent again each time, and the first tick that sees another state stops the timer.
      _stopResendTimer.Interval = TimeSpan.FromSeconds(2);
      _stopResendTimer.Start();
   }

   private void _stopResendTimer_Tick(object? sender, EventArgs e)
   {
      if (SamplingDetector.SamplingState == SamplingState.Stopping)
      {
         StopSamplingCommand!.Execute(null);
      }
      else
      {
         _stopResendTimer.Stop();
      }
   }

   private void BeginWaitingAnimation()
   {
      _ellipsisStoryboard.Begin(DotsTB, true);
   }

   private void StopWaitingAnimation()
   {
      // Rewinds before stopping so the dots restart from their first frame next time; skipped when
      // the clock is already stopped.
      if (_ellipsisStoryboard.GetCurrentState(DotsTB) != ClockState.Stopped)
      {
         _ellipsisStoryboard.Seek(DotsTB, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
         _ellipsisStoryboard.Stop(DotsTB);
      }
   }

   private void UpdateVisualState()
   {
      // These defaults are set on every call, before the cached-state check.
      DotsTB.Text = "";
      LabelTB.FontSize = 11;
      IsEnabled = true;

      // Without a detector the switch is disabled and slid to the Off side.
      if (SamplingDetector == null)
      {
         SetDisabledState();
         return;
      }

      // Same state as last drawn: nothing is redrawn, so a running dots animation is not
      // restarted.
      if (SamplingState == SamplingDetector?.SamplingState)
      {
         return;
      }

      SamplingState = SamplingDetector!.SamplingState;

      switch (SamplingState)
      {
         case SamplingState.Off:
            StopWaitingAnimation();
            OffTB.Foreground = Brushes.White;
            OffTB.Text = "OFF";

            TheBackLight.Fill = OffBrush;
            LabelTB.Foreground = OffBrush;
            LabelTB.Text = AllowLogging ? $"SAMPLING" : $"TEST SAMPLING";
            LabelTB.FontSize = 9;
            SlideSliderLeft();

            LayoutRoot.ToolTip = AllowLogging
                                    ? "Click to start sampling."
                                    : "Start sampling without saving readings.";
            break;
         case SamplingState.Starting:
            OnTB.Foreground = Brushes.Silver;
            OnTB.Text = "...";

            TheBackLight.Fill = StartingBrush;
            LabelTB.Foreground = StartingBrush;
            LabelTB.Text = "STARTING";
            // The slider moves to the On side as soon as start is pending, before the detector
            // reports On.
            SlideSliderRight();

            LayoutRoot.ToolTip = "Starting sampling. Waiting for response from mag.";

            BeginWaitingAnimation();
            break;
         case SamplingState.On:
            StopWaitingAnimation();
            OnTB.Foreground = Brushes.White;
            OnTB.Text = "ON";

            TheBackLight.Fill = OnBrush;
            // The On label keeps StartingBrush while the backlight uses OnBrush, and its text
            // follows Mag.IsLoggingWanted, whereas Off's text follows AllowLogging.
            LabelTB.Foreground = StartingBrush;
            LabelTB.Text = Mag.IsLoggingWanted ? $"SAMPLING" : $"TEST SAMPLING";
            LabelTB.FontSize = 9;
            SlideSliderRight();

            LayoutRoot.ToolTip = "Click to stop sampling";

            break;
         case SamplingState.Stopping:
            OffTB.Foreground = Brushes.Silver;

            TheBackLight.Fill = StoppingBrush;
            LabelTB.Foreground = StoppingBrush;
            LabelTB.Text = "STOPPING";
            OffTB.Text = "-";

            BeginWaitingAnimation();

            SlideSliderLeft();

            LayoutRoot.ToolTip = "Stopping sampling. Waiting for response from mag.";
            break;
         // Unknown and any unlisted value show question marks with UnknownBrush and leave the
         // slider where it is.
         case SamplingState.Unknown:
         default:
            StopWaitingAnimation();
            LabelTB.Text = "SAMPLING";
            OnTB.Text = "?";
            OffTB.Text = "?";

            TheBackLight.Fill = UnknownBrush;
            break;
      }
   }

   private void SetDisabledState()
   {
      // Disabling makes LayoutRoot_MouseUp ignore clicks until a later UpdateVisualState with a
      // detector sets IsEnabled back to true.
      IsEnabled = false;

      LabelTB.Foreground = StoppingBrush;
      TheBackLight.Fill = StoppingBrush;
      OnTB.Foreground = UnknownBrush;
      SlideSliderLeft();
   }

   private void SlideSliderRight()
   {
      // Column 1 is the On side and column 0 the Off side.
      Slider.SetValue(Grid.ColumnProperty, 1);
   }

   private void SlideSliderLeft()
   {
      Slider.SetValue(Grid.ColumnProperty, 0);
   }

   #region Brushes

   public Brush OffBrush { get; set; }
   public Brush OnBrush { get; set; }
   public Brush StartingBrush { get; set; }
   public Brush StoppingBrush { get; set; }
   public Brush UnknownBrush { get; set; }

   #endregion

   private void LayoutRoot_MouseUp(object sender, MouseButtonEventArgs e)
   {
      if (!IsEnabled)
      {
         return;
      }

      // A disconnected device gets a warning and no command.
      if (SamplingDetector.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
      {
         User.Tell("Magnetometer is disconnected.", MessageTypes.Warning);
         return;
      }

      // While Starting or Stopping, a click sends the pending command again; sending stop again
      // also restarts the two-second timer.
      if (SamplingDetector.SamplingState == SamplingState.Starting)
      {
         StartSampling();
         return;
      }

      if (SamplingDetector.SamplingState == SamplingState.Stopping)
      {
         StopSampling();
         return;
      }

      ToggleSampling();
   }

}
