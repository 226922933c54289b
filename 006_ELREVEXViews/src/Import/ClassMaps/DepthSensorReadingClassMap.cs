/*
 * Maps depth readings for a slot; the NaN default on Depth lets validation accept it when no
 * column is mapped.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class DepthSensorReadingClassMap<T> : VoMap<T> where T : DepthSensorReadingVO
  {
    public DepthSensorReadingClassMap(int slotId) : base(slotId)
    {
      Map(x => x.Depth).Default(double.NaN);
    }
  }
}
