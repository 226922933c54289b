using System.Windows.Controls;

namespace ELREVEX.Views.Setup.SetupWizard
{
    /// <summary>
    /// Shows the link and last fix time of the fish GPS (the magnetometer's internal GPS) of the
    /// model it sits on: the setup model in the setup wizard, the GPS window model in the GPS window.
    /// </summary>
    public partial class FishGPSPanelView : UserControl
    {
        public FishGPSPanelView()
        {
            InitializeComponent();
        }
    }
}
