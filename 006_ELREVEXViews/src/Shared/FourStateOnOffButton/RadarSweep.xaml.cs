/*
 * Shows a sweep animation only while it runs: Start begins the SweepStoryboard resource as a
 * controllable storyboard on this control and makes it visible, and Stop halts the storyboard and
 * hides the control.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace ELREVEX.Views.Shared.FourStateOnOffButton;

/// <summary>
/// Interaction logic for RadarSweep.xaml
/// </summary>
public partial class RadarSweep
{
   private Storyboard _sweepStoryboard;

   public RadarSweep()
   {
      InitializeComponent();
      _sweepStoryboard = (Storyboard)FindResource("SweepStoryboard");
   }

   public void Start()
   {
      _sweepStoryboard.Begin(this, true);
      Visibility = Visibility.Visible;
   }

   public void Stop()
   {
      _sweepStoryboard.Stop(this);
      Visibility = Visibility.Hidden;
   }
}
