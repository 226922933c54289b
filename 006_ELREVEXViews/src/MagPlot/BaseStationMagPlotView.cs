/*
 * Base-station variant of the magnetometer plot view that removes the marker well row and reports
 * every height or width change to the model. Assigning Model sets the DataContext and hands the
 * same model to the zoom panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using ELREVEX.Infrastructure;
using ELREVEX.Model;
using ELREVEX.Views.TimeScale;

namespace ELREVEX.Views.MagPlot;

public partial class BaseStationMagPlotView : MagPlotView, IBaseStationMagPlotView
{
    public BaseStationMagPlotView()
    {
        // A zero-height row collapses the marker well in this view.
        MarkerWellRow.Height = new GridLength(0);
        SizeChanged += BaseStationMagPlotView_SizeChanged;
    }

    private void BaseStationMagPlotView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only the dimensions that actually changed are reported, each with its old and new size.
        if (e.HeightChanged)
            Model.GraphHeightChanged(e.PreviousSize.Height, e.NewSize.Height);

        if (e.WidthChanged)
            Model.GraphWidthChanged(e.PreviousSize.Width, e.NewSize.Width);
    }

    public IBaseStationMagPlotPresentationModel Model
    {
        get => (IBaseStationMagPlotPresentationModel)DataContext;
        set
        {
            DataContext = value;
            ZoomPanel.Model = value;
        }
    }
}
