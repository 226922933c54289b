/*
 * Loads the panel's XAML-defined content in its constructor and holds no other logic.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Setup.SetupWizard
{
    /// <summary>
    /// Interaction logic for ZeroDepthSensorPanel.xaml
    /// </summary>
    public partial class ZeroDepthSensorPanel : UserControl
    {
        public ZeroDepthSensorPanel()
        {
            InitializeComponent();
        }
    }
}
