/*
 * Maps only ReadingTime, reusing an existing member map for it if there is one.
 */
namespace ELREVEX.Views.Import.ClassMaps;

using CsvHelper.Configuration;
using Infrastructure.VO;

internal class ReadingClassMap : ClassMap<ReadingVO>
{
    public ReadingClassMap()
    {
        Map(x => x.ReadingTime, true);
    }
}
