using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// Interaction logic for DimensionIcon.xaml
    /// </summary>
    public partial class DimensionIcon : UserControl
    {
        /// <summary>
        /// Has no logic of its own; the content comes from the XAML.
        /// </summary>
        public DimensionIcon()
        {
            InitializeComponent();
        }
    }
}
