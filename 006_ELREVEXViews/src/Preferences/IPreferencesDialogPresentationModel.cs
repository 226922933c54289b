/*
 * Presentation model for the preferences dialog, which can open it modally or modelessly.
 */
namespace ELREVEX.Views.Preferences;

public interface IPreferencesDialogPresentationModel
{
    IPreferencesDialogView View { get; set; }
    void ShowDialog();
    void Show();
}
