using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// Interaction logic for PBH_Icon.xaml
    /// </summary>
    public partial class PlayBackHeadIcon : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in the paired XAML; there is no other state.
        /// </summary>
        public PlayBackHeadIcon()
        {
            InitializeComponent();
        }
    }
}
