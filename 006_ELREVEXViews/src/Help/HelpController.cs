/*
 * Keeps a fixed catalogue of help articles, keyed by HelpId constants, and opens, checks or edits
 * the matching .htm pages. The catalogue is built once and cached in a static list that every
 * lookup searches by exact id. ShowHelp reads pages from the program's folder. The edit methods
 * launch an external program on a copy under the user profile and block until it exits. They then
 * copy the profile's pages folder over the one under the working directory.
 */
namespace ELREVEX.Views.Help;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Infrastructure;
using Infrastructure.Help;

/// <summary>
/// One catalogue entry: an id that names the page file, and the title shown on the help window.
/// </summary>
public class HelpArticle
{
    public string? Id { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Resolved against the program's folder, where the build puts the pages, whatever the working
    /// directory.
    /// </summary>
    public string FilePath => Path.Combine(AppContext.BaseDirectory, @"Help/Pages/" + Id + ".htm");
}

public class HelpController
{
    /// <summary>
    /// Builds a fresh catalogue instead of the cached one and joins the paths of absent pages, each
    /// prefixed by a comma and a newline. With pages A and B missing the text is ",\nA,\nB"; with
    /// none missing it is empty and the method returns silently.
    /// </summary>
    public static void NotifyIfMissingFiles()
    {
        var missingFiles = GetHelpArticles().Aggregate("",
            (s, art) => s + (File.Exists(art.FilePath) ? "" : ",\n" + art.FilePath));
        if (string.IsNullOrWhiteSpace(missingFiles)) return;

        MessageBox.Show(missingFiles, @"DEBUG: Missing Help Files");
    }

    static List<HelpArticle> _articles;

    public static List<HelpArticle> Articles
    {
        get
        {
            // The first read builds the list, and later reads return that same list object.
            return _articles ??= GetHelpArticles();
        }
        private set => _articles = value;
    }

    /// <summary>
    /// Each Id must match a page file name under Help/Pages, because the path is built from it. A
    /// duplicate Id would never be found, since lookups take the first match.
    /// </summary>
    static List<HelpArticle> GetHelpArticles()
    {
        return new List<HelpArticle>
        {
            new() { Id = HelpId.AutoCorrectTime, Title = @"Auto-correct Reading Time" },
            new() { Id = HelpId.FilterDiscardBehaviour, Title = @"Discard Behaviour" },
            new() { Id = HelpId.Generic, Title = @"Generic Help page - when there is no help." },
            new() { Id = HelpId.GpsEnabledTxcvr, Title = @"Satellite-Synchronized Transceiver" },
            new() { Id = HelpId.ImportAssistant, Title = @"Import Assistant" },
            new() { Id = HelpId.ImportHemisphereFormat, Title = @"Import Hemisphere Format" },
            new() { Id = HelpId.ImportMappingTemplates, Title = @"Import Mapping Templates" },
            new() { Id = HelpId.ImportPreview, Title = @"Import Preview" },
            new() { Id = HelpId.ImportReadings, Title = @"Import Readings" },
            new() { Id = HelpId.ImportSourceTimeZone, Title = @"Import Source Time Zone" },
            new() { Id = HelpId.ImportStartDate, Title = @"Import Start Date" },
            new() { Id = HelpId.ImportTextFile, Title = @"Import Text File" },
            new() { Id = HelpId.ImportTimeAdjustment, Title = @"Import Time Adjustment" },
            new() { Id = HelpId.LineSplitting, Title = @"Line Splitting " },
            new() { Id = HelpId.LineSplittingMinLineLength, Title = @"Line Splitting Minimum Line Length" },
            new() { Id = HelpId.LineSplittingTolerance, Title = @"Line Splitting Tolerance" },
            new() { Id = HelpId.LineSplittingTurnMargin, Title = @"Line Splitting Turn Margin" },
            new() { Id = HelpId.LineSplittingWindowSize, Title = @"Line Splitting Window Size" },
            new() { Id = HelpId.MagTxcvrCompatibility, Title = @"Mag-Transceiver Compatibility" },
            new() { Id = HelpId.MainAltimeter, Title = @"Main Altimeter" },
            new() { Id = HelpId.MainMagPanel, Title = @"Main Mag Panel" },
            new() { Id = HelpId.MasterNode, Title = @"Master Node" },
            new() { Id = HelpId.ProfilePlot, Title = @"Profile Plot" },
            new() { Id = HelpId.ReferenceClock, Title = @"Reference Clock" },
            new() { Id = HelpId.SyncPanel, Title = @"Synchronization" },
            new() { Id = HelpId.TimeFormats, Title = @"Time Formatting" },
            new() { Id = HelpId.TopsideTiming, Title = @"Topside Timing" },
            new() { Id = HelpId.UnixTime, Title = @"Unix Time" },
            new() { Id = HelpId.ZoneFormats, Title = @"Zone Formats" },
            new() { Id = HelpId.CombineSeries, Title = @"Combine Series" },
            new() { Id = HelpId.SmoothSeries, Title = @"Smooth Series" },
            new() { Id = HelpId.OffsetEditor, Title = @"Offset Editor" },
            new() { Id = HelpId.ExportCorrection, Title = @"Export Correction" },
            new() { Id = HelpId.SurfacePlotCorrection, Title = @"Surface Plot Correction" },
            new() { Id = HelpId.SurfacePlotSpacing, Title = @"Surface Plot Spacing" },
            new() { Id = HelpId.SurfacePlotRendering, Title = @"Surface Plot Rendering" },
            new() { Id = HelpId.SurfacePlotImageType, Title = @"Surface Plot Image Type" }
        };
    }

