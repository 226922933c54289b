using System.Configuration;
using System.IO;
using System.Linq;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Views.Help;
using ELREVEX.Views.Settings;
using Xunit;

namespace ELREVEX.Tests.Views.Foundation;

/// <summary>
/// Help and the suppressed-dialog settings, on the paths that load no WPF. The settings
/// model writes each value it sets into the shared user settings and saves them, so this class
/// puts them back (the test classes run one after another: TestSettings).
/// </summary>
public class HelpAndSettingsTests
{
    /// <summary>
    /// ShowHelp opens Help/Pages/&lt;HelpId&gt;.htm beside the program; at start NotifyIfMissingFiles
    /// complains about any article whose page is not there. The README starts the program from the
    /// repository's root, so the working directory is not the program's folder.
    /// </summary>
    [Fact]
    public void EveryHelpArticleHasItsPageBesideTheProgram()
    {
        var workingDirectory = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        var missing = HelpController.Articles.Where(a => !File.Exists(a.FilePath)).Select(a => a.Id).ToList();
        Directory.SetCurrentDirectory(workingDirectory);

        Assert.NotEmpty(HelpController.Articles);
        Assert.Empty(missing);
    }

    /// <summary>
    /// The settings window lists the suppressed-dialog flags by key with their stored values; Select All
    /// and Deselect All write true and false into the user settings, so the questions are shushed and
    /// asked again.
    /// </summary>
    [Fact]
    public void SettingsWindowListsTheShushedDialogsAndSelectsOrClearsThemAll()
    {
        var stored = UserSettings.Default.Properties.Cast<SettingsProperty>().ToDictionary(p => p.Name, p => UserSettings.Default[p.Name]);
        try
        {
            Question.BackupSurvey.IsShushed = true;
            var model = new ShushedDialogSettingsViewModel();
            var keys = model.SettingsCollection.Select(p => p.Key).ToList();

            Assert.Equal(stored.Keys.Where(k => k.EndsWith("_IsShushed")).OrderBy(k => k).ToList(), keys);
            Assert.Equal(true, model.SettingsCollection.Single(p => p.Key == Question.BackupSurvey.IsShushedPropertyName).Value);

            model.DeselectAllCommand.Execute();
            Assert.False(Question.BackupSurvey.IsShushed);

            model.SelectAllCommand.Execute();
            Assert.True(Question.SendControlC.IsShushed);
        }
        finally
        {
            foreach (var (key, value) in stored)
                UserSettings.Default[key] = value;
            UserSettings.Default.Save();
        }
    }
}
