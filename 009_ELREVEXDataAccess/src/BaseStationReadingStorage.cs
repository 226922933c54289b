/*
 * Stores and queries base-station magnetic readings, converting between BaseStationReading rows
 * and MagReadingVO objects through a BOBDbContext resolved from the container on each call. Hiding
 * does not remove rows. A Deleted timestamp marks them, Read filters on it, and HideReadings,
 * HideRange and the Unhide methods set or clear it. Each hide stamps every affected row with one
 * UtcNow value, which lets GetTimeOfLastBatchHidden and UnhideLastBatch find that batch and
 * restore it. The name of the last correction file is kept outside the rows, as a SQL Server
 * extended property on the table.
 */
using Microsoft.EntityFrameworkCore;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.DataAccess;

/// <summary>
/// All members are static and read Container through the null-forgiving operator, so the container
/// must already be set before any call.
/// </summary>
public class BaseStationReadingStorage(IUnityContainer? container) : StorageBase(container)
{
  /// <summary>
  /// Inserts one new row built from the VO. Returns true when SaveChanges reports a written row,
  /// and false, after logging, on any failure.
  /// </summary>
  public static bool Create(MagReadingVO baseStationReadingVo)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      BaseStationReading baseStationReading = ConvertFromVO(baseStationReadingVo);
      context.BaseStationReading.Add(baseStationReading);
      return context.SaveChanges() > 0;
    }
    catch (Exception e)
    {
      LogException(e);
      return false;
    }
  }

  /// <summary>
  /// Returns readings ordered by ReadingTime, including hidden ones only when includeDeleted is
  /// true. On an error the rows converted so far are returned, so the list may be partial or empty.
  /// </summary>
  public static List<MagReadingVO> Read(bool includeDeleted = false)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    List<MagReadingVO> readings = [];

    try
    {
      IEnumerable<BaseStationReading> e = context.BaseStationReading
        .Where(br => includeDeleted || br.Deleted == null)
        .OrderBy(r => r.ReadingTime);

      // Enumerating here runs the query, and each row becomes a VO with the base-station sensor
      // layout.
      e.ForEach(x => { readings.Add(ConvertToVO(x)); });
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return readings;
  }

  /// <summary>
  /// Takes the row with the latest ReadingTime whatever its Deleted value, so a hidden reading can
  /// be returned. Returns null when the table is empty or the query fails.
  /// </summary>
  public static MagReadingVO? GetLastBaseStationReading()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      BaseStationReading? lastBaseStationReading = context.BaseStationReading.OrderByDescending(x => x.ReadingTime).FirstOrDefault();
      if (lastBaseStationReading != null)
      {
        return ConvertToVO(lastBaseStationReading);
      }
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return null;
  }

  /// <summary>
  /// Finds the row by exact ReadingTime. When none exists and ensureCreated is true, the VO is
  /// inserted through Create instead.
  /// </summary>
  public static bool Update(MagReadingVO baseStationReadingVo, bool ensureCreated = true)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    BaseStationReading baseStationReading = context.BaseStationReading.FirstOrDefault(x => x.ReadingTime == baseStationReadingVo.ReadingTime) ?? new BaseStationReading();

    // A default ReadingTime means the lookup fell back to the new, untracked entity. With
    // ensureCreated false that entity is never added to the context, so the save below writes
    // nothing and returns false.
    if (ensureCreated && baseStationReading.ReadingTime == default)
    {
      return Create(baseStationReadingVo);
    }

    baseStationReading.ReadingTime = baseStationReadingVo.ReadingTime;
    baseStationReading.MagneticField = baseStationReadingVo.MagneticField;
    baseStationReading.WeakSignal = baseStationReadingVo.WeakSignal;
    baseStationReading.GradientCondition = baseStationReadingVo.GradientCondition;
    baseStationReading.Deleted = baseStationReadingVo.Deleted;
    // Among these methods only Update stamps Modified, and GetTimeOfLastChange reports that value.
    baseStationReading.Modified = DateTime.UtcNow;

    try
    {
      return context.SaveChanges() > 0;
    }
    catch (Exception e)
    {
      LogException(e);
      return false;
    }
  }

  public static bool DeleteAll()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      // ExecuteDelete runs a DELETE in the database at once and bypasses the change tracker.
      // SaveChanges then normally finds nothing, so the deleted count decides the result: an empty
      // table gives 0 and false.
      int deleted = context.BaseStationReading.ExecuteDelete();
      return context.SaveChanges() > 0 || deleted > 0;
    }
    catch (Exception e)
    {
      LogException(e);
      return false;
    }
  }

  private static BaseStationReading ConvertFromVO(MagReadingVO baseStationReadingVo)
  {
    return new BaseStationReading
    {
      ReadingTime = baseStationReadingVo.ReadingTime,
      MagneticField = baseStationReadingVo.MagneticField,
      WeakSignal = baseStationReadingVo.WeakSignal,
      GradientCondition = baseStationReadingVo.GradientCondition,
      Deleted = baseStationReadingVo.Deleted
    };
  }

  /// <summary>
  /// Nullable columns get fixed values: a missing MagneticField becomes NaN, and a missing
  /// WeakSignal or GradientCondition becomes false.
  /// </summary>
  private static MagReadingVO ConvertToVO(BaseStationReading baseStationReading)
  {
    MagReadingVO magReadingVo = new(false);
    magReadingVo.InitSensorLists(MagStructure.GetBaseStation());
    magReadingVo.ReadingTime = baseStationReading.ReadingTime;
    magReadingVo.MagneticField = baseStationReading.MagneticField ?? double.NaN;
    magReadingVo.WeakSignal = baseStationReading.WeakSignal ?? false;
    magReadingVo.GradientCondition = baseStationReading.GradientCondition ?? false;
    magReadingVo.Deleted = baseStationReading.Deleted;

    return magReadingVo;
  }


  /// <summary>
  /// Returns null for an empty table. Otherwise returns the span of ReadingTime over all rows,
  /// hidden ones included, passing the latest time to TimeSegment first and the earliest second.
  /// </summary>
  public static TimeSegment? GetDateRange()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    if (!context.BaseStationReading.Any())
    {
      return null;
    }

    try
    {
      DateTime end = context.BaseStationReading.Max(x => x.ReadingTime);
      DateTime start = context.BaseStationReading.Min(x => x.ReadingTime);

      return new TimeSegment(end, start);
    }
    catch (Exception e)
    {
      LogException(e);
    }

    return null;
  }

  /// <summary>
  /// Reads the LastBaseStationCorrectionFileName extended property of the BaseStationReading table,
  /// returning an empty string when it has never been set.
  /// </summary>
  public static string GetFileName()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    ScalarString? ss = context.ScalarString.FromSqlRaw("SELECT value FROM fn_listextendedproperty " +
      "('LastBaseStationCorrectionFileName', 'schema', 'dbo', 'table', 'BaseStationReading', NULL, NULL)"
      ).FirstOrDefault();

    if (ss == null)
    {
      return string.Empty;
    }

    return ss.Value;
  }

  public static void SetFileName(string fileName)
  {
    // Blank or whitespace names are ignored, so the stored name cannot be cleared through this
    // method.
    if (string.IsNullOrWhiteSpace(fileName))
    {
      return;
    }

    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    // Updates the extended property when it exists and adds it otherwise. The name goes in as the
    // @Name parameter rather than being spliced into the SQL.
    context.Database.ExecuteSqlRaw(@"
    if EXISTS (select * from ::fn_listextendedproperty ('LastBaseStationCorrectionFileName','SCHEMA','dbo','TABLE','BaseStationReading',NULL,NULL))
	begin
		EXEC sp_updateextendedproperty 
		@name=N'LastBaseStationCorrectionFileName', 
		@value=@Name, 
		@level0type=N'SCHEMA',
		@level0name=N'dbo', 
		@level1type=N'TABLE',
		@level1name=N'BaseStationReading' 
	end
	else
	begin
		EXEC sys.sp_addextendedproperty 
		@name=N'LastBaseStationCorrectionFileName', 
		@value=@Name, 
		@level0type=N'SCHEMA',
		@level0name=N'dbo', 
		@level1type=N'TABLE',
		@level1name=N'BaseStationReading' 
	end",
        new Microsoft.Data.SqlClient.SqlParameter() { ParameterName = "@Name", Value = fileName }
      );
  }

  /// <summary>
  /// One shared timestamp marks the whole batch, as in HideRange.
  /// </summary>
  public static void HideReadings(IEnumerable<MagReadingVO>? readings)
  {
    SetDeleted(readings, DateTime.UtcNow);
  }

  /// <summary>
  /// Clears Deleted on the given readings through SetDeleted, writing only that column.
  /// </summary>
  public static void Unhide(IEnumerable<MagReadingVO>? readings)
  {
    SetDeleted(readings, null);
  }

  /// <summary>
  /// A null sequence is a no-op. The entities are new objects attached by key, so each VO must
  /// match an existing row. If the context already tracks a row with the same key, or a key matches
  /// no row, the call throws and the error is only logged.
  /// </summary>
  private static void SetDeleted(IEnumerable<MagReadingVO>? readings, DateTime? deleted)
  {
    if (readings == null)
    {
      return;
    }

    BOBDbContext context = Container!.Resolve<BOBDbContext>();
    List<BaseStationReading> entities = [];

    readings.ForEach(r =>
    {
      // This sets Deleted on the caller's objects as well as on the entities built from them.
      r.Deleted = deleted;
      entities.Add(ConvertFromVO(r));
    });

    try
    {
      // Only Deleted is written, so the rows keep their Created and Modified times.
      context.BaseStationReading.AttachRange(entities);
      entities.ForEach(x => context.Entry(x).Property(p => p.Deleted).IsModified = true);
      context.SaveChanges();
    }
    catch (Exception e)
    {
      LogException(e);
    }
  }

  /// <summary>
  /// Clears Deleted on every row whose ReadingTime lies in the range, both ends included. Rows that
  /// are already visible produce no change, so a range holding only visible readings returns false.
  /// </summary>
  public static bool Unhide(DateRange dateRange)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      context.BaseStationReading.Where(x => x.ReadingTime >= dateRange.Start && x.ReadingTime <= dateRange.End).ForEach(x =>
      {
        x.Deleted = null;
      });

      return context.SaveChanges() > 0;

    }
    catch (Exception e)
    {
      LogException(e);
      return false;
    }
  }

  /// <summary>
  /// Loads and tracks every row of the table to clear Deleted. Failures are written to the console
  /// rather than through LogException.
  /// </summary>
  public static bool UnhideAll()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    try
    {
      context.BaseStationReading.ForEach(x =>
      {
        x.Deleted = null;
      });

      return context.SaveChanges() > 0;
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      return false;
    }
  }

  public static bool UnhideLastBatch()
  {
    // The latest Deleted stamp identifies the most recent hide. Null means nothing is hidden, so
    // false is returned.
    DateTime? time = GetTimeOfLastBatchHidden();
    if (!time.HasValue)
    {
      return false;
    }

    // The batch is the rows hidden at that time; Unhide(DateRange) would match reading times.
    BOBDbContext context = Container!.Resolve<BOBDbContext>();
    // This is not wrapped in try, so query or save errors reach the caller.
    context.BaseStationReading.Where(x => x.Deleted == time).ForEach(x =>
    {
      x.Deleted = null;
    });

    return context.SaveChanges() > 0;
  }

  public static bool HideRange(DateRange dateRange)
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();
    // One timestamp for the whole range lets UnhideLastBatch restore exactly these rows later. For
    // example, hiding readings from 10:00 to 10:05 stamps all matched rows with the same instant.
    DateTime now = DateTime.UtcNow;
    // Rows are loaded and changed outside the try, so a failing query propagates to the caller;
    // only save errors are caught.
    context.BaseStationReading.Where(x => x.ReadingTime >= dateRange.Start && x.ReadingTime <= dateRange.End).ForEach(x =>
    {
      x.Deleted = now;
    });

    try
    {
      return context.SaveChanges() > 0;
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      return false;
    }
  }

  public static DateTime? GetTimeOfLastBatchHidden()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();

    if (!context.BaseStationReading.Any())
    {
      return null;
    }

    // Max over the nullable Deleted column yields null when no row is hidden. The Any check above
    // returns null for an empty table before Max runs.
    return context.BaseStationReading.Max(x => x.Deleted);
  }

  public static DateTime? GetTimeOfLastChange()
  {
    BOBDbContext context = Container!.Resolve<BOBDbContext>();
    if (!context.BaseStationReading.Any())
    {
      return null;
    }

    // Returns the latest Modified stamp across all rows, or null for an empty table through the
    // Any check.
    return context.BaseStationReading.Max(x => x.Modified);
  }

}