    public void ShowHelp(string id)
    {
        var installDirectory = AppContext.BaseDirectory;
        // List.Find returns the first article whose Id equals id exactly, case included, or null.
        var article = Articles.Find(ha => ha.Id == id);
        if (article is null)
        {
            MessageBox.Show(@"No help for this topic: " + id);
            return;
        }

        var window = new HelpWindow { Title = "Help on " + article.Title };
        // Same path as the article's FilePath, so it does not depend on the working directory.
        var helpFile = Path.Combine(installDirectory, @"Help/Pages/" + article.Id + ".htm");
        window.SetUrl(helpFile);
        window.Show();
    }

    public void EditHelpSource(string id)
    {
        // Unlike ShowHelp, the target copy is resolved against the current working directory,
        // which can differ from the program's folder.
        var installDirectory = Directory.GetCurrentDirectory();
        var article = Articles.Find(ha => ha.Id == id);
        if (article is null)
        {
            MessageBox.Show(@"No help for this topic: " + id);
            return;
        }

        // The help file as stored in the production bin/debug
        var binFile = Path.Combine(installDirectory, @"Help\Pages\" + article.Id + ".htm");

        // The help file as stored in the user's (developer) source directory.
        var devFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            @"source\repos\BOB\Views\Help\Pages\" + id + ".htm");
        // A missing profile copy is created empty so there is a file to open, and Close releases
        // its handle at once; the message names the target path.
        if (!File.Exists(devFile))
        {
            MessageBox.Show("File does not exist\n" + binFile+ ", creating it. \nMake sure its marked as \"Content\" in the views project");
            File.Create(devFile).Close();
        }

        try
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            // Shell execution with the Open verb lets the program registered for .htm files open
            // the page.
            psi.Verb = "Open";
            psi.FileName = devFile;
            psi.UseShellExecute = true;
            // Cancel here returns before anything is launched or copied.
            if (MessageBox.Show(" 1. Make sure you SaveAs to ..\\repos\\bob\\views\\help\\pages.\n 2. Exit Word and BOB will copy it to bin/debug folder.", "REMEMBER", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel) return;
            Process p = new Process();
            p.StartInfo = psi;
            // Start returns false when no new process was started, as when the shell reuses a
            // running one; the method then skips the wait and still copies.
            if (p.Start())
            {
                try
                {
                    // Any failure to raise the working set, such as the process having already
                    // exited, is ignored so the wait still happens.
                    p.MinWorkingSet = 100000000;  // 100 MB
                }
                catch (Exception)
                {
                }
                // Blocks the calling thread until the editor exits, so the copy below sees the
                // saved page.
                p.WaitForExit();
            }
            else
            {
                MessageBox.Show(@"Couldn't start " + devFile);
            }

        }
        catch (Exception e)
        {
            // A failure to start or wait skips the copy.
            MessageBox.Show("Could not edit " + binFile);
            return;
        }

        try
        {
            CopyFolder(devFile, binFile);
            MessageBox.Show(@"Help page copied to current directory");
        }
        catch (Exception e)
        {
            MessageBox.Show("Could not copy " + binFile);
        }

    }

    /// <summary>
    /// Same flow as EditHelpSource, but it launches a fixed executable path, and copy failures
    /// propagate to the caller.
    /// </summary>
    public void EditHelp(string id)
    {
        var installDirectory = Directory.GetCurrentDirectory();
        var article = Articles.Find(ha => ha.Id == id);
        if (article is null)
        {
            MessageBox.Show(@"No help for this topic: " + id);
            return;
        }

        // The help file as stored in the production bin/debug
        var binFile = Path.Combine(installDirectory, @"Help\Pages\" + article.Id + ".htm");

        // The help file as stored in the user's (developer) source directory.
        var devFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            @"source\repos\BOB\Views\Help\Pages\" + id + ".htm");
        if (!File.Exists(devFile))
        {
            MessageBox.Show("File does not exist\n" + binFile+ ", creating it. \nMake sure its marked as \"Content\" in the views project");
            File.Create(devFile).Close();
        }

        try
        {
            string app = @"C:\Program Files\Microsoft Office\root\Office16\winword.exe";
            ProcessStartInfo psi = new ProcessStartInfo(app, devFile);
            psi.FileName = app;
            // Quoting keeps a profile path with spaces as one argument; these settings replace
            // those given to the constructor.
            psi.Arguments = "\"" + devFile + "\"";
            psi.UseShellExecute = true;
            if (MessageBox.Show(" 1. Make sure you SaveAs to ..\\repos\\bob\\views\\help\\pages.\n 2. Set the type as \"Web Page, Filtered\"\n 3. Exit Word and BOB will copy it to bin/debug folder.", "REMEMBER:", MessageBoxButton.OKCancel, MessageBoxImage.Error)== MessageBoxResult.Cancel) return;
            // Start can return null when no new process is started, and then there is nothing to
            // wait for.
            Process.Start(psi)?.WaitForExit();
            System.Threading.Thread.Sleep(1000);
        }
        catch (Exception e)
        {
            MessageBox.Show("Could not edit " + binFile);
            return;
        }
        CopyFolder(devFile, binFile);
    }


    /// <summary>
    /// Passes the folders that hold the two files, so the whole profile pages folder is copied, not
    /// only the edited page.
    /// </summary>
    static void CopyFolder(string devFile, string binFile)
    {
        var devHelpFolder = Path.GetDirectoryName(devFile);
        var helpFolder = Path.GetDirectoryName(binFile);
        Utils.CopyDirectory(devHelpFolder, helpFolder, true);
    }
}
