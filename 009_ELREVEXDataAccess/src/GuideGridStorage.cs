using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.DataAccess
{
    /// <summary>
    /// Persists guide grids through a context resolved from the container on every call, so each
    /// method works on whatever context instance the container hands out.
    /// </summary>
    public class GuideGridStorage : StorageBase
    {
        public GuideGridStorage(IUnityContainer container) 
            : base(container)
        {

        }

        /// <summary>
        /// Creates a new table entry from the passed VO. Does not prevent multiple entries with same names etc. 
        /// </summary>
        /// <param name="guideGrid"></param>
        /// <returns></returns>
        public int CreateGuideGrid(GuideGridVO guideGrid)
        {
            // EntityFromVO resolves its own context; if the container returns a different
            // instance, an existing grid found there is added here as a new entity.
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            // creates a new EFCore entity from the VO
            GuideGrid storageGuideGrid = EntityFromVO(guideGrid);

            // Add new grid to the context
            context.GuideGrid.Add(storageGuideGrid);

            try
            {
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Every failure is logged and NoGridId is returned, since no grid was saved.
                LogException(ex);
                return GuideGridVO.NoGridId;
            }
         
            // The Id is assigned by the database on save.
            return storageGuideGrid.Id;
            
        }

        /// <summary>
        /// Reading a guide grid as per requested id. 
        /// </summary>
        /// <param name="gridId">Unique id to lookup specific guidegrid.</param>
        /// <returns>GuideGridVO representing the data.</returns>
        public GuideGridVO ReadGuideGrid(int gridId)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            // get offline data. Lookup the exiting grid with the id given. 
            GuideGrid guideGrid = context.GuideGrid.FirstOrDefault(x => x.Id == gridId);

            // A missing grid yields an empty VO rather than null, so callers must check its Id to
            // tell "not found" apart.
            if (guideGrid == null) return new GuideGridVO();

            // convert the gridId record to a GuideGridVO
            return EntityToVO(guideGrid);
        }

        /// <summary>
        /// Fetches all guide grids.
        /// </summary>
        /// <returns>List of GuideGridVO</returns>
        public List<GuideGridVO> ReadGuideGrids()
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();
            List<GuideGridVO> returnList = new List<GuideGridVO>();

            // Enumerates the whole table; an empty table gives an empty list, never null.
            context.GuideGrid.ForEach(x =>
            {
                returnList.Add(EntityToVO(x));
            });

            return returnList;
        }

        /// <summary>
        /// Deletes a grid from the table if exists. If no row found in tabe will return false.
        /// </summary>
        /// <param name="glGridVo">the grid to be deleted from the table</param>
        /// <returns>True if delete sucessful.</returns>
        public bool Delete(GuideGridVO glGridVo)
        {
            // Only the Id of the VO is used; its other fields are ignored.
            return Delete(glGridVo.Id);
        }
        
        /// <summary>
        /// Deletes a grid from the table if exists. If no row found in tabe will return false. 
        /// </summary>
        /// <param name="gridId"></param>
        /// <returns></returns>
        public bool Delete(int gridId)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            // get existing grid
            GuideGrid guideGrid = context.GuideGrid.FirstOrDefault(x => x.Id == gridId);

            // Returns false for an unknown id without touching the database further.
            if (guideGrid == null) return false;
            
            try
            {
                context.GuideGrid.Remove(guideGrid);
                int changed = context.SaveChanges();

                // True only when the save reported at least one affected row.
                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes all guide grids. 
        /// </summary>
        public bool DeleteAll()
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            try
            {
                // Loads every grid into the context before removal; guide lines are not removed
                // here and must be deleted separately if needed.
                context.GuideGrid.RemoveRange(context.GuideGrid);

                int changed = context.SaveChanges();
                // Returns false when the table was already empty, since nothing changed.
                return (changed > 0);

            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies every editable field onto the tracked entity; the Id is the lookup key and is
        /// never changed.
        /// </summary>
        public bool Update(GuideGridVO grid)
        {        
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            GuideGrid guideGrid = context.GuideGrid.FirstOrDefault(x => x.Id == grid.Id);

            // Unknown id returns false and nothing is saved.
            if (guideGrid == null) return false;

            guideGrid.Name = grid.Name;
            // Start is dereferenced, so a VO without a Start throws here, outside the try block.
            guideGrid.StartLatitude = grid.Start.Latitude;
            guideGrid.StartLongitude = grid.Start.Longitude;
            guideGrid.LineSpacing = grid.LineSpacing;
            guideGrid.TieSpacing = grid.TieSpacing;
            guideGrid.Width = grid.Width;
            guideGrid.Height = grid.Height;
            guideGrid.Bearing = grid.Bearing;

            try
            {
                int changed = context.SaveChanges();
                // False when the values were already identical, because no rows change.
                return (changed > 0);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Converts From EFCore guide grid to VO
        /// </summary>
        /// <param name="guideGrid"></param>
        /// <returns></returns>
        private GuideGridVO EntityToVO(GuideGrid guideGrid)
        {
            // Rebuilds Start as a GeoPoint from the two stored coordinates.
            return new GuideGridVO()
            {
                Id = guideGrid.Id,
                Name = guideGrid.Name,
                LineSpacing = guideGrid.LineSpacing,
                Start = new GeoPoint(guideGrid.StartLatitude, guideGrid.StartLongitude),
                Bearing = guideGrid.Bearing,
                TieSpacing = guideGrid.TieSpacing,                
                Width = guideGrid.Width,
                Height = guideGrid.Height,
            };
        }

        /// <summary>
        /// Returns the stored EFCore guide grid with the VO's id, or a new one generated from the VO if none exists.
        /// </summary>
        /// <returns></returns>
        private GuideGrid EntityFromVO(GuideGridVO guideGridVO)
        {
            BOBDbContext context = Container.Resolve<BOBDbContext>();

            var existingGuideGrid = context.GuideGrid.FirstOrDefault(x => x.Id == guideGridVO.Id);

            // A new entity gets no Id, so the database assigns one on save.
            if (existingGuideGrid == null)
            { 
                existingGuideGrid = new GuideGrid()
                {
                    Name = guideGridVO.Name,
                    StartLatitude = guideGridVO.Start.Latitude,
                    StartLongitude = guideGridVO.Start.Longitude,
                    LineSpacing = guideGridVO.LineSpacing,
                    TieSpacing = guideGridVO.TieSpacing,                            
                    Width = guideGridVO.Width,
                    Height = guideGridVO.Height,
                    Bearing = guideGridVO.Bearing,        
                };
            }

            return existingGuideGrid;
        }

    }
}
