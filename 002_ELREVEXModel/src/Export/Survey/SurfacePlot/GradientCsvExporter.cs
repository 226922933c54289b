/*
 * Makes the surface-plot CSV export carry a magnetic gradient as Z instead of a field, by
 * replacing the base exporter's Z getter with one picked from the gradients the mag structure
 * reports.
 */
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.Model.Export.Survey.SurfacePlot;

public class GradientCsvExporter(IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine, ISeriesController seriesController)
    : SurfacePlotCsvExporter(container, baseStation, surveyLine, seriesController)
{

    /// <summary>
    /// Prefers total, then horizontal, then longitudinal, then vertical gradient. If none is
    /// present, every reading yields NaN.
    /// </summary>
    protected override void SetZGetter()
    {
        if (Mag.Structure.HasTotalGradient)
        {
            ZGetter = mr => mr.TotalGradient;
            return;
        }
        if (Mag.Structure.HasHorizontalGradient)
        {
            ZGetter = mr => mr.HorizontalGradient;
            return;
        }
        if (Mag.Structure.HasLongitudinalGradient)
        {
            ZGetter = mr => mr.LongitudinalGradient;
            return;
        }
        if (Mag.Structure.HasVerticalGradient)
        {
            ZGetter = mr => mr.VerticalGradient;
            return;
        }

        // NaN rather than 0 keeps readings that have no gradient apart from a measured zero
        // gradient.
        ZGetter = mr => Double.NaN;
    }

}
