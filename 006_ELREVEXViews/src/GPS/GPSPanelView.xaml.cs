/*
 * Code-behind for the GPS panel control; its data context holds the panel's presentation model,
 * which its XAML bindings read.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.GPS
{
    /// <summary>
    /// Interaction logic for GPSPanelView.xaml
    /// </summary>
    public partial class GPSPanelView : UserControl, IGPSPanelView
    {
        public GPSPanelView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The getter casts whatever DataContext holds, so it only works once a panel model has
        /// been assigned.
        /// </summary>
        public IGPSPanelPresentationModel Model
        {
            get { return (IGPSPanelPresentationModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}
