/*
 * User control whose one operation, GPSDataPulse, forwards each call to the Pulse method of its
 * GPS incoming-data indicator.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Setup.SetupWizard
{
	/// <summary>
	/// Interaction logic for GpsControlPanel.xaml
	/// </summary>
	public partial class GpsControlPanel : UserControl
	{
		public GpsControlPanel()
		{
			InitializeComponent();
		}

		public void GPSDataPulse()
		{
			GPSIncomingDataIndicator.Pulse();
		}
	}
}
