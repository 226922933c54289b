/*
 * Dialog for editing a marker. Enter runs Save, which validates and then executes the view model's
 * save command, and the window closes when the view model raises OnRequestClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangeMarkerView.xaml
    /// </summary>
    public partial class ChangeMarkerView : IChangeMarkerView
    {
        public ChangeMarkerView()
        {
            InitializeComponent();

            // The view model is wired by ViewModelLocator from the container, so it already exists
            // once InitializeComponent has run.
            ViewModel.OnRequestClose += ViewModel_OnRequestClose;

            MarkerLabelTextBox.Focus();
        }

        public ChangeMarkerViewModel ViewModel
        {
            // Returns null if the DataContext is any other type.
            get { return DataContext as ChangeMarkerViewModel; }
            set { DataContext = value; }
        }

        protected override void Save()
        {
            // Both the marker view model and its location view model must be free of errors.
            // Otherwise a message is shown and nothing is saved or closed.
            if (ViewModel.HasErrors || ViewModel.LocationVm.HasErrors)
            {
                User.ShowMessageBox("Please correct input errors before continuing.", "Validation Error");
                return;
            }

            ViewModel.SaveCommand.Execute();
        }

        protected override void ViewModel_OnRequestClose(object sender, EventArgs eventArgs)
        {
            Close();
        }

        private void Cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
