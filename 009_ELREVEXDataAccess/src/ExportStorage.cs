/*
 * Loads device readings for export, together with their Mags children, as untracked MagReadingVO
 * lists ordered by ReadingTime. Each GetMagReadings overload applies the same filters: hidden
 * readings appear only when includeDeleted is set. When includeErrors is false, only readings with
 * Flag 0 and only Mags with MagFlags 0 are kept. The overloads differ in scope: the whole table,
 * the time window of each target, or the time window of each survey line. Each one logs any
 * failure and returns an empty list.
 */
using Microsoft.EntityFrameworkCore;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System.Diagnostics;
using Unity;

namespace ELREVEX.DataAccess;

public class ExportStorage : StorageBase
{
  public ExportStorage(IUnityContainer? container) : base(container)
  {
  }

  public List<MagReadingVO> GetMagReadings(bool includeErrors, bool includeDeleted)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      var stopwatch = new System.Diagnostics.Stopwatch();

      stopwatch.Start();
      // The 30-second command timeout is set on this context and applies to the queries it runs
      // from here on.
      context.Database.SetCommandTimeout(30);

      // AsSplitQuery loads Mags in a separate SQL query instead of one joined result. The filtered
      // Include drops flagged Mags only, not their parent reading.
      List<MagReadingVO> readings = context.DeviceReading.AsNoTracking().OrderBy(x => x.ReadingTime)
          .AsSplitQuery().Where(mr => (includeDeleted || mr.Deleted == null) && (includeErrors || mr.Flag == 0))
          .Include(mr => mr.Mags.Where(msr => includeErrors || msr.MagFlags == 0))
          .ToList();
      stopwatch.Stop();

      return readings;
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return [];
  }

  public List<MagReadingVO> GetMagReadings(IEnumerable<TargetVO> targets, bool includeErrors, bool includeDeleted)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      List<MagReadingVO> readings = [];

      // One query runs per target, with both bounds inclusive. Results stay ordered within a
      // target but are concatenated in target order, then passed through Distinct.
      foreach (TargetVO target in targets)
      {
        readings.AddRange(context.DeviceReading.AsNoTracking().AsSplitQuery().OrderBy(x => x.ReadingTime)
          .Where(mr => (target.Start <= mr.ReadingTime && mr.ReadingTime <= target.End)
                                      && (includeDeleted || mr.Deleted == null) && (includeErrors || mr.Flag == 0))
          .Include(mr => mr.Mags.Where(msr => includeErrors || msr.MagFlags == 0)));
      }
      return readings.Distinct().ToList();
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return [];
  }

  public List<MagReadingVO> GetMagReadings(List<SurveyLineVO> lines, bool includeErrors, bool includeDeleted)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      List<MagReadingVO> readings = [];
      // Unlike the target overload, this one applies no Distinct, so a reading inside two
      // overlapping lines appears twice.
      foreach (SurveyLineVO line in lines)
      {
        var query = context.DeviceReading.AsNoTracking().AsSplitQuery().OrderBy(x => x.ReadingTime)
          .Where(mr => (line.Start <= mr.ReadingTime && mr.ReadingTime <= line.End)
            && (includeDeleted || mr.Deleted == null) && (includeErrors || mr.Flag == 0))
          .Include(mr => mr.Mags.Where(msr => includeErrors || msr.MagFlags == 0));

        readings.AddRange(query.ToList());
      }
      return readings.ToList();
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return [];
  }
}
