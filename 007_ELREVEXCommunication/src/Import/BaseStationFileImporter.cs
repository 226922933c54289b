/*
 * Turns the lines of a base station file into BaseStationReading rows and writes them to the
 * database in batches. InitImport clears the parser choice and the pending batch, and loads the
 * newest stored reading, so time order is checked across files as well as within one file.
 * HandleLine parses each line with SelectedParser. It drops lines that fail to parse, go back in
 * time, carry a missing-data value or fall outside the import ranges, and queues the rest in
 * ReadingList. SaveReadings writes ReadingList through the shared DbConnection and DbTransaction.
 */
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing;
using ELREVEX.Parsing.BaseStation;
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using System.Windows;
using Unity;

namespace ELREVEX.Communication.Import
{
    public class BaseStationFileImporter : MagReadingImporterBase, IBaseStationFileImporter
    {
        protected List<BaseStationReading> ReadingList { get; set; } = [];

        public BaseStationFileImporter(IUnityContainer container, IEventAggregator eventAggregator, IImportReporter errorReporter, IMagReadingStorage magReadingStorage)
            : base(container, eventAggregator, errorReporter)
        {
            FileType = "Base Station";
            // The parser list is filled only here, so every import run by this object uses the
            // same parser instances.
            SetMagParsers();
        }

        protected override void InitImport(MagDataImportArgs args)
        {
            // While SelectedParser is null, ParseLine yields no reading, and each line is reported
            // as unparsed.
            SelectedParser = null;
            // A batch left by a failed or cancelled import is not written with the next file.
            ReadingList.Clear();
            // The first reading of this file must be later than this stored reading, or it is
            // rejected as going backward.
            LastMagReading = BaseStationReadingStorage.GetLastBaseStationReading();
        }

        void SetMagParsers()
        {
            Parsers.Add(_container.Resolve<GemBaseStationParser>());
            Parsers.Add(_container.Resolve<Sentinel2Parser>());
            Parsers.Add(_container.Resolve<IntermagnetObservatoryParserXyz>());
            Parsers.Add(_container.Resolve<IntermagnetObservatoryParser>());
            Parsers.Add(_container.Resolve<BaseStationCsvParser>());
            Parsers.Add(_container.Resolve<SentinelParser>());
        }

        protected override void ApplyResult(FileImportResult<MagReadingVO> result)
        {
            BaseStationReadingStorage.SetFileName(result.FileName);
        }

        protected override bool HandleLine(string line)
        {
            int col;
            MagReadingVO? reading;
            try
            {
                col = ParseLine(line, out reading);
                // A value of 0 or more is the column where parsing failed; -1 means the parse
                // succeeded or no parser is selected.
                if (col >= 0)
                {
                    ErrorReporter.ReportColumnError(col, line, LineCount);
                    return true;
                }
                if (reading == null)
                {
                    ErrorReporter.ReportLineError($"Did not parse mag reading from line: \r\n {line}",
                        LineCount);
                    ErrorCount++;
                    return true;
                }

                ParsedLineCount++;

                var newDt = reading.ReadingTime;
                // The test uses <=, so a repeated time is rejected too: if the last accepted
                // reading is at 10:00:00, a new line at 10:00:00 is refused. LastMagReading stays
                // at the last accepted reading.
                if (LastMagReading?.ReadingTime is DateTime oldDt && newDt <= oldDt)
                {
                    ErrorReporter.ReportLineError(
                        $"Reading time went backward.\r\n   {LastMagReading.ReadingTime.ToTraceString(true)} F:{LastMagReading.MagneticField}  " +
                        $"\r\n   {reading.ReadingTime.ToTraceString(true)} F:{reading.MagneticField}", LineCount);
                    ErrorCount++;
                    return true;
                }

                if (reading.MagneticField == 99999.0 || reading.MagneticField == 88888.0)
                {
                    ErrorReporter.ReportLineWarning(
                        $"Excluded \"missing data\" value {reading.MagneticField}:\t {line}", LineCount);
                    ExcludedLineCount++;
                    return true;
                }

                // Add or Exclude the mag reading 
                if (IsOutsideDateRange(reading, ImportSettings))
                {
                    ErrorReporter.ReportLineWarning("Reading time excluded:\t " + line, LineCount);
                    ExcludedLineCount++;
                    return true;
                }

                // Out-of-range fields are removed first, so the check below judges the trimmed
                // reading.
                RemoveFieldsOutsideRange(reading, ImportSettings);
                if (AreAllMagneticFieldsNaN(reading, ImportSettings))
                {
                    ErrorReporter.ReportLineWarning("Magnetic field excluded:\t " + line, LineCount);
                    ExcludedLineCount++;
                    return true;
                }

                var now = DateTime.UtcNow;
                ReadingList.Add(new BaseStationReading
                {
                    ReadingTime = reading.ReadingTime,
                    Modified = now,
                    Created = now,
                    MagneticField = reading.MagneticField,
                    WeakSignal = reading.WeakSignal,
                    GradientCondition = reading.GradientCondition,
                    Deleted = reading.Deleted
                });
                LastMagReading = reading;

            }
            catch (Exception e)
            {
                ErrorCount++;
                // OK goes on to the next line and Cancel returns false to stop; either way the
                // line is not counted as imported.
                var keepImporting = MessageBox.Show("An error occurred while importing base station data.\n" + e.Message +
                                                    "\n Continue importing?", "Mag Data Import Error", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                return keepImporting == MessageBoxResult.OK;
            }

            ImportedLineCount++;

            return true;
        }

        /// <summary>
        /// Returns -1 with a reading whose times have the import offset and time zone applied, or
        /// the failing column with a null reading; with no parser selected it returns -1 and null.
        /// </summary>
        int ParseLine(string line, out MagReadingVO? magReading)
        {
            magReading = null;
            int col = -1;
            if (SelectedParser != null)
            {
                col = SelectedParser.Parse(line);
                if (col != -1)
                {
                    return col;
                }
                magReading = SelectedParser.MagReading;
                SetReadingTimes(ImportSettings.TimeOffset, ImportSettings.TimeZoneInfo, magReading);
            }
            return col;
        }

        protected override void SaveReadings(bool forceSave = false)
        {
            // Writes when forced, or when the batch size is a nonzero multiple of 1000: at 999
            // rows nothing is written, and at 1000 the rows are written and the list is emptied.
            if (forceSave || (ReadingList.Count > 0 && ReadingList.Count % 1000 == 0))
            {
                var db = new BOBDbContext(DbConnection);
                // A new context for each batch joins the shared transaction, so every batch is
                // written inside that one transaction.
                db.Database.UseTransaction(DbTransaction);
                // This is a big performance boost
                db.ChangeTracker.AutoDetectChangesEnabled = false;
                db.BaseStationReading.AddRange(ReadingList);
                db.SaveChanges();
                // The list is emptied only after SaveChanges returns, so a failed write keeps the
                // rows.
                ReadingList.Clear();
            }
        }
    }
}
