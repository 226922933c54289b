/*
 * Code-behind of a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public partial class GuideLineIcon : UserControl
    {
        public GuideLineIcon() => InitializeComponent();
    }
}
