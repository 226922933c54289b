/*
 * Imports objects from a CSV file in two passes. First, LoadVO turns each data row after the
 * header into a T, which is kept if it is not null. Then Apply hands each kept object to ApplyVO,
 * which reports whether it was saved. Row errors go to Reporter with the row's number and do not
 * stop reading, while a failure to read the file or its header ends the import early. At the end,
 * the unsaved objects and a summary of row and save counts are reported.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using System.Globalization;
using System.IO;

namespace ELREVEX.Communication.Import
{
    /// <summary>
    ///     Reads records from a CSV file and attempts to save each to the database.
    /// </summary>
    public abstract class CsvImporter<T> : ICsvImporter<T>
    {
        public IImportReporter Reporter { get; set; }

        public int CurrentLineNumber { get; set; }

        public string ReportHeading { get; set; } = "CSV File Import Log";

        public string ObjectName { get; set; } = "Object";

        /// <summary>
        /// Holds the objects from the current file that await ApplyVO; it is cleared at the start
        /// of each import.
        /// </summary>
        protected List<T> ImportedObjects = [];

        protected abstract bool ApplyVO(T marker);

        /// <summary>
        /// May return null to skip a row without reporting an error.
        /// </summary>
        protected abstract T LoadVO(CsvReader csv);

        public CsvImporter(IImportReporter reporter)
        {
            Reporter = reporter;
        }

        public void Import(CsvReader csvReader)
        {

        }

        public void Import(string filePath)
        {
            ImportImpl(filePath);
        }

        void ImportImpl(string filePath)
        {
            Reporter.StartReport(ReportHeading + " -- " + DateTime.Now.ToString("yyyy-MMM-dd HH:mm"));
            CurrentLineNumber = 0;
            ImportedObjects.Clear();

            using var reader = new StreamReader(filePath);
            // leaveOpen is false, so disposing the CsvReader also disposes the StreamReader.
            using var csvReader = new CsvReader(reader, CultureInfo.InvariantCulture, false);

            try
            {
                // Moves to the first row so that ReadHeader can take it as the header.
                csvReader.Read();
            }
            catch (CsvHelperException e)
            {
                Reporter.Write("Error reading csv file.\r\n\t" + e.Message);
                return;
            }

            try
            {
                if (csvReader.ReadHeader())
                {
                    Reporter.Write("Column Headings: "
                                   + string.Join(", ", csvReader.Context.Reader.HeaderRecord));
                }
                else
                {
                    Reporter.ReportLineError("Header not found.", CurrentLineNumber);
                    return; ;
                }
            }
            catch (CsvHelperException e)
            {
                Reporter.Write("Error reading csv header.\r\n\t" + e.Message);
                return;
            }

            try
            {
                // Counts data rows from 1, not file lines, and advances for every row, whether it
                // failed or not.
                CurrentLineNumber = 1; // first data line after heading
                while (csvReader.Read())
                {
                    try
                    {
                        T markerVO = LoadVO(csvReader);
                        try
                        {
                            if (markerVO != null)
                            {
                                ImportedObjects.Add(markerVO);
                            }
                        }
                        catch (Exception e)
                        {
                            Reporter.ReportLineError($"Error saving {ObjectName} from line:\r\n"
                                                     + $"\t{csvReader.Parser.RawRecord}"
                                                     + "\t" + e.Message, CurrentLineNumber);
                        }
                    }
                    catch (CsvHelper.MissingFieldException e)
                    {
                        // CsvHelper's advice sentence is removed from the message before it
                        // reaches the report.
                        string m = e.Message.Replace("You can ignore missing fields by setting MissingFieldFound to null.", "");
                        Reporter.ReportLineError(m + " In line:\r\n\t" + csvReader.Context.Parser.RawRecord,
                            CurrentLineNumber);
                    }
                    catch (Exception e)
                    {
                        Reporter.ReportLineError($"Error creating {ObjectName} from line: \r\n"
                                                 + $"\t{csvReader.Parser.RawRecord}"
                                                 + "\t" + e.Message, CurrentLineNumber);
                    }
                    CurrentLineNumber++;
                }
            }
            catch (CsvHelperException e)
            {
                // A read failure stops the loop, but the rows already collected are still applied
                // and counted.
                Reporter.Write("Error reading csv line.\r\n\t" + e.Message);
            }

            var unsaved = Apply();
            ReportUnsaved(unsaved);

            // After N rows CurrentLineNumber is N+1, so LineCount is N, and ErrorCount covers load
            // failures, null rows and unsaved objects. For example, 10 rows with 2 load failures
            // and 1 unsaved object give 7 imported and 3 errors.
            var result = new FileImportResult
            {
                ImportedLineCount = SavedCount,
                LineCount = CurrentLineNumber - 1,
                ErrorCount = CurrentLineNumber - 1 - SavedCount
            };
            Reporter.WriteSummary(result);
            Reporter.TellUserSummary(result);

        }

        /// <summary>
        /// Resets SavedCount, then returns the objects ApplyVO rejected, in file order.
        /// </summary>
        protected List<T> Apply()
        {
            SavedCount = 0;
            var unsaved = new List<T>();
            SavedCount = 0;
            foreach (var item in ImportedObjects)
            {
                if (!ApplyVO(item))
                {
                    unsaved.Add(item);
                }
                else
                {
                    SavedCount++;
                }
            }
            return unsaved;
        }

        public int SavedCount { get; set; }

        /// <summary>
        /// The default text is T's ToString; override this to give a more readable report entry.
        /// </summary>
        protected virtual string PrettyPrintObject(T obj)
        {
            return obj.ToString();
        }

        public virtual void ReportUnsavedObject(T vo)
        {
            // -1 is passed as the line number because an unsaved object is not tied to a row here.
            Reporter.ReportLineError("Could not save " + ObjectName + ": " + PrettyPrintObject(vo), -1);
        }

        public virtual void ReportUnsaved(List<T> unsaved)
        {
            // Nothing is written when every object was saved.
            if (unsaved.Count == 0)
                return;

            foreach (var item in unsaved)
            {
                ReportUnsavedObject(item);
            }
            Reporter.Write($"{unsaved.Count} {ObjectName.Pluralize(unsaved.Count)} not saved.");
        }
    }
}
