/*
 * Reads and writes the survey header row of a database through Entity Framework, converting
 * between the Survey entity and SurveyVO. The methods treat the first Survey row as the survey, so
 * create, update and delete all act on a single header. Reads also attach the database name and a
 * count of magnetometer readings. One read overload first points the context at a named database
 * and picks the legacy or current readings table by schema number. Failures are handled
 * differently in each method: a message box, the shared logger, or console output.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using Unity;

namespace ELREVEX.DataAccess
{
    public class SurveyStorage : StorageBase
    {
        #region Constructor

        public SurveyStorage(IUnityContainer container) : base(container)
        {
        }

        #endregion Constructor

        #region Create

        public bool CreateSurvey(SurveyVO surveyVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var survey = EntityFromVO(surveyVo);

            // Add runs before the try, so only save failures reach the message box handler.
            context.Survey.Add(survey);
            try
            {
                return context.SaveChanges() > 0;
            }

            catch (Exception e)
            {
                // The error is shown directly in a WPF message box rather than passed to
                // LogException.
                System.Windows.MessageBox.Show("Error occurred while saving survey. \n[ " + e.Message + " ]");
            }

            return false;
        }
        #endregion Create

        #region Read

        /// <summary>
        /// Uses whichever database the resolved context already targets, and reads the header
        /// together with its database name and reading count.
        /// </summary>
        public SurveyVO ReadSurveyVO()
        {
            var context = Container.Resolve<BOBDbContext>();
            var survey = context.Survey.FirstOrDefault();
            var dbName = context.Database.GetDbConnection().Database;
            // The database name and reading count are queried even when no survey row exists, in
            // which case null is returned.
            var magReadingCount = context.DeviceReading.Count();

            if (survey == null) return null;

            return EntityToVO(survey, dbName, magReadingCount);
        }

        public SurveyVO ReadSurveyVO(string dbName)
        {
            SurveyVO returnVo = new SurveyVO();

            var context = Container.Resolve<BOBDbContext>();
            // Redirects the resolved context to the named database before any query runs, so every
            // later read in this method goes there.
            context.Database.SetConnectionString(BOBDBConnection.GetDatabaseConnectionString(dbName, false));
            // Projects only the header columns, which keeps the query limited to those columns.
            var query = context.Survey.Select(s => new { s.SurveyName, s.Location, s.StartDate, s.EndDate, s.Surveyor, s.Notes });

            var surveyHeader = query.FirstOrDefault();

            if (surveyHeader == null) return null;

            int magReadingCount = 0;
            // Schema numbers below 100 mark the older layout, whose readings live in
            // LegacyMagReadings and which is flagged as a BOB 4 survey.
            if (context.GetSchemaNumber() < 100)
            {
                magReadingCount = context.LegacyMagReadings.Count();
                returnVo.IsBob4Survey = true;
            }
            else
            {
                magReadingCount = context.DeviceReading.Count();
            }

            returnVo.SurveyName = surveyHeader.SurveyName;
            returnVo.Location = surveyHeader.Location;
            // A null start becomes SQLMinDate and a null end becomes SQLMaxDate, the same mapping
            // EntityToVO uses.
            returnVo.StartTime = surveyHeader.StartDate ?? SQLUtils.SQLMinDate;
            returnVo.EndTime = surveyHeader.EndDate ?? SQLUtils.SQLMaxDate;
            returnVo.Surveyor = surveyHeader.Surveyor;
            returnVo.Notes = surveyHeader.Notes;
            returnVo.DatabaseName = dbName;
            returnVo.MagReadingCount = magReadingCount;
            return returnVo;
        }

        #endregion Read

        #region Update

        /// <summary>
        /// The resolve and the lookup both sit inside the try, so any failure, including the save,
        /// is logged and returns false.
        /// </summary>
        public async Task<bool> UpdateSurveyAsync(SurveyVO surveyVo)
        {
            try
            {
                var context = Container.Resolve<BOBDbContext> ();
                // Updates the single survey row; if none exists a new Survey is added to the
                // context and filled in.
                var survey = context.Survey.FirstOrDefault();
                if (survey == null)
                {
                    survey = new Survey();
                    context.Survey.Add(survey);
                }
                survey.SurveyName = surveyVo.SurveyName;
                survey.Location = surveyVo.Location;
                // Times are passed through ToSqlDateTime(true) here, while EntityFromVO copies
                // them unchanged.
                survey.StartDate = surveyVo.StartTime.ToSqlDateTime(true);
                survey.EndDate = surveyVo.EndTime.ToSqlDateTime(true);
                survey.Surveyor = surveyVo.Surveyor;
                survey.Notes = surveyVo.Notes;

                await context.SaveChangesAsync();
                // True is returned once the save completes without an exception, even if no row
                // was actually changed.
                return true;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return false;
        }

        #endregion Update

        #region Delete

        /// <summary>
        /// Removes the first survey row, returns false when the table is empty, and returns true
        /// once SaveChanges returns without throwing.
        /// </summary>
        public bool DeleteSurvey(SurveyVO surveyVo)
        {
            var context = Container.Resolve<BOBDbContext>();
            var survey = context.Survey.FirstOrDefault();

            if (survey != null)
            {
                try
                {
                    context.Survey.Remove(survey);
                    context.SaveChanges();
                    return true;
                }
                catch (Exception e)
                {
                    // The exception is written to the console only; it is not logged and the user
                    // is not told.
                    Console.WriteLine(e);
                }
            }

            return false;
        }

        #endregion Delete

        #region Conversion Methods

        private SurveyVO EntityToVO(Survey survey, string dbName, int magReadingCount)
        {
            // Null dates map to SQLMinDate for the start and SQLMaxDate for the end; the name and
            // count come from the caller's separate queries.
            return new SurveyVO
            {
                SurveyName = survey.SurveyName,
                Location = survey.Location,
                StartTime = survey.StartDate ?? SQLUtils.SQLMinDate,
                EndTime = survey.EndDate ?? SQLUtils.SQLMaxDate,
                Surveyor = survey.Surveyor,
                Notes = survey.Notes,
                DatabaseName = dbName,
                MagReadingCount = magReadingCount
            };
        }

        private Survey EntityFromVO(SurveyVO vo)
        {
            // Start and end times are assigned directly, without ToSqlDateTime.
            return new Survey
            {
                SurveyName = vo.SurveyName,
                Location = vo.Location,
                StartDate = vo.StartTime,
                EndDate = vo.EndTime,
                Surveyor = vo.Surveyor,
                Notes = vo.Notes
            };
        }

        #endregion Conversion Methods
    }
}
