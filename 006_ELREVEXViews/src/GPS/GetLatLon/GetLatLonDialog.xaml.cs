/*
 * A modal window that collects a location into a fresh LocationVm created by the constructor.
 * Callers read IsCancelled after it closes to learn whether OK passed validation.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Views.Location;
using ELREVEX.Views.Validation;

namespace ELREVEX.Views.GPS.GetLatLon
{
    /// <summary>
    /// Interaction logic for GetLatLonDialog.xaml
    /// </summary>
    public partial class GetLatLonDialog : Window, IValidationControl
    {
        public LocationVm ViewModel
        {
            get => (LocationVm)this.DataContext;
            set => this.DataContext = value;
        }
        
        /// <summary>
        /// Starts true, so closing the window any way other than a valid OK, including the
        /// title-bar close, reads as cancelled.
        /// </summary>
        public bool IsCancelled { get; set; } = true;

        public GetLatLonDialog()
        {
            InitializeComponent();

            ViewModel = new LocationVm();
        }
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            this.Close();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Validate runs first so the editor's HasErrors reflects the current input; on any
            // error the window stays open and IsCancelled keeps its value.
            LocationEditor.ViewModel.Validate();
            if (HasErrors || LocationEditor.ViewModel.HasErrors)
            {
                User.ShowMessageBox("Please correct input fields before continuing.", "Validation Error");
                return;
            }
            
            IsCancelled = false;
            this.Close();
        }

        public bool HasErrors { get; set; }
    }
}
