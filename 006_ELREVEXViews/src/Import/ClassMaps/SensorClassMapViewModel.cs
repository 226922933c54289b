/*
 * Wraps a given class map for one sensor slot and tags every property view model it builds with
 * that slot's id.
 */
namespace ELREVEX.Views.Import.ClassMaps;

using CsvHelper.Configuration;
using System.Reflection;
using Infrastructure.VO;

public class SensorClassMapViewModel : ClassMapViewModel
{
    public int SlotId { get; } = -1;

    public SensorClassMapViewModel(ClassMap map, int slotId)
    {
        SlotId = slotId;
        ClassMap = map;
    }

    protected override PropInfoVM GetPropInfoVM(PropertyInfo propInfo)
    {
        return new PropInfoVM(propInfo, SlotId);
    }
}
