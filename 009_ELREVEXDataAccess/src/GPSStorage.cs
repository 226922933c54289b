/*
 * Stores and queries GPS readings from two receivers through Entity Framework Core: main readings
 * go to the GpsReading table and the others to SecondaryGpsReading. Each method resolves a
 * BOBDbContext from the container. The create, read and update entry points branch on the
 * main/secondary flag to a private primary or secondary routine, which converts between
 * GPSReadingVO objects and table rows. Updates find their row by exact ReadingTime, and several
 * queries treat a reading as valid when its FixQuality is nonzero and its Flag is 0 or null. Most
 * methods log exceptions and return false, an empty list, 0 or null instead of throwing, and
 * further methods compute bounds, path length, neighbouring readings and links from device
 * readings to GPS rows.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace ELREVEX.DataAccess
{
    /// <summary>
    /// Storage for GPS readings; every method resolves its database context through Container
    /// rather than holding one in a field.
    /// </summary>
    public class GPSStorage : StorageBase, IGPSStorage


    {
        public GPSStorage(Unity.IUnityContainer container) : base(container)
        {
        }

        #region Interface Implementation  

        /// <summary>
        /// Picks the table by isMainGps; on success the VO passed by ref carries the ReadingId
        /// generated for the new row, and a failed save gives false.
        /// </summary>
        public bool CreateGPSReading(ref GPSReadingVO gpsReadingVo, int flag = 0, bool isMainGps = true)
        {
            return isMainGps ? CreatePrimaryGPSReading(ref gpsReadingVo, flag) : CreateSecondaryGPSReading(ref gpsReadingVo, flag);
        }

        /// <summary>
        /// Async counterpart of CreateGPSReading; the bool result of the create routines is not
        /// passed on, so callers can only look at the ReadingId written back to gpsReadingVo.
        /// </summary>
        public async Task CreateGpsReadingAsync(GPSReadingVO gpsReadingVo, int flag = 0, bool isMainGps = true)
        {
            if (isMainGps)
                await CreatePrimaryGpsReadingAsync(gpsReadingVo, flag);
            else
                await CreateSecondaryGPSReadingAsync(gpsReadingVo, flag);
        }

        /// <summary>
        /// Main rows come back in ReadingTime order, secondary rows in ReadingId order.
        /// </summary>
        public List<GPSReadingVO> ReadGPSReadings(bool isMainGps = true)
        {
            return isMainGps ? ReadPrimaryGPSReadings() : ReadSecondaryGPSReadings();
        }

        /// <summary>
        /// Loads every reading of the chosen receiver and filters in memory with bounds.Contains,
        /// so the cost grows with the whole table, not with the area asked for; the order of the
        /// unfiltered list is kept.
        /// </summary>
        public List<GPSReadingVO> ReadGPSReadings(GeoBounds bounds, bool isMainGps = true)

        {
            return ReadGPSReadings(isMainGps).Where(gr => bounds.Contains(gr.ToGeoPoint())).ToList();
        }

        /// <summary>
        /// Builds plot points in ReadingTime order for one receiver, each pairing the fish position
        /// with the receiver position, and widens the bounds with each point. An empty table gives
        /// an empty list and a default GeoBounds; a failure part way returns the points gathered so
        /// far with bounds to match.
        /// </summary>
        public static List<GeoPlotPoint> ReadGeoPlotPoints(out GeoBounds bounds, bool isSecondary = false)
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var gpsPlotPoints = new List<GeoPlotPoint>();
            GeoBounds geoBounds = new GeoBounds();

            try
            {
                if (isSecondary)
                {
                     if (!context.SecondaryGpsReading.Any())
                    {
                        bounds = geoBounds;
                        return gpsPlotPoints;
                    }

                    context.SecondaryGpsReading.OrderBy(x => x.ReadingTime).ForEach(x =>
                    {
                        GeoPlotPoint plot = new GeoPlotPoint(x.ReadingTime, new GeoPoint(x.FishLatitude, x.FishLongitude), new GeoPoint(x.Latitude, x.Longitude));
                        geoBounds.UpdateBounds(plot);
                        gpsPlotPoints.Add(plot);
                    });
                }
                else
                {
                    if (!context.GpsReading.Any())
                    {
                        bounds = geoBounds;
                        return gpsPlotPoints;
                    }

                    context.GpsReading.OrderBy(x => x.ReadingTime).ForEach(x =>
                    {
                        GeoPlotPoint plot = new GeoPlotPoint(x.ReadingTime, new GeoPoint(x.FishLatitude, x.FishLongitude), new GeoPoint(x.Latitude, x.Longitude));
                        geoBounds.UpdateBounds(plot);
                        gpsPlotPoints.Add(plot);
                    });
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            bounds = geoBounds;
            return gpsPlotPoints;
        }

        /// <summary>
        /// Routes to the primary or secondary update. With ensureCreated, a reading whose
        /// ReadingTime has no stored row is inserted instead; without it, such a reading is not
        /// stored and the call returns false.
        /// </summary>
        public bool UpdateReading(ref GPSReadingVO gpsReadingVo, int flag = 0, bool isMainGps = true, bool ensureCreated = true)
        {
            return isMainGps ? UpdatePrimaryReading(ref gpsReadingVo, flag, ensureCreated) : UpdateSecondaryReading(ref gpsReadingVo, flag, ensureCreated);
        }

        /// <summary>
        /// Writes the GGA fields onto an existing row found by exact ReadingTime; it never inserts,
        /// so a reading with no stored row gives false.
        /// </summary>
        public async Task<bool> UpdateGGAMetaDataAsync(GPSGGAReadingVO gpsReadingVo, int flag = 0, bool isMainGps = true)
        {
            return isMainGps ? await UpdatePrimaryGGAMetaDataAsync(gpsReadingVo, flag) : await UpdateSecondaryGGAMetaDataAsync(gpsReadingVo, flag);
        }

        #endregion Interface Implementation

        #region Primary Methods

        /// <summary>
        /// Synchronous insert into GpsReading; the elapsed time of the save is written to the log
        /// on success. The try covers the save, the log line and the id copy, and any error there
        /// is logged and turned into false.
        /// </summary>
        private bool CreatePrimaryGPSReading(ref GPSReadingVO gpsReadingVo, int flag = 0)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var entity = EntityFromVO(gpsReadingVo, flag);
            context.GpsReading.Add(entity);
            try
            {
                // SaveChanges returns the number of rows written, so one inserted row gives true.
                bool returnValue = context.SaveChanges() > 0;
                sw.Stop();
                Logger.WriteLine($"Time taken to insert GPS: {sw.ElapsedMilliseconds}", LogCategory.Information);
                //update the VO with entity id: for sensor readings, row index == reading id
                gpsReadingVo.ReadingId = entity.ReadingId;
                return returnValue;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Async insert; the whole body, including resolving the context, sits in the try, so any
        /// failure is logged and yields false.
        /// </summary>
        private async Task<bool> CreatePrimaryGpsReadingAsync(GPSReadingVO gpsReadingVo, int flag = 0)
        {
            try
            {
                var context = Container.Resolve<EFCore.BOBDbContext>();
                var entity = EntityFromVO(gpsReadingVo, flag);
                context.GpsReading.Add(entity);
                int returnValue = await context.SaveChangesAsync();
                //update the VO with entity id: for sensor readings , row index == reading id
                gpsReadingVo.ReadingId = entity.ReadingId;
                return returnValue > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        /// <summary>
        /// Reads all main rows in ReadingTime order without change tracking, since the rows are
        /// only converted to VOs; on a failure the list holds whatever was converted before it.
        /// </summary>
        private List<GPSReadingVO> ReadPrimaryGPSReadings()

        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var returnList = new List<GPSReadingVO>();
            try
            {
                context.GpsReading.AsNoTracking().OrderBy(gr => gr.ReadingTime).ForEach(gr => { returnList.Add(EntityToVO(gr)); });
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return returnList;
        }

        private bool UpdatePrimaryReading(ref GPSReadingVO gpsReadingVo, int flag = 0, bool ensureCreated = true)
        {
            var context = Container.Resolve<BOBDbContext>();
            try
            {
                // The helper only copies values onto the tracked row; the save below writes them.
                if (!UpdatePrimaryReading(ref gpsReadingVo, flag, ensureCreated, context))
                    return false;
                // A reading with no stored row was inserted through its own context, so this one
                // has nothing to save. Otherwise success is whether any row was saved.
                return (ensureCreated && !context.ChangeTracker.HasChanges()) || context.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Finds the row with exactly this ReadingTime and copies the position fields onto it,
        /// leaving the save to the caller. A missing row is replaced by a fresh entity that the
        /// context does not track; with ensureCreated the reading is inserted right away, otherwise
        /// the copies land on that untracked entity and the caller's save writes nothing.
        /// </summary>
        private bool UpdatePrimaryReading(ref GPSReadingVO gpsReadingVo, int flag, bool ensureCreated, EFCore.BOBDbContext context)
        {
            var readingTime = gpsReadingVo.ReadingTime;
            var gri = context.GpsReading.FirstOrDefault(gr => gr.ReadingTime == readingTime) ?? new EFCore.GpsReading();

            // ReadingId 0 is taken as "no stored row", that is, the placeholder from the line
            // above.
            if (ensureCreated && gri.ReadingId == 0)
            {
                return CreatePrimaryGPSReading(ref gpsReadingVo, flag);
            }

            gri.Latitude = gpsReadingVo.Latitude;
            gri.Longitude = gpsReadingVo.Longitude;
            gri.FixQuality = gpsReadingVo.FixQuality;
            gri.FishLatitude = gpsReadingVo.FishLatitude;
            gri.FishLongitude = gpsReadingVo.FishLongitude;
            gri.SystemTime = gpsReadingVo.SystemTime;
            gri.Flag = flag;
            // Modified is stamped in UTC; GetLastModifiedTime reads the maximum of this column.
            gri.Modified = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Overwrites flag, fix quality and the GGA fields of the row with exactly this
        /// ReadingTime; latitude, longitude and fish position are left as stored.
        /// </summary>
        private async Task<bool> UpdatePrimaryGGAMetaDataAsync(GPSGGAReadingVO gpsReadingVo, int flag = 0)
        {
            try
            {
                var context = Container.Resolve<EFCore.BOBDbContext>();
                var gpsReading = await context.GpsReading.FirstOrDefaultAsync(x => x.ReadingTime == gpsReadingVo.ReadingTime);
                if (gpsReading == null)
                    return false;
                gpsReading.Flag = flag;
                gpsReading.FixQuality = gpsReadingVo.FixQuality;
                gpsReading.SatelliteCount = gpsReadingVo.SatelliteCount;
                gpsReading.HorizontalDilution = gpsReadingVo.HorizontalDilution;
                gpsReading.Altitude = gpsReadingVo.Altitude;
                gpsReading.AltitudeUnit = gpsReadingVo.AltitudeUnit;
                gpsReading.GeoidHeight = gpsReadingVo.GeoidHeight;
                gpsReading.GeoidHeightUnit = gpsReadingVo.GeoidHeightUnit;
                // The VO value is cast to int to fit the LastDgpsupdate column.
                gpsReading.LastDgpsupdate = (int)gpsReadingVo.LastDGPSUpdate;
                gpsReading.DgpsstationId = gpsReadingVo.DGPSStationID;
                gpsReading.Modified = DateTime.UtcNow;
                return await context.SaveChangesAsync() > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        #endregion Primary Methods

        #region Secondary Methods

        /// <summary>
        /// Secondary counterpart of CreatePrimaryGPSReading, writing to SecondaryGpsReading and
        /// without the timing log.
        /// </summary>
        private bool CreateSecondaryGPSReading(ref GPSReadingVO gpsReadingVo, int flag = 0)
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var entity = SecondaryReadingFromVO(gpsReadingVo, flag);
            context.SecondaryGpsReading.Add(entity);
            try
            {
                bool returnValue = context.SaveChanges() > 0;

                //update the VO with entity id: for sensor readings , row index == reading id
                gpsReadingVo.ReadingId = entity.ReadingId;
                return returnValue;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// flag has no default here, unlike the other create routines; the async wrapper always
        /// passes it.
        /// </summary>
        private async Task<bool> CreateSecondaryGPSReadingAsync(GPSReadingVO gpsReadingVo, int flag )
        {
            try
            {
                var context = Container.Resolve<EFCore.BOBDbContext>();
                var entity = SecondaryReadingFromVO(gpsReadingVo, flag);
                context.SecondaryGpsReading.Add(entity);
                var returnValue = await context.SaveChangesAsync()>0;

                //update the VO with entity id: for sensor readings , row index == reading id
                gpsReadingVo.ReadingId = entity.ReadingId;
                return returnValue;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return false;
        }



        /// <summary>
        /// Reads every secondary row ordered by ReadingId, whereas the main table is read in
        /// ReadingTime order.
        /// </summary>
        private List<GPSReadingVO> ReadSecondaryGPSReadings()

        {
            var context = Container.Resolve<BOBDbContext>();
            var returnList = new List<GPSReadingVO>();
            try
            {
                context.SecondaryGpsReading.OrderBy(x => x.ReadingId).ForEach(x => { returnList.Add(EntityToVO(x)); });
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return returnList;
        }

        /// <summary>
        /// Filters in the database: a row is kept when its receiver latitude lies between
        /// bounds.SouthEast.Latitude and bounds.NorthWest.Latitude and its longitude between
        /// bounds.SouthEast.Longitude and bounds.NorthWest.Longitude, all ends included. For
        /// example, SouthEast (10, 20) and NorthWest (12, 25) keep a row at (11, 22) and drop one
        /// at (13, 22).
        /// </summary>
        private List<GPSReadingVO> ReadSecondaryGpsReadings(GeoBounds bounds)

        {
            var context = Container.Resolve<BOBDbContext>();
            var returnList = new List<GPSReadingVO>();
            try
            {
                context.SecondaryGpsReading.Where(gr => gr.Latitude <= bounds.NorthWest.Latitude && gr.Longitude <= bounds.NorthWest.Longitude && gr.Latitude >= bounds.SouthEast.Latitude && gr.Longitude >= bounds.SouthEast.Longitude).OrderBy(x => x.ReadingId).ForEach(x => { returnList.Add(EntityToVO(x)); });
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return returnList;
        }

        /// <summary>
        /// Lookup, copy and save all happen on one context here. A missing row is inserted when
        /// ensureCreated is set; otherwise the untracked placeholder makes SaveChanges write
        /// nothing and the call returns false.
        /// </summary>
        private bool UpdateSecondaryReading(ref GPSReadingVO gpsReadingVo, int flag = 0, bool ensureCreated = true)
        {
            var context = Container.Resolve<BOBDbContext>();
            var readingTime = gpsReadingVo.ReadingTime;
            var gsi = context.SecondaryGpsReading.FirstOrDefault(gr => gr.ReadingTime == readingTime) ?? new EFCore.SecondaryGpsReading();
            try
            {
                if (ensureCreated && gsi.ReadingId == 0)
                {
                    return CreateSecondaryGPSReading(ref gpsReadingVo, flag);
                }

                gsi.Latitude = gpsReadingVo.Latitude;
                gsi.Longitude = gpsReadingVo.Longitude;
                gsi.FixQuality = gpsReadingVo.FixQuality;
                gsi.FishLatitude = gpsReadingVo.FishLatitude;
                gsi.FishLongitude = gpsReadingVo.FishLongitude;
                gsi.SystemTime = gpsReadingVo.SystemTime;
                gsi.Flag = flag;
                gsi.Modified = DateTime.UtcNow;
                return context.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Secondary counterpart of UpdatePrimaryGGAMetaDataAsync, with the same exact-time match
        /// and no insert.
        /// </summary>
        private async Task<bool> UpdateSecondaryGGAMetaDataAsync(GPSGGAReadingVO gpsReadingVo, int flag = 0)
        {
            try
            {
                var context = Container.Resolve<BOBDbContext>();
                var gpsReading = await context.SecondaryGpsReading.FirstOrDefaultAsync(x => x.ReadingTime == gpsReadingVo.ReadingTime);
                if (gpsReading == null)
                    return false;
                gpsReading.Flag = flag;
                gpsReading.FixQuality = gpsReadingVo.FixQuality;
                gpsReading.SatelliteCount = gpsReadingVo.SatelliteCount;
                gpsReading.HorizontalDilution = gpsReadingVo.HorizontalDilution;
                gpsReading.Altitude = gpsReadingVo.Altitude;
                gpsReading.AltitudeUnit = gpsReadingVo.AltitudeUnit;
                gpsReading.GeoidHeight = gpsReadingVo.GeoidHeight;
                gpsReading.GeoidHeightUnit = gpsReadingVo.GeoidHeightUnit;
                gpsReading.LastDgpsupdate = (int)gpsReadingVo.LastDGPSUpdate;
                gpsReading.DgpsstationId = gpsReadingVo.DGPSStationID;
                gpsReading.Modified = DateTime.UtcNow;
                return await context.SaveChangesAsync() > 0;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        #endregion Secondary Methods

        #region VO conversions

        /// <summary>
        /// Maps a main row to a VO; a null receiver latitude, longitude or fix quality becomes 0,
        /// while the fish coordinates are copied as they are. Flag and the GGA fields are not
        /// carried over.
        /// </summary>
        private static GPSReadingVO EntityToVO(EFCore.GpsReading gpsReading)
        {
            return new GPSReadingVO
            {
                ReadingId = gpsReading.ReadingId,
                ReadingTime = gpsReading.ReadingTime,
                SystemTime = gpsReading.SystemTime,
                Latitude = gpsReading.Latitude ?? 0.0d,
                Longitude = gpsReading.Longitude ?? 0.0d,
                FishLatitude = gpsReading.FishLatitude,
                FishLongitude = gpsReading.FishLongitude,
                FixQuality = gpsReading.FixQuality ?? 0
            };
        }

        /// <summary>
        /// Secondary row mapping; here the fish coordinates also default to 0 when null.
        /// </summary>
        private static GPSReadingVO EntityToVO(EFCore.SecondaryGpsReading gpsReading)
        {
            return new GPSReadingVO
            {
                ReadingId = gpsReading.ReadingId,
                ReadingTime = gpsReading.ReadingTime,
                SystemTime = gpsReading.SystemTime,
                Latitude = gpsReading.Latitude ?? 0.0d,
                Longitude = gpsReading.Longitude ?? 0.0d,
                FishLatitude = gpsReading.FishLatitude ?? 0.0d,
                FishLongitude = gpsReading.FishLongitude ?? 0.0d,
                FixQuality = gpsReading.FixQuality ?? 0
            };
        }

        /// <summary>
        /// Builds a new main-table row from a VO with the given flag and Modified set to the
        /// current UTC time; ReadingId is not set here, and the create routines read it back after
        /// the save.
        /// </summary>
        public static EFCore.GpsReading EntityFromVO(GPSReadingVO gpsReadingVo, int flag)
        {
            return new EFCore.GpsReading
            {
                ReadingTime = gpsReadingVo.ReadingTime,
                Latitude = gpsReadingVo.Latitude,
                Longitude = gpsReadingVo.Longitude,
                FixQuality = gpsReadingVo.FixQuality,
                FishLatitude = (gpsReadingVo.FishLatitude),
                FishLongitude = (gpsReadingVo.FishLongitude),
                SystemTime = gpsReadingVo.SystemTime,
                Flag = flag,
                Modified = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// GGA variant that also fills satellite count, horizontal dilution, altitude, geoid height
        /// and the DGPS fields.
        /// </summary>
        private static EFCore.GpsReading EntityFromVO(GPSGGAReadingVO gpsReading, int flag)
        {
            return new EFCore.GpsReading
            {
                ReadingTime = gpsReading.ReadingTime,
                Latitude = (gpsReading.Latitude),
                Longitude = (gpsReading.Longitude),
                FixQuality = gpsReading.FixQuality,
                SatelliteCount = gpsReading.SatelliteCount,
                HorizontalDilution = gpsReading.HorizontalDilution,
                Altitude = gpsReading.Altitude,
                AltitudeUnit = gpsReading.AltitudeUnit,
                GeoidHeight = gpsReading.GeoidHeight,
                GeoidHeightUnit = gpsReading.GeoidHeightUnit,
                LastDgpsupdate = (int)gpsReading.LastDGPSUpdate,
                DgpsstationId = gpsReading.DGPSStationID,
                FishLatitude = (gpsReading.FishLatitude),
                FishLongitude = (gpsReading.FishLongitude),
                SystemTime = gpsReading.SystemTime,
                Flag = flag,
                Modified = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// Builds a SecondaryGpsReading row with position, fix quality, flag and Modified; no GGA
        /// fields are set at creation.
        /// </summary>
        private static EFCore.SecondaryGpsReading SecondaryReadingFromVO(GPSReadingVO gpsReadingVo, int flag)
        {
            return new EFCore.SecondaryGpsReading
            {
                ReadingTime = gpsReadingVo.ReadingTime,
                Latitude = gpsReadingVo.Latitude,
                Longitude = gpsReadingVo.Longitude,
                FixQuality = gpsReadingVo.FixQuality,
                FishLatitude = gpsReadingVo.FishLatitude,
                FishLongitude = gpsReadingVo.FishLongitude,
                SystemTime = gpsReadingVo.SystemTime,
                Flag = flag,
                Modified = DateTime.UtcNow
            };
        }

        #endregion VO conversions

        //MONITORING/SURVEILLANCE

        public static DateTime GetLastModifiedTime()
        {
            // Returns the newest Modified stamp of the main table. Modified is a plain DateTime,
            // so Max over an empty table throws in EF Core; that and any other error are written
            // to the console and the current UTC time is returned instead.
            var context = Container.Resolve<EFCore.BOBDbContext>();
            try
            {
                return context.GpsReading.Max(x => x.Modified);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return DateTime.UtcNow;
        }

        /// <summary>
        /// Rewrites only the fish coordinates of the given main readings inside one transaction.
        /// Each reading is attached as a stub holding just ReadingId and ReadingTime, and only the
        /// properties set after Attach are detected as changed, so the other columns are not
        /// overwritten. Cancellation through bgw or any error rolls back every batch already saved
        /// and returns false.
        /// </summary>
        public bool UpdateFishPositions(List<GPSReadingVO> readingVOs, Action<int> reportProgress, BackgroundWorker bgw)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var transaction = context.Database.BeginTransaction();
            try
            {
                // Saves happen at i = 0, 1000, 2000 and so on, and at the last index; with 2500
                // readings that is at 0, 1000, 2000 and 2499. Clearing the tracker after each save
                // keeps it small and lets later stubs attach without clashing with ones already
                // tracked.
                int saveInterval = 1000;

                for (var i = 0; i < readingVOs.Count; i++)
                {
                    var readingVO = readingVOs[i];
                    //Track the change
                    var efGpsReading = new EFCore.GpsReading
                    {
                        ReadingTime = readingVO.ReadingTime,
                        ReadingId = readingVO.ReadingId
                    };
                    context.GpsReading.Attach(efGpsReading);
                    //Update the location
                    efGpsReading.FishLatitude = (readingVO.FishLatitude);
                    efGpsReading.FishLongitude = (readingVO.FishLongitude);
                    efGpsReading.Modified = DateTime.UtcNow;
                    // Checked after the stub is changed but before any save, so the throw ends in
                    // the rollback of everything saved so far.
                    if (bgw.CancellationPending)
                    {
                        throw new OperationCanceledException();
                    }

                    //Save changes periodically
                    if (i % saveInterval == 0 || i == readingVOs.Count - 1)
                    {
                        context.SaveChanges();
                        context.ChangeTracker.Clear();
                        // Progress is the share of the list reached, truncated: at i = 1000 of
                        // 2500 readings it reports 40, and the final save at 2499 reports 99.
                        reportProgress((int)(i * 100d / readingVOs.Count));
                    }
                }

                // Nothing is committed until every batch has been saved.
                transaction.Commit();
                sw.Stop();
            }
            catch (OperationCanceledException)
            {
                transaction.Rollback();
                return false;
            }
            catch (Exception)
            {
                transaction.Rollback();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid here means a nonzero fix quality with Flag 0, or any row whose Flag is null
        /// whatever its fix quality; an empty table returns null at once.
        /// </summary>
        public GPSReadingVO GetLastValidReading()
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            if (!context.GpsReading.Any())
                return null;
            try
            {
                // This takes the latest reading that passes the filter. If none does,
                // FirstOrDefault yields null and the method ends with null through the catch.
                return EntityToVO(context.GpsReading.Where(gr => (gr.FixQuality != 0 && gr.Flag == 0) || gr.Flag == null).OrderByDescending(gr => gr.ReadingTime).FirstOrDefault());
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Takes up to n main rows, all of them or only those with nonzero FixQuality when validFix
        /// is set. No ordering is applied, so which rows come back is left to the database; errors
        /// are printed to the console and leave the list as far as it got.
        /// </summary>
        public List<GPSReadingVO> FetchFirstNReadings(int n, bool validFix = false)
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var returnList = new List<GPSReadingVO>();
            try
            {
                context.GpsReading.Where(gr => !validFix || gr.FixQuality != 0).Take(n).ForEach(gr => { returnList.Add(EntityToVO(gr)); });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return returnList;
        }

        /// <summary>
        /// Returns the largest ReadingId of the chosen table, or 0 when the table is empty or the
        /// query fails; the Any check keeps Max from running on an empty table.
        /// </summary>
        public int FetchLastId(bool isMainGPS = true)
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            try
            {
                if (!isMainGPS)
                {
                    return context.SecondaryGpsReading.Any() ? context.SecondaryGpsReading.Max(x => x.ReadingId) : 0;
                }
                if (context.GpsReading.Any())
                {
                    return context.GpsReading.Max(x => x.ReadingId);
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return 0;
        }

        /// <summary>
        /// Bounds over valid main readings; if there are none, the default GeoBounds comes back
        /// unchanged.
        /// </summary>
        public static GeoBounds GetGeoBounds()
        {
            var boundary = new GeoBounds();
            GetBounds(ref boundary);
            return boundary;
        }

        /// <summary>
        /// Sets North and South to the highest and lowest receiver latitude and East and West to
        /// the highest and lowest longitude among rows with Flag 0 or null and nonzero FixQuality,
        /// one query each. Returns false with bounds untouched when no row qualifies, and false as
        /// well on a query failure; a null aggregate becomes 0.
        /// </summary>
        public static bool GetBounds(ref GeoBounds bounds)
        {
            // q is only a query here; it runs at Any and at each aggregate inside the try.
            var q = Container.Resolve<EFCore.BOBDbContext>().GpsReading.Where(g => (g.Flag == 0 || g.Flag == null) && g.FixQuality != 0);
            try
            {
                if (!q.Any())
                    return false;
                bounds.North = (q.Select(x => x.Latitude)).Max() ?? 0;
                bounds.South = (q.Select(x => x.Latitude)).Min() ?? 0;
                bounds.East = (q.Select(x => x.Longitude)).Max() ?? 0;
                bounds.West = (q.Select(x => x.Longitude)).Min() ?? 0;
            }
            catch (Exception e)
            {
                LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike GetBounds, this spans fish positions, not receiver positions, of valid main
        /// readings whose ReadingTime lies in the range, both ends included.
        /// </summary>
        public GeoBounds GetGeoBounds(DateRange range)
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            var boundary = new GeoBounds();
            var q = context.GpsReading.Where(gr => gr.ReadingTime >= range.Start && gr.ReadingTime <= range.End && (gr.Flag == 0 || gr.Flag == null ) && gr.FixQuality != 0  );
            try
            {
                var maxLat = (q.Select(x => x.FishLatitude)).Max();
                var minLat = (q.Select(x => x.FishLatitude)).Min();
                var maxLon = (q.Select(x => x.FishLongitude)).Max();
                var minLon = (q.Select(x => x.FishLongitude)).Min();
                // The box is given by two opposite corners: latitudes 10 to 12 and longitudes 20
                // to 25 give (12, 20) and (10, 25). On a failure the boundary holds whatever was
                // added before it.
                boundary.UpdateBounds(new GeoPoint(maxLat, minLon));
                boundary.UpdateBounds(new GeoPoint(minLat, maxLon));
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return boundary;
        }

        public double GetPathLength(DateRange range)
        {
            var distanceTravelled = 0.0;
            var geoCalc = Container.Resolve<IGeoCalculator>();
            GPSReadingVO lastReading = null;
            // The readings come from the main receiver, ordered by ReadingTime, so each segment
            // joins neighbours in time. Only readings inside the range, both ends included, count.
            foreach (var reading in ReadGPSReadings().Where(gr => range.Contains(gr.ReadingTime)))
            {
                if (lastReading != null)
                {
                    var distance = geoCalc.Distance(lastReading.ToGeoPoint(), reading.ToGeoPoint());

                    // A segment is added only when the distance is a number and the two readings
                    // are under 30 seconds apart, so gaps in logging add nothing. Readings at
                    // 10:00:00, 10:00:20 and 10:01:00 count only the first segment; lastReading
                    // still moves on, so the third reading starts the next segment.
                    if (!double.IsNaN(distance) &&
                        (reading.ReadingTime - lastReading.ReadingTime) < TimeSpan.FromSeconds(30))
                    {
                        distanceTravelled += distance;
                    }
                }

                lastReading = reading;
            }

            return distanceTravelled;
        }

        /// <summary>
        /// Returns the main readings closest before and after theTime: the latest with ReadingTime
        /// at or before it and the earliest after it, each with nonzero FixQuality and Flag exactly
        /// 0. Each becomes a GeoPlotPoint whose two positions are both the fish position.
        /// </summary>
        public List<GeoPlotPoint> GetFixesAroundTime(DateTime theTime)
        {
            // Each side is a one-row subquery, and the full outer join keeps a side even when the
            // other is empty. The ON test always holds because one time is at most theTime and the
            // other is after it, so two readings give one row. With readings at 09:59:58 and
            // 10:00:03 and theTime 10:00:00 the row carries both; after the last reading only the
            // prv columns are filled.
            string queryString =
                $" \r\n\t\t\tSELECT  \r\n\t\t\t prv.ReadingTime, prv.FishLatitude , prv.FishLongitude,\r\n\t\t\t nxt.ReadingTime, nxt.FishLatitude , nxt.FishLongitude\r\n\t\t\tFROM\r\n\t\t\t  ( SELECT TOP 1 \r\n\t\t\t\t\tReadingTime, FishLatitude , FishLongitude\r\n\t\t\t\tFROM GpsReading\r\n\t\t\t\tWHERE ReadingTime <= '{theTime.ToSqlString(true)}'\r\n\t\t\t\t\t  AND FixQuality <> 0\r\n\t\t\t\t\t  AND Flag = 0\r\n\t\t\t\tORDER BY ReadingTime DESC\r\n\t\t\t  ) AS prv\r\n\r\n\t\t\t  FULL OUTER JOIN\r\n\r\n\t\t\t  ( SELECT TOP 1 \r\n\t\t\t\t\tReadingTime, FishLatitude , FishLongitude\r\n\t\t\t\tFROM GpsReading\r\n\t\t\t\tWHERE ReadingTime >  '{theTime.ToSqlString(true)}'\r\n\t\t\t\t\t  AND FixQuality <> 0\r\n\t\t\t\t\t  AND Flag = 0\r\n\t\t\t\tORDER BY ReadingTime ASC\r\n\t\t\t  ) AS nxt\r\n\t\t\t  ON prv.ReadingTime <> nxt.ReadingTime\r\n\t\t\t   ";
            using (var connection = BOBDBConnection.GetDBConnection())
            {
                var returnList = new List<GeoPlotPoint>();

                var data = SQLUtils.ExecuteQuery(queryString, connection);
                // No row means no qualifying reading on either side, and the list stays empty.
                if (!data.HasRows || !data.Read())
                    return returnList;

                // Columns 0 to 2 are null when no reading lies at or before theTime.
                if (!data.IsDBNull(0))
                {
                    GeoPlotPoint point1 = new GeoPlotPoint(data.GetDateTime(0), data.GetDouble(1), data.GetDouble(2), data.GetDouble(1), data.GetDouble(2));
                    returnList.Add(point1);
                }

                // Columns 3 to 5 are null when no reading lies after theTime.
                if (!data.IsDBNull(3))
                {
                    GeoPlotPoint point2 = new GeoPlotPoint(data.GetDateTime(3), data.GetDouble(4), data.GetDouble(5), data.GetDouble(4), data.GetDouble(5));
                    returnList.Add(point2);
                }

                return returnList;
            }
        }

        /// <summary>
        /// Links each device reading to the first main GPS row at or after its ReadingTime by
        /// storing that row's ReadingId, or -1 when no GPS row is that late. For example, GPS rows
        /// at 10:00:00 and 10:00:01 and a device reading at 10:00:00.5 give the 10:00:01 row, while
        /// a device reading at 10:00:02 gets -1. One GPS query runs per device reading, all links
        /// are saved together at the end, and errors are not caught here.
        /// </summary>
        public void RejoinMagAndGpsReadings()
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            if (context.DeviceReading == null || context.GpsReading == null)
            {
                return;
            }
            //get all the reading; they are loaded first, so the query below runs on a free connection
            foreach (var readingVO in context.DeviceReading.ToList())
            {
                var magTime = readingVO.ReadingTime ;
                //find the first location at or after the reading time
                var gps = context.GpsReading.OrderBy(x => x.ReadingTime).FirstOrDefault(x => x.ReadingTime >= magTime);
                if(gps == null)
                {
                    readingVO.GpsReadingId = -1;
                    continue;
                }
              readingVO.GpsReadingId = gps.ReadingId;
            }
            context.SaveChanges();
        }

        public static int GetZoneOfFirstValidReading()
        {
            var context = Container.Resolve<EFCore.BOBDbContext>();
            // This returns 0 when there is no valid reading; otherwise it gives the zone of the
            // fish position of the earliest unflagged, nonzero-quality fix.
            var first = context.GpsReading.Where(g => (g.Flag == 0 || g.Flag == null) && g.FixQuality != 0).OrderBy(g => g.ReadingTime).FirstOrDefault();
            if (first != null)
            {
                return EntityToVO(first).ToFishGeoPoint().Zone;
            }

            return 0;
        }
    }
}
