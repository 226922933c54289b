using System.Windows.Controls;

namespace ELREVEX.Views.Shared {
    /// <summary>
    /// Interaction logic for SolsaLia.xaml
    /// </summary>
    public partial class SolsaLia : UserControl {
        /// <summary>
        /// Shows the logo layer; there is no logic behind it.
        /// </summary>
        public SolsaLia() {
            this.InitializeComponent();
        }
    }
}
