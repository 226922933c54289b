/*
 * Shared SQL Server helpers: conversions between CLR values and database nulls or SQL literals,
 * query and non-query execution on connections from GetDBConnection or the caller, script
 * execution split on GO lines, a last-modified lookup, a stored-procedure existence check, and
 * resolution of the survey database folder. ExecuteQuery returns an open SqlDataReader, and its
 * no-connection overload ties the connection's lifetime to the reader. Execution failures are
 * logged or wrapped with the SQL text and rethrown, while a few UI-facing paths show message boxes
 * and return null or false instead.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Smo;
using System.IO;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using System.Windows;
using System.Globalization;
using ELREVEX.Infrastructure.ExtensionMethods;


namespace ELREVEX.DataAccess
{
    public static class SQLUtils
    {
        // See https://www.mssqltips.com/sqlservertip/1145/date-and-time-conversions-using-sql-server/ for formatting
        public static int SQLDateTimeConversionCode = 126;

        /// <summary>
        /// Year 1 is DateTime.MinValue's date, so as a lower bound it admits every stored time.
        /// </summary>
        public static DateTime SQLMinDate = new DateTime(1, 1, 1);

        /// <summary>
        /// Set to 1 January 9999 rather than DateTime.MaxValue, so times later in the year 9999 lie
        /// above it.
        /// </summary>
        public static DateTime SQLMaxDate = new DateTime(9999, 1, 1);

        public static string BoolToSQLString(bool value)
        {
            return value ? "1" : "0";
        }


        /// <summary>
        /// DBNull gives false. Any other value goes through Convert.ToBoolean, so a null reference
        /// is false, "True" parses, and a string such as "1" throws FormatException.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            return !(value == DBNull.Value) && Convert.ToBoolean(value);
        }

        /// <summary>
        /// NaN is written as a database null. Infinities pass through unchanged.
        /// </summary>
        public static object DoubleOrDBNull(double value)
        {
            if (double.IsNaN(value))
            {
                return DBNull.Value;
            }

            return value;
        }

        public static double? DoubleOrEFCoreNull(this double value)
        {
            if (value.IsNaN())
            {
                return null;
            }

            return value;
        }

        public static double DoubleOrNaN(this object value)
        {
            if (!(value == DBNull.Value || value == null))
            {

                return Convert.ToDouble(value);
            }

            return double.NaN;
        }


        /// <summary>
        /// Only DBNull maps to 0. Convert.ToInt32 rounds fractional values to even, so 2.5 gives 2
        /// and 3.5 gives 4.
        /// </summary>
        public static int IntOrZero(object value)
        {
            if (!(value == DBNull.Value))
            {

                return Convert.ToInt32(value);
            }

            return 0;
        }

        public static double DoubleOrZero(object value)
        {
            if (!(value == DBNull.Value))
            {

                return Convert.ToDouble(value);
            }

            return 0;
        }




        /// <summary>
        /// The invariant culture keeps a '.' decimal separator, so 1234.5 gives "1234.5" in every
        /// locale. NaN becomes the bare SQL keyword null.
        /// </summary>
        public static string DoubleOrNullString(double x)
        {
            if (!double.IsNaN(x))
            {
                return x.ToString(CultureInfo.InvariantCulture);
            }

            return "null";
        }


        /// <summary>
        /// MAX over an empty table still returns one row holding NULL. GetDateTime then throws, and
        /// the empty catch turns that into a null result, as it does for a missing table, a missing
        /// Modified column or a connection error. The using declarations dispose the reader and the
        /// connection when the method returns.
        /// </summary>
        public static DateTime? GetLastModifiedTime(string tableName)
        {
            try
            {
                string sql = "SELECT MAX(Modified) FROM " + tableName;

                using SqlConnection connection = BOBDBConnection.GetDBConnection();
                using SqlDataReader reader = SQLUtils.ExecuteQuery(sql, connection);
                if (reader.HasRows)
                {
                    reader.Read();
                    return reader.GetDateTime(0);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The statement has no WHERE clause, so running it removes every row in the table.
        /// </summary>
        public static string BuildDeleteQuery(string table)
        {
            return string.Format("DELETE FROM {0}  ", table);
        }


        // Execute a database query
        public static bool ExecuteNonQuery(string sqlNonQuery, string sqlConnectionString)
        {
            SqlConnection dbConnection = new SqlConnection(sqlConnectionString)
                ?? BOBDBConnection.GetDBConnection();

            // The connection built from the string is disposed once the statement finishes.
            using (dbConnection)
            {
                return ExecuteNonQuery(sqlNonQuery, dbConnection);
            }
        }

        // Execute a database query
        public static bool ExecuteNonQuery(string sqlNonQuery, SqlConnection dbConnection)
        {
            // A null argument falls back to a new connection from GetDBConnection.
            dbConnection ??= BOBDBConnection.GetDBConnection();

            using SqlCommand command = new SqlCommand(sqlNonQuery, dbConnection);
            command.CommandType = CommandType.Text;

            try
            {
                // A connection that is already open is used as it is and is never closed here, so
                // the caller keeps ownership of it.
                if (dbConnection.State != System.Data.ConnectionState.Open)
                {
                    dbConnection.Open();
                }

                if (dbConnection.State == ConnectionState.Closed)
                {
                    throw new Exception("Could not open connection to database.");
                }

                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The wrapped message carries the SQL text. Because every failure ends in a throw,
                // the method never returns false.
                throw new Exception("Exception raised in SQLUtils.ExecuteNonQuery()" + ex.Message + "\n SQL: " + sqlNonQuery, ex);
            }

            return true;
        }


        // Execute a database command
        public static bool ExecuteNonQueryCommand(SqlCommand command)
        {
            // Each call opens a fresh connection and assigns it to the caller's command, replacing
            // any connection the command had. The command itself is not disposed here.
            using (SqlConnection dbConnection = BOBDBConnection.GetDBConnection())
            {
                try
                {
                    if (dbConnection.State != System.Data.ConnectionState.Open)
                    {
                        dbConnection.Open();
                    }

                    if (dbConnection.State == ConnectionState.Closed)
                    {
                        throw new Exception("Could not open connection to database.");
                    }

                    command.Connection = dbConnection;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Logged under DbError with the command text before rethrowing, so the log
                    // keeps the SQL even if a caller discards the exception.
                    Logger.WriteLine("Exception raised in SQLUtils.ExecuteNonQueryCommand()" + ex.Message + "\n SQL: " + command.CommandText, LogCategory.DbError);

                    throw new Exception("Exception raised in SQLUtils.ExecuteNonQueryCommand()", ex);
                }

                if (dbConnection.State == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }

            return true;
        }



        /// <summary>
        /// Only an empty string selects a default. If the UseLocalDB setting is "true", the
        /// application's survey folder is used, otherwise the server's master database path.
        /// bool.Parse throws for any setting value other than true or false, in any letter case.
        /// The folder is created if it is missing.
        /// </summary>
        public static string GetSurveyDatabaseFolder(String destinationFolderPath, Server sqlServer)
        {
            if (destinationFolderPath == "")
            {
                if (bool.Parse(Utils.SafeGetAppSetting("UseLocalDB", "false")))
                {
                    destinationFolderPath = AppPath.GetSurveyDatabaseFolder();
                }
                else
                {
                    destinationFolderPath = sqlServer.MasterDBPath;
                }
            }

            if (Directory.Exists(destinationFolderPath))
            {
                return destinationFolderPath;
            }

            Directory.CreateDirectory(destinationFolderPath);

            if (!Directory.Exists(destinationFolderPath))
                throw new Exception("Directory for new database does not exist.");

            return destinationFolderPath;
        }

        public static bool UseDatabase(String dbaseName, SqlConnection sqlCon)
        {
            // Doubling ']' keeps names inside the brackets, so a]b becomes [a]]b].
            return ExecuteNonQuery("USE [" + dbaseName?.Replace("]", "]]") + "]", sqlCon);
        }

        /// <summary>
        /// Switches sqlCon to the database first, then runs each GO-separated batch in order on the
        /// same connection so that the USE stays in effect. Empty batches are skipped. There is no
        /// transaction, so batches that ran before a failure stay applied. Only SqlException is
        /// turned into false; other exceptions propagate.
        /// </summary>
        public static bool RunScript(String scriptText, String databaseName, SqlConnection sqlCon)
        {

            SqlCommand command = new SqlCommand();
            if (!UseDatabase(databaseName, sqlCon))
            {
                MessageBox.Show("Could not use database " + databaseName + ".");
                return false;
            }

            int n = 0;
            string[] commands = ParseScriptToCommands(scriptText);
            try
            {
                if (sqlCon.State != System.Data.ConnectionState.Open)
                {
                    sqlCon.Open();
                }

                command.Connection = sqlCon;

                foreach (string aCom in commands)
                {
                    // n is counted before each batch runs, so the failure message shows the
                    // 1-based position of the failing batch, empty batches included.
                    n++;
                    if (aCom.Length > 0)
                    {
                        command.CommandText = aCom;
                        command.ExecuteNonQuery();
                    }

                };
            }
            catch (SqlException sqlEx)
            {
                MessageBox.Show(sqlEx.Number.ToString(CultureInfo.InvariantCulture) + " " + sqlEx.Message + " " + n);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Splits wherever "GO" is immediately followed by CRLF, ignoring case. For example
        /// "A\r\nGO\r\nB" becomes ["A\r\n", "B"]. A script that ends in GO CRLF leaves a trailing
        /// empty element, and a script with LF-only line endings is not split.
        /// </summary>
        public static String[] ParseScriptToCommands(String scriptText)
        {
            const string regexpattern = @"GO\r\n";
            return Regex.Split(scriptText, regexpattern, RegexOptions.IgnoreCase);
        }



        /// <summary>
        /// Accepts null and readers that are already closed, so it can run unconditionally in
        /// cleanup code.
        /// </summary>
        public static void CloseReader(SqlDataReader reader)
        {
            if (reader != null && reader.IsClosed == false)
            {
                reader.Close();
            }
        }

        public static SqlDataReader ExecuteQuery(string sqlQuery)
        {
            SqlConnection dbConnection = BOBDBConnection.GetDBConnection();
            // The reader closes the connection, since the caller has no handle to it.
            return ExecuteQuery(sqlQuery, dbConnection, CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Opens the connection only if needed. If it is still not open, the user sees a message
        /// and the method returns null, so callers must check for null. Disposing the command does
        /// not close the reader. With the default behavior, closing the reader leaves the
        /// connection open for its owner.
        /// </summary>
        public static SqlDataReader ExecuteQuery(string sqlQuery, SqlConnection dbConnection, CommandBehavior behavior = CommandBehavior.Default)
        {
            SqlDataReader sqlDataReader = null;

            try
            {
                if (dbConnection.State != System.Data.ConnectionState.Open)
                {
                    dbConnection.Open();
                }

                if (dbConnection.State != System.Data.ConnectionState.Open)
                {
                    MessageBox.Show("Failed to open the database. Try restarting.", "Error");
                    return null;
                }

                using (SqlCommand dbcmd = new SqlCommand(sqlQuery, dbConnection))
                {
                    sqlDataReader = dbcmd.ExecuteReader(behavior);
                }

            }
            catch (Exception ex)
            {
                // The log line holds the full SQL text, while the thrown exception carries only
                // the method name plus the inner exception.
                Logger.WriteLine("Exception raised in SQLUtils.ExecuteQuery() - " + ex.Message + "\n SQL: " + sqlQuery, LogCategory.DbError);
                throw new Exception("Exception raised in SQLUtils.ExecuteQuery()", ex);
            }

            return sqlDataReader;
        }

        /// <summary>
        /// Looks for an exact name match among stored procedures in whichever database the
        /// connection string targets. A null reader from ExecuteQuery counts as not found.
        /// Disposing the connection also ends the reader that was left open.
        /// </summary>
        public static bool StoredProcedureExists(string sp, string dbConnectionString)
        {

            SqlConnection dbConnection = new SqlConnection(dbConnectionString);
            using (dbConnection)
            {
                string sql = string.Format("select * from sys.objects where type_desc = 'SQL_STORED_PROCEDURE' AND name = '{0}'", sp?.Replace("'", "''"));
                SqlDataReader reader = ExecuteQuery(sql, dbConnection);
                return (reader != null && reader.HasRows);
            }

        }
    }

}
