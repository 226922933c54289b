/*
 * Code-behind for a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Analysis
{
    public partial class FilterEditor : UserControl
    {
        public FilterEditor()
        {
            InitializeComponent();
        }
    }
}
