/*
 * Checks for a newer application release and offers to open its download. TryInstall first runs
 * SetCurrentVersionAsync and GetLatestVersionFromSiteAsync concurrently: one fills
 * AppSettings.CurrentVersion from the executable's manifest when it is unset, and the other reads
 * the latest version from a remote text file into the static _latestVersion. Only after both
 * finish does it compare the two and, if the site reports a higher version and the user agrees,
 * launch the download link through the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ELREVEX.Infrastructure.ClickOnceHelpers;

namespace ELREVEX.Infrastructure.Update
{
    public static class AppUpdater
    {
        /// <summary>
        /// Stays null until a successful read finds a currentVersion line, and since it is static
        /// it keeps its value across calls.
        /// </summary>
        private static Version _latestVersion;
        private static Version _blankVersion = new Version(0, 0, 0, 0);

        public static async Task TryInstall()
        {
            // Both tasks must finish before the comparison; an exception from either, such as a
            // malformed manifest, surfaces here and skips the prompt.
            await Task.WhenAll(SetCurrentVersionAsync(), GetLatestVersionFromSiteAsync());

            await Task.Run(() =>
            {
                // The decision compares the current version with the latest version read from
                // the site.
                if (AppSettings.CurrentVersion.CompareTo(_latestVersion) < 0)
                {
                    var tmpMinimum = _blankVersion;
                    var updateResult = MessageBox.Show("An update is available. Would you like to update the application now?", "Update Available", MessageBoxButton.OKCancel);
                    if (updateResult == MessageBoxResult.OK)
                    {
                        if (AppSettings.CurrentVersion.CompareTo(tmpMinimum) < 0)
                        {
                            MessageBox.Show("This application has detected a mandatory update.\nThe application will now install the update and restart.", "Update Available", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        try
                        {
                            // Runs cmd with start so the shell opens the download URI in its
                            // default handler; the application itself downloads nothing.
                            ProcessStartInfo proc = new ProcessStartInfo("cmd", $"/c start {AppPath.GetBOBDownloadUri()}")
                            {
                                CreateNoWindow = true,
                                UseShellExecute = true
                            };

                            Process.Start(proc);
                        }
                        catch (Exception ex)
                        {
                            // Any failure to start the process is shown to the user with the full
                            // exception text.
                            MessageBox.Show($"Cannot install the latest version of the application. \n\nPlease check your network connection, or try again later. Error: {ex}");
                        }
                    }
                }
            });

            return;
        }

        public static async Task GetLatestVersionFromSiteAsync()
        {
            try
            {
                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(AppPath.GetLatestVersionUri());

                // A non-success status leaves _latestVersion unchanged, without logging.
                if (response.IsSuccessStatusCode)
                {
                    using var readFile = new StreamReader(await response.Content.ReadAsStreamAsync());
                    // Every line is scanned, and each one containing currentVersion overwrites
                    // _latestVersion, so the last matching line wins.
                    while (!readFile.EndOfStream)
                    {
                        var line = readFile.ReadLine();
                        if (line.Contains("currentVersion"))
                        {
                            int startIndex = line.IndexOf('\"') + 1;
                            int endIndex = line.LastIndexOf('\"');
                            _latestVersion = new Version(line.Substring(startIndex, endIndex - startIndex));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catches any exception from the request or from parsing, logs it as an alert and
                // leaves _latestVersion as it was.
                Logging.Logger.WriteLine("Unable to check for updates, no internet connection", Logging.LogCategory.Alert);
            }            
        }

        public static async Task SetCurrentVersionAsync()
        {
            await Task.Run(() =>
            {
                if (AppSettings.CurrentVersion == null) //may have been set in a background task
                {
                    Logging.Logger.WriteLine("Current Version not found in Settings. Checking manifest file.", Logging.LogCategory.Debug);
                    //Get version from manifest file.
                    string basedir = AppDomain.CurrentDomain.BaseDirectory;
                    // Looks for the entry assembly's name plus .exe.manifest in the application's
                    // base directory.
                    var manifestPath = Path.Combine(basedir, Assembly.GetEntryAssembly()?.GetName().Name + ".exe.manifest");
                    if (File.Exists(manifestPath))
                    {
                        //We have a manifest file, need to read it.
                        var doc = System.Xml.Linq.XDocument.Parse(File.ReadAllText(manifestPath), System.Xml.Linq.LoadOptions.None);
                        System.Xml.Linq.XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
                        // Reads the first assemblyIdentity element in the asm.v1 namespace; XML
                        // parse errors are not caught in this method and reach the caller.
                        var assemblyElement = doc.Descendants(ns + "assemblyIdentity").FirstOrDefault();

                        if (assemblyElement != null)
                        {
                            var versionString = assemblyElement.Attribute("version")?.Value;
                            if (versionString == null || string.IsNullOrEmpty(versionString))
                            {
                                Logging.Logger.WriteLine("Version element not set in manifest. Version defaulted to 0", Logging.LogCategory.Debug);
                                AppSettings.CurrentVersion = _blankVersion;
                            }
                            else
                            {
                                // A string that is not a valid Version throws here, and that is
                                // also uncaught in this method.
                                AppSettings.CurrentVersion = new Version(versionString);
                            }
                        }
                        else
                        {
                            Logging.Logger.WriteLine("Version element missing from manifest. Version defaulted to 0", Logging.LogCategory.Debug);
                            AppSettings.CurrentVersion = _blankVersion;
                        }
                    }
                    else
                    {
                        Logging.Logger.WriteLine("Manifest not found. Version defaulted to 0", Logging.LogCategory.Debug);
                        AppSettings.CurrentVersion = _blankVersion;
                    }
                }
            });
            return;
        }
    }
}
