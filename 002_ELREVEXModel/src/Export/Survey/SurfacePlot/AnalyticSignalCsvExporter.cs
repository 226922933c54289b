/*
 * Chooses, before the surface-plot export runs, which magnetometer value becomes the Z of each
 * exported row, by replacing the base CSV exporter's Z getter. The slot checks are tried in a
 * fixed order and the first match fixes the getter, so a structure with slots 1, 2 and 4 exports
 * the average of slots 1 and 2.
 */
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.Model.Export.Survey.SurfacePlot;

public class AnalyticSignalCsvExporter(IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine, ISeriesController seriesController)
    : SurfacePlotCsvExporter(container, baseStation, surveyLine, seriesController)
{
    protected override void SetZGetter()
    {
        // If slots 2 and 1 are present, get the average of mag1 and mag2
        if (Mag.Structure.HasAll(new[] { 2, 1 }))
        {
            // Averages slots 2 and 1, matching the check above.
            ZGetter = mr => (mr.GetMag(2).Field+mr.GetMag(1).Field) / 2;
            return;
        }
        if (Mag.Structure.Has(4,SensorType.Mag) ||
            Mag.Structure.Has(7,SensorType.Mag))
        {
            ZGetter = mr => mr.GetMag(4).Field;
            return;
        }
        if (Mag.Structure.Has(5, SensorType.Mag)||
            Mag.Structure.Has(6, SensorType.Mag))
        {
            ZGetter = mr => mr.GetMag(5).Field;
            return;
        }

        // When none of the slot checks match, slot 0's field is the fallback.
        ZGetter = mr => mr.GetMag(0).Field;
    }

}
