/*
 * Minimal settings window contract: initialize, show and close.
 */
namespace ELREVEX.Views.Settings;

public interface ISettingsWindow
{
    void InitializeComponent();
    void Show();
    void Close();
}
