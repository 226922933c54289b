using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Help;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import.Collections;
using ELREVEX.Views.Import.Filters;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using MemberTypes = System.Reflection.MemberTypes;
using System.Text;

namespace ELREVEX.Views.Import.ClassMaps
{
  public partial class ClassMapViewModel : ObservableObject
  {
    [ObservableProperty]
    protected ClassMap _classMap;

    [ObservableProperty]
    private DistinctPropertyViewModelCollection _propViewModelCollection = new DistinctPropertyViewModelCollection();

    [ObservableProperty]
    private bool _isVisible = true;

    public ClassMapViewModel()
    { }

    public ClassMapViewModel(ClassMap map)
    {
      ClassMap = map;
    }

    /// <summary>
    /// Rebuilding the property list on every map change keeps it in step with the current map; a
    /// null map leaves the old list in place.
    /// </summary>
    partial void OnClassMapChanged(ClassMap value)
    {
      if (value is null)
      {
        return;
      }

      PropViewModelCollection.Clear();
      AddPropsToCollection(value);
    }

    /// <summary>
    /// Visibility is pushed down to every property row so hiding the map hides all its fields.
    /// </summary>
    partial void OnIsVisibleChanged(bool value)
    {
      foreach (PropInfoVM vm in PropViewModelCollection)
      {
        vm.IsVisible = value;
      }
    }

    // This adds all the propviewmodels to the list based upon the ClassMap
    protected virtual void AddPropsToCollection(ClassMap map)
    {
      // Skip any items that do not have properties.
      foreach (MemberMap member in map.MemberMaps)
      {
        // Skip anything that is not a property
        if (member.Data.Member is not PropertyInfo prop || member.Data.Member.MemberType != MemberTypes.Property)
        {
          continue;
        }

        // Skip any property marked as an Ignore
        if (member.Data.Ignore)
        {
          continue;
        }

        // Skip any that contain the word Id as they are database id's.
        if (prop.Name.Contains("Id"))
        {
          continue;
        }

        // A plain filter is the fallback when the class type matches none of the sensor types
        // below.
        var filter = new FilterVM();
        var vm = GetPropInfoVM(prop);

        // This checks the bound ClassMap but reads the type of the map argument, so the two must
        // agree.
        if (ClassMap.ClassType is not null)
        {
          if (map.ClassType == typeof(GPSReadingVO) || map.ClassType.IsSubclassOf(typeof(GPSReadingVO)))
          {
            filter = new FilterVM("GPS");
          }
          else if (map.ClassType == typeof(MagReadingVO) || map.ClassType == typeof(MagSensorReadingVO) || map.ClassType.IsSubclassOf(typeof(MagSensorReadingVO)))  // OLD VO type.
          {
            filter = new FilterVM("Mag Values");
          }
          else if (map.ClassType == typeof(AltimeterReadingVO) || map.ClassType.IsSubclassOf(typeof(AltimeterReadingVO)))
          {
            filter = new FilterVM("Altimeter Values");
          }
          else if (map.ClassType == typeof(DepthSensorReadingVO) || map.ClassType.IsSubclassOf(typeof(DepthSensorReadingVO)))
          {
            filter = new FilterVM("Depth Values");
          }
          else if (map.ClassType == typeof(TiltSensorReadingVO) || map.ClassType.IsSubclassOf(typeof(TiltSensorReadingVO)))
          {
            filter = new FilterVM("Tilt Values");
          }
        }
        // The name-based checks below run after this, so they replace the type-based filter for
        // those fields.
        vm.Filter = filter;

        if (member.Data.TypeConverter is not null)
        {
          vm.Converter = member.Data.TypeConverter;
        }

        // Default the VM with a Filter VM containing extra information for the Field and SignalStrength values.
        if (member.Data.Member.Name == nameof(MagSensorReadingVO.Field))
        {
          // Field values outside 40000 to 60000 are filtered by default.
          vm.Filter = new FilterVM("Mag Values") { Max = 60000, Min = 40000 };
        }

        if (member.Data.Member.Name is nameof(MagReadingVO.SignalStrength))
        {
          vm.Filter = new FilterVM("Mag Values") { Min = 0 };
        }

        if (member.Data.Member.Name is not null and (nameof(MagSensorReadingVO.Unlocked) or nameof(MagSensorReadingVO.GradientCondition) or nameof(MagSensorReadingVO.Poor) or nameof(MagSensorReadingVO.Weak) or nameof(MagSensorReadingVO.Mistuned)))
        {
          // These flag fields reject a reading when set.
          vm.Filter = new FilterVM("Mag Values") { RejectOn = true };
        }

        PropViewModelCollection.Add(vm);
      }
    }

    protected virtual PropInfoVM GetPropInfoVM(PropertyInfo propInfo)
    {
      return new PropInfoVM(propInfo);
    }

    // This command is wired up to the Reset Mapping button
    public void ResetMemberMaps()
    {
      // Index -1 clears the column mapping, which Validate then reports unless a default is set.
      foreach (MemberMap member in _classMap.MemberMaps)
      {
        member.Index(-1, -1);
      }
    }

    public virtual void MergeWithImportArgs(AsyncImportArgs args)
    {
    }

    /// <summary>
    /// Throws ValidationException listing mapped and unmapped members when any required member has
    /// no column and no default; ignored and optional members are skipped.
    /// </summary>
    public virtual void Validate()
    {
      // Check everything that is to be mapped to a column in the source file.
      // If it is something that is to be mapped to columns and YET doesn't have a Name or Index then we need to tell the user.
      var validList = new List<MemberMap>();
      var invalidList = new List<MemberMap>();
      var sb = new StringBuilder();
      foreach (var member in _classMap.MemberMaps)
      {
        if (member.Data.Ignore || member.Data.IsOptional)
        {
          continue;
        }

        if (member.Data.Index == -1 && !member.Data.IsDefaultSet)
        {
          invalidList.Add(member);
          continue;
        }

        validList.Add(member);
      }

      if (invalidList.Any())
      {
        foreach (var member in validList)
        {
          // A member mapped by expression has no header names; it is reported by its member name.
          sb.AppendLine($"{member.Data.Names.FirstOrDefault() ?? member.Data.Member.Name} is mapped.");
        }

        sb.Append("but ");

        foreach (var member in invalidList)
        {
          sb.AppendLine($"{member.Data.Names.FirstOrDefault() ?? member.Data.Member.Name} has not been mapped and no default value has been set.");
        }

        throw new ValidationException(sb.ToString());
      }
    }
  }
}
