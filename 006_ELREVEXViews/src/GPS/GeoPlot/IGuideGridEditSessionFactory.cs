/*
 * Creates an edit session from a plot presentation model and a GuideGridControl.
 */
using Microsoft.Extensions.DependencyInjection;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideGridEditSessionFactory
{
    IGuideGridEditSession Create(IGeoPlotPresentationModel model, GuideGridControl control);
}
