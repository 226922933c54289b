/*
 * Code-behind of a XAML help window whose button handler just closes it.
 */
using System.Windows;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public partial class HelpScreen : Window
    {
        public HelpScreen() => InitializeComponent();

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e) => Close();
    }
}
