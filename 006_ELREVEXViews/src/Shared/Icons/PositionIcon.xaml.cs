using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// Interaction logic for PositionIcon.xaml
    /// </summary>
    public partial class PositionIcon : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in the paired XAML; there is no other state.
        /// </summary>
        public PositionIcon()
        {
            InitializeComponent();
        }
    }
}
