/*
 * Lets the user pick a file and runs an import command on it, either directly or behind a modal
 * progress dialog. Callers set ImportCommand, and optionally CancelCommand, Filter and
 * ImportFileType, before calling Run or RunWithProgress. The progress path also needs
 * ProgressEvent. There, ImportProgressEventToken doubles as the in-progress flag: it is set when
 * progress events are subscribed and cleared when the dialog closes. On that close, a percent
 * short of 100 triggers cancellation, and Finished is raised.
 */
using System.IO;
using Prism.Commands;
using Microsoft.Win32;
using System;
using System.Windows;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Views.Dialogs
{
    public class FileImportView : IFileImportView
    {
        protected ProgressDialog ImportProgressDialog;
        protected SubscriptionToken ImportProgressEventToken;
        public FileImportProgressEvent ProgressEvent { get; set; }
        public EventHandler Finished { get; set; }
        public CompositeCommand ImportCommand { get; set; }
        public string Filter { get; set; } = "Text Files (*.csv, *.txt, *.log)|*.csv;*.txt;*.log|All Files (*.*)|*.*";
        public string ImportFileType { get; set; }
        public string FileName { get; set; }
        public CompositeCommand CancelCommand { get; set; }

        public void RunWithProgress()
        {
            // An empty name, from a refused or cancelled pick, makes ImportWithProgress return
            // without subscribing or raising Finished.
            FileName = SelectImportFile();
            ImportWithProgress();
        }

        public void Run()
        {
            FileName = SelectImportFile();
            Import();
            // Raised even when no file was chosen, because Import simply returns on an empty name.
            Finished?.Invoke(this, new EventArgs());
        }

        private string SelectImportFile()
        {
            // A held token means a progress import is still open, so the new request is refused
            // and an empty file name is returned.
            if (ImportProgressEventToken != null)
            {
                User.Tell("Load already in progress.", MessageTypes.Error, false);
                return "";
            }
            return OpenFileDlg();
        }

        protected void Import()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            ImportCommand.Execute(FileName);
        }

        protected void ImportWithProgress()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            // The subscription and the dialog are created before ImportCommand runs, so progress
            // published from the start has a dialog to update. UIThread delivery lets
            // UpdateImportProgress touch the dialog.
            ImportProgressEventToken = ProgressEvent.Subscribe(UpdateImportProgress, ThreadOption.UIThread);
            ImportProgressDialog = new ProgressDialog
            {
                Title = ImportFileType + " Importing file...",
                Caption = "Importing " + ImportFileType + " File: \n   " + FileName
            };
            ImportProgressDialog.Closed += ImportProgressDialog_Closed;
            ImportCommand.Execute(FileName);
            // ShowDialog blocks until the dialog closes. Cleanup then happens in
            // ImportProgressDialog_Closed.
            ImportProgressDialog.ShowDialog();
        }

        private void ImportProgressDialog_Closed(object sender, EventArgs e)
        {
            // Any close below 100 percent, whether by the user or by a progress report with
            // Cancelled set, runs CancelImport.
            if (ImportProgressDialog.Percent != 100)
            {

                CancelImport();
            }
            if (ImportProgressEventToken != null)
            {
                // Clearing the token lets the next SelectImportFile go ahead.
                ProgressEvent.Unsubscribe(ImportProgressEventToken);
                ImportProgressEventToken = null;
            }
            Finished?.Invoke(this, new EventArgs());
        }

        private void CancelImport()
        {
            // CancelCommand is optional. The cancellation warning is shown either way.
            if (CancelCommand != null)
            {
                CancelCommand.Execute(null);
            }
            MessageBox.Show(ImportFileType + " File import cancelled", ImportFileType + " File Import", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void UpdateImportProgress(FileImportProgressEventArgs args)
        {
            ImportProgressDialog.Percent = args.Percent;
            if (args.Cancelled)
            {
                ImportProgressDialog.Close();
            }
        }

        private string OpenFileDlg()
        {
            var fileDlg = new OpenFileDialog()
            {
                Title = "File Location",
                Filter = Filter,
                InitialDirectory = AppPath.ImportFolder
            };
            var retVal = fileDlg.ShowDialog();
            if (retVal == true)
            {
                // The chosen folder is stored so the next file dialog opens there.
                AppPath.ImportFolder = Path.GetDirectoryName(fileDlg.FileName);
                return fileDlg.FileName;
            }
            // Cancelling or closing the dialog yields an empty name, which Import and
            // ImportWithProgress treat as nothing to do.
            return "";
        }

    }
}
