/*
 * View contract for the split plot, exposing the series selector view and switching sampling mode
 * or which plot fills the view.
 */
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.SeriesSelector;

namespace ELREVEX.Views.SplitPlot;

public interface ISplitPlotView
{
    ISplitPlotPresentationModel Model { get; set; }
    ISeriesSelectorView SeriesSelectorView { get; }
    void EnterSamplingMode();
    void ExitSamplingMode();
    void MaximizeReviewPlot();
    void MaximizeNowPlot();
}
