/*
 * Keeps layback change records in the Layback table, translating between LaybackChangeVO and the
 * Layback entity in both directions. All methods are static. Apart from the CreateLaybackChange
 * overload that takes a context, each resolves its own BOBDbContext from the shared container.
 * Deletion is soft: a Deleted timestamp is set, and the two read methods split rows on whether
 * that timestamp is null. Database errors are logged and turned into false, an empty list or null,
 * except where a lookup runs before the try block.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ELREVEX.DataAccess.Storages
{
    public class LaybackStorage : StorageBase
    {
        public LaybackStorage(IUnityContainer container) : base(container)
        {
        }

        public static bool CreateLaybackChange(ref LaybackChangeVO laybackChangeVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            return CreateLaybackChange(ref laybackChangeVo, context);
        }

        /// <summary>
        /// A null Created is set to the current UTC time on the passed change itself before
        /// mapping. Success means SaveChanges reported at least one written row. Add runs outside
        /// the try, so an exception from it reaches the caller.
        /// </summary>
        public static bool CreateLaybackChange(ref LaybackChangeVO laybackChangeVo, BOBDbContext context)
        {
            laybackChangeVo.Created ??= DateTime.UtcNow;

            var laybackEntity = EntityFromVO(laybackChangeVo);
            laybackEntity.Created = laybackChangeVo.Created;
            context.Layback.Add(laybackEntity);
            try
            {
                var count = context.SaveChanges();
                if (count > 0)
                    return true;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        public static List<LaybackChangeVO> ReadLaybackChanges()
        {
            var context = Container.Resolve<BOBDbContext>();
            var returnList = new List<LaybackChangeVO>();
            try
            {
                // Returns live rows with the oldest ChangeTime first. A failure while the query
                // runs is only logged and leaves the list empty or partly filled.
                context.Layback
                    .OrderBy(lb=>lb.ChangeTime)
                    .Where(lb => lb.Deleted == null)
                    .ForEach(lb => { returnList.Add(EntityToVO(lb)); });
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return returnList;
        }

        public static List<LaybackChangeVO> ReadDeletedLaybackChanges()
        {
            var context = Container.Resolve<BOBDbContext>();
            var returnList = new List<LaybackChangeVO>();
            try
            {
                context.Layback
                    .OrderBy(lb => lb.ChangeTime)
                    .Where(lb => lb.Deleted != null)
                    .ForEach(lb => { returnList.Add(EntityToVO(lb)); });
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return returnList;
        }

        /// <summary>
        /// Stamps every row, soft-deleted ones included, with the same time. EF Core only counts
        /// rows whose value actually changed, so an empty table, or one already holding this exact
        /// time, returns false.
        /// </summary>
        public static bool SetApplied(DateTime timeApplied)
        {
            var context = Container.Resolve<BOBDbContext>();
            try
            {
                foreach (var lb in context.Layback)
                {
                    lb.Applied = timeApplied;
                }
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        public static DateTime? ReadLastLaybackApplied()
        {
            var context = Container.Resolve<BOBDbContext>();
            try
            {
                // Ascending order followed by the last element gives the row with the greatest
                // Applied value. An empty table gives null.
                var lb = context.Layback.OrderBy(x => x.Applied).LastOrDefault();
                return lb?.Applied;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return default;
        }

        /// <summary>
        /// Overwrites every stored field from the VO, including Created, Deleted and Applied, so
        /// the VO must carry the full current state. With setModifiedTimestamp false and nothing
        /// differing, SaveChanges writes no row and the result is false. The lookup sits outside
        /// the try, so its failures propagate.
        /// </summary>
        public static bool UpdateLaybackChange(LaybackChangeVO vo, bool setModifiedTimestamp = true)
        {
            var context = Container.Resolve<BOBDbContext>();
            var existing = context.Layback.FirstOrDefault(x => x.Id == vo.Id);
            if (existing is null)
                return false;
            try
            {
                existing.ChangeTime = vo.ChangeTime;
                existing.Distance = vo.Distance;
                existing.Offset = vo.Offset;
                existing.Modified = setModifiedTimestamp ? DateTime.UtcNow : vo.Modified;
                existing.Created = vo.Created;
                existing.Deleted = vo.Deleted;
                existing.Applied = vo.Applied;
                existing.Notes = vo.Notes;
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }

            return false;
        }

        public static bool DeleteLaybackChange(LaybackChangeVO vo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var existing = context.Layback.FirstOrDefault(x => x.Id == vo.Id);
            try
            {
                if (existing != null)
                {
                    // Deleting an already deleted change moves its Deleted time to now instead of
                    // keeping the first one.
                    existing.Deleted = DateTime.UtcNow;
                    return context.SaveChanges() > 0;
                }
            }
            catch (Exception e)
            {
                LogException(e, true);
            }

            return false;
        }

        private static Layback EntityFromVO(LaybackChangeVO laybackChangeVo)
        {
            var entity = new Layback
            {
                ChangeTime = laybackChangeVo.ChangeTime,
                Offset = laybackChangeVo.Offset,
                Distance = laybackChangeVo.Distance,
                Created = laybackChangeVo.Created,
                Deleted = laybackChangeVo.Deleted,
                Modified = laybackChangeVo.Modified,
                Applied = laybackChangeVo.Applied,
                Notes = laybackChangeVo.Notes
            };
            // An Id left at its default is not copied, so EF Core sees the key as unset and a new
            // row can be given one.
            if (laybackChangeVo.Id != default)
                entity.Id = laybackChangeVo.Id;
            return entity;
        }

        private static LaybackChangeVO EntityToVO(Layback laybackChange)
        {
            return new LaybackChangeVO
            {
                Id = laybackChange.Id,
                ChangeTime = laybackChange.ChangeTime,
                Distance = laybackChange.Distance,
                Offset = laybackChange.Offset,
                Created = laybackChange.Created,
                Deleted = laybackChange.Deleted,
                Modified = laybackChange.Modified,
                Applied = laybackChange.Applied,
                Notes = laybackChange.Notes
            };
        }
    }
}
