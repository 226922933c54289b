/*
 * Runs a mag file import on a BackgroundWorker, reading the file line by line inside one SQL
 * transaction. Non-blank lines are used only to choose a parser until some entry in Parsers
 * accepts one. Every later line goes to the subclass's HandleLine, followed by SaveReadings for
 * batched writes. A cancel request or a false return rolls the transaction back; otherwise a
 * forced final save and a commit follow. Range filters and time-zone conversion are also supplied
 * here for subclasses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using CsvHelper.Configuration;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Microsoft.Data.SqlClient;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Base;
using Prism.Events;
using Unity;

namespace ELREVEX.Communication.Import;

public abstract class MagReadingImporterBase : ReadingImporterBase<MagReadingVO>
{
    /// <summary>
    ///     We remember the current connection and transaction instead of spinning
    ///     one up every 1000 readings.
    /// </summary>
    protected SqlConnection DbConnection;

    /// <summary>
    /// Set together with DbConnection by InitTransaction before any line is handled; SaveReadings
    /// joins it.
    /// </summary>
    protected SqlTransaction DbTransaction;

    /// <summary>
    /// Accepted readings not yet saved; cleared at the start of each run and after each batch
    /// write.
    /// </summary>
    protected virtual List<MagReadingVO> ReadingList { get; set; } = new();

    /// <summary>
    ///     Initializes a new instance of the <see cref="MagReadingImporterBase" /> class.
    /// </summary>
    protected MagReadingImporterBase(IUnityContainer container, IEventAggregator eventAggregator,
        IImportReporter errorReporter) : base(eventAggregator, errorReporter)
    {
        BgWorker.DoWork += bgw_DoWork;
        BgWorker.ProgressChanged += BgwProgressChanged;
        _container = container;
    }

    protected IUnityContainer _container { get; set; }
    public List<IMagReadingParserBase> Parsers { get; set; } = new();
    public IMagReadingParserBase? SelectedParser { get; set; }
    public MagDataImportArgs? ImportSettings { get; set; }
    protected MagReadingVO? LastMagReading { get; set; }


    protected abstract void InitImport(MagDataImportArgs args);

    protected virtual void InitTransaction(SqlConnection cnxn, SqlTransaction txn)
    {
        DbConnection = cnxn;
        DbTransaction = txn;
    }

    /// <summary>
    /// Runs on the worker thread, so MessageBox calls from here come from that thread.
    /// </summary>
    protected virtual void bgw_DoWork(object? sender, DoWorkEventArgs e)
    {
        ReadingList.Clear();

        // Sets the culture this thread uses for number and date formatting while parsing.
        Thread.CurrentThread.CurrentCulture = Utils.MagCulture;
        var worker = sender as BackgroundWorker;

        ImportSettings = e.Argument as MagDataImportArgs;
        // Reset so that each file chooses its own parser.
        SelectedParser = null;

        InitImport(ImportSettings!);

        if (!GetFileReader(ImportSettings!.FileName, out var sr))
        {
            e.Cancel = true;
            return;
        }


        try
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ErrorReporter.StartReport(CreateHeader(ImportSettings));

            using (var cnxn = BOBDBConnection.GetDBConnection())
            {
                // Multiple active result sets are enabled on top of the stored connection string
                // before the connection opens.
                cnxn.ConnectionString += ";MultipleActiveResultSets=true;";
                cnxn.Open();

                var trans = cnxn.BeginTransaction();
                InitTransaction(cnxn, trans);
                while (!sr!.EndOfStream && !worker.CancellationPending)
                {
                    NotifyReadingProgress(stopwatch, sr, worker);

                    var line = sr?.ReadLine() ?? "";
                    LineCount++;

                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    if (SelectedParser is null)
                    {
                        // The line that selects the parser is only logged, never imported; if no
                        // parser accepts it, the next line is tried.
                        SelectedParser = SelectBestParser(line);
                        if (SelectedParser != null)
                        {
                            ErrorReporter.Write("Using " + SelectedParser.Name + ".\n");
                            if (SelectedParser is HeaderedParserBase)
                            {
                                ErrorReporter.Write("Header found:");
                                ErrorReporter.Write(line + "\n");
                            }
                        }
                    }
                    else
                    {
                        // HandleLine returns false only when the user cancels after an error; that
                        // rolls back the whole file.
                        if (!HandleLine(line))
                        {
                            e.Cancel = true;
                            break;
                        }
                        //Save readings every 1000 records
                        SaveReadings();
                    }
                }

                if (e.Cancel || worker.CancellationPending)
                {
                    //cancel on error, or cancel button
                    trans.Rollback();
                    e.Cancel = true;
                }
                else
                {
                    //Save any remaining readings
                    SaveReadings(true);

                    trans.Commit();
                }

                cnxn.Close();
            }

            // A cancel request that arrives after the loop ends still marks the run as cancelled.
            e.Cancel = worker!.CancellationPending || e.Cancel;
            if (sr!.EndOfStream && !e.Cancel)
            {
                worker?.ReportProgress(100);
            }

            sr?.Close();

            // Reached when no line in the file matched any parser, so nothing was imported.
            if (SelectedParser is null)
            {
                ErrorReporter.Write("Can't interpret file. Maybe a header is missing, or line length is not recognized.");
                MessageBox.Show("Can't interpret file. Missing header?", "Mag Data Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }


            e.Result = new FileImportResult<MagReadingVO>
            {
                FileName = ImportSettings!.FileName,
                LineCount = LineCount,
                ImportedLineCount = ImportedLineCount,
                ExcludedLineCount = ExcludedLineCount,
                ParsedLineCount = ParsedLineCount,
                ErrorCount = ErrorCount
            };
        }
        finally
        {
            sr?.Close();
        }
    }

    protected abstract bool HandleLine(string line);

    public string CreateHeader(MagDataImportArgs args)
    {
        // Report header showing the field range, date range, time offset and time zone chosen for
        // this import.
        return
            $"\r\n{FileType} File Import {DateTime.Now}\r\n  Fields From: {args.MinField:N}nT\r\n           To: {args.MaxField:N}nT\r\n  Dates  From: {args.StartTime:u}\r\n           To: {args.EndTime:u}\r\n  Time offset: {args.TimeOffset}\r\n  Time Zone:   {args.TimeZoneInfo.DisplayName}\r\n  \r\n   Note: see end of report for import statistics.\r\n";
    }

    public override void Import(object param)
    {
        ClearStatistics();
        var args = param as MagDataImportArgs;
        if (args == null)
        {
            MessageBox.Show(
                "Error: Invalid options send to Mag Reading Importer. Contact support.",
                FileType + " File Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Only one import can run at a time, because a single BackgroundWorker is shared.
        if (BgWorker.IsBusy)
        {
            MessageBox.Show("Error: An import operation is already in progress",
                FileType + " File Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        BgWorker.RunWorkerAsync(args);
    }

    protected bool IsOutsideDateRange(MagReadingVO reading, MagDataImportArgs args)
    {
        return !reading.ReadingTime.IsBetween(args.EndTime, args.StartTime);
    }

    protected void RemoveFieldsOutsideRange(MagReadingVO reading, MagDataImportArgs args)
    {
        // Removes individual sensor values, not the whole reading; the line is dropped later only
        // if nothing usable remains.
        reading.Mags.RemoveAll(msr => msr.Field.IsOutsideRange(args.MaxField, args.MinField));
    }

    protected bool AreAllMagneticFieldsNaN(MagReadingVO reading, MagDataImportArgs args)
    {
        // Also true when Mags is empty.
        return reading.Mags.All(msr => double.IsNaN(msr.Field));
    }

    protected bool IsBelowSignalThreshold(MagReadingVO reading, MagDataImportArgs args)
    {
        return reading.SignalStrength < args.MinSignalStrength;
    }

    protected bool IsExcluded(MagReadingVO reading, MagDataImportArgs args)
    {
        return IsOutsideDateRange(reading, args) || AreAllMagneticFieldsNaN(reading, args);
    }

    /// <summary>
    /// A non-UTC zone is first converted to UTC and then the offset is added. For example, 10:00 in
    /// a UTC-5 zone becomes 15:00, and an offset of +2 s gives 15:00:02. A null or UTC zone only
    /// gets the offset. SystemTime records the moment of import.
    /// </summary>
    protected void SetReadingTimes(TimeSpan timeOffset, TimeZoneInfo timeZoneInfo, MagReadingVO magReading)
    {
        var systime = magReading.ReadingTime;

        //AUV is in UTC
        if (timeZoneInfo != null && !timeZoneInfo.Equals(TimeZoneInfo.Utc))
        {
            systime = DateTime.SpecifyKind(systime, DateTimeKind.Unspecified);
            systime = TimeZoneInfo.ConvertTimeToUtc(systime, timeZoneInfo);
        }

        systime += timeOffset;

        magReading.ReadingTime = systime;
        magReading.GPSTime = systime;

        magReading.SystemTime = DateTime.UtcNow;
    }

    protected abstract void SaveReadings(bool forceSave = false);

    protected IMagReadingParserBase? SelectBestParser(string line)
    {
        // The first parser in list order that accepts the line wins; null means none did.
        return Parsers.FirstOrDefault(p => p.CanParse(line));
    }
}
