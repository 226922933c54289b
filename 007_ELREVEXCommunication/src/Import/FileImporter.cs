  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Threading;
  using Unity;
  using ELREVEX.Infrastructure;
  using ELREVEX.Infrastructure.Events;
  using Prism.Events;

  namespace ELREVEX.Communication.Import
  {
    /// <summary>
    /// Class that imports ascii files.  Specific file types shuold
    /// derive from this class and override methods for parsing the file
    /// </summary>
    public abstract class FileImporter<T>
    {
      protected BackgroundWorker BgWorker;

      protected IImportReporter Reporter;
      protected string CommentMarker = "//";
      protected int CurrentLineNumber;
      protected bool SuppressDuplicateWarnings;



      ///<summary>
      /// Override this method with the code that converts an array of strings
      /// to an object 
      ///</summary>

      protected abstract T LoadObject(string[] fields);

      #region properties

      protected IUnityContainer Container { get; set; }
      protected IEventAggregator EventAggregator { get; set; }


      // For use in updating a progress dialog
      protected long BytesRead { get; set; }

      public string ImportFileType { get; set; } = "";
      protected StreamReader Reader { get; set; }

      /// <summary>
      /// filename given to BgWorker
      /// </summary>
      public string DataFileName { get; set; }

      /// <summary>
      /// Size of the data file -- for showing progress
      /// </summary>
      public long FileSize { get; set; }

      public List<T> ImportedObjects { get; set; } = new List<T>();

      public PubSubEvent<FileImportProgressEventArgs> ProgressEvent { get; set; }

      /// <summary>
      /// Every import file must have a header line that identifies the contents
      /// </summary>
      public bool ExpectHeader { get; set; } = true;

      public IImportModel<T> Model { get; set; }

      public string ObjectName { get; set; } = "Object";

      public string ReportHeading { get; set; }

      #endregion properties
      #region Constructors  ------------------------------ 

      public FileImporter(IUnityContainer container, IEventAggregator eventAggregator, IImportReporter reporter)
      {
        Container = container;
        EventAggregator = eventAggregator;
        Reporter = reporter;
      }

      #endregion Constructors

      #region Columns
      #endregion Columns

      /// <summary>
      /// Create the string to write in the import report when we didn't save
      /// a vo because it was already in the db.
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      protected virtual string PrettyPrintObject(T obj)
      {
        return obj.ToString();
      }

      /// <summary>
      /// Returns the objects Model.Add refused; saved counts the accepted ones. An empty list
      /// returns an empty list with saved 0.
      /// </summary>
      protected virtual List<T> Save(List<T> vos, out int saved)
      {
        var notSaved = new List<T>();
        saved = 0;
        foreach (var i in vos)
        {
          if (!Model.Add(i))
          {
            notSaved.Add(i);
            continue;
          }
          ++saved;
        }

        return notSaved;
      }

      /// <summary>
      /// Create the FileImportResult object that will be passed to the RunWorkerCompleted
      /// event handler in the ImportWorker
      /// </summary>
      /// <returns></returns>
      protected virtual FileImportResult<T> CreateResult()
      {
        return new FileImportResult<T>()
        {
          ErrorCount = Reporter.ErrorCount,
          FileName = DataFileName,
          ImportedLineCount = ImportedObjects.Count,
          ImportedObjects = ImportedObjects,
        };
      }

      /// <summary>
      /// Override this to handle lines that can't be represented in each line of file
      /// read by BgWorker_DoWork.
      /// </summary>
      /// <returns></returns>
      protected virtual bool ParseNextLine(List<T> lines, ref string residue)
      {
        // A non-empty residue is a line already read by an override; it is used before the stream
        // and cleared so it is parsed only once.
        var line = residue;
        if (line == "")
        {
          line = Reader.ReadLine();
          CurrentLineNumber += 1;
        }
        residue = "";

        // ReadLine returns null at end of stream, which ends parsing for this call.
        if (line == null)
        {
          return false;
        }
        try
        {
          // Fields are split on every comma; quoted commas are not honoured, so LoadObject gets
          // the raw pieces.
          var fields = line.Split(',');
          ImportedObjects.Add(LoadObject(fields));
        }
        catch
        {
          // Any exception from LoadObject is reported against the current line and swallowed; the
          // object is not added.
          Reporter.ReportLineError("Error parsing line " + line, CurrentLineNumber);
          return false;
        }

        return true;

      }

      public void Cancel()
      {
        if (BgWorker?.IsBusy == true)
        {
          BgWorker.CancelAsync();
        }
      }

      public void Import(string fileName)
      {
        DataFileName = fileName;

        // Only one import can run per importer; a second request while busy is refused with a
        // message.
        if (BgWorker.IsBusy)
        {
          System.Windows.MessageBox.Show(
            "Error: Can't import. An import operation is still in progress",
            ImportFileType + "File Import Error",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Error);
          return;
        }
        BgWorker.RunWorkerAsync();
      }

      protected virtual void bgw_DoWork(object sender, DoWorkEventArgs doWorkEventArgs)
      {
        Thread.CurrentThread.CurrentCulture = Utils.MagCulture;
        Reporter.StartReport(ReportHeading);

        // When the file cannot be opened the worker returns with no Result and Cancel unset, so
        // completion casts a null result and ApplyResult takes its "imported nothing" branch.
        if (!CreateReader(BgWorker))
        {
          return;
        }

        SuppressDuplicateWarnings = false;
        CurrentLineNumber = 0;
        BytesRead = 0;
        var residue = "";
        var headerPending = ExpectHeader;

        var result = new List<T>();

        // The loop stops on end of stream or cancellation only; a line that fails to parse is
        // reported and skipped, not fatal.
        while (!Reader.EndOfStream)
        {
          if (BgWorker.CancellationPending)
          {
            doWorkEventArgs.Cancel = true;
            break;
          }

          // The header is consumed on the first pass only. Only a local flag is cleared, so
          // ExpectHeader still applies to a later import on the same importer.
          if (headerPending)
          {
            ParseHeader(result, ref residue);
            headerPending = false;
            continue;
          }

          ParseNextLine(result, ref residue);

          // Progress is a whole percent of bytes consumed; an empty file reports 100 rather than
          // dividing by zero. Example: 512 of 2048 bytes gives 25. BytesRead only grows through
          // Read, so the base ParseNextLine alone leaves it at 0.
          var percentDone = FileSize == 0 ? 100 : (int)(BytesRead * 100 / FileSize);
          var progressArgs = new FileImportProgressEventArgs(ImportFileType, percentDone);
          BgWorker.ReportProgress(percentDone, progressArgs);
        }


        if (!doWorkEventArgs.Cancel)
        {
          ImportedObjects = result;
          doWorkEventArgs.Result = CreateResult();
        }
        else
        {
          // On cancel Result is an int, not a FileImportResult; RunWorkerCompleted checks
          // Cancelled first and never casts it.
          doWorkEventArgs.Result = 0;
        }
        BgWorker.ReportProgress(100);
        Reader.Close();
        Reader = null;
      }

      /// <summary>
      /// Override this method if your imported file has a header.  Default behavior is to skip the 
      /// first line.
      /// </summary>
      /// <returns></returns>
      protected virtual bool ParseHeader(List<T> lines, ref string residue)
      {
        var line = residue;
        if (line == "")
        {
          line = Reader.ReadLine();
          CurrentLineNumber += 1;
        }
        residue = "";

        if (line == null)
        {
          return false;
        }

        return true;
      }

      protected bool Read(StreamReader reader, ref string result)
      {
        do
        {
          if (reader.EndOfStream)
          {
            result = "";
            return false;
          }
          result = reader.ReadLine();
          // Adds characters, not bytes, and excludes the line break, so progress runs slightly
          // below the true share.
          BytesRead += result.Length;
          CurrentLineNumber += 1;
        } while (String.IsNullOrWhiteSpace(result) || result.StartsWith(CommentMarker));

        return true;
      }

      protected virtual void bgw_ProgressChanged(object sender, ProgressChangedEventArgs eventArgs)
      {
        var args = eventArgs.UserState as FileImportProgressEventArgs;
        if (args == null)
        {
          return;
        }
        ProgressEvent.Publish(args);
      }

      protected void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
        // A failed run ends like a cancelled one; only the closing line of the report differs.
        if (e.Error != null || e.Cancelled)
        {
          ProgressEvent.Publish(new FileImportProgressEventArgs(ImportFileType, 0, true));
          Reporter.Write("");
          Reporter.Write(e.Error != null ? "Import failed: " + e.Error.Message : "Import cancelled.");
        }
        else
        {
          ApplyResult((FileImportResult<T>)e.Result);
          ProgressEvent.Publish(new FileImportProgressEventArgs(ImportFileType, 100, false));
          Reporter.Write("");
          Reporter.Write("Import completed.");
        }

        Reporter.ShowReport();
        // Clears the imported list so the next import starts empty; the result passed to
        // ApplyResult shares this list, so it must not be kept afterwards.
        Reset();

      }

      protected virtual void Reset()
      {
        ImportedObjects.Clear();
        BytesRead = 0;
      }
      protected virtual void ApplyResult(FileImportResult<T> result)
      {
        if (result == null)
        {
          User.Tell(ImportFileType + " imported nothing.", Infrastructure.Events.Errors.MessageTypes.Confirmation);
          return;
        }

        var notSaved = Save(result.ImportedObjects, out var saved);
        ReportUnsaved(notSaved);
        var message =
          $"Imported {result.ImportedLineCount} line";
        if (result.ImportedLineCount != 1)
          message += "s";
        message += ".\r\n";
        message += $"Saved {saved} {this.ObjectName.ToLower()}";
        if (saved != 1)
          message += "s";
        message += ".\r\n";

        // Lines parsed but not saved are counted as skipped on top of parse errors. Example: 10
        // imported, 8 saved, 1 error gives 3 skipped.
        result.ErrorCount += result.ImportedLineCount - saved;
        message += $"Skipped {result.ErrorCount} line";
        if (result.ErrorCount != 1)
          message += "s";
        message += ".";

        Reporter.Write("");
        Reporter.Write(message);

        User.Tell(message, Infrastructure.Events.Errors.MessageTypes.Confirmation);
      }

      protected virtual void ReportUnsaved(List<T> unsaved)
      {
        foreach (var i in unsaved)
        {
          // -1 marks a report entry with no file line, since saving happens after reading.
          Reporter.ReportLineError($"Duplicate {ObjectName}: {PrettyPrintObject(i)} not saved", -1);
        }
      }

      protected bool CreateReader(BackgroundWorker worker)
      {
        try
        {
          Reader = new StreamReader(DataFileName);
          FileSize = new FileInfo(DataFileName).Length;
        }
        catch (Exception e)
        {
          worker.CancelAsync();
          System.Windows.MessageBox.Show(
            String.Format("Could not open file {0}\n[{1}]", DataFileName, e.Message),
            ImportFileType + " File Open",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Warning);
          Reader = null;
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Counters for one imported file; the base importer fills only ErrorCount, FileName and
    /// ImportedLineCount.
    /// </summary>
    public class FileImportResult
    {
      public int ImportedLineCount; // number LoadObject was called  == ImportedObjects.Count
      public int ErrorCount; // number of import errors
      public int ExcludedLineCount; // number of lines not passed to parser because of filter class.
      public int LineCount; // number of lines in file
      public int ParsedLineCount; // number of lines that could be parsed.
      public string FileName = "";

    }
    public class FileImportResult<T> : FileImportResult
    {
      public List<T> ImportedObjects;
    }

  }
