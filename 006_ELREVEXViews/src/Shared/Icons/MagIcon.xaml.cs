using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// The magnetometer (towfish) icon of the mag link avatar, until SetMagIcon swaps it.
    /// </summary>
    public partial class MagIcon : UserControl
    {
        public MagIcon()
        {
            InitializeComponent();
        }
    }
}
