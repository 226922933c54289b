/*
 * Maps the six guide line fields with no defaults or optional flags, so Validate reports any field
 * left without a column.
 */
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class GuideLineClassMap : ClassMap<GuideLineVO>
  {
    public GuideLineClassMap()
    {
      Map(x => x.LineName);
      Map(x => x.StartLatitude);
      Map(x => x.StartLongitude);
      Map(x => x.EndLatitude);
      Map(x => x.EndLongitude);
      Map(x => x.IsTie);
    }
  }
}
