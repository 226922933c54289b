/*
 * Builds and runs the read-only SQL queries behind data exports: magnetometer readings with marker
 * labels and survey line names, vector magnetometer readings and status rows, GPS fixes, whole
 * tables, and an approximate table row count. Each fetch method hands its SQL text to
 * SQLUtils.ExecuteQuery and returns the open SqlDataReader, so the caller must read it and close
 * it, and closing it also closes its connection. On failure each method shows an error box, logs,
 * and rethrows the exception wrapped with a method-specific message. The static column-number
 * fields are shared state, and building a mag readings query resets one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Data.SqlClient;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure;
using System.Windows;


namespace ELREVEX.DataAccess
{
    public class ExportDataAccess
    {

        /// <summary>
        /// Reads the count from index metadata rather than running COUNT(*), so the result is an
        /// estimate and is 0 when the table cannot be found.
        /// </summary>
        public int GetMagReadingsRowCountEstimate()
        {
            return GetRowCountEstimate("MagReading");
        }

        /// <summary>
        /// Instance overload that exports only readings at or after start. The static two-argument
        /// overload does the same with SQLMinDate as start, so its time filter admits every
        /// reading.
        /// </summary>
        public SqlDataReader FetchMagReadings(List<string> selectedColumns, bool includeErrors, DateTime start)
        {
            SqlDataReader data = null;

            // The query is built outside the try, so an empty selectedColumns list throws
            // InvalidOperationException from First() without being logged or wrapped.
            string sql = BuildFetchMagReadingsQuery(selectedColumns, includeErrors, start);

            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchMagReadings()", ex);
                // The original exception stays available as InnerException to callers that log the
                // chain.
                throw new Exception("Failed to fetch mag readings for export.", ex);
            }

            return data;

        }

        public static SqlDataReader FetchMagReadings(List<string> selectedColumns, bool includeErrors)
        {
            SqlDataReader data = null;

            string sql = BuildFetchMagReadingsQuery(selectedColumns, includeErrors);

            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchMagReadings()", ex);
                throw new Exception("Failed to fetch mag readings for export.", ex);
            }

            return data;

        }
        /// <summary>
        /// Both fields are public and static, so every caller shares them.
        /// MagReadingTimeColumnNumber starts at 1 but becomes 0 as soon as any mag readings query
        /// is built.
        /// </summary>
        public static int BaseMagCorrectionColumnNumber = 2;
        public static int MagReadingTimeColumnNumber = 1;

        /// <summary>
        /// tableName goes into the SQL text exactly as given, so it must be a plain or bracketed
        /// table name. The reader returns every column in table order.
        /// </summary>
        public static SqlDataReader FetchAll(string tableName)
        {
            SqlDataReader data = null;
            string sql = "SELECT * FROM " + tableName;
            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchAll()", ex);
                throw new Exception("Failed to fetch readings for export.", ex);
            }

            return data;
        }



        /// <summary>
        /// Each status row is paired with any survey line whose start/end window contains its
        /// ReadingTime. The LEFT OUTER JOIN keeps rows that fall outside every line, with LineName
        /// null, and a row inside two overlapping lines comes back twice. The query has no ORDER
        /// BY, so row order is whatever the server returns.
        /// </summary>
        public static SqlDataReader FetchVectorMagStatus()
        {
            SqlDataReader data = null;
            string sql = @"SELECT  
                       MR.ReadingTime
                      ,MR.SystemTime
                      
                      ,MR.Pitch
                      ,MR.Roll
                      ,MR.SensorTemperature
                      ,MR.TiltX
                      ,MR.TiltY
                      ,MR.Flag
                      ,SL.LineName
                  FROM [VectorMagStatus] as MR
                  LEFT OUTER JOIN SurveyLines as SL 
                            ON SL.EndDateTime >= MR.ReadingTime AND SL.StartDateTime <= MR.ReadingTime  
                ";

            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchVectorMagStatus()", ex);
                throw new Exception("Failed to fetch vector mag status readings for export.", ex);
            }

            return data;
        }



        /// <summary>
        /// MagTotal and ImuMagTotal are vector magnitudes computed on the server. For example
        /// MagX=3, MagY=4, MagZ=0 gives MagTotal 5, and a null component makes the total null.
        /// Survey line pairing works as in FetchVectorMagStatus.
        /// </summary>
        public static SqlDataReader FetchVectorMagReadings()
        {
            SqlDataReader data = null;
            string sql = @"SELECT   
                     MR.ReadingTime   
		            ,MR.SystemTime
                    ,MR.MagX  
                    ,MR.MagY
                    ,MR.MagZ
                    ,SQRT(MagX * MagX + MagY * MagY + MagZ * MagZ) as MagTotal 
                    ,MR.GyroX  
                    ,MR.GyroY
                    ,MR.GyroZ
                    ,MR.AccX  
                    ,MR.AccY
                    ,MR.AccZ
                    ,MR.Pitch 
                    ,MR.Roll
                    ,MR.Heading
                    ,MR.ImuMagX  
                    ,MR.ImuMagY
                    ,MR.ImuMagZ
                    ,SQRT(ImuMagX * ImuMagX + ImuMagY * ImuMagY + ImuMagZ * ImuMagZ) as ImuMagTotal 
                    ,MR.Flag
                    ,SL.LineName
                FROM VectorMagReading  as MR
                LEFT OUTER JOIN SurveyLines as SL 
                            ON SL.EndDateTime >= MR.ReadingTime AND SL.StartDateTime <= MR.ReadingTime  
                ";

            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchVectorMagReadings()", ex);
                throw new Exception("Failed to fetch vector mag readings for export.", ex);
            }

            return data;
        }

        /// <summary>
        /// getSecondaryGps only switches the source table, so both tables must have the same five
        /// column names and the Flag column.
        /// </summary>
        public SqlDataReader FetchGPSReadings(bool getSecondaryGps)
        {
            SqlDataReader data = null;
            string table = getSecondaryGps ? "SecondaryGPSReading" : "GPSReading";
            string sql = $"SELECT ReadingTime, Latitude, Longitude, FishLatitude, FishLongitude  " +
                         $"FROM {table} " +
                         $"WHERE Flag = 0" +
                         $"ORDER BY ReadingTime ASC";


            try
            {
                data = SQLUtils.ExecuteQuery(sql);
            }
            catch (Exception ex)
            {
                LogError("FetchGPSReadings()", ex);
                throw new Exception("Failed to fetch gps readings for export.", ex);
            }
            return data;
        }

        /// <summary>
        /// Shows a modal message box before writing the log line, so the log entry and the caller's
        /// rethrow both wait until the user dismisses it.
        /// </summary>
        private static void LogError(String operation, Exception ex)
        {
            MessageBox.Show("Error executing SQL query", "Execute Query", MessageBoxButton.OK, MessageBoxImage.Error);
            Logger.WriteLine("Exception raised in ExportDataAccess." + operation + "() - " + ex.Message, LogCategory.Error);
        }

        /// <summary>
        /// Passing SQLMinDate, which is year 1, as the start makes the ReadingTime filter a no-op.
        /// </summary>
        static string BuildFetchMagReadingsQuery(List<string> selectedColumns, bool includeErrors)
        {
            return BuildFetchMagReadingsQuery(selectedColumns, includeErrors, SQLUtils.SQLMinDate);
        }

        /// <summary>
        /// The selected columns are joined with ", " and inserted verbatim, so each entry must be a
        /// valid expression over the MR, ELLEDEX or SL aliases. For example ["MR.ReadingTime",
        /// "MR.Flag"] becomes "MR.ReadingTime, MR.Flag".
        /// </summary>
        static string BuildFetchMagReadingsQuery(List<string> selectedColumns, bool includeErrors, DateTime start)
        {
            var columns = new StringBuilder();

            // This reset of the shared static happens on every build, whichever overload the build
            // came through.
            MagReadingTimeColumnNumber = 0;

            columns.Append(selectedColumns.First());
            selectedColumns.Skip(1).Aggregate(columns, (colList, colname) =>
                 { return colList.Append(", " + colname); }
                );

            // The CTE maps each marker to the latest mag reading at or before its time, so the
            // marker's Label joins onto that single reading. A marker with no earlier reading gets
            // a null MagReadingTime and matches nothing. Two markers that map to the same reading
            // duplicate that row.
            string WITH = @"WITH ELLEDEX AS
	                    (SELECT MarkerDateTime, Label, MagReadingTime = 
		                    (SELECT Max(ReadingTime) FROM MagReading WHERE MarkerDateTime >= ReadingTime) 
	                     FROM Markers)";

            // Soft-deleted rows are always excluded, and start is embedded as a quoted literal.
            // Each quality condition is dropped only when includeErrors is true and that column is
            // selected. For example, with includeErrors true and MR.Flag selected but
            // MR.WeakSignal not selected, flagged rows are kept but WeakSignal = 0 is still
            // required.
            string sql = WITH + @"SELECT " + columns + @"
              FROM MagReading as MR  
              	LEFT OUTER JOIN ELLEDEX 
		            ON  ELLEDEX.MagReadingTime=MR.ReadingTime 
                LEFT OUTER JOIN SurveyLines as SL 
                            ON SL.EndDateTime >= MR.ReadingTime AND SL.StartDateTime <= MR.ReadingTime  
             WHERE MR.Deleted IS NULL AND MR.ReadingTime >= " + "'" + start.ToSqlString(true) + "' " +
                (includeErrors && selectedColumns.Contains("MR.Flag") ? " " : " AND (MR.Flag=0 OR MR.Flag IS NULL) ") +
                (includeErrors && selectedColumns.Contains("MR.GradientCondition") ? " " : " AND (MR.GradientCondition = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.WeakSignal") ? " " : " AND (MR.WeakSignal = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.PoorReading") ? " " : " AND (MR.PoorReading = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.InstrumentMistuned") ? " " : " AND (MR.InstrumentMistuned = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.PortGradientCondition") ? " " : " AND (MR.PortGradientCondition = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.StarboardGradientCondition") ? " " : " AND (MR.StarboardGradientCondition = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.VerticalGradientCondition") ? " " : " AND (MR.VerticalGradientCondition = 0) ") +
                (includeErrors && selectedColumns.Contains("MR.AftGradientCondition") ? " " : " AND (MR.AftGradientCondition = 0) ") +
                   " ORDER BY MR.ReadingTime ASC";

            return sql;
        }

        /// <summary>
        /// Reads rowcnt for the heap or clustered index row (indid 0 or 1) of the table. A blank
        /// name returns 0 without a query. An unknown name makes OBJECT_ID null, so no row is
        /// returned and the result is also 0. Apostrophes are doubled to keep the name inside the
        /// string literal.
        /// </summary>
        public static int GetRowCountEstimate(string table)
        {
            if (string.IsNullOrWhiteSpace(table))
                return 0;

            string sql = @"SELECT TOP 1 rowcnt FROM sysindexes WHERE id = OBJECT_ID('" + table.Replace("'", "''") + "') AND indid < 2";
            int rowCount = 0;

            // This method owns its connection and runs the query with default reader behavior, so
            // the finally block has to close the connection itself.
            SqlConnection connection = BOBDBConnection.GetDBConnection();
            try
            {
                SqlDataReader reader = SQLUtils.ExecuteQuery(sql, connection);

                if (reader.HasRows)
                {
                    if (reader.Read())
                    {
                        // rowcnt is a bigint, so a count above int.MaxValue makes Convert.ToInt32
                        // throw an OverflowException, which is then logged and wrapped below.
                        rowCount = Convert.ToInt32(reader[0]);
                    }

                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetApproxRowCount() from " + table, ex);
                throw new Exception("Failed to fetch " + table + " readings count.", ex);
            }
            finally
            {
                if (connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }

            return rowCount;
        }
    }
}
