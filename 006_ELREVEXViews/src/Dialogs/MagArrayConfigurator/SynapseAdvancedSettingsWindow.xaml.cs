using System.Windows;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    /// <summary>
    /// The array's advanced settings (its reading format), shown by the configurator's Advanced
    /// Settings command on the configurator's own (singleton) view model, so a format picked here
    /// goes to the array as the configurator sends it.
    /// </summary>
    public partial class SynapseAdvancedSettingsWindow : Window
    {
        public SynapseAdvancedSettingsWindow(MagArrayConfiguratorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
