/*
 * Loads the point-selection layout defined in its XAML; the constructor only calls
 * InitializeComponent and holds no other logic.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Interaction logic for PointSelectionControl.xaml
    /// </summary>
    public partial class PointSelectionControl : UserControl
    {
        public PointSelectionControl()
        {
            InitializeComponent();
        }
    }
}
