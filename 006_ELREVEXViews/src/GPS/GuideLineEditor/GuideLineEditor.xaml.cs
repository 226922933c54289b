/*
 * A window for editing a guide line through a supplied GuideLineEditorViewModel. OK validates the
 * model and both endpoint locations, then calls ApplyToGuideLine and closes with DialogResult
 * true. Cancel closes with DialogResult false.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Views.Location;

namespace ELREVEX.Views.GPS.GuideLineEditor
{
    /// <summary>
    /// Interaction logic for GuideLineEditor.xaml
    /// </summary>
    public partial class GuideLineEditor : Window
    {
        public GuideLineEditorViewModel ViewModel
        {
            // Returns null when DataContext is not a GuideLineEditorViewModel, so GuideLine and
            // the OK handler rely on the constructor having assigned one.
            get => DataContext as GuideLineEditorViewModel;
            set => DataContext = value;
        }

        public Infrastructure.VO.GuideLineVO GuideLine
        {
            get => ViewModel.GuideLine;
            set => ViewModel.GuideLine = value;
        }
        
        public GuideLineEditor(GuideLineEditorViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.Validate();
            if (ViewModel.HasErrors || ViewModel.StartLocation.HasErrors || ViewModel.EndLocation.HasErrors)
            {
                _ = MessageBox.Show("Please correct errors", "Validation Error");
                return;
            }
            // Reached only when the model and both endpoints are free of errors, so an invalid or
            // cancelled dialog never calls ApplyToGuideLine.
            ViewModel.ApplyToGuideLine();
            
            DialogResult = true; 
            this.Close();
        }
    }
}
