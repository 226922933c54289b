/*
 * Imports magnetometer data lines into the database, pairing each mag reading with a GPS fix. The
 * base class's worker passes each line to HandleLine, which calls ParseLine. ParseLine takes one
 * of three routes depending on SelectedParser: raw instrument responses through Parser and
 * MagResponder, the Gavia AUV parser, or any other parser's own output. HandleLine then drops
 * unlocked, duplicate, out-of-order, out-of-range and weak readings. Accepted readings get a
 * layback-corrected fish position and gradients, and wait in ReadingList and GpsReadings until
 * SaveReadings writes them in the shared transaction. InitImport must run first, because it sets
 * up the layback, the responder settings and the last stored readings that the checks compare
 * against.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using CsvHelper.Configuration;
using ELREVEX.Communication.Responders;
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using ELREVEX.Model;
using ELREVEX.Parsing;
using ELREVEX.Parsing.MagParsers;
using ELREVEX.Parsing.Templates;
using Prism.Events;
using Unity;
using Utils = ELREVEX.Infrastructure.Utils;

namespace ELREVEX.Communication.Import;

public class MagReadingImporter : MagReadingImporterBase, IMagReadingImporter
{
    /// <summary>
    /// Created in InitImport and used by UpdatePosition to turn a boat fix into a towed-sensor
    /// position.
    /// </summary>
    protected ILayback layback = null!;
    /// <summary>
    /// GPS rows waiting to be written; SaveReadings adds them after the mag readings in the same
    /// transaction.
    /// </summary>
    protected List<GpsReading> GpsReadings { get; set; } = new();

    /// <summary>
    /// Last accepted GPS fix, used by HandleLine for its time-order and duplicate-position checks.
    /// </summary>
    protected GPSReadingVO? LastGpsReading { get; set; }
    public MagImportedResponder? MagResponder { get; set; }
    public IMag Mag { get; }
    public IParser Parser { get; }

    public IMagReadingStorage? MagReadingStorage { get; set; }
    public GPSStorage? GpsStorage { get; set; }

    public MagReadingImporter(IUnityContainer container, IEventAggregator eventAggregator,
        IImportReporter errorReporter,
        GPSStorage gpsStorage,
        IMagReadingStorage magReadingStorage,
        MagImportedResponder magImportedResponder,
        IMag mag,
        IParser parser
        ) : base(container, eventAggregator, errorReporter)
    {
        GpsStorage = gpsStorage;
        MagReadingStorage = magReadingStorage;
        MagResponder = magImportedResponder;
        Mag = mag;
        Parser = parser;
        // These templates are what HandleMagResponse and HandleMagArrayResponse use to split raw
        // response lines.
        Parser.Templates = MagTemplateList.GetOriginalReadingTemplateList();

        SetMagParsers();
    }

    protected override void InitImport(MagDataImportArgs args)
    {
        // Resolved again on each import so that this run's cable length and offset apply.
        layback = _container.Resolve<ILayback>();
        layback.CableLength = args.LaybackDistance;
        layback.Offset = args.LaybackOffset;
        MagResponder!.ImportSettings = args;
        // GPS rows left by a failed or cancelled import are not written with the next file.
        GpsReadings.Clear();
        LastGpsReading = GpsStorage!.GetLastValidReading();
        LastMagReading = MagReadingStorage!.ReadLastMagReading();
    }

    private void SetMagParsers()
    {
        // Order matters: SelectBestParser takes the first parser whose CanParse accepts the line,
        // so the AUV parsers are tried before the two GEM separators.
        Parsers.Add(_container.Resolve<IverAuvParser>());
        Parsers.Add(_container.Resolve<GaviaAuvParser>());
        Parsers.Add(new GemParser(';'));
        Parsers.Add(new GemParser(','));
    }

    protected override void ApplyResult(FileImportResult<MagReadingVO> result)
    {
        // When nothing was imported, the user is warned and the model load command does not run.
        if (result.ImportedLineCount == 0)
        {
            MessageBox.Show("No mag readings were imported.\n\n Try different criteria on the import dialog and check the file contents.",
                          "WARNING", MessageBoxButton.OK);
            return;
        }

        Infrastructure.Commands.ModelCommands.LoadCommand.Execute(null);
    }

    /// <summary>
    /// Returns false only when the user picks Cancel after an exception, which makes the worker
    /// roll back. Every rejection returns true before ImportedLineCount is incremented, so that
    /// count only grows for kept lines and for lines that threw and were continued.
    /// </summary>
    protected override bool HandleLine(string line)
    {
        try
        {
            var errorColumn = ParseLine(line, out var magReading, out var gpsReading, out var isLocked);
            // A value of zero or more is the index of the column that failed to parse.
            if (errorColumn >= 0)
            {
                ErrorReporter.ReportColumnError(errorColumn, line, LineCount);

                return true;
            }

            // ParseLine returns -3 when a pod-array line parsed but gave no mag reading; such
            // lines are skipped without a report.
            if (errorColumn == -3) //A parsing error of some kind
            {
                return true;
            }


            if (magReading == null)
            {
                ErrorReporter.ReportLineError($"Did not parse mag reading from line: \r\n {line}", LineCount);
                ErrorCount++;
                return true;
            }


            if (gpsReading == null)
            {
                ErrorReporter.ReportLineError($"Did not parse gps position from line: \r\n {line}", LineCount);
                ErrorCount++;
                return true;
            }

            ParsedLineCount++;


            // Only an explicit false excludes the line; the raw-response and Gavia routes leave
            // isLocked null, so their lines pass.
            if (isLocked == false)
            {
                ErrorReporter.ReportLineWarning($"Mag not locked, excluded:\t {line}", LineCount);
                ExcludedLineCount++;
                return true;
            }

            // Compared only with the last accepted reading. With no previous reading the lifted
            // comparisons are false, so the first line passes this check and the time checks
            // below.
            if (magReading.MagneticField == LastMagReading?.MagneticField)
            {
                ErrorReporter.ReportLineError(
                    $"Duplicate magnetic field.\r\n   {LastMagReading?.ReadingTime.ToTraceString(true)} F:{LastMagReading?.MagneticField}  \r\n   {magReading.ReadingTime.ToTraceString(true)} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return true;
            }

            if (magReading.ReadingTime == LastMagReading?.ReadingTime)
            {
                ErrorReporter.ReportLineError(
                    $"Duplicate reading time.\r\n   {LastMagReading?.ReadingTime.ToTraceString(true)} F:{LastMagReading?.MagneticField}  \r\n   {magReading.ReadingTime.ToTraceString(true)} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return true;
            }

            // Times must strictly increase: last 12:00:05, new 12:00:04 is rejected here; an equal
            // time was already caught by the check above.
            if (magReading.ReadingTime < LastMagReading?.ReadingTime)
            {
                ErrorReporter.ReportLineError(
                    $"Reading time is before last reading time.\r\n   {LastMagReading?.ReadingTime.ToTraceString(true)} F:{LastMagReading?.MagneticField}  \r\n   {magReading.ReadingTime.ToTraceString(true)} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return true;
            }

            // GPS times may repeat but must not go backwards.
            if (gpsReading.ReadingTime < LastGpsReading?.ReadingTime)
            {
                ErrorReporter.ReportLineError("GPS Reading time is before last reading time.\r\n   " +
                                              $"{LastGpsReading?.ReadingTime.ToTraceString(true)}   \r\n   " +
                                              $"{gpsReading?.ReadingTime.ToTraceString(true)}", LineCount);
                ErrorCount++;
                return true;
            }

            // Rejected only when both latitude and longitude match the last accepted fix; a change
            // in either one is enough to pass.
            if (gpsReading.Latitude == LastGpsReading?.Latitude &&
                gpsReading.Longitude == LastGpsReading?.Longitude)
            {
                ErrorReporter.ReportLineError(
                    $"Duplicate position.\r\n   {LastGpsReading.ReadingTime.ToTraceString(true)} Lat:{LastGpsReading.Latitude} Lon:{LastGpsReading.Longitude}  \r\n   {gpsReading.ReadingTime.ToTraceString(true)} Lat:{gpsReading.Latitude} Lon:{gpsReading.Longitude}",
                    LineCount);
                ErrorCount++;
                return true;
            }

            // Sensor values outside Min/Max are removed. If none remain, All on the empty list is
            // true, so the whole line is excluded.
            RemoveFieldsOutsideRange(magReading, ImportSettings!);
            if (AreAllMagneticFieldsNaN(magReading, ImportSettings!))
            {
                ErrorReporter.ReportLineWarning($"Excluded. Magnetic field not in range:\t {line}", LineCount);
                ExcludedLineCount++;
                return true;
            }

            if (IsBelowSignalThreshold(magReading, ImportSettings!))
            {
                ErrorReporter.ReportLineWarning($"Excluded. Signal strength below minimum:\t {line}", LineCount);
                ExcludedLineCount++;
                return true;
            }

            // The GPS row is queued only after all checks pass, which keeps GpsReadings in step
            // with accepted mag readings.
            UpdatePosition(gpsReading, magReading.Depth);
            Mag.SetGradients(magReading);
            magReading.Flag = 0;
            ReadingList.Add(magReading);

            // The baseline moves only on acceptance, so a rejected line never becomes the
            // reference for the next comparison.
            LastMagReading = magReading;
            LastGpsReading = gpsReading;
        }
        catch (Exception ex)
        {
            ErrorCount++;
            if (User.ShowMessageBox(
                    $"An error occurred saving the imported data.\n{ex.Message}\n Continue importing?",
                    "Mag Data Import Error", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return false;
        }

        ImportedLineCount++;
        return true;
    }

    /// <summary>
    /// Returns -1 on success, a column index of zero or more on failure, or -3 for a pod-array line
    /// that produced no reading. Both readings are null unless a route fills them.
    /// </summary>
    public int ParseLine(string line, out MagReadingVO? magReading, out GPSReadingVO? gpsReading, out bool? isLocked)
    {
        magReading = null;
        gpsReading = null;
        isLocked = null;
        var errorColumn = -1; //-1 is success


        switch (SelectedParser)
        {
            case null:
            {
                // With no selected parser, the line is treated as a raw instrument response.
                errorColumn = HandleMagResponse(line, out magReading, out gpsReading, errorColumn);
                break;
            }
            case GaviaAuvParser:
            {
                errorColumn = SelectedParser.Parse(line);
                // For pod arrays the line is parsed twice: once by the AUV parser for vehicle
                // fields and once as an array response. The two results are then merged.
                if (Mag.Structure.MagType == MagType.PodArray)
                {
                    errorColumn = HandleMagArrayResponse(line, out magReading, out gpsReading, errorColumn);

                    if (errorColumn == -1 && magReading == null)
                    {
                        errorColumn = -3;
                    }


                    if (SelectedParser.MagReading != null)
                        ((GaviaAuvParser)SelectedParser).MergeAuvAndSynapseResponses(SelectedParser.MagReading, ref magReading);
                }
                else
                {
                    // On this route a mag reading is used whenever the parser produced one,
                    // regardless of the returned column.
                    magReading = SelectedParser.MagReading;
                }

                if (magReading != null)
                {
                    gpsReading = SelectedParser.GpsReading;
                    // SetReadingTimes dereferences gpsReading, so a parser that supplies a mag
                    // reading must also supply a GPS reading here.
                    SetReadingTimes(ImportSettings!.TimeOffset, ImportSettings.TimeZoneInfo, magReading,
                        gpsReading);
                }

                break;
            }
            default:
            {
                //otherwise use normal parser
                errorColumn = SelectedParser.Parse(line);


                // On failure both readings stay null and only the column is returned.
                if (errorColumn == -1)
                {
                    magReading = SelectedParser.MagReading;
                    gpsReading = SelectedParser.GpsReading;
                    isLocked = SelectedParser.IsLocked;
                    SetReadingTimes(ImportSettings!.TimeOffset, ImportSettings.TimeZoneInfo, magReading, gpsReading);
                }

                break;
            }
        }

        return errorColumn;
    }

    private int HandleMagResponse(string line, out MagReadingVO? magReading, out GPSReadingVO? gpsReading,
        int errorColumn)
    {
        // Any text before the first '*' is cut off so the parser starts at that marker.
        var iStart = line.IndexOf("*");
        if (iStart >= 0)
            line = line.Substring(iStart);
        var responses = Parser!.Parse(DateTime.UtcNow, line + "\n");
        // No responses is reported as an error in column 0.
        if (responses.Count == 0)
        {
            errorColumn = 0;
            magReading = null;
            gpsReading = null;
        }
        else
        {
            // The responder turns the parsed responses into the readings it exposes.
            MagResponder!.HandleResponses(responses);
            magReading = MagResponder.MagReading;
            gpsReading = MagResponder.GpsReading;
        }

        return errorColumn;
    }

    private int HandleMagArrayResponse(string line, out MagReadingVO? magReading, out GPSReadingVO? gpsReading,
        int errorColumn)
    {
        // arrays have a sat index that spoils [parsing, so we remove it.
        var iHeader = Math.Max(line.IndexOf("~"), line.IndexOf("#"));
        // Math.Max picks whichever marker occurs; IndexOf gives -1 for a missing one, so for
        // "3,~x" the cut starts at index 2.
        if (iHeader >= 0)
            line = line.Substring(iHeader);
        // Removes quote characters from both ends of the remaining text.
        line = line.Trim('"');
        var responses = Parser!.Parse(DateTime.UtcNow, line + "\n");
        if (responses.Count == 0)
        {
            errorColumn = 0;
            magReading = null;
            gpsReading = null;
        }
        else
        {
            MagResponder!.HandleResponses(responses);
            magReading = MagResponder.MagReading;
            gpsReading = MagResponder.GpsReading;
            // Success is set explicitly, replacing the column that the AUV parser returned.
            errorColumn = -1;
        }

        return errorColumn;
    }

    /// <summary>
    /// The fish position is computed only for valid fixes; invalid fixes are stored flagged Error
    /// with whatever fish coordinates the object already holds. Always returns -1.
    /// </summary>
    protected int UpdatePosition(GPSReadingVO? gpsReadingVo, double depth)
    {
        var count = -1;
        if (gpsReadingVo != null)
        {
            if (gpsReadingVo.IsValid)
            {
                var pos = layback.MoveTo(gpsReadingVo.ToGeoPoint(), depth);
                gpsReadingVo.FishLatitude = pos.Latitude;
                gpsReadingVo.FishLongitude = pos.Longitude;
            }

            var gpsReading = new GpsReading
            {
                ReadingTime = gpsReadingVo.ReadingTime,
                Latitude = gpsReadingVo.Latitude,
                Longitude = gpsReadingVo.Longitude,
                FixQuality = gpsReadingVo.FixQuality,
                FishLatitude = gpsReadingVo.FishLatitude,
                FishLongitude = gpsReadingVo.FishLongitude,
                SystemTime = gpsReadingVo.SystemTime,
                Flag = gpsReadingVo.IsValid ? ReadingFlags.Ok : ReadingFlags.Error,
                Modified = DateTime.UtcNow
            };
            GpsReadings.Add(gpsReading);
        }

        return count;
    }

    /// <summary>
    /// After the mag time is converted, it is copied to the GPS reading so both rows carry the same
    /// reading and system times.
    /// </summary>
    protected void SetReadingTimes(TimeSpan timeOffset, TimeZoneInfo timeZoneInfo, MagReadingVO? magReading, GPSReadingVO? gpsReading)
    {
        SetReadingTimes(timeOffset, timeZoneInfo, magReading!);
        gpsReading!.ReadingTime = magReading!.ReadingTime;
        gpsReading.SystemTime = magReading.SystemTime;
    }

    /// <summary>
    /// Called after every handled line. Without forceSave it writes only at a positive multiple of
    /// 1000: at 999 it returns, at 1000 it saves and clears. The final partial batch needs
    /// forceSave.
    /// </summary>
    protected override void SaveReadings(bool forceSave = false)
    {
        if (!forceSave)
        {
            if (ReadingList.Count <= 0 || ReadingList.Count % 1000 != 0)
                return;
        }

        try
        {
            // Uses the worker's open connection and transaction, so a later rollback undoes every
            // batch already saved.
            var context = new BOBDbContext(DbConnection);
            context.Database.UseTransaction(DbTransaction);
            // Only inserts happen here, so automatic change detection is switched off.
            context.ChangeTracker.AutoDetectChangesEnabled = false;
            context.DeviceReading.AddRange(ReadingList);
            ReadingList.Clear();
            context.SaveChanges();

            // GPS rows go in a second SaveChanges, after the mag readings.
            context.GpsReading.AddRange(GpsReadings);
            GpsReadings.Clear();
            context.SaveChanges();
        }
        catch (Exception e)
        {
            User.Tell("An error occurred importing: " + e.AllMessages(), MessageTypes.Error, false);
            // Rethrown, so the exception leaves the worker's loop and the transaction is never
            // committed.
            throw;
        }
    }
}
