using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Data;
using System.Windows;
using ConnectionSettings = ELREVEX.Infrastructure.ConnectionSettings;
// ReSharper disable StringLiteralTypo

namespace ELREVEX.DataAccess
{
    public class BOBDBConnection
    {
        public const string NullDatabaseName = "Null_Survey2022";
        private static string _connectionString = string.Empty;
        private static string _connectedDatabaseName = string.Empty;
        private static string _serverInstance = string.Empty;
        private static bool _initialized = false;

        public static void Initialize()
        {
            if (!ConnectToNewestServerInstance())
            {
                //This creates and configurers a new SQL Server instance
                LocalDBController.InitNewestServerInstance();
            }

            //Now point to an empty database and delete it since
            //we don't want survey databases lying around
            _connectedDatabaseName = NullDatabaseName;
            // The connection string has to exist before BOBDbContext is created below, which
            // reads it through GetDBConnection.
            _connectionString = GetDatabaseConnectionString(_connectedDatabaseName);
            _initialized = true;
            // Uses the master connection because the null survey database cannot be dropped while
            // connected to it.
            var server = new Server(new ServerConnection(GetMasterDBConnection()));
            if (server.Databases.Contains(NullDatabaseName))
            {
                // Dropping it before Migrate means every start runs against a freshly created
                // empty database.
                server.KillDatabase(NullDatabaseName);
            }

            //The next step is to make sure the SQL Server database is created and up to date
            BOBDbContext dbContext = new();
            dbContext.Database.Migrate();

            //Like SQL Server Compact, SQL Server Express has no way to stipulate the amount of memory used,
            //so SQL Server Express will use everything at the moment.  This performance hog
            //signals a warning in Windows and causes the PC to freeze, so we must change SQL
            //Server's default behaviour two queries must be run
            //Check to see if we're configured
            var sql =
@"SELECT [value]
FROM sys.configurations
WHERE [name] = 'min server memory (MB)'";
            // FirstOrDefault yields null when the option row is absent, and null also fails the
            // 1024 check, forcing configuration.
            var minServerMemory = dbContext.ScalarInt.FromSqlRaw(sql).FirstOrDefault();

            // The setting is written only when it differs, so this block runs once per server
            // rather than on every start.
            if (minServerMemory?.Value != 1024)
            {
                //Configure sql server
                dbContext.Database.ExecuteSqlRaw("sp_configure 'show advanced options', 1");
                // RECONFIGURE must follow each sp_configure; 'min server memory' is an advanced
                // option and cannot be set until 'show advanced options' has taken effect.
                dbContext.Database.ExecuteSqlRaw("RECONFIGURE");
                dbContext.Database.ExecuteSqlRaw("sp_configure 'min server memory', 1024");
                dbContext.Database.ExecuteSqlRaw("RECONFIGURE");
            }
        }

        /// <summary>
        ///     Test that an connection to SQL server exists (for the master connection string)
        ///     and set the connection string to use
        /// </summary>
        /// <returns>True if successful</returns>
        private static bool ConnectToNewestServerInstance()
        {
            //See if a connection exists with the current settings
            SqlConnection conn = new(ConnectionSettings.MasterConnectionString);
            try
            {
                //No error means the connection succeeded
                conn.Open();
                conn.Close();
                return true;
            }
            catch (SqlException ex)
            {
                // The error is discarded; any SqlException is taken to mean no usable instance, so
                // a new one is created.
                _ = ex.Errors;
            }

            //The connection failed so a new instance is needed
            return false;
        }

        public static SqlConnection GetDBConnection()
        {
            // Guards calls made before Initialize has chosen a database.
            if (!_initialized || _connectionString == String.Empty)
            {
                throw new Exception("DB Connection not initialized");
            }

            return new SqlConnection(_connectionString);
        }

        public static SqlConnection GetMasterDBConnection()
        {
            // without attaching, needed just before attaching db and deletion of databases
            var connString = ConnectionSettings.MasterConnectionString;
            // Also caches the instance name used by GetDatabaseConnectionString.
            _serverInstance = GetServerInstanceName();
            SqlConnectionStringBuilder builder = new(connString)
            {
                DataSource = _serverInstance
            };
            return new SqlConnection(builder.ConnectionString);
        }

        public static string GetDatabaseName()
        {
            return _connectedDatabaseName;
        }

        public static void SetDatabaseName(string databaseName)
        {
            // Empty names and the already-connected name are ignored, so the stored setting
            // changes only on a real switch.
            if (!string.IsNullOrEmpty(databaseName) && _connectedDatabaseName != databaseName)
            {
                _connectedDatabaseName = databaseName;
                _connectionString = GetDatabaseConnectionString(_connectedDatabaseName);
                ConnectionSettings.BOBDatabaseName = databaseName;
            }
        }

        public static string GetNewDatabaseConnectionString(string databaseName)
        {
            return GetDatabaseConnectionString(databaseName, true);
        }

        public static string GetDatabaseConnectionString(string databaseName, bool includeDbFilepath = false)
        {
            //We get the connection database from the same source as the master connection so
            //we don't have to repeat the same username and password logic in
            //two different places

            if (_serverInstance == string.Empty)
            {
                _serverInstance = GetServerInstanceName();
            }

            SqlConnectionStringBuilder builder = new(ConnectionSettings.MasterConnectionString)
            {
                DataSource = _serverInstance,
                InitialCatalog = databaseName,
                Encrypt = false
            };

            // Attaching the file string avoids having to do the attach as SQL commands
            // and allows the file to be moved around
            if (includeDbFilepath)
            {
                // For example, survey "Lake1" attaches <survey folder>\Lake1.mdf; the database
                // name and file name must match.
                builder.AttachDBFilename = AppPath.GetSurveyDatabaseFolder() + @"\" + databaseName + ".mdf";
            }

            return builder.ConnectionString;
        }

        public static bool IsValidDbConnection()
        {
            // The null database never counts as a valid survey even when it opens.
            return (_connectedDatabaseName != NullDatabaseName) && TestDBConnection();
        }

        public static bool SetDefaultConnectionString()
        {
            // This is always empty, so the else branch never runs and the null database is always
            // selected.
            var lastSurveyDatabaseWorkedWith = string.Empty;
            if (string.IsNullOrEmpty(lastSurveyDatabaseWorkedWith))
            {
                SetDatabaseName(NullDatabaseName);
            }
            else
            {
                using SqlConnection tempConnection = new(GetDatabaseConnectionString(lastSurveyDatabaseWorkedWith));
                SetDatabaseName(TestDBConnection(tempConnection)
                    ? lastSurveyDatabaseWorkedWith
                    : NullDatabaseName);
            }

            return IsValidDbConnection();
        }

        //NOTE: every time this method is used a new connection is created and opened
        public static bool TestDBConnection()
        {
            using SqlConnection conn = GetDBConnection();
            return TestDBConnection(conn);
        }

        public static bool TestDBConnection(SqlConnection conn)
        {
            try
            {
                // The connection is left open on success; the caller owns closing or disposing it.
                conn.Open();

                return true;
            }
            catch (Exception)
            {
                // Any failure shows a modal box, so this must run on a UI thread.
                MessageBox.Show("Cannot open this survey. Please try another or call support.");
                return false;
            }
        }

        public static string GetServerInstanceName()
        {
            return ConnectionSettings.ServerInstance;
        }

        public static void CloseDBConnection(SqlConnection sqlConnection)
        {
            if (sqlConnection.State == ConnectionState.Open)
            {
                sqlConnection.Close();
            }
        }
    }
}
