/*
 * Adds an average value, a show-average flag and two average methods to the mag plot model, and
 * types View as the base station view.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.GPS.GeoPlot;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;


namespace ELREVEX.Views.MagPlot;

public interface IBaseStationMagPlotPresentationModel : IMagPlotPresentationModelBase
{
    double Average { get; set; }
    IBaseStationMagPlotView View { get; }
    bool ShowAverage { get; set; }
    double UpdateAverage();
    double GetAverage();
}
