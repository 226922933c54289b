/*
 * Wraps a mag sensor map, either a supplied one or a slot-based MagSensorReadingMap for
 * MagSensorReadingVO, and sets it through ClassMap so the base change handler builds the property
 * list.
 */
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import.Collections;
using ELREVEX.Views.Import.Filters;

namespace ELREVEX.Views.Import.ClassMaps
{
  internal class MagSensorReadingClassMapViewModel : ClassMapViewModel
  {
    public MagSensorReadingClassMapViewModel(ClassMap classMap)
    {
      ClassMap = classMap;
    }

    public MagSensorReadingClassMapViewModel(int slotId)
    {
      ClassMap = new MagSensorReadingMap<MagSensorReadingVO>(slotId);
    }

    protected override void AddPropsToCollection(ClassMap map)
    {
      base.AddPropsToCollection(map);
    }
  }
}
