/*
 * A GPS panel user control whose Model property simply wraps DataContext, so the assigned
 * presentation model becomes the source for its XAML bindings.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.GPS.GPSPanel
{
    /// <summary>
    /// Interaction logic for GPSPanelView2.xaml
    /// </summary>
    public partial class GPSPanelView2 : UserControl, IGPSPanelView
    {
        public GPSPanelView2()
        {
            InitializeComponent();
        }

        public IGPSPanelPresentationModel Model
        {
            get => (IGPSPanelPresentationModel)this.DataContext;
            set => this.DataContext = value;
        }
    }
}
