/*
 * Hosts the plot canvas and forwards its height and width changes to the presentation model held
 * in DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// Interaction Logic for MagGraphView.xaml
    /// </summary>
    public partial class MagGraphView : UserControl, IMagGraphView
    {
        public MagGraphView()
        {
            InitializeComponent();
            graphLayer.SizeChanged += new SizeChangedEventHandler(graphLayer_SizeChanged);
        }

        public IMagGraphPresentationModel Model
        {
            get { return (IMagGraphPresentationModel)DataContext; }
            set { DataContext = value;}
        }

        public PlotCanvas GraphLayer
        {
            get { return graphLayer; }
        }

        /// <summary>
        /// Height and width are reported separately, and only when each has changed, so the model
        /// rescales just the affected axis.
        /// </summary>
        void graphLayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                Model.GraphHeightChanged(e.PreviousSize.Height, e.NewSize.Height);
            }
            if (e.WidthChanged)
            {
                Model.GraphWidthChanged(e.PreviousSize.Width, e.NewSize.Width);
            }
        }
    }
}
