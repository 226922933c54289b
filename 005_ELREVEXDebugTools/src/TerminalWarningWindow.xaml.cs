/*
 * Code-behind for a warning window that only loads its XAML; the checkbox click and Loaded
 * handlers have empty bodies and do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.DebugTools
{
    /// <summary>
    /// Interaction logic for TerminalWarningWindow.xaml
    /// </summary>
    public partial class TerminalWarningWindow : Window
    {
        public TerminalWarningWindow()
        {
            InitializeComponent();
        }

        private void SilenceMessageCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void Warning_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
