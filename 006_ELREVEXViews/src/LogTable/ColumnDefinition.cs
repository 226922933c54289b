/*
 * Describes one log-table column (header, bound property, format, filter) and turns it into a WPF
 * DataGrid column. Subclasses override CreateDataGridColumn to choose the column type and call
 * SetColumnFormatProperties for the shared header, width, read-only flag and element style.
 */
using System.Windows;
using System.Windows.Controls;
using static ELREVEX.Infrastructure.MagStructure;

namespace ELREVEX.Views.LogTable
{
    public class ColumnDefinition
    {
        #region Members

        public Filter Filter;
        public ColumnFormat Format;
        public string Header;
        public string PropertyName;
        public string ToolTip;

        #endregion

        public ColumnDefinition(string header, string propertyName, ColumnFormat format, Filter filter)
        {
            Header = header;
            PropertyName = propertyName;
            Format = format;
            // A null filter is replaced by one built from a predicate that returns true for every
            // input, so Filter is non-null after construction.
            if (filter == null)
            {
                Filter = new Filter(s => true);
            }
            else
            {
                Filter = filter;
            }
        }

        public virtual DataGridBoundColumn CreateDataGridColumn(FrameworkElement owner)
        {
            var col = new DataGridTextColumn();
            SetColumnFormatProperties(owner, col);
            return col;
        }

        public virtual void SetColumnFormatProperties(FrameworkElement owner, DataGridBoundColumn col)
        {
            col.Header = Header;
            col.Width = Format.Width;
            col.IsReadOnly = true;
                
            // TryFindResource returns null when no resource has this name, which leaves the
            // element style unset instead of throwing; a resource of another type makes the cast
            // throw.
            var s = (Style)owner.TryFindResource(Format.ElementStyleName);
            col.ElementStyle = s;
        }
    }
}
