/*
 * Extension methods on an EF Core DatabaseFacade that run raw SQL to install stored procedures and
 * extended properties in the connected SQL Server database. CreateStoredProcedures adds a getter
 * and a setter for a file name kept as an extended property on dbo.BaseStationReading, plus a
 * procedure that gathers surveys from several databases. CreateExtendedProperties seeds that
 * property and two database-level ones, so it expects dbo.BaseStationReading to exist already.
 * Each statement is a plain CREATE or add, so running either method twice on one database makes
 * SQL Server raise an error.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace ELREVEX.DataAccess.EFCore
{
	public static class DatabaseExtensions
	{
		public static void CreateStoredProcedures(this DatabaseFacade database)
		{
			// The getter reads the property at table level, with the column-level arguments left
			// NULL, and returns no row if the property was never added.
			database.ExecuteSqlRaw(@"CREATE PROCEDURE [dbo].[SP_GetBaseStationCorrectionFileName]
				(
					@Name nvarchar(max)=NULL
				)
				AS
				BEGIN
					SELECT value
					FROM fn_listextendedproperty ('LastBaseStationCorrectionFileName',      'schema',        'dbo', 'table', 'BaseStationReading', NULL,    NULL);
				END");

			// The setter updates the property if it exists and adds it otherwise, so it works
			// whether or not CreateExtendedProperties ran first.
			database.ExecuteSqlRaw(@"CREATE PROCEDURE [dbo].[SP_SetBaseStationCorrectionFileName]
				(
					@Name varchar(7000)=NULL
				)
				AS
				BEGIN
					if EXISTS (select * from ::fn_listextendedproperty              ('LastBaseStationCorrectionFileName','SCHEMA','dbo','TABLE','BaseStationReading',NULL,NULL))
					begin
						EXEC sp_updateextendedproperty 
						@name=N'LastBaseStationCorrectionFileName', 
						@value=@Name, 
						@level0type=N'SCHEMA',
						@level0name=N'dbo', 
						@level1type=N'TABLE',
						@level1name=N'BaseStationReading' 
					end
					else
					begin
						EXEC sys.sp_addextendedproperty 
						@name=N'LastBaseStationCorrectionFileName', 
						@value=@Name, 
						@level0type=N'SCHEMA',
						@level0name=N'dbo', 
						@level1type=N'TABLE',
						@level1name=N'BaseStationReading' 
					end
				END");

			// The outer dynamic SQL walks sys.databases, skipping ids 1 to 4 and databases whose
			// state is not 0 (online). For each one it appends a UNION ALL branch that selects
			// that database's dbo.Survey rows, with the database name as a DatabaseName column.
			// The branch is appended only when the EXISTS check finds that table. Quotes in the
			// name are doubled, and identifiers go through QUOTENAME. STUFF then drops the first
			// 10 characters, where the leading UNION ALL sits, before the combined query runs.
			var script = @"
			 Create Procedure sp_GetAllSurveys
			 As
			 DECLARE @sql NVARCHAR(MAX);
			 SET @sql = N'DECLARE @cmd NVARCHAR(MAX);
			 
			 SET @cmd = N'''';';
			 
			 SELECT @sql = 
			 @sql + N'
			 SELECT @cmd = @cmd + N''UNION ALL
			 SELECT  survey.[Id],
					survey.[SurveyName],
					survey.[Location],
					survey.[StartDate],
					survey.[EndDate],
					survey.[MagID],
					survey.[Surveyor],
					survey.[Notes],
					N''''' + REPLACE(name, '''', '''''''''') + N''''' As DatabaseName
					FROM ' 
			   + QUOTENAME(name) + '.dbo.Survey as survey ''
			 WHERE EXISTS (SELECT 1 FROM ' + QUOTENAME(name) 
			  + '.sys.tables AS t
			  INNER JOIN ' + QUOTENAME(name) + '.sys.schemas AS s
			  ON t.[schema_id] = s.[schema_id]
			  WHERE t.name = N''Survey''
			  AND s.name = N''dbo'') '
			 
			 FROM 
				sys.databases as db	
			 WHERE 
				database_id > 4 AND state = 0;
			 
			 SET @sql = @sql + N';
			 
			 SET @cmd = STUFF(@cmd, 1, 10, '''');
			 
			 Print @cmd
			 EXEC sp_executesql @cmd;';
			 
			 
			 EXEC sp_executesql @sql;
			 
			 ";

			database.ExecuteSqlRaw(script);
		}


		public static void CreateExtendedProperties(this DatabaseFacade database)
		{
			database.ExecuteSqlRaw(@"EXEC sys.sp_addextendedproperty 
					@name=N'SchemaVersion', @value=N'100'");
			database.ExecuteSqlRaw(@"EXEC sys.sp_addextendedproperty 
					@name=N'Application', @value=N'BOB 2024'");
			// The table-level property starts as an empty string, so the getter returns a row from
			// the start.
			database.ExecuteSqlRaw(@"EXEC sys.sp_addextendedproperty 
					@name=N'LastBaseStationCorrectionFileName', @value='', 
					@level0type=N'SCHEMA', @level0name=N'dbo', 
					@level1type=N'TABLE', @level1name=N'BaseStationReading'");
		}

	
	}
}
