/*
 * View contract for shushed dialog settings, whose ViewModel may be null.
 */
namespace ELREVEX.Views.Settings;

public interface IShushedDialogSettingsView
{
    ShushedDialogSettingsViewModel? ViewModel { get; set; }
    void InitializeComponent();
}
