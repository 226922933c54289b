using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Menu
{
    /// <summary>
    /// Interaction logic for WrenchIcon.xaml
    /// </summary>
    public partial class WrenchIcon : UserControl
    {
        /// <summary>
        /// A static icon with no behaviour beyond its markup.
        /// </summary>
        public WrenchIcon()
        {
            InitializeComponent();
        }
    }
}
