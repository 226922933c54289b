/*
 * A CsvHelper class map for ReadingVO that registers no member maps.
 */
namespace ELREVEX.Views.Import.ClassMaps;

using CsvHelper.Configuration;
using Infrastructure.VO;

internal class ReadingMap : ClassMap<ReadingVO>
{
    public ReadingMap()
    {
    }
}
