/*
 * Exports either one target to a file path, with appending off by default, or a batch of targets
 * described by export arguments.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export;

public interface ITargetExporter
{
    bool Export(TargetVO target, string filePath, bool appendToFile = false);
    void Export(ExportObjectsArgs<TargetVO> exportArgs);
}
