using System.Windows.Controls;

namespace ELREVEX.Views.Shared.Icons
{
    public partial class UpdateIcon : UserControl
    {
        /// <summary>
        /// Builds the visual tree from the paired XAML; no properties are exposed.
        /// </summary>
        public UpdateIcon()
        {
            InitializeComponent();
        }
    }
}
