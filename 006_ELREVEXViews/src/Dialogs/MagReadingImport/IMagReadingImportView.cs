/*
 * View for importing mag readings, driven by a MagReadingImportViewModel and shown modelessly.
 */
namespace ELREVEX.Views.Dialogs.MagReadingImport
{
    public interface IMagReadingImportView
    {
        MagReadingImportViewModel ViewModel { get; set; }
        void Show();
    }
}
