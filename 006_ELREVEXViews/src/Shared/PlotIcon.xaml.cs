using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for PlotIcon.xaml
    /// </summary>
    public partial class PlotIcon : UserControl
    {
        /// <summary>
        /// Static plot artwork; no behaviour beyond loading its XAML.
        /// </summary>
        public PlotIcon()
        {
            InitializeComponent();
        }
    }
}
