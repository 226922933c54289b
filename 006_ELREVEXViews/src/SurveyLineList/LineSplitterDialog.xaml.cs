/*
 * Hosts a LineSplitterViewModel as a dialog. The view model becomes the DataContext, and the
 * window closes whenever the view model raises OnRequestClose. Save validates first and stops with
 * a message if errors remain. Otherwise it runs SplitCommand and leaves closing to the view model.
 */
using ELREVEX.Views.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.SurveyLineList
{
    public partial class LineSplitterDialog : BaseDialogWindow, ILineSplitterDialog
    {
        public LineSplitterDialog(LineSplitterViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            viewModel.OnRequestClose += ViewModel_OnRequestClose;
        }

        public LineSplitterViewModel ViewModel
        {
            // Returns null if DataContext has been set to anything other than a
            // LineSplitterViewModel.
            get { return DataContext as LineSplitterViewModel; }
            set { DataContext = value; }
        }

        protected override void Save()
        {
            ViewModel.Validate();

            if (ViewModel.HasErrors)
            {
                Infrastructure.User.ShowMessageBox("Please correct the errors before saving.", "Validation Error");
                return;
            }
            ViewModel.SplitCommand.Execute();
        }
        protected override void ViewModel_OnRequestClose(object sender, EventArgs e)
        {
            Close();
        }
    }
}
