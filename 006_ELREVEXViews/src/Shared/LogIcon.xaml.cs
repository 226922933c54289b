using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for LogIcon.xaml
    /// </summary>
    public partial class LogIcon : UserControl
    {
        /// <summary>
        /// Static log artwork; no behaviour beyond loading its XAML.
        /// </summary>
        public LogIcon()
        {
            InitializeComponent();
        }
    }
}
