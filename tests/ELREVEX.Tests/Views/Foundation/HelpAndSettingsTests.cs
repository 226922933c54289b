using System.Configuration;
using System.IO;
using System.Linq;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Views.Help;
using ELREVEX.Views.Settings;
using Xunit;

namespace ELREVEX.Tests.Views.Foundation;

/// <summary>
/// Help (J27) and the suppressed-dialog settings (J23), on the paths that load no WPF. The settings
/// model writes each value it sets into the shared user settings' defaults, so this collection runs
/// alone and puts them back.
/// </summary>
[Collection(nameof(UserSettingsDefaultsCollection))]
public class HelpAndSettingsTests
{
    /// <summary>
    /// ShowHelp opens Help/Pages/&lt;HelpId&gt;.htm beside the program; at start NotifyIfMissingFiles
    /// complains about any article whose page is not there.
    /// </summary>
    [Fact]
    public void EveryHelpArticleHasItsPageBesideTheProgram()
    {
        var missing = HelpController.Articles.Where(a => !File.Exists(a.FilePath)).Select(a => a.Id).ToList();

        Assert.NotEmpty(HelpController.Articles);
        Assert.Empty(missing);
    }

    /// <summary>
    /// The settings window lists every user setting by key; Select All and Deselect All set each
    /// listed value to true and to false.
    /// </summary>
    [Fact]
    public void SettingsWindowListsTheUserSettingsAndSelectsOrClearsThemAll()
    {
        var defaults = UserSettings.Default.Properties.Cast<SettingsProperty>().ToDictionary(p => p, p => p.DefaultValue);
        try
        {
            var model = new ShushedDialogSettingsViewModel();
            var keys = model.SettingsCollection.Select(p => p.Key).ToList();

            Assert.Equal(UserSettings.Default.Properties.Count, keys.Count);
            Assert.Equal(keys.OrderBy(k => k).ToList(), keys);

            model.SelectAllCommand.Execute();
            Assert.All(model.SettingsCollection, p => Assert.Equal(true, p.Value));

            model.DeselectAllCommand.Execute();
            Assert.All(model.SettingsCollection, p => Assert.Equal(false, p.Value));
        }
        finally
        {
            foreach (var (property, value) in defaults)
                property.DefaultValue = value;
        }
    }
}

[CollectionDefinition(nameof(UserSettingsDefaultsCollection), DisableParallelization = true)]
public class UserSettingsDefaultsCollection
{
}
