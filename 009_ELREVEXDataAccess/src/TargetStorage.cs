/*
 * Stores targets in the Target table, with static methods to create, read in start-time order,
 * update and delete them, one at a time or all at once. Each method resolves a BOBDbContext from
 * the shared container. TargetFromVO resolves its own context and either loads the row matching
 * the VO's Id or makes a new Target, then copies the VO's values onto it; Create and Delete pass
 * that entity to a second context. Writes return true only when SaveChanges reports at least one
 * affected row, and caught exceptions are logged and shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure.ExtensionMethods;
using Unity;

namespace ELREVEX.DataAccess
{
    public class TargetStorage : StorageBase
    {
        #region Constructor

        public TargetStorage(IUnityContainer container) : base(container)
        {
        }

        #endregion Constructor

        #region Create

        /// <summary>
        /// Acts as an upsert: a VO whose Id matches an existing row updates that row, and any other
        /// VO inserts a new one.
        /// </summary>
        public static bool Create(TargetVO vo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var target = TargetFromVO(vo);

            if (target == null)
                return false;

            try
            {
                // TargetFromVO finds the row through another context; Update marks a found row
                // Modified and a new Target, whose key is unset, Added.
                context.Target.Update(target);
                if (context.SaveChanges() > 0)
                {
                    // After a save, the key generated for an inserted target, or the existing key,
                    // is copied back into the VO.
                    vo.Id = target.Id;
                    return true;
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }

        #endregion Create

        #region Read

        public static List<TargetVO> ReadAll()
        {
            var context = Container.Resolve<BOBDbContext>();
            var returnList = new List<TargetVO>();
            try
            {
                // Targets are returned in start-time order, converted with TargetToVO; if an
                // exception is caught, whatever was added before it is returned.
                context.Target.OrderBy(x => x.StartTime).ForEach(x => { returnList.Add(TargetToVO(x)); });
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return returnList;
        }

        #endregion Read

        #region Update

        /// <summary>
        /// Edits a row tracked by this context, so EF saves only the properties whose values
        /// changed; if nothing differs, no row is written and the result is false.
        /// </summary>
        public static bool Update(TargetVO vo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var target = context.Target.FirstOrDefault(x => x.Id == vo.Id);

            if (target == null)
                return false;

            try
            {
                target.Name = vo.Name;
                target.StartTime = vo.Start;
                target.EndTime = vo.End;
                target.Notes = vo.Notes;
                target.TargetTime = vo.TargetTime;

                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }

        #endregion Update

        #region Delete

        public static bool Delete(TargetVO vo)
        {
            var context = Container.Resolve<BOBDbContext>();
            // The entity to remove comes from TargetFromVO, which loads it through another context
            // and copies the VO's values onto it.
            var target = TargetFromVO(vo);

            try
            {
                context.Target.Remove(target);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Marks every row in the table for removal; on an empty table SaveChanges affects zero
        /// rows, so the result is false.
        /// </summary>
        public static bool DeleteAll()
        {
            var context = Container.Resolve<BOBDbContext>();
            var target = context.Target;

            try
            {
                context.Target.RemoveRange(target);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }

        #endregion Delete

        #region Conversion Methods

        private static Target TargetFromVO(TargetVO vo)
        {
            var context = Container.Resolve<BOBDbContext>();
            // When no row has the VO's Id, a new Target with an unset key is returned, which
            // callers save as an insert.
            var target = context.Target.FirstOrDefault(x => x.Id == vo.Id) ?? new Target();
            target.Name = vo.Name;
            target.StartTime = vo.Start;
            target.EndTime = vo.End;
            target.Notes = vo.Notes;
            target.TargetTime = vo.TargetTime;

            return target;
        }

        private static TargetVO TargetToVO(Target target)
        {
            var context = Container.Resolve<BOBDbContext>();

            // A null start becomes DateTime.MinValue and a null end becomes DateTime.MaxValue, in
            // both the Start and End values and the DateRange; Location is always null.
            return new TargetVO
            {
                Start = target.StartTime ?? DateTime.MinValue,
                End = target.EndTime ?? DateTime.MaxValue,
                Notes = target.Notes,
                Id = target.Id,
                Name = target.Name,
                TargetTime = target.TargetTime,
                Location = null,
                DateRange = new DateRange(target.StartTime ?? DateTime.MinValue, target.EndTime ?? DateTime.MaxValue)
            };
        }

        #endregion Conversion Methods
    }
}
