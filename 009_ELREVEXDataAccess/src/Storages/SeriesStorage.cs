/*
 * Reads and writes Series entities directly, with no VO layer, through a BOBDbContext resolved per
 * call from the container. Listing all series also fills in an offset copied from the series' slot
 * when the series has none of its own. Updates first check for the row without tracking, then
 * attach the given object, and can fall back to creating it. Failures are logged and reported as
 * false.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace ELREVEX.DataAccess.Storages
{
    public class SeriesStorage : StorageBase
    {
        /// <summary>
        /// Passes the base class's static Container back to the base constructor.
        /// </summary>
        public SeriesStorage() : base(Container)
        {
        }

        public SeriesStorage(IUnityContainer container) : base(container)
        {
        }

        public bool Create(Series series)
        {
            var context = Container.Resolve<BOBDbContext>();
            context.Series.Add(series);
            try
            {
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        public Series? Read(int? seriesId)
        {
            if (!seriesId.HasValue)
                return null;
            var context = Container.Resolve<BOBDbContext>();
            // A null id returns null without a query. The result is untracked, so edits to it are
            // saved only by passing it to Update.
            return context.Series.AsNoTracking().FirstOrDefault(s => s.Id == seriesId.Value);
        }

        public List<Series> Read()
        {
            var context = Container.Resolve<BOBDbContext>();
            var seriesList = context.Series.AsNoTracking().ToList();
            foreach (var series in seriesList)
            {
                // Slot offsets are looked up only for series with no offset and a non-default
                // SlotId, with one query per such series. The series gets the result of Copy
                // rather than the slot's own reference.
                if (series.Offset == null && series.SlotId != default)
                {
                    var slot = context.Slot.AsNoTracking().FirstOrDefault(s => s.Id == series.SlotId);
                    if (slot?.Offset is not null)
                    {
                        series.Offset = slot.Offset.Copy();
                    }
                }
            }
            return seriesList;
        }

        public bool Update(Series series, bool createIfNotExists = false)
        {
            try
            {
                var context = Container.Resolve<BOBDbContext>();
                // The existence check is untracked so that the context is not already tracking
                // another instance with this key, which would make Update throw. Update marks the
                // whole object modified, and true is returned whatever count SaveChanges reports.
                var found = context.Series.AsNoTracking().FirstOrDefault(s => s.Id == series.Id);
                if (found is null)
                {
                    if (createIfNotExists)
                        return Create(series);
                    return false;
                }
                context.Update(series);
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        public bool UpdateOrCreate(Series series)
        {
            return Update(series, true);
        }

        public async Task<bool> DeleteAsync(int seriesId)
        {
            try
            {
                var context = Container.Resolve<BOBDbContext>();
                var found = context.Series.FirstOrDefault(s => s.Id == seriesId);
                if (found is null)
                    return false;
                context.Series.Remove(found);
                await context.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        public bool Delete(int seriesId)
        {
            try
            {
                var context = Container.Resolve<BOBDbContext>();
                var found = context.Series.FirstOrDefault(s => s.Id == seriesId);
                if (found is null)
                    return false;
                context.Series.Remove(found);
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }
    }
}
