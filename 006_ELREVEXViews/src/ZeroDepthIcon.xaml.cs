using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views
{
    /// <summary>
    /// Visual element representing a null Mag.
    /// </summary>
    public partial class ZeroDepthIcon : UserControl
    {
        /// <summary>
        /// Builds only the XAML-defined null symbol; there is no state.
        /// </summary>
        public ZeroDepthIcon()
        {
            this.InitializeComponent();
        }
    }
}
