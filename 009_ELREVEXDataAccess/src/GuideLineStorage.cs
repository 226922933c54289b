/*
 * Stores guide lines through the EF Core context resolved from the Unity container, converting
 * between GuideLineVO objects and GuideLine entities in both directions. Each public method
 * resolves its own context, finds or builds the entities, calls SaveChanges and reports success as
 * whether at least one row changed. Exceptions caught here are passed to LogException and turned
 * into false or a list, except in FetchFirstNReadings, which writes them to the console. A line
 * belongs to a grid only through its GridId, which DeleteGridGuideLines uses to remove every line
 * of one grid.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ELREVEX.DataAccess
{
    public class GuideLineStorage : StorageBase
    {
        public GuideLineStorage(IUnityContainer container) 
            : base(container) 
        {
          
        }

        /// <summary>
        /// Unlike the overload below, this one does not write the Id generated on insert back into
        /// the VO.
        /// </summary>
        public bool CreateGuideLine(ref GuideLineVO guideLineVo)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            try
            {
                context.GuideLine.Add(this.EntityFromVO(guideLineVo));

                int changed = context.SaveChanges();

                // Adding one line saves one row, so a successful insert gives changed = 1 and
                // returns true.
                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return false;
        }

        public bool CreateGuideLine(GuideLineVO guideLineVo)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            try
            {
                var newGuideline = this.EntityFromVO(guideLineVo);

                context.GuideLine.Add(newGuideline);

                int changed = context.SaveChanges();

                // The database assigns the entity's Id during SaveChanges, so it can only be
                // copied to the VO after a successful save.
                guideLineVo.Id = newGuideline.Id;

                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return false;
        }

        public List<GuideLineVO> ReadGuideLines()
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();
            List<GuideLineVO> returnList = new List<GuideLineVO>();

            try
            {
                // If conversion or enumeration throws partway, the entries converted so far are
                // still returned after logging.
                context.GuideLine.ForEach(x =>
                {
                    returnList.Add(this.EntityToVO(x));
                });
            }
            catch (Exception ex)
            {
                LogException(ex);
            } 

            return returnList;
        }

        /// <summary>
        /// Return a no of guide lines
        /// </summary>
        public List<GuideLineVO> FetchFirstNReadings(int n)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();
            List<GuideLineVO> returnList = new List<GuideLineVO>();

            try
            {
                // With n = 0 the result is an empty list; on an exception, whatever was collected
                // before it is returned.
                context.GuideLine.Take(n).ForEach(gr =>
                {
                    returnList.Add(this.EntityToVO(gr));
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return returnList;
        }

        /// <summary>
        /// Updates a Guidline. 
        /// </summary>
        /// <param name="guideLineVo"></param>
        /// <returns></returns>
        public bool Update(GuideLineVO guideLineVo)
        {
             BOBDbContext context = Container.Resolve<BOBDbContext>();

            // get existing guideline
            GuideLine guideLine = context.GuideLine.FirstOrDefault(x => x.Id == guideLineVo.Id);

            // item not defined
            if (guideLine == null) return false;

            // Every field except Id is overwritten; if all values already match, change tracking
            // finds nothing to save, so SaveChanges returns 0 and the method returns false without
            // any error.
            guideLine.LineName = guideLineVo.LineName;
            guideLine.StartLatitude = guideLineVo.StartLatitude;
            guideLine.StartLongitude = guideLineVo.StartLongitude;
            guideLine.EndLatitude = guideLineVo.EndLatitude;
            guideLine.EndLongitude = guideLineVo.EndLongitude;
            guideLine.GridId = guideLineVo.GridId;
            guideLine.IsTie = guideLineVo.IsTie;

            // Only the save is inside the try; an exception from the lookup above propagates to
            // the caller.
            try
            {
                int changed = context.SaveChanges();
                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // Reached only after a save exception, so a failed update reports false.
            return false;
        }

        public bool Delete(GuideLineVO guidelineVO)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            // get existing guideline
            GuideLine guideLine = context.GuideLine.FirstOrDefault(x => x.Id == guidelineVO.Id);

            // A VO whose Id matches no row returns false before anything is removed or saved.
            if (guideLine == null) return false;
            
            try
            {
                context.GuideLine.Remove(guideLine);
                int changed = context.SaveChanges();

                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        public bool DeleteAll()
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            try
            {
                // Removes every row in the set; on an empty table SaveChanges returns 0, so the
                // result is false.
                context.GuideLine.RemoveRange(context.GuideLine);

                int changed = context.SaveChanges();

                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        public bool DeleteGridGuideLines(int gridId)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            try
            {
                // The query is not run until RemoveRange enumerates it; a grid with no lines gives
                // changed = 0 and returns false.
                IQueryable<GuideLine> linesToRemove = context.GuideLine.Where(x => x.GridId == gridId);
                context.GuideLine.RemoveRange(linesToRemove);

                int changed = context.SaveChanges();

                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a guideline entity from VO.
        /// </summary>
        /// <param name="guideLineVo"></param>
        /// <returns></returns>
        private GuideLine EntityFromVO(GuideLineVO guideLineVo)
        {
            // Id is left unset so the database generates it when the entity is inserted.
            return new GuideLine()
            {
                LineName = guideLineVo.LineName,
                StartLatitude = guideLineVo.StartLatitude,
                StartLongitude = guideLineVo.StartLongitude,
                EndLatitude = guideLineVo.EndLatitude,
                EndLongitude = guideLineVo.EndLongitude,
                GridId = guideLineVo.GridId,
                IsTie = guideLineVo.IsTie
            };
        }

        /// <summary>
        /// Converts from EFCore Guideline to VO
        /// </summary>
        /// <param name="guideLine"></param>
        /// <returns></returns>
        private GuideLineVO EntityToVO(GuideLine guideLine)
        {
            // GetValueOrDefault turns a null GridId into 0 and a null IsTie into false, so a line
            // stored without a grid reads back with GridId 0.
            return new GuideLineVO()
            {
                Id = guideLine.Id,
                GridId = guideLine.GridId.GetValueOrDefault(),
                LineName = guideLine.LineName,
                StartLatitude = guideLine.StartLatitude,
                StartLongitude = guideLine.StartLongitude,
                EndLatitude = guideLine.EndLatitude,
                EndLongitude = guideLine.EndLongitude,
                IsTie = guideLine.IsTie.GetValueOrDefault()
            };
        }
    }
    
}
