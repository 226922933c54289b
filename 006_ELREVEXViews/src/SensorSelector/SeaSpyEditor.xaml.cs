/*
 * Code-behind that sets AltimeterWasTouched on the ISensorSelectorPresentationModel DataContext.
 * It does so when an altimeter radio button is checked after load, or when the left button is
 * released over MagDetailsPanel; both paths go through TouchAltimeter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.SensorSelector
{
    /// <summary>
    /// Interaction logic for SeaSpyEditor.xaml
    /// </summary>
    public partial class SeaSpyEditor : UserControl
    {
        public SeaSpyEditor()
        {
            InitializeComponent();
        }

        private void AltimeterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // A Checked event raised before the control has loaded does not mark the altimeter as
            // touched.
            if (IsLoaded == false)      
                return;

            TouchAltimeter();
        }
        private void TouchAltimeter()
        {
            // With no DataContext the call does nothing.
            if (DataContext == null)
                return;
            var pm = (ISensorSelectorPresentationModel)DataContext;
            if (pm != null)
                pm.AltimeterWasTouched = true;
        }
        private void MagDetailsPanel_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TouchAltimeter();
        }
    }
}
