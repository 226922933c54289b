/*
 * Exposes a DataGrid's template scrollbars and scroll viewer by part name. Each property returns
 * null before the template is applied or when the part is missing.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELREVEX.Views.LogTable;

public class MyDataGrid : DataGrid {
    public ScrollBar VerticalScrollBar => GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;
    public ScrollBar HorizontalScrollBar => GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;
    public ScrollViewer Scroller => GetTemplateChild("DG_ScrollViewer") as ScrollViewer;
}
