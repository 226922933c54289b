/*
 * Holds the user's CSV export settings, stores them as XML in the export options folder, and
 * carries runtime-only inputs for one export run. Load deserializes the saved file, rebuilds the
 * column list from the given MagStructure, and copies the saved column settings onto it only when
 * the file's stamped version matches the expected one. Save stamps the current Version before
 * writing. The XmlIgnore members (cancellation token, survey lines, exporter factory and reader
 * factory) are set by the caller for each run and never go through the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Data.SqlClient;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export
{
    [Serializable]
    public class ExportOptions : BackgroundCommandArgs
    {
        public const string ExportOptionsFileName = "ExportOptions.xml";
        public string Delimiter { get; set; } = ",";
        public string Filename { get; set; } = "Export";
        public bool WriteHeader { get; set; } = true;
        public bool AutoLaunchFile { get; set; } = true;
        public ExportColumnList Columns { get; set; } = new ExportColumnList();

        public static string Version { get; set; } = "1.27";
        /// <summary>
        /// Save writes the current Version here and Load compares it; a mismatch discards the saved
        /// column settings.
        /// </summary>
        public string OptionsFileVersion;

        [XmlIgnore]
        public CancellationToken CancellationToken { get; set; }

        [XmlIgnore]
        public List<SurveyLineVO> SurveyLines { get; set; } = new List<SurveyLineVO>();

        [XmlIgnore]
        public Func<IExporter> ExporterFactory { get; set; }

        /// <summary>
        /// Export(options) calls this once per run and disposes the reader it returns.
        /// </summary>
        [XmlIgnore]
        public Func<SqlDataReader> GetReader { get; set; }


        public ReadingFilter ReadingFilter { get; set; }
        public string TableName { get; set; }

        public ExportOptions()
        {
        }

        public static ExportOptions Load(MagStructure struc)
        {
            string path = Path.Combine(ELREVEX.Infrastructure.AppPath.GetExportOptionsFolder(), ExportOptionsFileName);
            return Load<ExportOptions>(struc, path, Version);
        }

        /// <summary>
        /// Returns null when the file is absent or deserialization fails. Failures are logged, not
        /// thrown, so callers must handle a null result.
        /// </summary>
        public static T Load<T>(MagStructure struc, string filePath, string optionsVersion) where T : ExportOptions
        {
            T exportOptions = null;
            try
            {
                if (File.Exists(filePath))
                {
                    using (var fs = new FileStream(filePath, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof(T));
                        exportOptions = (T)serializer.Deserialize(fs);
                        ExportColumnList savedList = exportOptions.Columns;
                        // Columns come from the structure, not the file, so columns no longer in
                        // the structure are dropped and new ones appear. The saved list only
                        // supplies settings through Copy.
                        exportOptions.Columns = new ExportColumnList().InitColumnList(struc);
                        if (exportOptions.OptionsFileVersion == optionsVersion)
                            exportOptions.Columns.Copy(savedList, false);
                        else
                        {
                            User.Tell(
                                $"Last export settings were from a different version. Got v{exportOptions.OptionsFileVersion} expected v{optionsVersion}\nCheck export options and save as a new preset.",
                                false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("An error occurred loading export options.\n " + e.Message, LogCategory.Error);
            }

            return exportOptions;
        }

        public void Save()
        {
            var path = Path.Combine(AppPath.GetExportOptionsFolder(), ExportOptionsFileName);
            Save(path);
        }

        public void Save(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // OpenOrCreate does not truncate, so deleting first keeps a shorter document
                    // from leaving old bytes after the new XML.
                    File.Delete(filePath);
                }

                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    // Serialized as the runtime type of this instance.
                    OptionsFileVersion = Version;
                    var serializer = new XmlSerializer(GetType());
                    serializer.Serialize(fs, this);
                    fs.Flush();
                }
            }
            catch (Exception ex)
            {
                // Save failures are shown to the user and logged, never rethrown.
                var msg = "Could not save export options to " + filePath;
                User.Tell(msg, ELREVEX.Infrastructure.Events.Errors.MessageTypes.Error);
                Logger.WriteLine(msg + "\n" + ex.Message + "\nSource:" + ex.Source, LogCategory.Error);
            }
        }
    }
}
