/*
 * Base for export columns: a header, position, width, format and a value delegate that returns an
 * empty string until it is replaced.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Base;

public abstract class ExportColumnBase : IExportColumn
{
    public string Header { get; set; } = string.Empty;
    public virtual GetValueDelegate GetValue { get; set; } = mr => string.Empty;
    public int ColumnId { get; set; }
    public int Width { get; set; }
    public string Format { get; set; } = null;
    
}
