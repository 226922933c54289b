/*
 * Writes database readings to a CSV file, one row per reading, and pairs each reading with a GPS
 * position interpolated at its time. Export(options) opens the options' reader, looks up the
 * ReadingTime ordinal and hands off to the main Export overload. That overload checks for rows,
 * opens the file, creates a GPSReader and writes the header. It then streams either every reading
 * or only those inside survey line time windows. For each row BuildLine asks FormatGpsColumn or
 * FormatMagColumn for each field, FormatDataObject renders each value, and progress is counted per
 * row read against an estimated total.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using static ELREVEX.Infrastructure.Utils;

namespace ELREVEX.Model.Export
{
    public class Exporter : IExporter
    {
        protected double lastPercentProgress = 0;
        protected int ReadingCount;
        protected GPSReader GpsReader;
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// True when either the caller's delegate or the options' canceller asks to stop. The read
        /// loops check it once per row, so a cancelled export still closes the file and reports 100
        /// percent.
        /// </summary>
        protected virtual bool IsCancelRequested =>
            CheckIfCancelRequested?.Invoke() == true
            || ExportOptions?.Canceller?.IsCancellationRequested == true; 

        public Func<bool> CheckIfCancelRequested { get; set; }

        public virtual ExportOptions ExportOptions { get; set; }
        public GeoBounds ExportedRegion { get; set; }
        /// <summary>
        /// Export(options) replaces this default by a name lookup; the raw Export overload uses
        /// whatever value is already set.
        /// </summary>
        public int ReadingTimeColumnId { get; set; } = 1;
        public int BaseStationCorrectionColumnId { get; set; }
        public int MarkerTimeColumnId { get; set; }
        public IGeoCalculator GeoCalculator { get; set; }

        /// <summary>
        /// Starts at 1 so UpdateProgress has a nonzero divisor before Export replaces it with the
        /// table's row estimate.
        /// </summary>
        protected int ReadingTotalCount = 1;

        public Exporter()
        {
            GeoCalculator = null;
        }
        public Exporter(IGeoCalculator calculator)
        {
            GeoCalculator = calculator;
        }

        public virtual bool Export()
        {
            return Export(ExportOptions);
        }

        public bool Export(ExportOptions options)
        {
            ExportOptions = options;
            using (var reader = options.GetReader())
            {
                ReadingTimeColumnId = reader.GetOrdinal("ReadingTime");
                return Export(options.TableName, reader, options.Filename,
                    options.Columns, options.WriteHeader, options.SurveyLines);
            }
        }

        public bool Export(string tableName, 
            Microsoft.Data.SqlClient.SqlDataReader reader, 
            string filePath, List<ExportColumn> columns, bool writeHeader = true,
            List<SurveyLineVO> surveyLines = null, GeoBounds selectedRegion = null)
        {
            ExportedRegion = new GeoBounds();
            if (!reader.HasRows)
            {
                User.Tell("No data found.", MessageTypes.Warning);
                return false;
            }

            ReadingTotalCount = ExportDataAccess.GetRowCountEstimate(tableName);
            // These are substring checks, so names such as FishLatitude or FishEasting also count
            // as position columns.
            bool exportLatLon = columns.Any(c => c.ColumnName.ToLower().Contains("latitude"));
            bool exportEasting = columns.Any(c => c.ColumnName.ToLower().Contains("easting"));
            // The path is passed by ref, so the warning below reports whatever path the helper
            // leaves in it.
            var fs = Utils.GetFileStream(ref filePath, FileMode.Create);
            if (fs == null)
            {
                User.Tell("Couldn't write to file " +filePath, MessageTypes.Warning);
                return false;
            }
            using (var writer = new StreamWriter(fs))
            {
                GpsReader = new GPSReader(GeoCalculator);

                // Without any GPS fix no reading can be placed. GPS-sourced columns are therefore
                // removed from the caller's own list before the header is written, which keeps
                // header and rows the same width.
                if ((exportLatLon || exportEasting) && !GpsReader.InitPositionFromGPSReading())
                {
                    User.Tell("There are no GPS Readings to show. Position will not be exported", MessageTypes.Warning);
                    columns.RemoveAll(c => c.SourceTable == "GPS");
                }
                if (writeHeader)
                    writer.WriteLine(CsvHeaderRow(columns));
                // A null or empty survey line list exports every reading; otherwise only readings
                // inside the lines' time windows are written.
                if (surveyLines == null || surveyLines.Count == 0)
                    ExportAllReadings(columns, reader, writer, selectedRegion);
                else
                    ExportReadingsInSurveyLines(surveyLines, columns, reader, writer, selectedRegion);
                writer.Close();
            }

            // Reported even after cancellation, since both read loops end normally when a cancel
            // is requested.
            ReportProgress(100);
            return true;
        }

        protected void ExportReadingsInSurveyLines(
            List<SurveyLineVO> surveyLines,
            List<ExportColumn> columns,
            Microsoft.Data.SqlClient.SqlDataReader reader, 
            StreamWriter writer, 
            GeoBounds region = null)
        {
            if (surveyLines == null || surveyLines.Count == 0)
            {
                MessageBox.Show("There are no lines to export.", "Export Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            // Sorts lines
            surveyLines.Sort((a, b) => a.Start.CompareTo(b.Start));
            
            // Export lines
            foreach (var line in surveyLines)
            {
                // The reader is forward-only and shared by all lines, so rows before line.Start
                // are skipped and the loop stops at the first row past line.End. That row has
                // already been consumed, so the next line begins with the row after it. Every row
                // read counts toward progress, written or not.
                while (reader.Read() && reader.GetDateTime(ReadingTimeColumnId) <= line.End && !IsCancelRequested)
                {
                    if (reader.GetDateTime(ReadingTimeColumnId) >= line.Start)
                    {
                        var time = reader.GetDateTime(ReadingTimeColumnId);
                        // Positions the GPS reader at this time so FishPosition and the GPS
                        // columns match the row. The return value is not checked here.
                        GpsReader.GotoPosition(time);
                        StringBuilder line2 = BuildLine(time, columns, reader);
                        if (region == null || region.Contains(GpsReader.FishPosition))
                        {
                            // ExportedRegion grows only with rows that are written, so it bounds
                            // what actually reached the file.
                            ExportedRegion.UpdateBounds(GpsReader.FishPosition);
                            writer.WriteLine(line2);
                        }
                    }

                    ReadingCount++;
                    UpdateProgress();
                }
            }
        }                                      

        protected void ExportAllReadings(List<ExportColumn> columns,
            Microsoft.Data.SqlClient.SqlDataReader reader, TextWriter writer, GeoBounds region = null)
        {
            if (!reader.HasRows) return;

            // Read runs before the cancel check, so on cancellation one more row is consumed
            // without being written.
            while (reader.Read() && !IsCancelRequested)
            {
                var time = reader.GetDateTime(ReadingTimeColumnId);
                GpsReader.GotoPosition(time);
                StringBuilder line = BuildLine(time, columns, reader);

                if (region == null || region.Contains(GpsReader.FishPosition))
                {
                    ExportedRegion.UpdateBounds(GpsReader.FishPosition);
                    writer.WriteLine(line);
                }

                ReadingCount++;
                UpdateProgress();
            }
        }

        /// <summary>
        /// Fields follow the order of columns, matching CsvHeaderRow, and are joined by commas
        /// regardless of the options' Delimiter.
        /// </summary>
        protected virtual StringBuilder BuildLine(DateTime time, List<ExportColumn> columns,
            Microsoft.Data.SqlClient.SqlDataReader reader)
        {
            var line = new StringBuilder();
            foreach (var column in columns)
            {
                var csv = column.SourceTable == "GPS"
                    ? FormatGpsColumn(column)
                    : FormatMagColumn(reader, column);

                // Columns that yield null or an empty string are written as empty fields, so
                // the row keeps the header's field count.
                line.Append(csv + ",");
            }

            // Drops the trailing comma; with no columns the builder is empty and this throws.
            line.Remove(line.Length - 1, 1);
            return line;
        }

        protected string FormatMagColumn(
            Microsoft.Data.SqlClient.SqlDataReader reader, ExportColumn exportColumn)
        {
            // A negative ColumnId marks an unresolved ordinal. The first row resolves it by name
            // and stores it on the column object, so later rows and later exports using that
            // column skip the lookup. A column without a unique name yields null.
            if (exportColumn.ColumnId < 0)
            {
                if (string.IsNullOrWhiteSpace(exportColumn.UniqueColumnName))
                    return null;

                exportColumn.ColumnId = reader.GetOrdinal(exportColumn.UniqueColumnName);
            }

            return FormatDataObject(reader.GetValue(exportColumn.ColumnId), exportColumn.Format);
        }

        /// <summary>
        /// Copies the UTM values the point already holds; it is virtual, so a subclass can replace
        /// it.
        /// </summary>
        public virtual void CalculateUtm(GeoPoint position, out double utmEasting,
            out double utmNorthing, out int utmZone)
        {
            utmEasting = position.Easting;
            utmNorthing = position.Northing;
            utmZone = position.Zone;
        }

        protected virtual string FormatGpsColumn(ExportColumn column)
        {
            return FormatDataObject(GpsReader.GetColumn(column.ColumnName), column.Format);
        }

        protected string FormatPositionCsv(DateTime time, bool showLatLon = true, bool showUtm = true)
        {
            // The result starts and ends with a comma so it can sit between other fields.
            // Coordinates use F5 or F2 and stay unquoted. The zone has an empty format and falls
            // into FormatDataObject's quoted branch, so a zone of 31 becomes "31".
            string line = ",";
            if (showLatLon)
            {
                line += FormatDataObject(GpsReader.FishPosition.Latitude, "F5") + ","
                        + FormatDataObject(GpsReader.FishPosition.Longitude, "F5") + ",";
            }

            if (showUtm)
            {
                line += FormatDataObject(GpsReader.FishPosition.Easting, "F2") + ","
                        + FormatDataObject(GpsReader.FishPosition.Northing, "F2") + ","
                        + FormatDataObject(GpsReader.FishPosition.Zone, "") + ",";
            }

            return line;
        }

        protected string CsvHeaderRow(IEnumerable<ExportColumn> fields)
        {
            StringBuilder headerRow = new StringBuilder();
            foreach (var field in fields)
            {
                // A null Header falls back to the column name. An empty column list leaves nothing
                // to trim, and the Remove below then throws.
                var header = field.Header ?? field.ColumnName;
                headerRow.Append(CsvEscape(header, ",") + ",");
            }

            headerRow.Remove(headerRow.Length - 1, 1);
            return headerRow.ToString();
        }

        /// <summary>
        /// Null or DBNull becomes an asterisk, and ERR and X render as X or a space. Any format
        /// starting with F is fixed-point and unquoted; for example 3.14159 with F2 gives 3.14,
        /// using the export culture's decimal separator. Every other format is wrapped in double
        /// quotes unless withQuotes is false, and both formatted branches turn a result reading NaN
        /// into an asterisk.
        /// </summary>
        public static string FormatDataObject(object dataObject, string format, bool withQuotes = true)
        {
            string value;
            if (dataObject == null || dataObject == DBNull.Value)
            {
                value = "*";
            }
            else if (format == "ERR")
            {
                // The cast unboxes, so the value must be exactly an int; any other numeric type
                // throws InvalidCastException.
                value = (int)dataObject > 0 ? "X" : " ";
            }
            else if (format == "X")
            {
                value = ((bool)dataObject) ? "X" : " ";
                value = Exporter.CsvEscape(value);
            }
            else if (format == "ESCAPE")
            {
                value = CsvEscape(dataObject.ToString());
            }
            else if (format.StartsWith("F"))
            {
                string formatString = "{0:" + format + "}";
                value = String.Format(Utils.ExportCulture, formatString, dataObject);
                if (value == "NaN")
                    value = "*";
            }
            else
            {

                string formatString = "{0:" + format + "}";
                value = String.Format(Utils.ExportCulture, formatString, dataObject);
                if (value == "NaN")
                    value = "*";
                if (withQuotes)
                {
                    value = "\"" + value + "\"";
                }
            }

            return value;
        }

        public static string CsvEscape(string value, string delimiter = ",")
        {
            // Escaping applies only for a comma delimiter; any other delimiter returns the value
            // unchanged.
            if (delimiter == ",")
                value = value.CsvEscape();
            return value;
        }

        protected void UpdateProgress()
        {
            // Reports only when the percentage rises by more than one point since the last report.
            // With 1000 estimated rows, row 11 gives 1.1 and reports. Row 21 gives 2.1, only 1.0
            // above, so nothing is sent until row 22. Because the total is an estimate, the
            // percentage can pass 100.
            double percentProgress = (Convert.ToDouble(ReadingCount) / Convert.ToDouble(ReadingTotalCount)) * 100;
            if (percentProgress - lastPercentProgress > 1)
            {
                lastPercentProgress = percentProgress;
                ReportProgress(percentProgress);
            }
        }

        protected void ReportProgress(double percent)
        {
            // ExportOptions may be unset; the Export overload taking options sets it, the raw
            // overload does not.
            ExportOptions?.Progress?.Report(new ProgressEventArgs(percent));
            // Convert.ToInt32 rounds to nearest with ties to even, so 42.5 reports 42 and 43.5
            // reports 44.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(Convert.ToInt32(percent), null));
        }
    }
}
