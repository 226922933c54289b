using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot {
    /// <summary>
    /// Interaction logic for HorizontalGradAvatar.xaml
    /// </summary>
    public partial class HorizontalGradAvatar : UserControl {
        /// <summary>
        /// The sensor shapes are named in XAML and have no code behind them here.
        /// </summary>
        public HorizontalGradAvatar () {
            this.InitializeComponent ();
        }
    }
}
