/*
 * Code-behind for a user control whose look is defined in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    /// Interaction logic for ClearIcon.xaml
    /// </summary>
    public partial class ClearIcon : UserControl
    {
        public ClearIcon()
        {
            InitializeComponent();
        }
    }
}
