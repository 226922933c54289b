/*
 * Builds a read-only check-box grid column for a boolean property, reusing the base definition's
 * header, width and style setup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static ELREVEX.Infrastructure.MagStructure;

namespace ELREVEX.Views.LogTable
{
    public class BoolColumnDefinition : ColumnDefinition
    {
        public BoolColumnDefinition(string header, string propertyName, ColumnFormat format, Filter filter)
            : base(header, propertyName, format, filter)
        { }

        public override DataGridBoundColumn CreateDataGridColumn(FrameworkElement owner)
        {
            var col = new DataGridCheckBoxColumn();
            SetColumnFormatProperties(owner, col);
            // One-way mode means ticking a box never writes back to the row object; the base setup
            // also marks the column read-only.
            var b = new Binding(PropertyName)
            {
                Mode = BindingMode.OneWay
            };
            col.Binding = b;
            return col;
        }
    }
}
