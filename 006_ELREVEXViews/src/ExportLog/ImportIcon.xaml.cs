using System.Windows.Controls;

namespace ELREVEX.Views.ExportLog
{
    /// <summary>
    /// Interaction logic for ImportIcon.xaml
    /// </summary>
    public partial class ImportIcon : UserControl
    {
        /// <summary>
        /// The control has no behaviour beyond its XAML.
        /// </summary>
        public ImportIcon()
        {
            this.InitializeComponent();
        }
    }
}
