/*
 * Mag plot view whose Model is narrowed to the base station model type.
 */
using System.Windows.Controls;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.MagPlot;

public interface IBaseStationMagPlotView : IMagPlotView
{
    new IBaseStationMagPlotPresentationModel Model { get; set; }
}
