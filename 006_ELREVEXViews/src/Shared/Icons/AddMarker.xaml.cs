using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// Interaction logic for AddMarker.xaml
    /// </summary>
    public partial class AddMarker : UserControl
    {
        /// <summary>
        /// Icon made only of XAML; there is no code-behind logic.
        /// </summary>
        public AddMarker()
        {
            // Required to initialize variables
            this.InitializeComponent();
        }
    }
}
