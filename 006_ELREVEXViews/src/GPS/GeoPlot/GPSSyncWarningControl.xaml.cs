/*
 * Code-behind for a user control whose constructor only loads its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public partial class GPSSyncWarningControl : UserControl
    {
        public GPSSyncWarningControl()
        {
            this.InitializeComponent();
        }
    }
}
