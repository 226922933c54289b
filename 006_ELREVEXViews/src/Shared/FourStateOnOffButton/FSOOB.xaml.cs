/*
 * Drives a round on/off button from a magnetometer's sampling flag, with Starting and Stopping
 * looks while a command is pending. Binding Mag subscribes to change notifications from both the
 * Mag and its Connection, and each IsSampling or IsConnected change rewrites SamplingState as On
 * or Off. Every SamplingState assignment redraws the backlight, caption and busy animation. A
 * click sets Starting or Stopping itself and sends the matching static MagCommands command, and
 * the button keeps that look until the Mag reports a change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Model;

namespace ELREVEX.Views.Shared.FourStateOnOffButton;

public partial class FSOOB
{
   public FSOOB()
   {
      InitializeComponent();

      OffBrush = new SolidColorBrush(Colors.Red);
      OnBrush = new SolidColorBrush(Colors.Lime);
      StartingBrush = new SolidColorBrush(Colors.Green);
      StoppingBrush = new SolidColorBrush(Colors.DarkRed);
      UnknownBrush = new SolidColorBrush(Colors.DimGray);
   }

   /// <summary>
   /// Written only through SamplingState, so each change redraws the button.
   /// </summary>
   private SamplingState _samplingState;

   public SamplingState SamplingState
   {
      get => _samplingState;
      set
      {
         _samplingState = value;
         // Redraws even when the value is unchanged, so sending start again while already Starting
         // repaints the same look.
         UpdateVisualState();
      }
   }

   public static readonly DependencyProperty MagProperty =
      DependencyProperty.Register("Mag", typeof(IMag), typeof(FSOOB),
                                  new FrameworkPropertyMetadata(null, OnMagChanged));
   public IMag Mag
   {
      get { return (IMag)GetValue(MagProperty); }
      set { SetValue(MagProperty, value); }
   }

   private static void OnMagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((FSOOB)d).OnMagChanged(e);
   }

   /// <summary>
   /// Moves the subscriptions from the old Mag and its Connection to the new ones; a null Mag
   /// leaves the display as it is.
   /// </summary>
   protected virtual void OnMagChanged(DependencyPropertyChangedEventArgs e)
   {
      if (e.OldValue is IMag oldMag)
      {
         oldMag.PropertyChanged -= _mag_PropertyChanged;
         // The same handler serves both sources, so it must also be removed from the old
         // Connection; otherwise the old device could still change this button.
         oldMag.Connection.PropertyChanged -= _mag_PropertyChanged;
      }

      if (Mag is null)
      {
         return;
      }

      Mag.PropertyChanged += _mag_PropertyChanged;
      Mag.Connection.PropertyChanged += _mag_PropertyChanged;

      SetSamplingStateFromMag();
   }

   /// <summary>
   /// Only IsSampling and IsConnected trigger a refresh; the resulting state is always On or
   /// Off, never Unknown.
   /// </summary>
   private void _mag_PropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName is nameof(ELREVEX.Model.IMag.IsSampling) or nameof(ELREVEX.Model.IDeviceConnection.IsConnected))
      {
         SetSamplingStateFromMag();
      }
   }

   private void SetSamplingStateFromMag()
   {
      // Only IsSampling picks the state; the connection status itself is not read here.
      SamplingState = Mag.IsSampling ? SamplingState.On : SamplingState.Off; 
   }

   private void ToggleSampling()
   {
      if (Mag.IsSampling)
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
      // Starting is shown before the command is sent and lasts until Mag raises IsSampling or
      // IsConnected, which replaces it with On or Off.
      SamplingState = SamplingState.Starting;
      MagCommands.StartSampling.Execute(null);
   }

   private void StopSampling()
   {
      SamplingState = SamplingState.Stopping;
      MagCommands.StopSampling.Execute(null);
   }

   #region Brushes

   public Brush OffBrush { get; set; }
   public Brush OnBrush { get; set; }
   public Brush StartingBrush { get; set; }
   public Brush StoppingBrush { get; set; }
   public Brush UnknownBrush { get; set; }

   #endregion

   private void UpdateVisualState()
   {
      switch (SamplingState)
      {
         case SamplingState.Off:
            TheBackLight.Fill = OffBrush;
            TheTextBlock.Text = "OFF";

            TheBusyArrow.Stop();
            break;
         // Starting and Stopping share the blank caption and the running busy animation; only the
         // brush differs.
         case SamplingState.Starting:
            TheBackLight.Fill = StartingBrush;
            TheTextBlock.Text = "";

            TheBusyArrow.Start();
            break;
         case SamplingState.On:
            TheBackLight.Fill = OnBrush;
            TheTextBlock.Text = "ON";

            TheBusyArrow.Stop();
            break;
         case SamplingState.Stopping:
            TheBackLight.Fill = StoppingBrush;
            TheTextBlock.Text = "";

            TheBusyArrow.Start();
            break;
         case SamplingState.Unknown:
            TheBackLight.Fill = UnknownBrush;
            TheTextBlock.Text = "?";

            TheBusyArrow.Visibility = Visibility.Hidden;
            TheBusyArrow.Stop();
            break;
         default:
            throw new ArgumentOutOfRangeException();
      }
   }

   private void Grid_MouseEnter(object sender, MouseEventArgs e)
   {
   }

   private void Grid_MouseLeave(object sender, MouseEventArgs e)
   {
      RingShadow.Opacity = 1;
   }

   private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
   {
      // The ring shadow drops to half opacity on press and returns to full on release or when the
      // pointer leaves, giving a pressed look.
      RingShadow.Opacity = 0.5;
   }

   private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
   {
      RingShadow.Opacity = 1;

      // A disconnected device gets a warning and a redraw from Mag's current IsSampling, which
      // also clears any Starting or Stopping look.
      if (Mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
      {
         User.Tell("Magnetometer is disconnected.", MessageTypes.Warning);
         SetSamplingStateFromMag();
         return;
      }

      // A click while a command is pending sends the same command again instead of toggling,
      // because Mag.IsSampling still holds the old state.
      if (SamplingState == SamplingState.Starting)
      {
         StartSampling();
         return;
      }

      if (SamplingState == SamplingState.Stopping)
      {
         StopSampling();
         return;
      }

      ToggleSampling();
   }

}
