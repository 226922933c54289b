/*
 * Describes one export column by its header text, its width and an optional format string.
 */
namespace ELREVEX.Model.Export.Base;

public interface IExportColumn
{
    public string Header { get; set; }
    public int Width { get; set; }
    public string? Format { get; set; }
}
