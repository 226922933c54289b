using CsvHelper.Configuration;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class MagResponseClassMap : DefaultClassMap<MagResponseStringVO>
  {
    public MagResponseClassMap()
    {
      // Make sure this is optional.  Legacy mag data doesn't have this.
      Map(x => x.MagResponseString).Optional();
    }
  }
}
