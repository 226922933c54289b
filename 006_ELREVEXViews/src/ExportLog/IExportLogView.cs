/*
 * Internal view for the export log that exposes only Show.
 */
namespace ELREVEX.Views.ExportLog
{
    internal interface IExportLogView
    {
        void Show();
    }
}
