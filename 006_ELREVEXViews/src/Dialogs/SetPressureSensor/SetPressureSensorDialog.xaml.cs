/*
 * Dialog view for pressure calibration. It takes either a preset from the combo box or a depth
 * typed in meters, checks the typed value, and forwards OK, Zero and Refresh to its view model,
 * which assigns itself through Model.
 */
using System.Windows;

using ELREVEX.Model;

namespace ELREVEX.Views.Dialogs.SetPressureSensor
{
    public partial class SetPressureSensorDialog : Window, ISetPressureSensorDialog
    {
        public SetPressureSensorDialog()
        {
            InitializeComponent();
        }

        #region ISetPressureSensorDialog Members

        public ISetPressureSensorDialogVM Model
        {
            get
            {
                return (ISetPressureSensorDialogVM)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        #endregion

        #region GUI events
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The index becomes 1-based, and no selection gives 0. An index of 5 or more gives 6
            // or more, which fails the < 6 test below, so the typed depth is used instead.
            int presetSelected = ComboBoxPresets.SelectedIndex + 1;
            
            bool isPresetSelected = RadioButtonPreset.IsChecked.GetValueOrDefault() && presetSelected < 6;
            
            // This stays 0 when a preset is used; the preset path in the view model does not read
            // it.
            int depthValue = 0;
            if (!isPresetSelected)
            {
                if (int.TryParse(CalibrationValueTextBox.Text, out depthValue))
                {
                    // Only the upper bound is checked: 10000 is rejected, while 9999 and negative
                    // numbers pass.
                    if (depthValue > 9999)
                    {
                        MessageBox.Show("Invalid depth value. Must be less than 10000", "Data Entry Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Invalid depth value. Please enter depth in meters.", "Data Entry Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // The dialog stays open after OK, and the boolean result is not used.
            this.Model.SetPressureCalibration(isPresetSelected, presetSelected, depthValue);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ZeroButton_Click(object sender, RoutedEventArgs e)
        {
            this.Model.ZeroPressure();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Model.GetPressureSensorSettings();
        }

        #endregion
    }
}
