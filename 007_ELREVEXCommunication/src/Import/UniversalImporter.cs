/*
 * Reads a delimited text file, works out a date and time for each line, and writes the entities
 * built from those lines to the database inside a single SQL transaction. The public Import stores
 * the settings and runs the private Import on a pool thread. The private Import loads the file
 * into memory, builds the CsvHelper reader and one import helper per helper type, then reads line
 * by line. For each line it lets every helper parse and filter it, then queues or clears each
 * helper's current item. Buffers are flushed and the transaction is committed only after the last
 * line; any escaping error rolls everything back. The settings, counters, helpers and the previous
 * line's timestamp live in fields shared by all of these steps, and InitImport resets them at the
 * start of every run.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Microsoft.Data.SqlClient;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Import;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using Unity;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper.Configuration.Attributes;
using System.Threading;
using System.Windows;
using static ELREVEX.Infrastructure.Commands.ModelCommands;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace ELREVEX.Communication.Import;

internal class UniversalImporter
{
    private readonly IUnityContainer _container;
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Timestamp of the previous resolved line, in the file's own time before any zone conversion
    /// or offset. GetLineDateTime uses it to infer the date when a line carries only a time. It is
    /// reset to null by InitImport.
    /// </summary>
    protected DateTime? LastDateTime;

    /// <summary>
    /// Assigned by the public Import before the background run starts, because InitImport in the
    /// private overload reads it back from this field.
    /// </summary>
    protected MagDataImportArgs ImportSettings;

    /// <summary>
    /// The same reporter instance is handed to every helper in BuildImportHelperList, so helper
    /// messages and importer messages end up in one report.
    /// </summary>
    public IImportReporter ErrorReporter;

    /// <summary>
    /// Holds at most one helper per runtime type. InitImport empties it, and it is replaced once
    /// the transaction exists.
    /// </summary>
    public HashSet<IImportHelper> ImportHelpers = new HashSet<IImportHelper>();
    /// <summary>
    /// Set at the start of the private Import. NotifyReadingProgress and
    /// WarnOnRepeatedConvertFailures report through it, so neither may run before that.
    /// </summary>
    public IProgress<ProgressReportArgs> Progress { get; private set; }
    public CancellationToken CancellationToken { get; private set; }

    /// <summary>
    /// The parser's row number for the current record, not a count of processed records, so rows
    /// that are skipped or blank still advance it.
    /// </summary>
    public int LineCount;

    /// <summary>
    /// Counts lines that no DiscardLine filter rejected. ExcludedLineCount counts the lines that
    /// were rejected, and ParsedLineCount counts both.
    /// </summary>
    public int ImportedLineCount;

    public int ParsedLineCount;

    public int ExcludedLineCount;

    /// <summary>
    /// Incremented only by Filter when a member filter fails during date extraction; the summary
    /// lists it as "Skipped".
    /// </summary>
    public int ErrorCount;

    /// <summary>
    /// Incremented by the ReadingExceptionOccurred handler for bad data, conversion and reader
    /// exceptions; WarnOnRepeatedConvertFailures compares it against 25.
    /// </summary>
    public int ConversionErrorCount;

    /// <summary>
    /// Gates the prompt in WarnOnRepeatedConvertFailures and is set back to true by
    /// ClearStatistics. The read loop in the private Import declares its own local with the same
    /// name.
    /// </summary>
    protected bool warnOnTypeConvertError = true;

    /// <summary>
    /// The container is used later to resolve a fresh import helper for each class map type.
    /// </summary>
    public UniversalImporter(IUnityContainer container, IEventAggregator eventAggregator, IImportReporter errorReporter)
    {
        _container = container;
        _eventAggregator = eventAggregator;
        ErrorReporter = errorReporter;
    }

    public void ClearStatistics()
    {
        LineCount = 0;
        ImportedLineCount = 0;
        ParsedLineCount = 0;
        ExcludedLineCount = 0;
        ErrorCount = 0;
        ConversionErrorCount = 0;
        warnOnTypeConvertError = true;
    }

    /// <summary>
    /// Must run before BuildImportHelperList, because it replaces ImportHelpers and clears the
    /// timestamp and counters left over from an earlier run.
    /// </summary>
    protected void InitImport(MagDataImportArgs args)
    {
        ImportSettings = args;
        ImportHelpers = new HashSet<IImportHelper>();
        LastDateTime = null;
        ClearStatistics();
    }

    /// <summary>
    /// After the background run, a cancelled import stops at the message box: no completion report,
    /// no model reload and no report file. Otherwise progress is set to 100, the model is reloaded
    /// if any helper imported lines, and then either a log file is written or a summary is shown to
    /// the user.
    /// </summary>
    public async Task Import(AsyncImportArgs args)
    {
        ImportSettings = args;

        // The lambda returns the inner task, so this await completes only after the whole read,
        // flush and commit or rollback has finished.
        await Task.Run(() => Import(args.Progress, args.CancellationToken));
        if (args.CancellationToken.IsCancellationRequested)
        {
            var result = MessageBox.Show("Import cancelled. \r\nOpen import log?", "Import Cancelled", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
                ErrorReporter.ShowReport();
            return;
        }
        args.Progress.Report(new ProgressReportArgs { Percent = 100, Completed = true });

        if (ImportHelpers.Any(x => x.ImportedLineCount > 0))
        {
            // Reload the model on the UI thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadCommand.Execute(null);
            });
        }

        if (!args.ReportAfterImport)
        {
            // The report is named after the import file, with spaces replaced by underscores and
            // ".txt" appended. For example, "Survey Day 1.csv" becomes "Survey_Day_1.txt" in the
            // log folder.
            ErrorReporter.FilePath = Path.Combine(AppPath.GetLogFolder(), @$"{Path.GetFileNameWithoutExtension(args.FileName).Replace(" ", "_")}");
            ErrorReporter.FilePath += ".txt";
            ErrorReporter.CreateReport();

        }
        else
        {
            // The result passed to the user summary carries the line counters but not
            // ConversionErrorCount.
            FileImportResult<MagReadingVO> i = new FileImportResult<MagReadingVO> { FileName = ImportSettings.FileName, LineCount = LineCount, ExcludedLineCount = ExcludedLineCount, ImportedLineCount = ImportedLineCount, ParsedLineCount = ParsedLineCount, ErrorCount = ErrorCount };
            ErrorReporter.Write(CreateSummary(ImportHelpers));
            ErrorReporter.TellUserSummary(i);
        }

    }

    private async Task Import(IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
    {
        Progress = progress;
        CancellationToken = cancellationToken;
        // Sets the culture of the thread running this part. CsvHelper's own conversions use the
        // invariant culture given in BuildCsvImportConfig.
        Thread.CurrentThread.CurrentCulture = Utils.MagCulture;
        var progressTimer = new Stopwatch();
        progressTimer.Start();

        // Set start variables from import preferences
        InitImport(ImportSettings);

        // On failure GetFileReader has already told the user, and no report or connection has been
        // started yet.
        if (!GetFileReader(ImportSettings.FileName, out var fileReader))  // Make sure we can read this file, return if not
            return;
        var reader = fileReader;
        try
        {
            var config = BuildCsvImportConfig();  // Configure CsvHelper delimiter, header, bad data handlers
            var classMaps = ImportSettings.ClassMaps;
            using (var sqlConnection = BOBDBConnection.GetDBConnection())   // Create and connection to the database
            {
                // Several helpers run ConsumeEntityBufferAsync at the same time on this one
                // connection and transaction, which needs multiple active result sets.
                sqlConnection.ConnectionString += ";MultipleActiveResultSets=true;";
                // Open connection and start a transaction
                await sqlConnection.OpenAsync(cancellationToken);
                // Every helper writes through this one transaction, so nothing becomes permanent
                // until CommitAsync after the final flush.
                var txn = sqlConnection.BeginTransaction();

                using (var csvReader = BuildCsvReader(reader, config, classMaps))  // Create the CSV reader and register all ClassMaps in the import args
                {
                    // Built after the transaction exists, because each helper's Init receives the
                    // transaction.
                    ImportHelpers = BuildImportHelperList(classMaps, txn); // Parse import class maps and create objects to handle the inserting of the data

                    // CreateHeader asks each helper for its own header text, so it has to follow
                    // BuildImportHelperList.
                    ErrorReporter.StartReport(CreateHeader(ImportSettings));             // Start the error report, so if there's an error in the next step it will be on the report
                    try
                    {
                        // Right after the stopwatch starts, fewer than 500 ms have usually passed,
                        // so this first call rarely reports anything.
                        NotifyReadingProgress(progressTimer, reader);

                        var typeConvertErrorCount = 0;
                        var warnOnTypeConvertError = true;

                        // CsvHelper buffers ahead of the stream, so EndOfStream can be true while
                        // records remain. The flag keeps the loop going until a read actually
                        // returns false.
                        bool hasMoreRecords = true;


                        while (!reader.EndOfStream || hasMoreRecords)  // Until the file reader is at the end, parse and import data
                        {
                            try
                            {
                                hasMoreRecords = await csvReader.ReadAsync(); // read a line from the file using CsvHelper
                                // A false read means no record is left, so there is no line to process.
                                if (!hasMoreRecords)
                                    break;

                                // With a header row configured, the first record that survives
                                // ShouldSkipRecord is taken as the header and is not imported as
                                // data.
                                if (csvReader.Configuration.HasHeaderRecord)  // If the file has a header row, parse it
                                    if (csvReader.HeaderRecord == null)
                                    {
                                        csvReader.ReadHeader();
                                        continue;
                                    }
                            }
                            catch (BadDataException)
                            {
                                // A bad-data failure while reading drops only that record; the
                                // loop moves on to the next one.
                                continue;
                            }

                            // The exception thrown here is not caught per line; it reaches the
                            // outer catch, which rolls the transaction back.
                            cancellationToken.ThrowIfCancellationRequested();
                            NotifyReadingProgress(progressTimer, reader);

                            // Taken before the empty-line check, so error messages for the current
                            // line refer to this row number.
                            LineCount = csvReader.Parser.Row;

                            try
                            {
                                // Empty records are not counted as parsed, imported or excluded.
                                if (csvReader.Parser.Record?.Length == 0) // if it's an empty line, continue
                                    continue;

                                // Without any reading class map, helpers receive DateTime.MinValue
                                // as the line time. With one, a null from GetLineDateTime skips
                                // the line uncounted.
                                DateTime? lineDateTime = DateTime.MinValue;

                                //If any map class type is a reading or sensor
                                if (classMaps.Any(x => x.ClassType.IsSubclassOf(typeof(ReadingVO)) || x.ClassType.IsSubclassOf(typeof(SensorReadingVO))))
                                {
                                    // use the data in the line for date and time 
                                    lineDateTime = GetLineDateTime(classMaps, csvReader);

                                    // If a date/time is required and can't be determined for this line skip it.
                                    if (lineDateTime == null)
                                        continue;
                                }

                                var queueTasks = new List<Task>();

                                cancellationToken.ThrowIfCancellationRequested();

                                var filterResults = new List<FilterResult>();

                                foreach (var importHelper in ImportHelpers)
                                {
                                    // Only rejected results are kept, and results with the same
                                    // reason collapse into one. For example, two rejections both
                                    // reading "out of range" produce a single report line.
                                    var lineFilterResults = importHelper.ParseAndFilterLine(csvReader, lineDateTime!.Value)  // Create entity(s) using imported row, date time and a class map
                                                                        .DistinctBy(filterResult => filterResult.RejectReason)
                                                                        .Where(x => x.IsRejected).ToList();

                                    filterResults.AddRange(lineFilterResults);
                                }
                                // If any filtering has marked the line as containing Discard
                                // Check if it's been Rejected

                                var isRejected = filterResults.Any(x => x.IsRejected && x.ImportFilterBehavior.CompareTo(ImportFilterBehavior.DiscardLine()) == 0);



                                // Make a report of Rejected lines and a reason
                                if (filterResults.Any())
                                {
                                    // Every rejected result is reported, but "Rejected Line" is
                                    // written and the entities are dropped only when a DiscardLine
                                    // result is present; a line rejected with any other behaviour
                                    // is still queued.
                                    ErrorReporter.ReportLineError(csvReader.Parser.RawRecord.TrimEnd() ?? "", LineCount);
                                    if (isRejected)
                                        ErrorReporter.Write("Rejected Line");
                                    foreach (var reason in filterResults.Select(x => x.RejectReason))
                                    {
                                        ErrorReporter.Write(reason ?? "");
                                    }
                                }

                                // Create entity(s) using imported row, date time and a class map
                                foreach (var importHelper in ImportHelpers)
                                {
                                    // Create consume records when batch size has been reached
                                    if (isRejected)
                                    {
                                        // Drops the entity this helper parsed for the discarded
                                        // line so it is not carried into the next queue.
                                        importHelper.ClearCurrentItem();
                                    }
                                    else
                                    {
                                        importHelper.QueueCurrentItem();
                                        // Passing false lets the helper decide whether its buffer
                                        // is full enough to write; the final flush after the loop
                                        // passes true.
                                        queueTasks.Add(importHelper.ConsumeEntityBufferAsync(cancellationToken, false));

                                    }

                                }

                                cancellationToken.ThrowIfCancellationRequested();
                                // Waits for every helper's write before the next line is read, so
                                // the shared connection never has writes from two lines in flight.
                                await Task.WhenAll(queueTasks);
                                if (isRejected)
                                    ExcludedLineCount++;
                                else
                                    ImportedLineCount++;
                                ParsedLineCount++;

                            }
                            catch (TypeConverterException exception)
                            {
                                // Each conversion failure is reported. Once the local count passes
                                // 25, the user is asked on every further failure until they answer
                                // Yes, which stops the prompts. No breaks out of the loop, which
                                // then still flushes and commits the lines read so far.
                                ErrorReporter.ReportLineError("Unable to import " + exception.Text, LineCount);  // Log all conversion exceptions
                                if (warnOnTypeConvertError)
                                {
                                    typeConvertErrorCount++;
                                    if (typeConvertErrorCount > 25)
                                    {
                                        var result = MessageBox.Show("Conversion failed for " + exception.Text + "\r\nContinue Import?", "Error Importing File", MessageBoxButton.YesNo);
                                        if (result == MessageBoxResult.Yes)
                                            warnOnTypeConvertError = false;
                                        if (result == MessageBoxResult.No)
                                            break;
                                    }
                                }

                            }
                            catch (ReaderException exception)
                            {
                                // The message combines the raw line with the inner exception's
                                // text; the loop then continues with the next line.
                                ErrorReporter.ReportLineError("Unable to import " + csvReader.Parser.RawRecord + ". " + exception.InnerException!.Message, LineCount);
                            }
                            // A failed batch save is not a line error: it reaches the outer catch,
                            // which rolls the import back.
                            catch (Exception exception) when (exception is not OperationCanceledException and not DbUpdateException)
                            {
                                // Any other per-line failure is logged with its stack trace and
                                // the loop continues. Cancellation and database save failures are
                                // excluded here so they reach the outer catch.
                                ErrorReporter.ReportLineError(exception.Message + " from " + exception.StackTrace, LineCount);  // Log all other exceptions
                            }

                        }


                        var finishAllQueuesTask = new List<Task>();

                        //imports complete, flush out any remaining records
                        foreach (var importHelper in ImportHelpers)
                        {
                            // Passing true makes each helper write whatever is still buffered,
                            // whatever its size.
                            finishAllQueuesTask.Add(importHelper.ConsumeEntityBufferAsync(cancellationToken, true));
                        }
                        await Task.WhenAll(finishAllQueuesTask);

                        // commit database inserts.
                        await txn.CommitAsync(cancellationToken);
                    }
                    catch (Exception exception)
                    {                         // Add error to report    
                        // Reached on cancellation, a failed flush or commit, or a database save
                        // failure. The error is logged against the last row number and all writes
                        // are undone.
                        ErrorReporter.ReportLineError(exception.Message! ?? "", LineCount);
                        await txn.RollbackAsync();  // Rollback everything imported to this point.
                    }

                    finally
                    {
                        // Runs after either the commit or the rollback.
                        sqlConnection.Close();
                    }

                }
            }
            return;
        }
        catch (Exception exception)
        {
            return;
        }

        finally
        {
            // The in-memory reader from GetFileReader is closed on every path out of the method.
            reader?.Close();
        }


    }

    /// <summary>
    /// With leaveOpen false, disposing the CsvReader also disposes the StreamReader. Registering
    /// the maps lets GetRecord&lt;T&gt; use the configured column mappings.
    /// </summary>
    private static CsvReader BuildCsvReader(StreamReader reader, CsvConfiguration config, List<ClassMap> classMaps)
    {
        var csvReader = new CsvReader(reader, config, leaveOpen: false);
        foreach (var cm in classMaps)
        {
            csvReader.Context.RegisterClassMap(cm);
        }

        return csvReader;
    }

    /// <summary>
    /// Maps class map types to helper types. MagReadingVO and MagResponseStringVO match by exact
    /// type, while the magnetometer, depth, altimeter and tilt types match only through subclasses.
    /// Both GPS types map to the GPS helper. Types matching none get no helper. Maps that lead to
    /// the same helper type share one instance; for example, MagReadingVO plus a depth-sensor
    /// subclass yield a single MagReadingImportHelper.
    /// </summary>
    private HashSet<IImportHelper> BuildImportHelperList(List<ClassMap> classMaps, SqlTransaction txn)
    {
        var importHelpers = new HashSet<IImportHelper>();
        foreach (var classMap in classMaps)
        {
            IImportHelper? helper = null;
            if (classMap.ClassType == typeof(MagReadingVO) || classMap.ClassType.IsSubclassOf(typeof(MagSensorReadingVO)) ||
                classMap.ClassType.IsSubclassOf(typeof(DepthSensorReadingVO)) ||
                classMap.ClassType.IsSubclassOf(typeof(AltimeterReadingVO)) ||
                classMap.ClassType.IsSubclassOf(typeof(TiltSensorReadingVO)) ||
                classMap.ClassType == typeof(MagResponseStringVO))
            {
                helper = _container.Resolve<MagReadingImportHelper>();
            }
            else if (classMap.ClassType == typeof(GPSReadingVO_UTM) || classMap.ClassType == typeof(GPSReadingVO))
            {
                helper = _container.Resolve<GpsReadingImportHelper>();
            }
            else if (classMap.ClassType == typeof(GuideLineVO))
            {
                helper = _container.Resolve<GuideLineImportHelper>();
            }
            // The check compares runtime types because the HashSet would treat two resolved
            // instances of the same helper as different items.
            if (helper != null && importHelpers.All(x => x.GetType() != helper.GetType()))
            {
                helper.Init(txn, ImportSettings);
                helper.ErrorReporter = ErrorReporter;
                importHelpers.Add(helper);
            }
        }
        return importHelpers;
    }

    /// <summary>
    /// Blank lines are passed to ShouldSkipRecord rather than ignored by the reader. Column count
    /// changes between lines are allowed, and missing fields raise no callback.
    /// </summary>
    private CsvConfiguration BuildCsvImportConfig()
    {
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = ImportSettings.CsvHelperConfig.Delimiter,
            IgnoreBlankLines = false,
            HasHeaderRecord = ImportSettings.CsvHelperConfig.HasHeaderRecord,
            WhiteSpaceChars = ImportSettings.CsvHelperConfig.WhiteSpaceChars,
            DetectColumnCountChanges = false,

            BadDataFound = args => { /*This is needed or lines with " are skipped.  Do nothing instead. */},
            ReadingExceptionOccurred = args =>
            {
                // Builds a message for the exception type, logs it against the current line and
                // returns false, which tells CsvHelper not to throw the exception.
                string errMsg = string.Empty;
                var contextLine = string.Empty;

                switch (args.Exception)
                {
                    case BadDataException exception:
                        ConversionErrorCount++;
                        errMsg = exception.Context.Parser.RawRecord + " doesn't match mappings";
                        contextLine = exception.Context.Parser.RawRecord;
                        break;

                    case TypeConverterException exception:
                        ConversionErrorCount++;
                        errMsg = $"{exception.Text} in column {exception.MemberMapData.Member!.Name} could not be converted to " +
                                        $"{exception.MemberMapData.Type!.Name} ";
                        break;
                    case ReaderException exception:
                        ConversionErrorCount++;
                        // The reader's current index picks out the field that failed. For example,
                        // index 2 in the record [a, b, x] reports "[x]" together with the trimmed
                        // raw line.
                        var badIndex = exception.Context.Reader!.CurrentIndex;
                        var badRecord = exception.Context.Parser!.Record![badIndex];
                        errMsg = $"Unexpected error parsing [{badRecord}] from [{exception.Context.Parser!.RawRecord.Trim()}]";
                        break;
                    default:
                        errMsg = args.Exception.Message;
                        break;
                }

                ErrorReporter.ReportLineError(errMsg, LineCount);  // Log all conversion exceptions
                return false;
            },
            MissingFieldFound = null,
            ShouldSkipRecord = args =>
            {
                // Remove empty lines and if comma delimiter the line is 100% commas
                if (args.Row.Parser.Record.All(x => x == ImportSettings.CsvHelperConfig.Delimiter) || args.Row.Parser.Record.All(string.IsNullOrWhiteSpace))
                    return true;
                // Skip headers
                var rowNumber = args.Row.Parser.Row;
                // A row is kept if it is exactly the header row, when a header is expected, or at
                // or after the data start row. For example, with header row 3 and data row 5, rows
                // 1, 2 and 4 are skipped.
                var nearHeader = ImportSettings.ExpectHeader && rowNumber == ImportSettings.HeaderStartRow;
                var nearRecord = rowNumber >= ImportSettings.DataStartRow;
                if (!(nearHeader || nearRecord))
                    return true;

                return false;
            }
        };
        return config;
    }

    /// <summary>
    /// Prompts once conversion errors exceed 25 while warnings are still on. Yes turns warnings
    /// off. No offers the log and reports Cancel through Progress. Cancel returns without any
    /// change.
    /// </summary>
    private void WarnOnRepeatedConvertFailures()
    {
        if (warnOnTypeConvertError && ConversionErrorCount > 25)
        {
            var result = MessageBox.Show("Importer detected multiple failed conversions.\r\nRepeated errors may slow down importing. \r\nContinue Import?", "Error Importing File", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
                warnOnTypeConvertError = false;
            if (result == MessageBoxResult.No)
            {
                var logResult = (MessageBox.Show("Open import log?", "Import Cancelled", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No,
                    MessageBoxOptions.DefaultDesktopOnly));
                if (logResult == MessageBoxResult.Yes)
                    ErrorReporter.ShowReport();
                Progress.Report(ProgressReportArgs.Cancel);
                return;
            }
        }
    }

    /// <summary>
    /// Only maps of exactly ReadingVO or ImportLineVO contribute. Each is read through its class
    /// map and checked with Filter, and its date and time parts are taken. A missing time, a failed
    /// read or a failed filter returns null, and the read loop then skips the line.
    /// </summary>
    private DateTime? GetLineDateTime(List<ClassMap> classMaps, CsvReader csvReader)
    {
        DateOnly? date = null;
        TimeOnly? time = null;
        DateTime? dt = null;

        if (csvReader.Parser.Record is null)
        {
            ErrorReporter.ReportLineError("No Date or Time record found.", LineCount);
            return null;
        }

        foreach (var map in classMaps)
        {
            if (map.ClassType is null) continue;

            if (map.ClassType == typeof(ReadingVO))
            {
                if (csvReader.GetRecord<ReadingVO>() is not ReadingVO record)
                {
                    ErrorReporter.ReportLineError("Unable to parse Date Time, selected format may be incorrect", LineCount);
                    return null;
                }

                if (!Filter(map, record, csvReader.Parser.RawRecord))
                    return null;

                var newDate = DateOnly.FromDateTime(record.ReadingTime);
                var newTime = TimeOnly.FromDateTime(record.ReadingTime);

                // A ReadingVO part equal to its MinValue counts as missing and leaves the earlier
                // date or time in place.
                if (newDate != DateOnly.MinValue)
                    date = newDate;

                if (newTime != TimeOnly.MinValue)
                    time = newTime;
            }
            else if (map.ClassType == typeof(ImportLineVO))
            {
                if (csvReader.GetRecord<ImportLineVO>() is not ImportLineVO parseLine)
                {
                    ErrorReporter.ReportLineError("Unable to parse Date Time, selected format may be incorrect", LineCount);
                    return null;
                }
                if (!Filter(map, parseLine, csvReader.Parser.RawRecord))
                    return null;

                if (parseLine?.Date is not null) date = parseLine.Date;

                if (parseLine?.Time is not null) time = parseLine.Time;
            }
            else continue;

            #region Date Time Look from last line
            // When a start date is configured, the line's own date is replaced. The first line
            // takes the start date. A time-of-day earlier than the previous line's moves to the
            // next day; for example, previous 23:59:50 on day D and current 00:00:05 gives D+1.
            // Otherwise the previous line's date is used.
            if (time == null)
                return null;

            // if this is part of an import that has a start date fully defined 
            if (ImportSettings.StartDate is not null)
            {
                // Operation time couldn't be determined from line or last line, default to import start date.
                if (LastDateTime is null)
                    date = (DateOnly)ImportSettings.StartDate;

                else if (TimeOnly.FromDateTime((DateTime)LastDateTime) > time)
                {
                    // Potentially some mid night time warp ahead
                    // move to next day.
                    DateTime lastDateTime = (DateTime)LastDateTime;
                    lastDateTime = lastDateTime.Date;
                    date = DateOnly.FromDateTime(lastDateTime.AddDays(1));
                }
                else
                    date = DateOnly.FromDateTime((DateTime)LastDateTime);
            }

            if (date is not null && time is not null)
            {
                dt = new DateTime((DateOnly)date, (TimeOnly)time);
            }

            if (dt is null)
                ErrorReporter.ReportLineError("Unable to parse time from line", LineCount);

            // Stored before the zone and offset adjustment, so the next line's midnight comparison
            // works in the file's own clock.
            LastDateTime = dt ?? DateTime.MinValue;

            // Compensate for timezones
            if (dt is not null)
                dt = SetLineReadingTime((DateTime)dt, ImportSettings.TimeOffset, ImportSettings.TimeZoneInfo!); //offset for timezone

            #endregion
        }

        return dt;

    }

    /// <summary>
    /// Returns false at the first FilterableMemberMap whose filter rejects the object, after
    /// logging a message chosen by member name and incrementing ErrorCount. Maps without a filter
    /// function, or that are not filterable, never reject.
    /// </summary>
    private bool Filter(ClassMap map, object obj, string line)
    {
        foreach (var memberMap in map.MemberMaps)
        {
            if (memberMap is FilterableMemberMap fmap)
            {
                if (fmap.FilterFunction is null)
                    continue;

                var result = fmap.FilterFunction(obj, memberMap.Data.Member!);

                if (!result)  // if filter fails, add message and return false
                {
                    var name = string.Empty;

                    switch (memberMap.Data.Member!.Name)
                    {
                        case "ReadingTime":
                            name = @$"Reading DateTime not in range, excluded:";
                            break;
                        case "Date":
                            name = $"Reading Date not in range, excluded:";
                            break;
                        case "Time":
                            name = $"Reading Time not in range, excluded:";
                            break;
                        default:
                            name = memberMap.Data.Member!.Name.DeCamelCap(true) + " not within filter criteria, excluded:";
                            break;
                    }



                    ErrorReporter.ReportLineError(@$"{name} " + "\r\n" + " " + line, LineCount);
                    ErrorCount++;
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The time offset and zone lines are added only when some map is a ReadingVO subclass or
    /// exactly ImportLineVO; the first line uses the local clock.
    /// </summary>
    protected string CreateHeader(MagDataImportArgs args)
    {
        var header = new StringBuilder();
        header.AppendLine(@$"File Import {DateTime.Now}");

        foreach (var helper in ImportHelpers)
        {
            header.Append(helper.CreateHeader(args));
        }

        if (args.ClassMaps.Any(classMap => classMap.ClassType.IsSubclassOf(typeof(ReadingVO))) || args.ClassMaps.Any(classMap => classMap.ClassType == typeof(ImportLineVO)))
        {
            header.AppendLine(@$"Time offset: {args.TimeOffset}");
            header.AppendLine(@$"  Time Zone: {args.TimeZoneInfo!.DisplayName}");
            header.AppendLine();
            header.AppendLine("Note: see end of report for import statistics.");
        }

        return header.ToString();
    }

    /// <summary>
    /// Labels are padded to 15 characters so the counts line up in a column. "Read" shows the last
    /// row number reached, and the Excluded and Skipped lines appear only when their counts are
    /// above zero.
    /// </summary>
    protected string CreateSummary(IEnumerable<IImportHelper> importHelpers)
    {
        var type = "line";
        var summary = new StringBuilder();
        summary.AppendLine("Read".PadRight(15) + $"{LineCount} {type.Pluralize(LineCount)}");
        summary.AppendLine();
        foreach (var helper in importHelpers)
        {
            summary.AppendLine("Imported".PadRight(15) + $"{helper.ImportedLineCount} {helper.ImportTypeName.Pluralize(helper.ImportedLineCount)}");
        }

        if (ExcludedLineCount > 0)
            summary.AppendLine("Excluded".PadRight(15) + $"{ExcludedLineCount} {type.Pluralize(ExcludedLineCount)}");
        if (ErrorCount > 0)
            summary.AppendLine("Skipped".PadRight(15) + $"{ErrorCount} {type.Pluralize(ErrorCount)}");

        return summary.ToString();
    }

    /// <summary>
    /// For a zone other than UTC, the time is treated as wall-clock time in that zone and converted
    /// to UTC before the offset is added. For example, 10:00 in a UTC+2 zone becomes 08:00, and an
    /// offset of +5 seconds gives 08:00:05. A time that does not exist in the zone makes
    /// ConvertTimeToUtc throw, which the read loop logs as a line error.
    /// </summary>
    protected DateTime SetLineReadingTime(DateTime lineDateTime, TimeSpan timeOffset, TimeZoneInfo timeZoneInfo)
    {
        var readingTime = lineDateTime;

        // if timezone is not UTC, the line is in Local Time (Parser doesn't set a kind for local)
        // convert time to utc
        if (timeZoneInfo is not null && !timeZoneInfo.Equals(TimeZoneInfo.Utc))
        {
            // Specify the DateTime as Unspecified
            readingTime = DateTime.SpecifyKind(readingTime, DateTimeKind.Unspecified);

            // Now convert to UTC
            readingTime = TimeZoneInfo.ConvertTimeToUtc(readingTime, timeZoneInfo);
        }

        // Apply any offset that was set
        readingTime += timeOffset;
        return readingTime;
    }

    protected void NotifyReadingProgress(Stopwatch progressTimer, StreamReader reader)
    {
        // Don't update UI more than twice per second
        if (progressTimer.ElapsedMilliseconds > 500)
        {
            // Position is measured on the in-memory stream, which the StreamReader buffers ahead
            // of the parser. For example, 1500 of 3000 bytes reports 50.
            var percent = Convert.ToInt16(Convert.ToDouble(reader.BaseStream.Position) / Convert.ToDouble(reader.BaseStream.Length) * 100);
            Progress.Report(new ProgressReportArgs { Percent = percent });
            progressTimer.Restart();
        }
    }

    /// <summary>
    /// Reads the whole file into memory and returns a reader over a UTF-8 copy, so the file handle
    /// is released before parsing starts. An empty name shows an error box; any read failure is
    /// passed to User.Tell. Both cases return false.
    /// </summary>
    protected bool GetFileReader(string fileName, out StreamReader reader)
    {
        reader = null!;
        if (string.IsNullOrWhiteSpace(fileName))
        {
            MessageBox.Show("No filename provided for import.", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        try
        {
            using (var streamreader = new StreamReader(fileName))
            {
                var sb = new StringBuilder();
                var lastchar = '\0';
                while (!streamreader.EndOfStream)
                {
                    var currentchar = (char)streamreader.Read();

                    // Don't import spaces if they're being used as an Import Delimiter
                    if (ImportSettings.CsvHelperConfig.Delimiter == " ")
                        if (currentchar == ' ' && char.IsWhiteSpace(lastchar))
                            continue;

                    sb.Append(currentchar);
                    lastchar = currentchar;
                }

                reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())));
                return true;
            }
        }
        catch (Exception e)
        {
            User.Tell(string.Format("Could not open import file {0}. [{1}]", fileName, e.Message), false);
        }

        reader = null!;
        return false;
    }
}
