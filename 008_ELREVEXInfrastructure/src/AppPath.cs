/*
 * Resolves the folders and download addresses the application uses, each built from a Windows
 * special folder plus a subfolder string held in protected static fields. Every folder getter goes
 * through GetValidFolder, which creates the directory if needed and throws if it still does not
 * exist, so callers receive a path that existed at the time of the call. The user-selectable
 * folders (import, export, archive and similar) cache a chosen path and fall back to their default
 * whenever the cached one is blank or gone. InitFromConfigFile rewrites the subfolder fields from
 * configuration and must run before the getters for its values to take effect, while the download
 * addresses are picked by the Build number of AppSettings.CurrentVersion.
 */
using System;
using System.IO;
using System.Windows;
using Path = System.IO.Path;

namespace ELREVEX.Infrastructure
{
    public class AppPath
    {
        /// <summary>
        /// Every relative subfolder starts with a backslash because GetValidFolder appends it
        /// directly to the special-folder path without adding a separator.
        /// </summary>
        protected static string AppSubFolder = "\\Northwind Instruments\\Bob";
        /// <summary>
        /// Computed from AppSubFolder when the type is initialized and not reassigned by
        /// InitFromConfigFile; the log folder sits under a Documents folder inside the user
        /// profile, not under the MyDocuments special folder.
        /// </summary>
        protected static string DocsSubFolder = "\\Documents" + AppSubFolder;
        protected static string LogFolder = DocsSubFolder + "\\Logs";
        protected static string SettingsSubFolder = AppSubFolder + "\\Settings";
        protected static string ImportOptionsFolder = SettingsSubFolder + "\\ImportSettings";
        protected static string ExportOptionsFolder = SettingsSubFolder + "\\ExportSettings";
        /// <summary>
        /// These four start equal to AppSubFolder, so the survey export, import, reading import and
        /// archive defaults share one folder until InitFromConfigFile appends their configured
        /// subfolders.
        /// </summary>
        protected static string SurveyExportSubFolder = AppSubFolder;
        protected static string ImportSubFolder = AppSubFolder;
        protected static string MagReadingImportSubFolder = AppSubFolder;
        protected static string SurveyArchiveSubFolder = AppSubFolder;
        protected static string SurfacePlotTempSubFolder = AppSubFolder + "\\temp";
        protected static string SurveyDatabaseSubFolder = AppSubFolder + "\\Surveys";
        protected static string SurfacePlotSettingsSubFolder = AppSubFolder + "\\GriddingSettings";

        /// <summary>
        /// Both addresses contain the segment "public", which GetBOBDownloadUri and
        /// GetLatestVersionUri swap for a channel name.
        /// </summary>
        protected static string AppDownloadUri = "https://downloads.example/install/bobx/public/BOB.application";
        protected static string AppLatestVersionUri = "https://downloads.example/install/bobx/public/currentVersion.js";

        protected static string MagArraySettingsFolder = SettingsSubFolder + "\\MagArraySettings";

        private string _path;
        public AppPath()
        {
        }

        protected string AppConfigString { get; }

        public string DefaultPath { get; set; }

        /// <summary>
        /// Copies DefaultPath into the private path and returns it; when DefaultPath was never set
        /// the result is null.
        /// </summary>
        public string SetToDefault()
        {
            _path = DefaultPath;
            return _path;
        }
        public bool IsPersistent { get; set; }

