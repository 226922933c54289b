namespace ELREVEX.Views.MagPlot;

/// <summary>
/// Live ("now") plot model: the survey plot held at the newest readings, chunked as they arrive.
/// </summary>
public interface INowMagPlotPresentationModel : IMagPlotPresentationModel
{
}
