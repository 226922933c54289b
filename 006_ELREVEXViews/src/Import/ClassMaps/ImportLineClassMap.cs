/*
 * Maps an import line's Date and Time columns and lets an unmapped Date fall back to the start
 * date from the import arguments, failing when neither is available.
 */
using CsvHelper.Configuration;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import.Exceptions;
using System;
using System.Linq;
using System.Reflection;

namespace ELREVEX.Views.Import.ClassMaps
{
  public class ImportLineClassMap : ClassMap<ImportLineVO>
  {
    public ImportLineClassMap()
    {
      Map(x => x.Date);
      Map(x => x.Time);
    }
  }

  /// <summary>
  /// The constructor sets _classMap directly, so the two hand-built entries, both on the
  /// time-format help topic, are the whole property list.
  /// </summary>
  internal class ImportLineClassMapViewModel : ClassMapViewModel
  {
    public ImportLineClassMapViewModel()
    {
      _classMap = new ImportLineClassMap();

      PropViewModelCollection = new Collections.DistinctPropertyViewModelCollection()
      {
        new PropInfoVM(typeof(ImportLineVO).GetProperty("Date")!, nameof(ImportLineVO.Date))
        {
          HelpId = Infrastructure.Help.HelpId.TimeFormats,
          Filter = new Filters.FilterVM(true),
        },
        new PropInfoVM(typeof(ImportLineVO).GetProperty("Time")!, nameof(ImportLineVO.Time))
        {
          HelpId = Infrastructure.Help.HelpId.TimeFormats,
          Filter = new Filters.FilterVM(true),
        }
      };
    }

    public override void MergeWithImportArgs(AsyncImportArgs args)
    {
      var memberMap = ClassMap.MemberMaps.FirstOrDefault(x => { return x.Data.Member is PropertyInfo prop && prop == typeof(ImportLineVO).GetProperty("Date"); });
      // Index -1 means no column was chosen, the same state that ResetMemberMaps restores.
      if (memberMap is not null && memberMap.Data.Index == -1)
      {
        // The arguments must be MagDataImportArgs, because the cast throws for any other type.
        if (!((MagDataImportArgs)args).StartDate.HasValue)
        {
          {
            throw new ImportArgsException("Date not set, map a column to Date or set the Start Date Field");
          }
        }
        // Default also sets IsDefaultSet, which Validate accepts in place of a column for Date.
        memberMap.Default(((MagDataImportArgs)args).StartDate);
      }
    }
  }
}
