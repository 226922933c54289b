/*
 * Contract to write guide lines to a file in a chosen format and to import them from a file.
 */
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.VO;


public interface IGuideLineExporter
{
    void Export(string filepath, ExportFormat format);
    void Import(string filepath);
}
