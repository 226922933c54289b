/*
 * Code-behind for the wing set dimensions panel; it only loads its XAML.
 */
namespace ELREVEX.Views.SensorSelector
{
    public partial class WingSetDimensionsPanel
    {
        public WingSetDimensionsPanel()
        {
            InitializeComponent();
        }
    }
}
