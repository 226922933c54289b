using ELREVEX.Infrastructure.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELREVEX.Infrastructure
{
    public static class Utils
    {
        // Dates that SqlServer cannot handle, used by gui for "not set" times.
        public static DateTime SQLMinDate = new DateTime(1, 1, 1);
        public static DateTime SQLMaxDate = new DateTime(9999, 1, 1);

        public static string DateNotApplicable = "n/a";

        public static string NoDateString = string.Empty;

        public static readonly string TimeFormat = "HH:mm:ss.fff";

        public static readonly string DateFormat = "dd-MM-yyyy";

        public static string DefaultDoubleFormat = "###0.0";

        public static CultureInfo MagCulture = CultureInfo.CreateSpecificCulture("en-US");

        public static CultureInfo ExportCulture = CultureInfo.CreateSpecificCulture("en-US");

        public static CultureInfo AppSettingsCulture = CultureInfo.CreateSpecificCulture("en-US");

        public static string NaNString = "na";

        private static Configuration config;

        private static AppSettingsSection appSettings;

        public static void Swap<T>(ref T a, ref T b)
        {
            T temp;

            temp = a;
            a = b;
            b = temp;
        }

        private static System.Action _emptyDelegate = delegate { };

        public static System.IO.FileStream GetFileStream(ref string filePath,
            FileMode fileMode = FileMode.Create)
        {
            try
            {
                // Then open export file for writing
                return new FileStream(filePath, fileMode);
            }
            catch (Exception e)
            {
                // 0x80070020 is the sharing violation code, shown as a file in use.
                if (e is IOException)
                {
                    MessageBox.Show(e.HResult == unchecked((int)0x80070020)
                        ? "File is in use by another process."
                        : "An error occurred opening the file.\n Try another filename or folder.",
                        "Can't open file.",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                if (e is UnauthorizedAccessException)
                {
                    MessageBox.Show("Access denied",
                        "Can't open file",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }

            // Any failure returns null, after a message box for IO and access errors; callers must
            // check.
            return null;
        }

        public static void UpdateTheUIRightNow(FrameworkElement theUI)
        {
            // Dispatching an empty action at Render priority waits until pending layout and
            // rendering run.
            theUI.Dispatcher.Invoke(DispatcherPriority.Render, _emptyDelegate);
        }


        /// <summary>
        /// Formats a double representing a longitude to a degree-hemisphere string.
        /// </summary>
        /// <param name="longitude"></param>
        /// <returns></returns>
        public static string FormatLongitude(double longitude, string latLongDecimalFormat)
        {
            string degreeIndicator = "";

            // Both plus and minus 180 are labelled as the date line with no decimals.
            if (longitude.VirtuallyEquals(180d, 10000000) || longitude.VirtuallyEquals(-180d, 10000000))
            {
                degreeIndicator = "IDL";
                latLongDecimalFormat = "F0";
            }
            else if (longitude.VirtuallyEquals(0d, 10000000)) // Extremely small number representing 0
            {
                degreeIndicator = "";
                latLongDecimalFormat = "F0";
            }
            else if (longitude < 0)
            {
                degreeIndicator = "W";
            }
            else if (longitude > 0)
            {
                degreeIndicator = "E";
            }

            return string.Format("{0:" + latLongDecimalFormat + "}°{1}", Math.Abs(longitude), degreeIndicator);
        }

        /// <summary>
        /// Formats a double representing latitude into a degree-hemisphere string.
        /// </summary>
        /// <param name="latitude"></param>
        /// <returns></returns>
        public static string FormatLatitude(double latitude, string latLongDecimalFormat)
        {
            string degreeIndicator = "";

            // Within 1e-9 of zero prints a bare 0 with no hemisphere.
            if (latitude.IsBetween(1e-9, -1e-9))
            {
                degreeIndicator = "";
                latLongDecimalFormat = "F0";
            }
            else if (latitude > 0)
            {
                degreeIndicator = "N";
            }
            else if (latitude < 0)
            {
                degreeIndicator = "S";
            }

            return string.Format("{0:" + latLongDecimalFormat + "}°{1}", Math.Abs(latitude), degreeIndicator);
        }

        /// <summary>
        /// Determines whether two DateTime ranges overlap.
        /// </summary>
        /// <param name="start1"></param>
        /// <param name="end1"></param>
        /// <param name="start2"></param>
        /// <param name="end2"></param>
        /// <returns></returns>
        public static bool DateRangesOverlap(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            // Ranges that only touch at an end do not overlap.
            return !(end1 <= start2 || start1 >= end2);
        }

        /// <summary>
        /// Converts call to Convert.ToDateTime but always returning a >UTC< instead of an Unspecified KindOfTime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ConvertToUtc(object value)
        {
            if (value == DBNull.Value)
            {
                // A database null becomes MinValue.
                return DateTime.MinValue;
            }

            // Marks the value as UTC without converting its clock time.
            return DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Utc);
        }

        /// <summary>
        /// Reads an app setting and if it is unsuccessful, saves a default value.
        /// </summary>
        /// <param name="settingKey"></param>
        /// <param name="sDefault"></param>
        /// <returns></returns>
        public static string SafeGetAppSetting(string settingKey, string sDefault)
        {
            if (config == null)
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }

            if (appSettings == null)
            {
                appSettings = config.AppSettings;
            }

            try
            {
                // A missing key makes the indexer return null, which throws here; the catch then
                // stores the default.
                return appSettings.Settings[settingKey].Value.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                SaveAppSetting(settingKey, sDefault);
                return sDefault;
            }
        }

        /// <summary>
        /// Saves all app settings.
        /// </summary>
        public static void SaveAppSettings()
        {
            if (config == null)
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            // Refreshing the section makes ConfigurationManager reread the saved values.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Saves a single app setting.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveAppSetting(string key, string value)
        {
            if (config == null)
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }

            if (appSettings == null)
            {
                appSettings = config.AppSettings;
            }

            // Adds or overwrites, then saves the whole configuration file at once.
            if (appSettings.Settings[key] == null)
            {
                appSettings.Settings.Add(key, value);
            }
            else
            {
                appSettings.Settings[key].Value = value;
            }

            config.Save();
        }

        public static TimeSpan GetMinGapDuration()
        {
            return _gapDefinitionSeconds;
        }

        private static TimeSpan _gapDefinitionSeconds = TimeSpan.FromSeconds(30);

        public static BitmapImage GetBitmap(string iconUri)
        {
            var ret = new BitmapImage();
            ret.BeginInit();
            ret.UriSource = new Uri(iconUri);
            ret.EndInit();
            return ret;
        }

        public static int InvalidId = -1;

        /// <summary>
        /// Copy folder contents from one location to another
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destinationDir"></param>
        /// <param name="recursive"></param>
        public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (dir.Exists == false)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            if (Directory.Exists(destinationDir) == false)
                Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // Existing files at the destination are overwritten.
                file.CopyTo(targetFilePath, true);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
    }
}
