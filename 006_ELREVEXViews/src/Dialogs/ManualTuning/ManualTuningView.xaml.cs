/*
 * Dialog for entering a manual tuning value. OK parses the text as an integer, stores it on the
 * mag resolved from the container, runs the manual tuning command and closes. Bad input leaves the
 * dialog open with a message.
 */
using System;
using System.Windows;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;
using Unity;

namespace ELREVEX.Views.Dialogs.ManualTuning;

/// <summary>
/// Interaction logic for ManualTuningView.xaml
/// </summary>
public partial class ManualTuningView : Window
{
    private IUnityContainer Container;
    private IMag mag;
    public ManualTuningView(IUnityContainer container)
    {
        this.InitializeComponent();

        this.Container = container;
        this.mag = this.Container.Resolve<IMag>();
        this.FieldTextBox.Focus();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // Empty text is rejected before parsing; text made only of spaces gets past this check and
        // fails in the conversion below.
        if(this.FieldTextBox.Text == string.Empty)
        {
            MessageBox.Show("Please enter a tuning NewValue", "Manual Tuning", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // Convert.ToInt32 throws on text such as "12a" or on values beyond the int range, such
            // as "3000000000"; either case is caught and the mag is left unchanged.
            this.mag.ManualTuningParameter = Convert.ToInt32(this.FieldTextBox.Text);
        }
        catch(Exception)
        {
            MessageBox.Show(this.FieldTextBox.Text + " is not a valid tuning NewValue.", "Error Setting Manual Tuning", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Executed only once the new value is stored on the mag.
        MagCommands.TuneManually.Execute(null);
        this.Close();
    }
}
