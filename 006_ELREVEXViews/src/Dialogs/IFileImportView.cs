using ELREVEX.Infrastructure.Events;
using Prism.Commands;
using System;

namespace ELREVEX.Views.Dialogs
{

    /// <summary>
    /// Used to create a FileImportView.
    /// This is a PresentationModel
    /// </summary>
    internal interface IFileImportView
    {
        /// <summary>
        /// Gets called when the user clicks the Import button.
        /// </summary>
        CompositeCommand ImportCommand { get; set; }

        /// <summary>
        /// Gets called when the user clicks the Cancel button.
        /// </summary>
        CompositeCommand CancelCommand { get; set; }
        /// <summary>
        /// Type of file being imported; Filter holds the file-picker filter.
        /// </summary>
        string ImportFileType { get; set; }

        /// <summary>
        /// Progress is reported through this event while RunWithProgress is running.
        /// </summary>
        FileImportProgressEvent ProgressEvent { get; set; }
        /// <summary>
        /// Raised when the import ends.
        /// </summary>
        EventHandler Finished { get; set; }
        string Filter { get; set; }

        /// <summary>
        /// RunWithProgress reports progress as it goes; Run does not.
        /// </summary>
        void RunWithProgress();
        void Run();

    }
}
