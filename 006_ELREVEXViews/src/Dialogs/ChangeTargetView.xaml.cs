/*
 * Code-behind for the target dialog window. The constructor hooks the view model's close request
 * to closing the window. Save forwards to the view model's save command. The explicit interface
 * members route Close, Show and ShowDialog to the window's base implementations.
 */
using System.Windows;
using System;

namespace ELREVEX.Views.Dialogs
{
    public partial class ChangeTargetView : BaseDialogWindow, IChangeTargetView
    {
        public ChangeTargetView()
        {
            InitializeComponent();

            // ViewModel casts DataContext, so a ChangeTargetViewModel must already be set once
            // InitializeComponent returns; otherwise ViewModel is null here.
            ViewModel.OnRequestClose += ViewModel_OnRequestClose;

            TargetNameTextBox.Focus();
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

        public ChangeTargetViewModel ViewModel
        {
            get => DataContext as ChangeTargetViewModel;
            set => DataContext = value;
        }

        #region IChangeTargetView
        void IChangeTargetView.Close()
        {
            base.Close();
        }

        void IChangeTargetView.Show()
        {
            base.Show();
        }

        bool? IChangeTargetView.ShowDialog()
        {
            return base.ShowDialog();
        }
        #endregion IChangeTargetView
    }
}