        /// <summary>
        /// Returns true only when the application base directory contains the per-user
        /// AppData\Local\Apps segment; a null or empty base directory yields false.
        /// </summary>
        public static bool IsNetworkDeployed()
        {
            string appLocation = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            if (!string.IsNullOrEmpty(appLocation))
            {
                if (appLocation.Contains(@"AppData\Local\Apps"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaced by InitFromConfigFile from the "WobServer.LogRootPath" setting, keeping
        /// "/logs/" as the fallback.
        /// </summary>
        public static string LogRootPath { get; set; } = "/logs/";


        /// <summary>
        /// Log, import options, export options, port settings and array settings resolve under the
        /// user profile, the temp and survey database folders under the machine-wide common
        /// application data folder, and the marker export folder under MyDocuments.
        /// </summary>
        public static string GetLogFolder() => GetValidFolder(Environment.SpecialFolder.UserProfile, LogFolder);
        public static string GetSurfacePlotTempFolder() => GetValidFolder(Environment.SpecialFolder.CommonApplicationData, SurfacePlotTempSubFolder);
        public static string GetMagArraySettingsFolder() => GetValidFolder(Environment.SpecialFolder.UserProfile, MagArraySettingsFolder);
        /// <summary>
        /// Path.Combine keeps the leading backslash of SettingsSubFolder, so the result can still
        /// be appended directly by GetValidFolder.
        /// </summary>
        public static string GetPortSettingsFolder() => GetValidFolder(Environment.SpecialFolder.UserProfile, Path.Combine(SettingsSubFolder, "PortSettings"));
        public static string GetImportOptionsFolder() => GetValidFolder(Environment.SpecialFolder.UserProfile, ImportOptionsFolder);
        public static string GetExportOptionsFolder() => GetValidFolder(Environment.SpecialFolder.UserProfile, ExportOptionsFolder);
        public static string GetDefaultMarkerExportFolder() => GetValidFolder(Environment.SpecialFolder.MyDocuments, AppSubFolder);
        public static string GetSurveyDatabaseFolder() => GetValidFolder(Environment.SpecialFolder.CommonApplicationData, SurveyDatabaseSubFolder);
        private static string _magReadingImportFolder;
        public static string MagReadingImportFolder
        {
            get
            {
                // Re-resolved and cached whenever the stored value is blank or the directory no
                // longer exists, so a deleted or never-set folder falls back to the default, which
                // GetValidFolder creates; an assigned value is not checked until the next read.
                if (string.IsNullOrWhiteSpace(_magReadingImportFolder) || !Directory.Exists(_magReadingImportFolder))
                    _magReadingImportFolder = GetDefaultMagReadingImportFolder();
                return _magReadingImportFolder;
            }
            set => _magReadingImportFolder = value;
        }

        private static string _importFolder;
        public static string ImportFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_importFolder) || !Directory.Exists(_importFolder))
                    _importFolder = GetDefaultImportFolder();
                return _importFolder;
            }
            set => _importFolder = value;
        }

        private static string _markerExportFolder;
        public static string MarkerExportFolder
        {
            get
            {
                // Same fallback rule as the other cached folders, with the marker export default
                // under MyDocuments.
                if (string.IsNullOrWhiteSpace(_markerExportFolder) || !Directory.Exists(_markerExportFolder))
                    _markerExportFolder = GetDefaultMarkerExportFolder();
                return _markerExportFolder;
            }
            set => _markerExportFolder = value;
        }

