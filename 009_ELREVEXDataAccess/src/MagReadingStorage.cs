/*
 * Persists and queries magnetometer device readings, plus separate flux-gate and IMU readings,
 * through a BOBDbContext resolved from the Unity container inside each method. Most methods catch
 * exceptions, log them and return a neutral value such as 0, false, null or an empty list, so
 * callers see failure only through that value. Hiding is a soft delete: HideReadings stamps one
 * shared UTC time into Deleted, the unhide paths clear it, and all of them go through SetDeleted
 * or UpdateDeleted into one set-based UPDATE. Most reads keep only Flag 0 readings, and the
 * base-station correction methods recompute a per-reading value from its time and a supplied
 * average field.
 */
using System;
using System.Diagnostics;
using Unity;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess
{
  /// <summary>
  /// Holds no context in a field; each method calls Container.Resolve for a BOBDbContext.
  /// </summary>
  public class MagReadingStorage : StorageBase, IMagReadingStorage
  {
    public MagReadingStorage( IUnityContainer container ) : base( container )
    {
    }

    /// <summary>
    /// Writes the GPS reading id and flag onto the caller's VO before adding it, so the passed
    /// object changes too. Returns the row count from SaveChangesAsync, or 0 after telling the user
    /// and logging on failure.
    /// </summary>
    public async Task<int> CreateMagReadingAsync( MagReadingVO magReadingVO, int gpsReadingID, int flag )
    {
      try
      {
        BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
        magReadingVO.GpsReadingId = gpsReadingID;
        magReadingVO.Flag = flag;
        dbContext.DeviceReading.Add( magReadingVO );
        return await dbContext.SaveChangesAsync();
      }
      catch( Exception ex )
      {
        User.Tell( "An error occurred while creating the reading.", Infrastructure.Events.Errors.MessageTypes.Error );
        LogException( ex );
      }

      return 0;
    }

    /// <summary>
    /// Pairs readings with output by position, so the i-th reading gets output[i]. output needs at
    /// least as many entries as readings, or indexing throws before any connection opens.
    /// Exceptions from the bulk copy are not caught here.
    /// </summary>
    public void BulkInsertSeriesValues( IEnumerable<MagReadingVO> readings, double[] output, int seriesId )
    {
      List<SeriesValueVO> seriesValues = new List<SeriesValueVO>();

      int i = 0;
      foreach( var reading in readings )
      {
        var seriesValue = reading.GetSeriesValue( seriesId );
        seriesValue.Value = output[i];
        seriesValues.Add( seriesValue );
        i++;
      }

      using( SqlConnection conn = BOBDBConnection.GetDBConnection() )
      {
        conn.Open();

        // TableLock takes a bulk-update lock on the table. UseInternalTransaction runs each batch
        // in its own transaction, so a failure undoes only the batch in progress.
        using( SqlBulkCopy copy = new SqlBulkCopy( conn, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.UseInternalTransaction, null ) )
        {
          copy.DestinationTableName = "dbo.SeriesValue";
          // Rows go in batches of 50,000, and a timeout of 0 removes the time limit.
          copy.BatchSize = 50000;
          copy.BulkCopyTimeout = 0;

          // Set up the column mappings by name.
          copy.ColumnMappings.Add( 0, "DevReadingId" );
          // Ordinals 0, 1 and 2 refer to the columns SeriesValueReader yields, mapped to
          // DevReadingId, SeriesId and Value.
          copy.ColumnMappings.Add( 1, "SeriesId" );
          copy.ColumnMappings.Add( 2, "Value" );

          // Write from the source to the destination.
          using( var reader = new SeriesValueReader( seriesValues ) )
            copy.WriteToServer( reader );
        }
      }
    }

    /// <summary>
    /// Copies the three field components through SQLUtils.DoubleOrEFCoreNull and sets SystemTime to
    /// the current UTC time. Returns true when SaveChanges writes at least one row, or false after
    /// logging on failure.
    /// </summary>
    public bool CreateFluxGateReading( FluxGateReadingVO flux )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();

      FluxGateReading reading = new FluxGateReading()
      {
        ReadingTime = flux.ReadingTime,
        SystemTime = DateTime.UtcNow,
        MagX = SQLUtils.DoubleOrEFCoreNull( flux.MagX ),
        MagY = SQLUtils.DoubleOrEFCoreNull( flux.MagY ),
        MagZ = SQLUtils.DoubleOrEFCoreNull( flux.MagZ )
      };

      dbContext.FluxGateReading.Add( reading );
      try
      {
        return dbContext.SaveChanges() > 0;
      }
      catch( Exception ex )
      {
        LogException( ex );
        return false;
      }
    }

    /// <summary>
    /// Follows the same pattern as CreateFluxGateReading, except that the six gyro and
    /// accelerometer values are copied as they are.
    /// </summary>
    public bool CreateImuReading( ImuReadingVO imu )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();

      EFCore.ImuReading reading = new EFCore.ImuReading()
      {
        ReadingTime = imu.ReadingTime,
        SystemTime = DateTime.UtcNow,
        GyroX = imu.GyroX,
        GyroY = imu.GyroY,
        GyroZ = imu.GyroZ,
        AccX = imu.AccX,
        AccY = imu.AccY,
        AccZ = imu.AccZ
      };

      dbContext.ImuReading.Add( reading );
      try
      {
        return dbContext.SaveChanges() > 0;
      }
      catch( Exception ex )
      {
        LogException( ex );
        return false;
      }
    }

    public List<MagReadingVO> ReadMagReadings()
    {
      // The default view drops flagged readings (Flag not 0) but keeps hidden ones.
      return ReadMagReadings( includeErrors: false, includeDeleted: true );
    }

    public List<MagReadingVO> ReadMagReadings( bool includeErrors, bool includeDeleted )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        // Limits each command on this context to 30 seconds.
        dbContext.Database.SetCommandTimeout( 30 );

        // With includeErrors false, only Flag 0 rows pass; with includeDeleted false, only rows
        // whose Deleted is null pass. For example, (false, true) returns every unflagged reading,
        // hidden or not, oldest first. AsNoTracking leaves the results detached, so edits to them
        // are not saved by a later SaveChanges on this context.
        var results = dbContext.DeviceReading
            .Where( mr => (includeErrors || mr.Flag == 0) && 
                          (includeDeleted || mr.Deleted == null) )
          .OrderBy( x => x.ReadingTime )
          .AsNoTracking()
          .AsSplitQuery()
          .ToList();
          
        dbContext.Database.SetCommandTimeout( 30 );

        stopWatch.Stop();

        return results;
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return new List<MagReadingVO>();
    }

    /// <summary>
    /// Both bounds are inclusive and only Flag 0 readings are returned. Unlike the instance
    /// overload, no OrderBy is applied and the results are tracked.
    /// </summary>
    public static List<MagReadingVO> ReadMagReadings( DateTime start, DateTime end )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        return dbContext.DeviceReading.Where( x => x.Flag == 0 && x.ReadingTime >= start && x.ReadingTime <= end ).ToList();
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return new List<MagReadingVO>();
    }

    public static int GetMagReadingCount()
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        // Counts every row, whatever its Flag or Deleted value.
        return dbContext.DeviceReading.Count();
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return 0;
    }

    public List<MagReadingVO> ReadLastDeletedMagReadings()
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      // Max over the nullable Deleted column gives the time of the most recent hide. It is null
      // when nothing is hidden, and the deleteTime != null test then yields an empty list.
      var deleteTime = dbContext.DeviceReading.Max( x => x.Deleted );
      try
      {
        // Only the unflagged rows of that latest batch are returned.
        return dbContext.DeviceReading.Where( mr => deleteTime != null && mr.Deleted == deleteTime && mr.Flag == 0 ).ToList();
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return new List<MagReadingVO>();
    }

    public List<MagReadingVO> ReadHiddenReadings( List<MagReadingVO> magReadings, DateRange range )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        // Returns hidden rows of any flag whose ReadingTime lies within the inclusive range.
        return dbContext.DeviceReading.Where( mr => mr.ReadingTime >= range.Start && mr.ReadingTime <= range.End && mr.Deleted != null ).ToList();
      }
      catch( Exception ex )
      {
        LogException( ex );
        return new List<MagReadingVO>();
      }
    }

    /// <summary>
    /// Marks the readings hidden with one shared Deleted time, so the batch can be found again as
    /// the one with the largest Deleted value.
    /// </summary>
    public bool HideReadings( IEnumerable<MagReadingVO> readings )
    {
      return SetDeleted( readings, DateTime.UtcNow );
    }

    /// <summary>
    /// Clears Deleted on the readings of the most recent hide, those sharing the largest Deleted
    /// value.
    /// </summary>
    public bool UnhideLastHiddenReadings()
    {
      return UpdateDeleted( dbContext =>
      {
        // Max and the filter run inside the UpdateDeleted callback, so both use the context
        // UpdateDeleted resolved. Batches stamped with the same time are cleared together.
        var deleteTime = dbContext.DeviceReading.Max( x => x.Deleted );
        return dbContext.DeviceReading.Where( mr => deleteTime != null && mr.Deleted == deleteTime );
      }, null );
    }

    public bool UnhideReadings( IEnumerable<MagReadingVO> readings )
    {
      // Passing null clears Deleted on both the objects and their rows.
      return SetDeleted( readings, null );
    }

    /// <summary>
    /// Both range bounds are inclusive.
    /// </summary>
    public bool UnhideReadings( DateRange range )
    {
      return UpdateDeleted( dbContext => dbContext.DeviceReading.Where( mr => mr.ReadingTime >= range.Start && mr.ReadingTime <= range.End && mr.Deleted != null ), null );
    }

    /// <summary>
    /// Sets Deleted on the passed objects and on their rows, matched by ReadingId.
    /// </summary>
    private bool SetDeleted( IEnumerable<MagReadingVO> readings, DateTime? deleted )
    {
      // Select runs its lambda as ToList enumerates, so the passed objects get the new Deleted
      // value before the UPDATE runs, and keep it even if the UPDATE then fails. The id list is
      // what the Contains filter below translates into the query.
      var ids = readings.Select( r =>
      {
        r.Deleted = deleted;
        return r.ReadingId;
      } ).ToList();

      return UpdateDeleted( dbContext => dbContext.DeviceReading.Where( mr => ids.Contains( mr.ReadingId ) ), deleted );
    }

    /// <summary>
    /// One UPDATE of the selected rows' Deleted column; true when any row changed, false after
    /// logging on failure.
    /// </summary>
    private bool UpdateDeleted( Func<BOBDbContext, IQueryable<MagReadingVO>> select, DateTime? deleted )
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        // ExecuteUpdate sends one UPDATE straight to the database without loading or tracking
        // entities, and returns the affected row count. An empty selection gives 0 and so returns
        // false.
        return select( dbContext ).ExecuteUpdate( s => s.SetProperty( mr => mr.Deleted, deleted ) ) > 0;
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return false;
    }

    public MagReadingVO ReadLastMagReading()
    {
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      try
      {
        // Sorts newest first and takes the first Flag 0 row, so the result is the latest valid
        // reading. It is null when there is none or on failure.
        return dbContext.DeviceReading.OrderByDescending( x => x.ReadingTime ).FirstOrDefault( mr => mr.Flag == 0 );
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return null;
    }

    public bool ClearAllBaseStationCorrection()
    {
      // Resets BaseStationCorrection to 0 on every DevReading row, returning true only if the
      // table had at least one row.
      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();

      try
      {
        // ExecuteSqlRaw runs straight away and bypasses change tracking, so its own row count
        // tells whether any reading was cleared.
        return dbContext.Database.ExecuteSqlRaw( "Update [DevReading] Set [BaseStationCorrection] = 0" ) > 0;
      }
      catch( Exception ex )
      {
        LogException( ex );
      }

      return false;
    }

    /// <summary>
    /// Recomputes BaseStationCorrection for every reading, oldest first, inside one transaction,
    /// saving once after the loop. magReadingsCount serves only as the progress denominator: 1000
    /// corrected out of 4000 reports 25 percent.
    /// </summary>
    public int UpdateBaseStationCorrection( int magReadingsCount, double averageBaseMagField, IProgress<ProgressEventArgs> progress, CancellationToken cancellationToken )
    {
      int correctedCount = 0;
      BaseStationFieldCalculator bsCalculator = new BaseStationFieldCalculator();

      BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
      IDbContextTransaction transaction = dbContext.Database.BeginTransaction();

      try
      {
        // Every reading changed in the loop is written by the single SaveChanges below, so nothing
        // reaches the database before the loop finishes.
        dbContext.DeviceReading
                  .OrderBy( x => x.ReadingTime )
                  .AsSplitQuery()
                  .IgnoreAutoIncludes()
                  .ForEach( mr =>
                  {
                    if( cancellationToken.IsCancellationRequested )
                    {
                      // Reports a cancelled 100 percent before throwing; the catch below reports
                      // once more while rolling back.
                      progress.Report( new ProgressEventArgs( 100 ) { Cancelled = true } );
                      cancellationToken.ThrowIfCancellationRequested();
                    }

                    // The correction is the base-station field at the reading's time minus the
                    // average. For example, 48,120 against an average of 48,100 gives 20. A NaN
                    // result is stored as 0.
                    var bzBase = bsCalculator.CalcBaseMagField( mr.ReadingTime ) - averageBaseMagField;
                    bzBase = bzBase.IsNaN() ? 0.0 : bzBase;
                    mr.BaseStationCorrection = bzBase;
                    // The pre-increment reports progress after the 1000th, 2000th and each later
                    // thousandth reading.
                    if( ++correctedCount % 1000 == 0 )
                      progress.Report( new ProgressEventArgs( (correctedCount * 100.0) / magReadingsCount ) );
                  } );
        dbContext.SaveChanges();
        transaction.Commit();
        progress.Report( new ProgressEventArgs( 100 ) { Completed = true } );
      }
      catch( OperationCanceledException )
      {
        // Cancellation undoes all changes and rethrows to the caller. Other errors roll back, log
        // and return 0.
        progress.Report( new ProgressEventArgs( 100 ) { Cancelled = true, Description = "Rolling back changes..." } );
        transaction.Rollback();
        throw;
      }
      catch( Exception ex )
      {
        transaction.Rollback();
        progress.Report( new ProgressEventArgs( 100 ) { Cancelled = true } );
        LogException( ex );
        return 0;
      }

      return correctedCount;
    }

    /// <summary>
    /// This variant counts the rows itself and reports ProgressReportArgs. It returns true on
    /// success, false after rolling back and logging, and rethrows on cancellation.
    /// </summary>
    public async Task<bool> UpdateBaseStationCorrectionAsync( double averageBaseMagField, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken )
    {
      int magReadingsCount = 0;
      int correctedCount = 0;
      BaseStationFieldCalculator bsCalculator = new BaseStationFieldCalculator();

      BOBDbContext context = Container.Resolve<BOBDbContext>();
      // The transaction begins with CancellationToken.None, so starting it cannot be cancelled.
      var transaction = await context.Database.BeginTransactionAsync( CancellationToken.None );

      try
      {
        cancellationToken.ThrowIfCancellationRequested();
        magReadingsCount = context.DeviceReading.Count();
        // The readings are loaded first, so the saves below run on a free connection.
        context.DeviceReading.ToList().ForEach( mr =>
        {
          cancellationToken.ThrowIfCancellationRequested();
          var bzBase = bsCalculator.CalcBaseMagField( mr.ReadingTime ) - averageBaseMagField;
          bzBase = bzBase.IsNaN() ? 0.0 : bzBase;
          mr.BaseStationCorrection = bzBase;
          if( ++correctedCount % 1000 == 0 )
          {
            progress.Report( new ProgressReportArgs() { Count = correctedCount, Total = magReadingsCount } );
            // Saving every 1000 readings still happens inside the open transaction, so a later
            // rollback undoes those saves as well.
            context.SaveChanges();
          }
        } );
        context.SaveChanges();
        // Commit takes the caller's token, while both rollbacks use CancellationToken.None so that
        // a cancelled token cannot stop them.
        await transaction.CommitAsync( cancellationToken );
        progress.Report( new ProgressReportArgs() { Percent = 100, Completed = true } );
      }
      catch( OperationCanceledException )
      {
        progress.Report( new ProgressReportArgs() { IsIndeterminate = true, Message = "Rolling back changes..." } );
        await transaction.RollbackAsync( CancellationToken.None );
        progress.Report( new ProgressReportArgs() { Cancelled = true, Message = "Cancelled" } );
        throw;
      }
      catch( Exception ex )
      {
        await transaction.RollbackAsync( CancellationToken.None );
        progress.Report( new ProgressReportArgs() { Cancelled = true, Message = "Cancelled" } );
        LogException( ex );
        return false;
      }

      return true;
    }

    public DateTime GetLastModifiedTime()
    {
      DateTime? result = SQLUtils.GetLastModifiedTime( "DevReading" );
      // Falls back to the current UTC time when no last-modified time is returned for DevReading.
      return result ?? DateTime.UtcNow;
    }
  }
}
