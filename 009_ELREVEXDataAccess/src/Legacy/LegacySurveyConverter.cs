using System;
using System.IO;
using System.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.DataAccess.Legacy
{
    /// <summary>
    /// Brings the surveys of earlier BOB versions into the survey list: those kept on SQL Express
    /// and those kept on the legacy LocalDB instance. Each source is moved once; the settings in
    /// LegacyConnectionSettings record that it was done.
    /// </summary>
    public static class LegacySurveyConverter
    {
        public static bool IsMoveSurveysRequired()
        {
            return !LegacyConnectionSettings.ConvertedToLocalDB || !LegacyConnectionSettings.ConvertedTo2019Instance;
        }

        public static void MoveSurveyDatabases(IProgress<ProgressReportArgs> progress, CancellationToken token)
        {
            if (!LegacyConnectionSettings.ConvertedToLocalDB)
            {
                new SqlExpressToLocalDBConverter().MoveSurveyDatabases(progress, token);
            }

            if (!LegacyConnectionSettings.ConvertedTo2019Instance)
            {
                new LegacyLocalDBConverter().MoveSurveyDatabases(progress, token);
            }
        }

        /// <summary>
        /// Moves the surveys from the LocalDB instance earlier versions used.
        /// </summary>
        private class LegacyLocalDBConverter : SqlExpressToLocalDBConverter
        {
            public LegacyLocalDBConverter()
            {
                ConnectionString = $"data source={Path.Join(ConnectionSettings.ServerName, LocalDBController._legacyServerName)}; {ConnectionSettingsBase.DefaultConnectionArgs}";
            }
        }
    }
}
