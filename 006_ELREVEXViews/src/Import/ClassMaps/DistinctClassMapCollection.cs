/*
 * Two observable collections that drop nulls and keep one entry per class type.
 */
using CsvHelper.Configuration;
using ELREVEX.Views.Import.Collections;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Views.Import.ClassMaps
{
  public class DistinctClassMapCollection : ObservableCollection<ClassMap>
  {
    protected override void InsertItem(int index, ClassMap item)
    {
      //Need to skip duplicates.

      if (item == null)
      {
        return;
      }

      // InsertItem backs both Add and Insert, so every insertion path compares ClassType by Type
      // identity.
      if (this.Any(classMap => item.ClassType == classMap.ClassType))
      {
        return;
      }

      base.InsertItem(index, item);
    }
  }

  public class DistinctClassMapViewModelCollection : ObservableCollection<ClassMapViewModel>
  {
    public void AddDistinct(ClassMapViewModel item)
    {
      if (item == null)
      {
        return;
      }

      // Only AddDistinct checks here, and it compares type names, so same-named types from
      // different namespaces count as duplicates.
      if (this.Any(c => c.ClassMap.ClassType.Name == item.ClassMap.ClassType.Name))
      {
        return;
      }

      Add(item);
    }
  }
}
