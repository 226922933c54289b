/*
 * Maps survey lines between SurveyLineVO objects and the SurveyLines table through Entity
 * Framework, using static create, read-all, update and delete methods. Each method resolves a
 * BOBDbContext from the shared container, which is only set once a storage has been constructed.
 * Writes return true only when SaveChanges reports at least one affected row. Exceptions caught in
 * the try blocks are logged and shown to the user, and the method then returns false or the list
 * built so far.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.DataAccess.EFCore;
using Unity;

namespace ELREVEX.DataAccess
{
    public class SurveyLineStorage : StorageBase
    {
        #region Constructor

        public SurveyLineStorage(IUnityContainer container) : base(container)
        {
        }

        #endregion Constructor

        #region Write

        /// <summary>
        /// The VO is passed by ref so that, after a successful save, its Id can be set to the key
        /// the database generated for the new row.
        /// </summary>
        public static bool Create(ref SurveyLineVO surveyLineVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var entity = EntityFromVO(surveyLineVo);

            try
            {
                context.SurveyLines.Add(entity);
                if (context.SaveChanges() > 0)
                {
                    surveyLineVo.Id = entity.SurveyLineId;
                    return true;
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }
        #endregion Write

        #region Read

        public static List<SurveyLineVO> ReadAll()
        {
            var context = Container.Resolve<BOBDbContext>();
            List<SurveyLineVO> returnList = new List<SurveyLineVO>();

            try
            {
                // Rows are read in start-time order, and each one is converted with EntityToVO,
                // which maps null times to DateTime.MinValue.
                context.SurveyLines.OrderBy(x => x.StartDateTime).ForEach(x => { returnList.Add(EntityToVO(x)); });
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
        /// Returns false without writing anything when no row has the VO's Id; the lookup itself
        /// runs outside the try.
        /// </summary>
        public static bool Update(SurveyLineVO surveyLineVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var surveyLine = context.SurveyLines.FirstOrDefault(x => x.SurveyLineId == surveyLineVo.Id);
            if (surveyLine == null)
                return false;

            surveyLine.LineName = surveyLineVo.LineName;
            surveyLine.StartDateTime = surveyLineVo.Start;
            surveyLine.EndDateTime = surveyLineVo.End;

            try
            {
                // Update marks the whole tracked row as Modified, so the save writes every column
                // even when the values are unchanged.
                context.SurveyLines.Update(surveyLine);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            // Reached only after an exception was logged, and the result here is false.
            return false;
        }

        #endregion Update

        #region Delete

        public static bool Delete(SurveyLineVO surveyLineVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            // The lookup runs before the try, so if the query fails the exception reaches the
            // caller instead of being logged.
            var surveyLine = context.SurveyLines.FirstOrDefault(x => x.SurveyLineId == surveyLineVo.Id);
            if (surveyLine == null)
                return false;

            try
            {
                context.SurveyLines.Remove(surveyLine);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            // Reached only after an exception was logged, and the result here is false.
            return false;
        }
        #endregion Delete

        #region Convert Methods

        private static SurveyLineVO EntityToVO(SurveyLines surveyLine)
        {
            // Null start or end times become DateTime.MinValue, and each stored latitude and
            // longitude pair becomes a GeoPoint.
            return new SurveyLineVO(surveyLine.SurveyLineId, surveyLine.LineName, surveyLine.StartDateTime ?? DateTime.MinValue, surveyLine.EndDateTime ?? DateTime.MinValue)
            {
                StartPosition = new GeoPoint(surveyLine.StartLatitude, surveyLine.StartLongitude),
                EndPosition = new GeoPoint(surveyLine.EndLatitude, surveyLine.EndLongitude)
            };
        }

        public static SurveyLines EntityFromVO(SurveyLineVO surveyLineVo)
        {
            // Only the name and times are copied; the key is left unset for the database to
            // generate, and no latitude or longitude is written.
            return new SurveyLines
            {
                LineName = surveyLineVo.LineName,
                StartDateTime = surveyLineVo.Start,
                EndDateTime = surveyLineVo.End
            };
        }

        #endregion Convert Methods
    }
}
