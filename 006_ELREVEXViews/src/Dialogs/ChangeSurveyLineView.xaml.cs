/*
 * Code-behind for the survey line dialog window. The constructor hooks the view model's close
 * request to closing the window. Save forwards to the view model's save command. The explicit
 * interface members route Show, ShowDialog and Close to the window's base implementations.
 */
using System.Windows;
using System;

namespace ELREVEX.Views.Dialogs
{
    public partial class ChangeSurveyLineView : BaseDialogWindow, IChangeSurveyLineView
    {
        public ChangeSurveyLineView()
        {
            InitializeComponent();

            // ViewModel casts DataContext, so a ChangeSurveyLineViewModel must already be set once
            // InitializeComponent returns; otherwise ViewModel is null here.
            ViewModel.OnRequestClose += ViewModel_OnRequestClose;

            SurveyLineNameTextBox.Focus();
        }

        private void Cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void Save()
        {
            ViewModel.SaveCommand.Execute();
        }

        protected override void ViewModel_OnRequestClose(object sender, EventArgs e)
        {
            Close();
        }

        public ChangeSurveyLineViewModel ViewModel
        {
            get => DataContext as ChangeSurveyLineViewModel;
            set => DataContext = value;
        }

        #region IChangeSurveyLineView
        void IChangeSurveyLineView.Show()
        {
            base.Show();
        }

        bool? IChangeSurveyLineView.ShowDialog()
        {
            return base.ShowDialog();
        }

        void IChangeSurveyLineView.Close()
        {
            base.Close();
        }
        #endregion IChangeSurveyLineView
    }
}
