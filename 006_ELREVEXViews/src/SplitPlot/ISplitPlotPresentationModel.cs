/*
 * Contract for the split plot model. It coordinates a selected plot and a now plot with a shared
 * series selector, view selection model, mag and survey. InitializeView receives both plots; after
 * that the model handles mouse entry, timeline scaling and resizing, passing both the previous and
 * the new size.
 */
using ELREVEX.Model;
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.SeriesSelector;

namespace ELREVEX.Views.SplitPlot;

public interface ISplitPlotPresentationModel
{
    ISplitPlotView View { get; set; }
    ISeriesSelectorPresentationModel SeriesSelectorPresentationModel { get; set; }
    IMagPlotPresentationModel SelectedPlot { get; set; }
    IMagPlotPresentationModel NowPlot { get; set; }
    IViewSelectionModel ViewSelectionModel { get; set; }
    IMag Mag { get; set; }
    ISurvey Survey { get; set; }
    double SuperDragZoneTopMargin { get; set; }
    void InitializeView(IMagPlotPresentationModel selectedPlot, IMagPlotPresentationModel nowPlot);
    void MouseEnterSelectedPlot();
    void MouseEnterNowPlot();
    void ScaleTimeline(double p);
    void DeltaScaleTimeline(double delta, bool isNowPlot);
    bool SelectedPlotIsAtEnd();
    void GraphHeightChanged(double previousHeight, double newHeight);
    void GraphWidthChanged(double previousWidth, double newWidth);
}
