/*
 * Routes survey exports to exporters resolved from the Unity container. Surface-plot exports go to
 * an XYZ or CSV exporter depending on image type and mag type, and full survey exports go to the
 * user-configured CSV exporter. The controller holds only the container and the mag, and the
 * export settings arrive with each call.
 */
using System.Data;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model.Export.Base;
using Unity;

namespace ELREVEX.Model.Export.Survey;

public class SurveyExportController
{
    protected IUnityContainer _container;
    protected IMag _mag;
    protected ICsvExporter _surveyExporter;

    public SurveyExportController(IUnityContainer container, IMag mag)
    {
        this._container = container;
        this._mag = mag;
    }

    public bool ExportForSurfacePlot(ExportSurfacePlotArgs exportArgs)
    {
        // Field and custom-series images are routed before the mag type is checked, so they use
        // XYZ exporters even for mags that are not pod arrays.
        if (exportArgs.SurfacePlotArgs.ImageType == GeoImageTypes.Field) return _container.Resolve<SurfacePlot.SurfacePlotMultisensorXyzExporter>().Export(exportArgs);

        if (exportArgs.SurfacePlotArgs.ImageType == GeoImageTypes.CustomSeries) return _container.Resolve<SurfacePlot.SurfacePlotMultiSeriesXyzExporter>().Export(exportArgs);

        // Split surveys, other than partial gradient images, use the XYZ exporter
        if (_mag.Structure.MagType == MagType.PodArray  &&  exportArgs.SurfacePlotArgs.ImageType != GeoImageTypes.PartialGradient) 
            return _container.Resolve<SurfacePlot.SurfacePlotMultisensorXyzExporter>().Export(exportArgs);

        return _container.Resolve<SurfacePlot.SurfacePlotCsvExporter>().Export(exportArgs);
    }

    
    public bool Export(SurveyExportOptions options)
    {
        _surveyExporter = _container.Resolve<UserConfiguredSurveyCsvExporter>();
        return _surveyExporter.Export(options);
    }

    
}
