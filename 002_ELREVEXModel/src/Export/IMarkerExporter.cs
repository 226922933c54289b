/*
 * Contract for exporting markers described by an argument object; Export returns nothing.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export;

public interface IMarkerExporter
{
    void Export(ExportObjectsArgs<MarkerVO> exportArgs);
}
