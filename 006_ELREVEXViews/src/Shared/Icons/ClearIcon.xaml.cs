using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    /// <summary>
    /// Interaction logic for ClearIcon.xaml
    /// </summary>
    public partial class ClearIcon : UserControl
    {
        /// <summary>
        /// Icon made only of XAML; there is no code-behind logic.
        /// </summary>
        public ClearIcon()
        {
            // Required to initialize variables
            this.InitializeComponent();
        }
    }
}
