/*
 * Contract for the application's export operations. Log exports take an untyped parameter, and
 * CancelExportLog can stop an export that is under way. Object, surface-plot and image exports
 * take typed argument objects. ExportImageData has four overloads: by image type name, by image
 * id, or by an args object; the type and id forms take a progress reporter and a cancellation
 * token directly.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using System.Threading;
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Model
{
    public interface IExportController
    {
        void ExportLog(object param);
        void CancelExportLog(object param); //Once export log is called, user  will have a chance to cancel the export
        void ExportVectorMagLog(object param);
        void ExportTargets(ExportObjectsArgs<TargetVO> args);
        void ExportSurfacePlotInput(ExportSurfacePlotArgs args);
        void ExportSurfacePlotImage(ExportGeoImageArgs args);
        void ExportSurveyLines(ExportObjectsArgs<SurveyLineVO> args);
        void ExportVectorMagStatusLog(object param);

        void ExportAllImageData(GeoImageBulkExportArgs args);
        void ExportImageDataByType(GeoImageBulkExportArgs args);
        void ExportImageData(string imageType, string filePath, System.IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);
        void ExportImageData(GeoImageExportArgs args);
        void ExportImageData(int imageId, string filePath, System.IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken);
        void ExportGuideLines(ExportObjectsArgs<GuideLineVO> args);
        void ExportMarkers(ExportObjectsArgs<MarkerVO> obj);
    }
}
