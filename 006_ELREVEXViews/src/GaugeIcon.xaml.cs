using System.Windows.Controls;

namespace ELREVEX.Views
{
	/// <summary>
	/// A custom gauge icon.
	/// </summary>
    public partial class GaugeIcon : UserControl
    {
        public GaugeIcon()
        {
            // Loads the Canvas from XAML; the icon has no behavior.
            this.InitializeComponent();
        }
    }
}
