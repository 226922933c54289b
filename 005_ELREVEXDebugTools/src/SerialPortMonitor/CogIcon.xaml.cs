/*
 * Code-behind for a user control drawn in XAML; the constructor does nothing beyond loading the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// Interaction logic for CogIcon.xaml
    /// </summary>
    public partial class CogIcon : UserControl
    {
        public CogIcon()
        {
            InitializeComponent();
        }
    }
}
