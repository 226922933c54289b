/*
 * View side of the preferences dialog, holding its model and refreshing scale factors.
 */
namespace ELREVEX.Views.Preferences;

public interface IPreferencesDialogView
{
    IPreferencesDialogPresentationModel Model { get; set; }

    void RefreshScaleFactors();
}
