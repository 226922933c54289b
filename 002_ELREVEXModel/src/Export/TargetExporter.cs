/*
 * Turns targets into export files by running the analysis over each target's date range and
 * writing what it finds as CSV, plain text, KML, GeoJSON or GPX. The public
 * Export(ExportObjectsArgs) entry point rejects empty input, deletes any existing file, dispatches
 * on the requested format and then auto-launches the resulting path. Most formats share
 * AppendPropertiesByDetailLevel, which fills a key/value dictionary with position, start and end
 * times, per-series statistics and notes. CSV writes those dictionaries as rows, KML and GPX
 * flatten them into "Key: Value" text, and GeoJSON uses them as feature properties. The Full CSV
 * level instead writes a fixed-width text report per target through the virtual Format methods.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Errors = ELREVEX.Infrastructure.Events.Errors;
using System.Text.Json;

using CsvHelper;
using CsvHelper.Configuration;
using GeoJSON.Text.Feature;
using GeoJSON.Text.Geometry;

using ELREVEX.Model.Analysis;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;

using RolandK.Formats.Gpx;

using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;

using Point = SharpKml.Dom.Point;

namespace ELREVEX.Model.Export
{
    /// <summary>
    /// Generates human readable output files in CSV or text format
    /// </summary>
    public class TargetExporter : ITargetExporter
    {

        #region Fields

        /// <summary>
        /// Sortable 24-hour timestamp with milliseconds, used for every start, end and target time
        /// written by this class.
        /// </summary>
        protected const string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Column names for the two leading CSV columns, added before any analysis properties so
        /// they always come first in each row.
        /// </summary>
        protected const string _targetNameHeader = "Target";
        protected const string _targetTimeHeader = "Target_Time";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetExporter"/> class with an instance of <see cref="IAnalysis"/>.
        /// </summary>
        /// <param name="analysis"></param>
        public TargetExporter(IAnalysis analysis)
        {
            // Every export method reads this property when it runs, so replacing it later changes
            // the results of later exports.
            this.Analysis = analysis;
        }

        #region IAnalysis

        /// <summary>
        /// Gets or sets the analysis.
        /// </summary>
        /// <value>
        /// The analysis.
        /// </value>
        public IAnalysis Analysis { get; set; }

        #endregion

        #region Export overloads

        /// <summary>
        /// Exports the specified target. Used to append a target to an existing file.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="appendToFile">If true then append otherwise create a new file</param>
        /// <returns></returns>
        public bool Export(TargetVO target, string filePath, bool appendToFile)
        {
            // Append lets the Full CSV loop add targets one after another to the same file; Create
            // truncates it for the first one.
            var fileOption = appendToFile ? FileMode.Append : FileMode.Create;
            // The path is passed by reference, so the helper may change it. A null stream means
            // the file could not be opened, and the method then reports false without writing
            // anything.
            var stream = Utils.GetFileStream(ref filePath, fileOption);
            var writer = (stream == null) ? null : new StreamWriter(stream);
            if (writer is null)
            {
                return false;
            }

            // Runs the analysis over this target's time window. The header, location block and
            // series table below all come from this single result.
            var result = Analysis.CalculateByDate(target.DateRange);
            if (!appendToFile)
            {
                // write header if not appending to file
                writer.Write(CreateHeader(result));
            }

            // Sections are written in order: target name, times and notes, then location, duration
            // and path length, then the per-series table. Close flushes the writer before true is
            // returned.
            writer.Write(FormatTarget(target));
            writer.Write(FormatAnalysisResult(result));
            writer.Write(FormatAnalysisSeries(result.SeriesResultList));
            writer.Close();
            return true;
        }

        /// <summary>
        /// Exports the specified export arguments.
        /// <remarks>Overload of ITargetExporter</remarks>
        /// </summary>
        /// <param name="exportArgs">The export arguments.</param>
        public void Export(ExportObjectsArgs<TargetVO> exportArgs)
        {
            // Export stops early when the list is empty or when no element's runtime type is
            // exactly TargetVO. A list that holds only subclasses of TargetVO is therefore treated
            // as having no targets.
            if (!exportArgs.Objects.Any() || exportArgs.Objects.All(o => o.GetType() != typeof(TargetVO)))
            {
                User.Tell("No targets to export.", Errors.MessageTypes.Warning, false);
                return;
            }

            // The old file is removed before dispatch. Each format writer then starts from an
            // empty file, including the Full CSV path that appends after its first target.
            if (File.Exists(exportArgs.FilePath))
            {
                File.Delete(exportArgs.FilePath);
            }

            // Each branch builds and writes the whole file itself. None of them returns a status,
            // so this method cannot tell whether writing succeeded.
            switch (exportArgs.Format)
            {
                case ExportFormat.Gpx:
                    ExportAsGpx(exportArgs);
                    break;
                case ExportFormat.Csv:
                    ExportAsCsv(exportArgs);
                    break;
                case ExportFormat.Kml:
                    ExportAsKml(exportArgs);
                    break;
                case ExportFormat.GeoJson:
                    ExportAsGeoJson(exportArgs);
                    break;
                default:
                    // Reached only for an enum value outside the four handled ones. Execution then
                    // continues to the auto-launch below.
                    User.ShowMessageBox($"Unsupported export format. ({exportArgs?.Format})", "Export Error");
                    break;
            }

            // Uses exportArgs.FilePath as it stands after the format writer. The GeoJSON writer
            // passes that field by reference and may have changed it.
            exportArgs.FilePath.AutoLaunch(false);
        }

        #endregion

        #region Export as GeoJson

        /// <summary>
        /// Builds one GeoJSON point feature per target in input order, serializes the whole
        /// collection to a single string, and writes it in one call.
        /// </summary>
        private void ExportAsGeoJson(ExportObjectsArgs<TargetVO> exportArgs)
        {
            var featureCollection = new FeatureCollection();

            foreach (var target in exportArgs.Objects)
            {
                var result = Analysis.CalculateByDate(target.DateRange);

                var latitude = result.Location.Latitude;
                var longitude = result.Location.Longitude;
                // Each point holds only the analysed location. Altitude and depth appear only as
                // properties, if the chosen detail level includes them.
                var point = new GeoJSON.Text.Geometry.Point(new Position(latitude, longitude));

                // TargetName is the first property. The same detail-level properties used for CSV
                // follow, so the GeoJSON keys match the CSV column names for that level.
                var properties = new Dictionary<string, object>
                {
                    {"TargetName", target.Name ?? string.Empty}
                };
                AppendPropertiesByDetailLevel(result, target, properties, exportArgs.CsvDetailLevel);

                // The target name also becomes the feature id, so targets without a name get a
                // null id.
                var feature = new GeoJSON.Text.Feature.Feature(point, properties, target.Name);
                featureCollection.Features.Add(feature);
            }

            // The collection is serialized in memory before the file is opened. If the file cannot
            // be opened, the work is simply discarded.
            var geoJson = JsonSerializer.Serialize(featureCollection);
            var option = FileMode.Create;
            // FilePath is passed by reference, so any path the helper settles on is written back
            // into exportArgs and later used by the auto-launch in Export.
            var stream = Utils.GetFileStream(ref exportArgs.FilePath, option);
            var writer = (stream is null) ? null : new StreamWriter(stream);
            if (writer is null)
            {
                return;
            }

            writer.Write(geoJson);
            writer.Close();
        }

        #endregion

        #region Export as KML

        /// <summary>
        /// Puts one placemark per target into a single folder, in input order. Each placemark's
        /// description holds the detail-level properties as one "Key: Value" line per entry.
        /// </summary>
        private void ExportAsKml(ExportObjectsArgs<TargetVO> exportArgs)
        {
            var folder = new Folder { Name = "BOB Targets" };

            foreach (var target in exportArgs.Objects)
            {
                var result = Analysis.CalculateByDate(target.DateRange);

                var latitude = result.Location.Latitude;
                var longitude = result.Location.Longitude;
                // Vector is built from latitude then longitude, taken straight from the analysis
                // result.
                var point = new Point
                {
                    Coordinate = new Vector(latitude, longitude)
                };

                // Which properties appear in the popup text is controlled by the CSV detail level,
                // the same setting that picks the CSV columns.
                var notes = ConsolidateNotesFromTargetByDetailLevel(result, target, exportArgs.CsvDetailLevel);

                var marker = new Placemark
                {
                    Geometry = point,
                    Name = target.Name,
                    Description = new Description { Text = notes.ToString() }
                };

                folder.AddFeature(marker);
            }

            // The folder is the document's root feature and is written to a newly created file.
            // File.Create overwrites any existing file at that path.
            var kmlFile = KmlFile.Create(new Kml { Feature = folder }, false);
            using var stream = File.Create(exportArgs.FilePath);
            kmlFile.Save(stream);
        }

        #endregion

        #region Export as CSV

        /// <summary>
        /// Exports the target objects in the format specified in the <see cref="ExportObjectsArgs{TargetVO}"/> object.
        /// </summary>
        /// <param name="exportArgs">The export args object containing the target objects and export options.</param>
        public virtual void ExportAsCsv(ExportObjectsArgs<TargetVO> exportArgs)
        {
            // Basic and Detailed fill this list with one dynamic object per target. Its dictionary
            // keys become the CSV columns and its values become the cells.
            var records = new List<object>();
            switch (exportArgs.CsvDetailLevel)
            {
                case CsvDetailLevel.Basic:
                    ExportAsEssentialCsv(exportArgs.Objects.ToList(), records);
                    break;
                case CsvDetailLevel.Detailed:
                    ExportAsDetailedCsv(exportArgs.Objects.ToList(), records);
                    break;
                // Full writes the plain-text report instead of CSV and returns early, so the
                // CsvWriter below never opens the file for this level.
                case CsvDetailLevel.Full:
                    ExportAsFullCsv(exportArgs);
                    return;
            }

            // Reached for Basic and Detailed, and also for any other level value. In that last
            // case records is still empty when it is written.
            using (var writer = new StreamWriter(exportArgs.FilePath))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, leaveOpen: false))
            {
                csv.WriteRecords(records);
            }
        }
        /// <summary>
        /// Writes each target as a text block through the single-target Export. The first target
        /// creates the file and each later one is appended, so the header appears only once.
        /// </summary>
        private void ExportAsFullCsv(ExportObjectsArgs<TargetVO> exportArgs)
        {
            // Objects is indexed by position, so each target keeps its place in the input order
            // within the file.
            for (var i = 0; i < exportArgs.Objects.Count(); i++)
            {
                var target = exportArgs.Objects[i];
                // The result of Export is ignored. If a later target's file cannot be opened, it
                // is skipped and the loop carries on.
                Export(target, exportArgs.FilePath, i != 0);
            }
        }
        /// <summary>
        /// Builds Basic-level rows: Target and Target_Time, then the Basic analysis properties,
        /// then Notes. One row is added per target, in input order.
        /// </summary>
        protected void ExportAsEssentialCsv(List<TargetVO> targets, List<object> records)
        {
            foreach (var target in targets)
            {
                dynamic expObj = new System.Dynamic.ExpandoObject();
                IDictionary<string, object> expandoDict = expObj;

                // Start by adding any desired header values
                expandoDict.Add(_targetNameHeader, target.Name ?? string.Empty);
                expandoDict.Add(_targetTimeHeader, target.TargetTime.ToString(_dateTimeFormat) ?? string.Empty);

                // The analysis runs once per target, over that target's own date range.
                AppendPropertiesByDetailLevel(Analysis.CalculateByDate(target.DateRange), target, expandoDict, CsvDetailLevel.Basic);

                records.Add(expObj);
            }
        }
        /// <summary>
        /// Fills the dictionary in a fixed order that becomes the column or line order. Fixed keys
        /// such as "Start" and "Path Length" use plain Add, while series keys always end in ")" or
        /// a numeric suffix, so the two kinds never collide. Notes is always added last, even for a
        /// level value not listed here.
        /// </summary>
        private static void AppendPropertiesByDetailLevel(AnalysisResult result, TargetVO target, IDictionary<string, object> expandoDict, CsvDetailLevel detailLevel)
        {
            // Basic gives magnetometer amplitudes, gradient means, position, altimeter and bottom
            // means, and the start and end times.
            switch (detailLevel)
            {
                case CsvDetailLevel.Basic:
                    AppendMagAmpProps(result, expandoDict);
                    AppendGradientMeanProps(result, expandoDict);
                    AppendPositionProps(result, expandoDict);
                    AppendAltProps(result, expandoDict);
                    AppendBottomProps(result, expandoDict);
                    expandoDict.Add("Start", target.Start.ToString(_dateTimeFormat));
                    expandoDict.Add("End", target.End.ToString(_dateTimeFormat));
                    break;
                // Detailed adds depth means, path length, duration, magnetometer max/min
                // separations and heading means to the Basic set.
                case CsvDetailLevel.Detailed:
                    AppendMagAmpProps(result, expandoDict);
                    AppendGradientMeanProps(result, expandoDict);
                    AppendPositionProps(result, expandoDict);
                    AppendAltProps(result, expandoDict);
                    AppendDepthProps(result, expandoDict);
                    AppendBottomProps(result, expandoDict);
                    expandoDict.Add("Path Length", $"{result.PathLength:F2}");
                    expandoDict.Add("Duration", $"{result.Duration}");
                    AppendMagSeperationProps(result, expandoDict);
                    AppendHeadingProps(result, expandoDict);
                    expandoDict.Add("Start", target.Start.ToString(_dateTimeFormat));
                    expandoDict.Add("End", target.End.ToString(_dateTimeFormat));
                    break;
                // Full passes true so amplitude, mean, max, min and separation are exported for
                // most series. AppendMagSeperationProps is left out because the magnetometer call
                // already adds _MaxMinSeparation; running both would create a duplicate "_1"
                // column.
                case CsvDetailLevel.Full:
                    AppendMagAmpProps(result, expandoDict, true);
                    AppendGradientMeanProps(result, expandoDict, true);
                    AppendPositionProps(result, expandoDict);
                    AppendAltProps(result, expandoDict, true);
                    AppendDepthProps(result, expandoDict, true);
                    AppendBottomProps(result, expandoDict, true);
                    expandoDict.Add("Path Length", $"{result.PathLength:F2}");
                    expandoDict.Add("Duration", $"{result.Duration}");
                    AppendHeadingProps(result, expandoDict);
                    expandoDict.Add("Start", target.Start.ToString(_dateTimeFormat));
                    expandoDict.Add("End", target.End.ToString(_dateTimeFormat));
                    break;
            }
            // Notes uses plain Add, so a dictionary that already holds a "Notes" key would make
            // this throw.
            AppendNotes(expandoDict, target);
        }

        #region Consolidate Notes From VO details

        /// <summary>
        /// Reuses the shared property builder and flattens the result into text, one "Key: Value"
        /// line per entry. For example, a Lat_Deg entry of "12.345678" becomes the line "Lat_Deg:
        /// 12.345678".
        /// </summary>
        private static string ConsolidateNotesFromTargetByDetailLevel(AnalysisResult result, TargetVO targetVo, CsvDetailLevel detailLevel)
        {
            Dictionary<string, object> combinedDetails = new Dictionary<string, object>();

            AppendPropertiesByDetailLevel(result, targetVo, combinedDetails, detailLevel);

            StringBuilder notesBuilder = new StringBuilder();
            // The text follows the dictionary's enumeration order, which for this freshly filled
            // Dictionary is the order in which the builder added entries.
            foreach (var detail in combinedDetails)
            {
                notesBuilder.AppendLine($"{detail.Key}: {detail.Value}");
            }

            return notesBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// A null Notes value is written as an empty string, so the column or line is always there.
        /// </summary>
        private static void AppendNotes(IDictionary<string, object> expandoDict, TargetVO target) => expandoDict.Add("Notes", target.Notes ?? string.Empty);

        /// <summary>
        /// Selects series whose display name contains "Bottom" in any letter case. By default it
        /// adds only the mean; with exportAllStats it also adds amplitude, max, min and separation.
        /// </summary>
        private static void AppendBottomProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            // Matching by name means a series can also be picked by another filter.
            // SafeAddToDictionary gives that second key a numeric suffix.
            var analysisSeriesResults = result.SeriesResultList.Where(sr => sr.Series.DisplayName.Contains("Bottom", StringComparison.OrdinalIgnoreCase));
            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                // The Amplitude key is added before Mean so that, in Full mode, the columns keep
                // the same stat order as the magnetometer columns.
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                }
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }

        /// <summary>
        /// Same pattern as the bottom stats, but it selects series by the Altimeter sensor type
        /// instead of by name.
        /// </summary>
        private static void AppendAltProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            var analysisSeriesResults = result.SeriesResultList.Where(sr => sr.Series.SensorType == SensorType.Altimeter);
            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                }
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }

        /// <summary>
        /// Same pattern, applied to Pressure-sensor series. Only Detailed and Full call it, so
        /// Basic rows have no depth columns.
        /// </summary>
        private static void AppendDepthProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            var analysisSeriesResults = result.SeriesResultList.Where(sr => sr.Series.SensorType == SensorType.Pressure);
            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                }
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }

        /// <summary>
        /// Amplitude is the stat always exported for magnetometer series; the other four are added
        /// only when exportAllStats is true.
        /// </summary>
        private static void AppendMagAmpProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            // Sorting by SlotId keeps the magnetometer columns in slot order whatever order the
            // series list is in.
            var analysisSeriesResults = result.SeriesResultList
                .Where(sr => sr.Series.SensorType == SensorType.Mag)
                .OrderBy(sr => sr.Series.SlotId);

            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }

        /// <summary>
        /// Selects series whose units equal the gradient units constant and exports their means,
        /// plus the other stats when exportAllStats is true.
        /// </summary>
        private static void AppendGradientMeanProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            var analysisSeriesResults = result.SeriesResultList.Where(sr => sr.Series.Units == AnalysisSeries.GradientUnits);
            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                }
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }
        /// <summary>
        /// Exports only each magnetometer's max/min separation. Its one caller passes no flag, so
        /// the four-stat branch is never reached from this class.
        /// </summary>
        private static void AppendMagSeperationProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            IEnumerable<AnalysisSeriesResult> analysisSeriesResults = result.SeriesResultList
                .Where(sr => sr.Series.SensorType == SensorType.Mag)
                .OrderBy(sr => sr.Series.SlotId);

            foreach (AnalysisSeriesResult analysisSeriesResult in analysisSeriesResults)
            {
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                }

                // The key uses the series' own units, while the text table in FormatAnalysisSeries
                // labels separation in metres.
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
            }
        }
        /// <summary>
        /// Selects series whose display name contains "Heading" in any letter case. Full still
        /// calls it without the flag, so only means are exported for them.
        /// </summary>
        private static void AppendHeadingProps(AnalysisResult result, IDictionary<string, object> expandoDict, bool exportAllStats = false)
        {
            var analysisSeriesResults = result.SeriesResultList.Where(sr => sr.Series.DisplayName.Contains("Heading", StringComparison.OrdinalIgnoreCase));
            foreach (var analysisSeriesResult in analysisSeriesResults)
            {
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Amplitude(", analysisSeriesResult.Amplitude.ToString("F3"));
                }
                SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Mean(", analysisSeriesResult.Mean.ToString("F3"));
                if (exportAllStats)
                {
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Max(", analysisSeriesResult.MaximumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_Min(", analysisSeriesResult.MinimumValue.ToString("F3"));
                    SafeAddToDictionary(expandoDict, analysisSeriesResult, "_MaxMinSeparation(", analysisSeriesResult.MaxMinSeparation.ToString("F1"));
                }
            }
        }

        /// <summary>
        /// Builds a key as display name + suffix + units + ")" and, if that key is taken, appends
        /// _1, _2 and so on until a free key is found. This keeps same-named series from
        /// overwriting each other or throwing on Add.
        /// </summary>
        private static void SafeAddToDictionary(
            IDictionary<string, object> expandoDict,
            AnalysisSeriesResult analysisSeriesResult,
            string keySuffix,
            string value)
        {
            // For example, DisplayName "Mag1", suffix "_Amplitude(" and units "nT" give the key
            // "Mag1_Amplitude(nT)".
            var key = analysisSeriesResult.Series.DisplayName + keySuffix + analysisSeriesResult.Series.Units + ")";
            if (expandoDict.ContainsKey(key))
            {
                // Inserting at key.Length is the same as appending. A second "Mag1_Amplitude(nT)"
                // becomes "Mag1_Amplitude(nT)_1", and a third becomes "Mag1_Amplitude(nT)_2".
                var insertPosition = key.Length;
                var i = 1;
                var updatedKey = key.Insert(insertPosition, $"_{i}");
                // Each candidate is built from the unsuffixed key, so suffixes never pile up as
                // "_1_2". The loop ends because the dictionary holds a finite number of keys.
                while (expandoDict.ContainsKey(updatedKey))
                {
                    i++;
                    updatedKey = key.Insert(insertPosition, $"_{i}");
                }
                key = updatedKey;
            }

            expandoDict.Add(key, value);
        }
        /// <summary>
        /// Writes the same location in three forms: decimal degrees, degrees with decimal minutes,
        /// and UTM easting, northing and zone.
        /// </summary>
        private static void AppendPositionProps(AnalysisResult result, IDictionary<string, object> expandoDict)
        {
            // Decimal degrees get six fractional digits and use the current culture. When Location
            // is null these cells are empty strings.
            expandoDict.Add("Lat_Deg", result.Location?.Latitude.ToString("F6") ?? string.Empty);
            expandoDict.Add("Lon_Deg", result.Location?.Longitude.ToString("F6") ?? string.Empty);

            // The locals start at zero because the conversions below are skipped when Location is
            // null. In that case the DM cells read "00 00.0000" rather than empty.
            double degLat = 0; double minLat = 0; double degLon = 0; double minLon = 0;
            result.Location?.Latitude.ToDecimalMinutes(out degLat, out minLat);
            // Degrees are zero-padded to two digits and minutes to two whole digits plus four
            // decimals. For example, 5 degrees and 7.25 minutes gives "05 07.2500".
            expandoDict.Add("Lat_DM", $"{degLat:00} {minLat:00.0000}");
            result.Location?.Longitude.ToDecimalMinutes(out degLon, out minLon);
            expandoDict.Add("Lon_DM", $"{degLon:00} {minLon:00.0000}");
            // Easting and northing are formatted with the invariant culture, unlike the degree
            // columns above.
            expandoDict.Add("Easting", result.Location?.Easting.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            expandoDict.Add("Northing", result.Location?.Northing.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            expandoDict.Add("Zone", result.Location?.Zone.ToString() ?? string.Empty);
        }
        /// <summary>
        /// Builds Detailed-level rows: Target and Target_Time, then the Detailed analysis
        /// properties, then Notes. One row is added per target, in input order.
        /// </summary>
        protected void ExportAsDetailedCsv(List<TargetVO> targets, List<object> records)
        {
            foreach (var target in targets)
            {
                dynamic expObj = new System.Dynamic.ExpandoObject();
                IDictionary<string, object> expandoDict = expObj;

                // Start by adding any desired header values
                expandoDict.Add(_targetNameHeader, target.Name ?? string.Empty);
                expandoDict.Add(_targetTimeHeader, target.TargetTime.ToString(_dateTimeFormat) ?? string.Empty);

                AppendPropertiesByDetailLevel(Analysis.CalculateByDate(target.DateRange), target, expandoDict, CsvDetailLevel.Detailed);

                records.Add(expObj);
            }
        }

        #endregion

        #region Format Text Export

        /// <summary>
        /// Creates an ASCII header for the start of the export file.
        /// </summary>
        /// <param name="result">The analysis result.</param>
        /// <returns>header text</returns>
        protected virtual string CreateHeader(AnalysisResult result) => 
            $"Target export - {DateTime.UtcNow}\r\n";

        /// <summary>
        /// Format a human readable output summarizing the series data in the results parameter
        /// </summary>
        /// <param name="seriesResultList"></param>
        /// <returns></returns>
        protected virtual string FormatAnalysisSeries(List<AnalysisSeriesResult> seriesResultList)
        {
            // The header widths are set to line up over the data rows, where each value is padded
            // to 10 characters, followed by units padded to 5, with a space before each column.
            var result = "Series".PadRight(22) + "Amplitude".PadLeft(11) + "Mean".PadLeft(15) +
                "Max".PadLeft(16) + "Min".PadLeft(16) + "Separation".PadLeft(16) + "\r\n";

            foreach (var r in seriesResultList)
            {
                // PadRight only lengthens text. Units longer than 5 characters, or names longer
                // than 22, push the following columns out of line.
                var units = r.Series.Units.PadRight(5);
                var name = r.Series.DisplayName.PadRight(22);
                var amp = r.Amplitude.ToString("F3").PadLeft(10);
                var mean = r.Mean.ToString("F3").PadLeft(10);
                var max = r.MaximumValue.ToString("F3").PadLeft(10);
                var min = r.MinimumValue.ToString("F3").PadLeft(10);
                var sep = r.MaxMinSeparation.ToString("F1").PadLeft(10);

                // Every stat is followed by the series' units, except separation, which is always
                // labelled "m". Each row ends with CRLF.
                result += $"{name} {amp}{units} {mean}{units} {max}{units} {min}{units} {sep}m \r\n";
            }

            return result;
        }

        /// <summary>
        /// Format a human readable text with information about the position and duration of the analysis.
        /// </summary>
        /// <param name="result">The analysis result.</param>
        /// <returns>text segment with position</returns>
        protected virtual string FormatAnalysisResult(AnalysisResult result) => $"Location: {result.Location.LatLonString}\r\n" +
                $"UTM: {result.Location.UtmString}\r\n" +
                $"Duration: {result.Duration}\r\n" +
                $"Path Length: {result.PathLength:F2}m\r\n";

        /// <summary>
        /// Produces the target block: name and a blank line, then start and end times, then notes
        /// if there are any, and a closing blank line.
        /// </summary>
        protected virtual string FormatTarget(TargetVO target)
        {
            // Empty or null notes add no line, so the block ends straight after End with one blank
            // line.
            var notes = string.IsNullOrEmpty(target.Notes) ? "" : target.Notes + "\r\n";
            return $"Target:{target.Name}\r\n\r\n" +
                   $"Start:{target.Start.ToString(_dateTimeFormat)}\r\n" +
                   $"End:  {target.End.ToString(_dateTimeFormat)}\r\n" +
                   $"{notes}\r\n";
        }

        #endregion

        #region Export as GPX

        /// <summary>
        /// Exports as gpx.
        /// </summary>
        /// <param name="exportArgs">The export arguments.</param>
        protected void ExportAsGpx(ExportObjectsArgs<TargetVO> exportArgs)
        {
            // The list is taken once, so the sort below does not change the caller's collection.
            var targets = exportArgs.Objects.ToList();

            var gpx = new GpxFile { Creator = "Northwind Survey BOB" };

            // Waypoints are written in TargetTime order, unlike the other formats, which keep
            // input order.
            foreach (var target in targets.OrderBy(l => l.TargetTime))
            {
                var result = Analysis.CalculateByDate(target.DateRange);
                var notes = ConsolidateNotesFromTargetByDetailLevel(result, target, exportArgs.CsvDetailLevel);
                var waypoints = new List<GpxWaypoint>
                {
                    new GpxWaypoint
                    {
                        // Coordinates are rounded to eight decimal places. The detail-level text
                        // is stored in the waypoint comment.
                        Latitude = Math.Round(result.Location.Latitude, 8),
                        Longitude = Math.Round(result.Location.Longitude, 8),
                        Name = target.Name,
                        Comment = notes.ToString()
                    }
                };

                // Only the one waypoint built for this target is added, so the file holds exactly
                // one waypoint per target.
                gpx.Waypoints.Add(waypoints[0]);
            }
            // The GPX library saves directly to the path, bypassing the stream helper used by the
            // text and GeoJSON writers.
            GpxFile.Save(gpx, exportArgs.FilePath);
        }

        #endregion
    }
}
