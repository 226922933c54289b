using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Prism.Events;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events;

namespace ELREVEX.Communication.Import;

/// <summary>
/// Defines an importer for external files into the application.
/// </summary>
public abstract class ReadingImporterBase<T>
{
    private SubscriptionToken? backgroundProgressEventToken;
    protected BackgroundWorker? BgWorker;
    protected IEventAggregator EventAggregator;
	
    protected string FileType = "";
    
    public IImportReporter ErrorReporter { get; set; }
    public int ImportedLineCount { get; set; }

    public int LineCount;
    public int ParsedLineCount;
    public int ExcludedLineCount;
    public int ErrorCount;

    public void ClearStatistics()
    {
        LineCount = ImportedLineCount = ParsedLineCount = ExcludedLineCount = ErrorCount = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadingImporterBase{T}"/>  class.
    /// </summary>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="errorReporter">The error reporter.</param>
    protected ReadingImporterBase(IEventAggregator eventAggregator, IImportReporter errorReporter)
    {
        EventAggregator = eventAggregator;
        ErrorReporter = errorReporter;

        // Each subclass assigns BgWorker, and some replace it. Handlers attached here belong only
        // to this instance.
        BgWorker = new BackgroundWorker {WorkerSupportsCancellation = true, WorkerReportsProgress = true};
        BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;
        BgWorker.ProgressChanged += bgw_ProgressChanged;

    }

    /// <summary>
    /// The import operation uses a background worker, including reporting progress, which updates the UI.
    /// </summary>
    /// <param name="args">Additional file-specfic arguments.</param>
    public virtual void Import(object? args)
    {
        // Statistics are reset even when the busy check below rejects the call, which also wipes
        // the counts of the import still running.
        ClearStatistics();
        if (BgWorker?.IsBusy == true)
        {
            MessageBox.Show("Error: An import operation is already in progress", FileType + " File Import" + " Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        BgWorker?.RunWorkerAsync(args);

    }

    /// <summary>
    /// Handles reporting progress events from background import.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
    protected void bgw_ProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        ReportProgress(e);
    }

    protected virtual void ReportProgress(ProgressChangedEventArgs e)
    {
        var progress = new FileImportProgressEventArgs(FileType, 0)
                           {
                               Percent = e.ProgressPercentage
                           };

        EventAggregator.GetEvent<FileImportProgressEvent>().Publish(progress);

    }

    /// <summary>
    /// Handles background process completion, including displaying any error messages the file
    /// processor has queued.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
    protected void bgw_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {

        // A cancelled run publishes Percent 0 with Cancelled set, and none of its partial result
        // is applied.
        if (e.Cancelled)
        {
            //let the status bar know the progress bar is done.
            var status = EventAggregator.GetEvent<FileImportProgressEvent>();
            var progress = new FileImportProgressEventArgs(FileType, 0)
                               {
                                   Percent = 0,
                                   Cancelled = true
                               };
            status.Publish(progress);
            MessageBox.Show("Import cancelled.", "Import Cancelled", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (e.Error != null)
        {
            //let the status bar know the progress bar is done.
            var failedStatus = EventAggregator.GetEvent<FileImportProgressEvent>();
            var failedProgress = new FileImportProgressEventArgs(FileType, 0)
                               {
                                   Percent = 0,
                                   Completed = true
                               };
            failedStatus.Publish(failedProgress);
            MessageBox.Show("Import failed: " + e.Error.Message, FileType + " File Import" + " Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // A missing or wrong-typed result becomes an empty result, so the summary and completion
        // steps still run.
        var result = e.Result as FileImportResult<T> ?? new FileImportResult<T>();

        // parse the result to list errors and update the model.
        ApplyResult(result);

        // put all errors to an error output file or the console.
        ErrorReporter.WriteSummary(result);
        // tell user if any errors occurred
        ErrorReporter.TellUserSummary(result);

        //let the status bar know the progress bar is done.
        var completedStatus = EventAggregator.GetEvent<FileImportProgressEvent>();
        var completedProgress = new FileImportProgressEventArgs(FileType, 0)
                           {
                               Percent = 100,
                               Completed = true,
                               FileName = result.FileName,
                               ImportedLines = result.ImportedLineCount
                           };
        completedStatus.Publish(completedProgress);
    }

    /// <summary>
    /// The import operation uses a background worker, including reporting progress, which updates the UI.
    /// </summary>
    /// <remarks>no additional file-specfic arguments</remarks>
    public virtual void Import()
    {
        if (BgWorker?.IsBusy == true)
        {
            MessageBox.Show("Error: An import operation is already in progress", FileType + " File Import" + " Error", 
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // re-initialize the progress bar handler here because the import may have deleted or added
        // to the GuideLine table, which resets the progress bar
        BgWorker!.ProgressChanged -= bgw_ProgressChanged;
        BgWorker.ProgressChanged += bgw_ProgressChanged;

        BgWorker.RunWorkerAsync(FileName);
    }

    /// <summary>
    /// Gets or sets the name of the import .sgy file.
    /// </summary>
    /// <value>The name of the file.</value>
    public string? FileName { get; set; }

    /// <summary>
    /// Cancels an ongoing file import.
    /// </summary>
    public void Cancel()
    {
        if (BgWorker == null) 
            return;

        if (BgWorker.IsBusy)
            BgWorker.CancelAsync();
    }

    /// <summary>
    /// Reports the saving progress, by only updating within one half second.
    /// </summary>
    /// <param name="progressTimer">The timer recording when last update happened.</param>
    /// <param name="progressArgs"> The progress args to send to file for percent reporting.</param>
    /// <param name="worker">The background worker.</param>
    protected static void ReportSavingProgress(Stopwatch progressTimer, ProgressEventArgs progressArgs, BackgroundWorker worker)
    {
        // Progress goes out at most once per 500 ms, so the UI thread is not flooded with reports.
        if (progressTimer.ElapsedMilliseconds <= 500) 
            return;
		
        worker.ReportProgress((int)progressArgs.Percent);
        progressTimer.Restart();
    }

    /// <summary>
    /// Notifies of progress.
    /// </summary>
    /// <param name="progressTimer">The progress timer.</param>
    /// <param name="reader">The reader.</param>
    /// <param name="worker">The worker.</param>
    protected static void NotifyReadingProgress(Stopwatch progressTimer, StreamReader reader, BackgroundWorker worker)
    {

        if (progressTimer.ElapsedMilliseconds <= 500)
            return;

        // This is the read position as a percentage of the stream length. For example, 2,500 bytes
        // into a 10,000-byte file gives 25.
        worker.ReportProgress(Convert.ToInt16(((Convert.ToDouble(reader.BaseStream.Position) / (Convert.ToDouble(reader.BaseStream.Length) )) * 100)));
        progressTimer.Restart();
    }

    /// <summary>
    /// Handles reporting progress events from background import.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void BgwProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        var progress = new FileImportProgressEventArgs(FileType, 0)
                           {
                               Percent = e.ProgressPercentage
                           };
		
        EventAggregator.GetEvent<FileImportProgressEvent>().Publish(progress);
    }
    
    
    /// <summary>
    /// Opens the file reader.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="reader">The reader.</param>
    /// <returns></returns>
    protected static bool OpenFileReader(string fileName, out StreamReader? reader)
    {
        // Failure to open is reported to the user and returns false with a null reader, not an
        // exception.
        try
        {
            reader = new StreamReader(fileName);
            return true;
        }
        catch (Exception e)
        {
            User.Tell($"Could not open import file {fileName}. [{e.Message}]");
        }

        reader = null;
        return false;

    }

    /// <summary>
    /// Gets the file reader.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="reader">The reader.</param>
    /// <returns></returns>
    protected virtual bool GetFileReader(string fileName, out StreamReader? reader)
    {
        reader = null;
        // A blank name is rejected before any attempt to open the file.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            MessageBox.Show("No filename provided for import.", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        if (!OpenFileReader(fileName, out reader))
        {
            MessageBox.Show("Could not open file " + fileName, "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    protected abstract void ApplyResult(FileImportResult<T> result);

}
