/*
 * Adds an Altitude mapping that defaults to NaN on top of the slot-based base map for altimeter
 * reading types.
 */
using ELREVEX.Infrastructure.VO;
using CsvHelper;
using CsvHelper.Configuration;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class AltimeterSensorReadingClassMap<T> : VoMap<T> where T : AltimeterReadingVO
  {
    public AltimeterSensorReadingClassMap(int slotId) : base(slotId)
    {
      Map(x => x.Altitude).Default(double.NaN);
    }
  }
}
