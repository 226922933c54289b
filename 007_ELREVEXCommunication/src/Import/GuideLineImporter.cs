  /*
   * Provides the shared part of guide line imports on top of FileImporter, with LoadObject left
   * for derived types. The constructor creates the background worker with cancellation and
   * progress support, fixes the report heading and takes the progress event from the aggregator.
   * CreateResult passes the GuideLinesParsed and TiesParsed counters into a GuideLineImportResult.
   * When a run completes, ApplyResult replaces all stored guide lines with the parsed ones and
   * tells the user how many lines, ties and errors there were.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using ELREVEX.DataAccess;
  using ELREVEX.Infrastructure;
  using ELREVEX.Infrastructure.Events;
  using ELREVEX.Infrastructure.ExtensionMethods;
  using ELREVEX.Infrastructure.VO;
  using ELREVEX.Model;
  using Prism.Events;
  using Unity;

namespace ELREVEX.Communication.Import
  {
    public abstract class GuideLineImporter : FileImporter<GuideLineVO>, IGuideLineImporter
    {
      /// <summary>
      /// Not sure what to do with these if there will always be only one guide line per 
      /// import.  
      /// </summary>
      protected int GuideLinesParsed;
      protected int TiesParsed;

      public IGuideLine GuideLine { get; }

      public GuideLineImporter(IUnityContainer container, IEventAggregator eventAggregator, IGuideLine guideLine, IImportReporter reporter)
          : base(container, eventAggregator, reporter)
      {
        GuideLine = guideLine;

        BgWorker = new BackgroundWorker
        {
          WorkerSupportsCancellation = true,
          WorkerReportsProgress = true
        };
        // The heading is formatted once, at construction, so every report from this importer shows
        // the time it was created rather than the time of the run.
        ReportHeading = string.Format("Guide Line Import Report -- {0:yyyy.MMM.dd}  {0:HH:mm}\n", DateTime.Now);

        ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
      }

      #region Public methods  ------------------------------

      protected override void ApplyResult(FileImportResult<GuideLineVO> importResult)
      {
        var result = importResult as GuideLineImportResult;

        // A null result and a result of another type get the same message, and nothing is saved.
        if (result == null)
        {
          User.Tell("Guide Line Importer imported no lines.", Infrastructure.Events.Errors.MessageTypes.Confirmation);
          return;
        }

        SaveGuideLines(result.ImportedObjects);

        // For 1 line, 3 ties and no errors the message reads "Imported 1 lines, 3 ties."
        var message = $"Imported {result.GuideLinesImported} lines";
        if (result.TiesImported > 0)
          message += $", {result.TiesImported} ties";
        if (result.ErrorCount > 0)
          message += $" with {result.ErrorCount} errors";
        message += ".";

        Reporter.Write("");
        Reporter.Write(message);

        User.Tell(message, Infrastructure.Events.Errors.MessageTypes.Confirmation);
      }


      #endregion Public methods

      #region Helper functions
      /// <summary>
      /// Returns the subclass so ApplyResult can read the guide line and tie counters after its
      /// cast.
      /// </summary>
      protected override FileImportResult<GuideLineVO> CreateResult()
      {
        return new GuideLineImportResult
        {
          ErrorCount = Reporter.ErrorCount,
          GuideLinesImported = GuideLinesParsed,
          TiesImported = TiesParsed,
          ImportedLineCount = ImportedObjects.Count, // the actual number of lines read
          ImportedObjects = ImportedObjects
        };
      }


      private void SaveGuideLines(IEnumerable<GuideLineVO> guideLines, bool overWrite = true)
      {
        var guideLineStorage = Container.Resolve<GuideLineStorage>();
        // overWrite is left at true by the caller here, so every stored guide line is deleted
        // first and an import replaces rather than adds.
        if (overWrite)
          guideLineStorage.DeleteAll();
        foreach (var guideLine in guideLines)
        {
          SaveGuideLine(guideLine);
        }
      }

      protected bool SaveGuideLine(GuideLineVO guideLine)
      {
        // Check for multiple occurrences of the file
        try
        {
          var guideLineStorage = Container.Resolve<GuideLineStorage>();
          guideLineStorage.CreateGuideLine(ref guideLine);
          // An Id of zero or less after CreateGuideLine is taken as an existing copy. Yes stops
          // further warnings for the run (the base worker clears the flag at each start), No warns
          // again next time, and Cancel returns false.
          if (guideLine.Id <= 0 && !SuppressDuplicateWarnings)
          {
            var result = System.Windows.MessageBox.Show(
              "The same guide line was already imported.\nOkay to ignore warnings?",
              "Duplicate", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Warning);
            if (result == System.Windows.MessageBoxResult.Cancel)
              return false;
            if (result == System.Windows.MessageBoxResult.Yes)
              SuppressDuplicateWarnings = true;
          }
        }
        catch (Exception e)
        {
          // Storage errors ask the user; OK returns true and goes on with the next guide line,
          // Cancel returns false.
          if (System.Windows.MessageBox.Show(
            "An error occurred saving the data.\n" + e.Message + "\n Continue importing?",
            "Base Station Data Import Error",
            System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning)
            == System.Windows.MessageBoxResult.Cancel)
          {
            return false;
          }
        }
        return true;
      }
      #endregion Helper functions
    }

    class GuideLineImportResult : FileImportResult<GuideLineVO>
    {
      public int GuideLinesImported;
      public int TiesImported;

    }

  }
