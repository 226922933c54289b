/*
 * WPF control that binds a setup presentation model and runs the zero-depth-sensor command only
 * after the user confirms.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Setup
{
    /// <summary>
    /// Interaction logic for ReviewConfigPanel.xaml
    /// </summary>
    public partial class ReviewConfigPanel : UserControl
    {
        public ReviewConfigPanel()
        {
            InitializeComponent();
        }

        public ISetupPresentationModel Model
        {
            // The cast throws if DataContext holds a non-null object of another type.
            get { return (ISetupPresentationModel)DataContext; }
            set
            {
                DataContext = value;
                // Set DataContext only through this property, or the status panel keeps its old
                // model.
                SyncStatusPanel.Model = value;
            }
        }

        private void ZeroDepthButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an Ok answer runs the command; any other answer does nothing.
            if (User.Ask(Question.ZeroDepthSensor) == ModalMessageBox.Ok)
            {
                MagCommands.ZeroDepthSensor.Execute(null);
            }
        }
    }
}