        private static string _surveyExportFolder;
        public static string SurveyExportFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_surveyExportFolder) || !Directory.Exists(_surveyExportFolder))
                    _surveyExportFolder = GetDefaultSurveyExportFolder();
                return _surveyExportFolder;
            }
            // Normalizes to exactly one trailing backslash, e.g. "D:\Out\\" and "D:\Out" both
            // become "D:\Out\"; the value must be non-null because TrimEnd is called on it.
            set => _surveyExportFolder = value.TrimEnd('\\') + "\\";
        }

        private static string _guidelineExportFolder;
        public static string GuideLineExportFolder
        {
            get
            {
                // Has no default of its own and falls back to the survey export default folder.
                if (string.IsNullOrWhiteSpace(_guidelineExportFolder) || !Directory.Exists(_guidelineExportFolder))
                    _guidelineExportFolder = GetDefaultSurveyExportFolder();
                return _guidelineExportFolder;
            }
            set => _guidelineExportFolder = value;
        }

        public static string GetDefaultSurveyExportFolder() => GetValidFolder(Environment.SpecialFolder.MyDocuments, SurveyExportSubFolder);

        public static string GetDefaultImportFolder() => GetValidFolder(Environment.SpecialFolder.MyDocuments,ImportSubFolder);

        public static string GetDefaultMagReadingImportFolder() => GetValidFolder(Environment.SpecialFolder.MyDocuments, MagReadingImportSubFolder);


        private static string _surveyArchivePath;
        public static string SurveyArchivePath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_surveyArchivePath) || !Directory.Exists(_surveyArchivePath))
                    _surveyArchivePath = GetDefaultSurveyArchivePath();
                return _surveyArchivePath;
            }
            set => _surveyArchivePath = value;
        }

        public static string GetBOBDownloadUri()
        {
            var version = AppSettings.CurrentVersion;
            switch (version.Build)
            {
                case 1:
                    return AppDownloadUri;
                case 2:
                    // String.Replace swaps every occurrence of "public", not only the path
                    // segment.
                    return AppDownloadUri.Replace("public", "beta");
                case 3:
                    return AppDownloadUri.Replace("public", "alpha");
                default:
                    return AppDownloadUri;
            }
        }

        /// <summary>
        /// Uses the same Build-number-to-channel mapping as GetBOBDownloadUri.
        /// </summary>
        public static string GetLatestVersionUri()
        {
            var version = AppSettings.CurrentVersion;
            switch (version.Build)
            {
                case 1:
                    return AppLatestVersionUri;
                case 2:
                    return AppLatestVersionUri.Replace("public", "beta");
                case 3:
                    return AppLatestVersionUri.Replace("public", "alpha");
                default:
                    return AppLatestVersionUri;
            }
        }

        public static string GetDefaultSurveyArchivePath() => GetValidFolder(Environment.SpecialFolder.MyDocuments, SurveyArchiveSubFolder);

        protected static string GetValidFolder(Environment.SpecialFolder folder, string subFolder)
        {
            // SpecialFolderOption.Create makes the special folder itself exist before the
            // subfolder is appended.
            var path = Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create);
            path += subFolder;
            // There is no catch, so an exception from CreateDirectory still runs the finally block
            // before leaving the method.
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            finally
            {
                // Throwing here replaces any exception from CreateDirectory with this one, so the
                // message names the path but the original cause is lost.
                if (!Directory.Exists(path))
                    throw new Exception("Could not create folder: " + path);
            }

            return path;
        }

        public static string GetImportLogFolder()
        {
            return GetLogFolder();
        }

        public static string GetSurfacePlotSettingsFilepath(string fileName="SurfacePlotSettings.xml")
        {
            // Appends the file name with a backslash to the created gridding settings folder under
            // the user profile.
            return GetValidFolder(Environment.SpecialFolder.UserProfile, SurfacePlotSettingsSubFolder) + "\\" + fileName;
        }

        /// <summary>
        /// Each derived field is built from fields assigned earlier in this method, so AppSubFolder
        /// must be assigned first and SettingsSubFolder before the export options and gridding
        /// settings folders.
        /// </summary>
        public static void InitFromConfigFile()
        {
            LogRootPath = Utils.SafeGetAppSetting("WobServer.LogRootPath",        "/logs/");

            AppSubFolder = Utils.SafeGetAppSetting("AppSubFolder", "\\Northwind Instruments\\BOB");
            LogFolder = DocsSubFolder + Utils.SafeGetAppSetting("LogFolder", "\\Logs");
            SettingsSubFolder = AppSubFolder + Utils.SafeGetAppSetting("SettingsSubFolder", "\\Settings");
            ExportOptionsFolder = SettingsSubFolder + Utils.SafeGetAppSetting("ExportOptionsFolder", "\\ExportOptions");
            // An empty default leaves the reading import and import subfolders equal to
            // AppSubFolder.
            MagReadingImportSubFolder = AppSubFolder + Utils.SafeGetAppSetting("MagReadingImportSubFolder", "");
            SurveyExportSubFolder = AppSubFolder + Utils.SafeGetAppSetting("SurveyExportSubFolder", "\\ExportedSurveys");
            ImportSubFolder = AppSubFolder + Utils.SafeGetAppSetting("ImportSubFolder", "");
            SurveyArchiveSubFolder = AppSubFolder + Utils.SafeGetAppSetting("SurveyArchiveSubFolder", "\\SurveyBackups");
            SurveyDatabaseSubFolder = AppSubFolder + Utils.SafeGetAppSetting("SurveyDatabaseSubFolder", "\\Surveys");
            SurfacePlotSettingsSubFolder = SettingsSubFolder + Utils.SafeGetAppSetting("SurfacePlotSettingsSubFolder", "\\GriddingSettings");
            // When the settings are absent, both addresses fall back to localhost rather than the
            // initial field values.
            AppDownloadUri = Utils.SafeGetAppSetting("AppDownloadUri", "http://localhost/install/bobx/public/BOB.application");
            AppLatestVersionUri = Utils.SafeGetAppSetting("AppLatestVersionUri", "http://localhost/install/bobx/public/currentVersion.js");
        }

    }
}
