/*
 * Upgrades an existing SQL Server survey database one schema version at a time, from 39 through 85
 * and then in one jump to 100. UpgradeDatabase chains one UpgradeToNextVersion call per step. Each
 * call runs its step only when the tracked number equals the step's starting version, then writes
 * the new number into the database's SchemaVersion extended property and reports progress. Most
 * steps are SQL batches sent through RunSqlCommand or SQLUtils. Two steps also read rows back and
 * rewrite them: one copies layback values out of MagStatus, the other marks guide lines as ties by
 * their bearing. ConnectionString must be set before the chain starts, and Cancel stops it before
 * the next matching step.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using Microsoft.Data.SqlClient;
using Prism.Events;
using Unity;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.DataAccess
{
	/// <summary>
	/// Opens no connection of its own in the constructor. Every statement reaches the database
	/// through ConnectionString, and the only state that changes between calls is the cancel flag
	/// and the GeoCalculator created during the tie migration.
	/// </summary>
	public class DatabaseUpgrader
	{
		/// <summary>
		/// Kept only so the constructor can resolve services from it.
		/// </summary>
		private readonly IUnityContainer    _container;
        private readonly IEventAggregator   _eventAggregator;
		/// <summary>
		/// Lowest schema the chain accepts. A database reporting 39 runs every step in turn. A
		/// database below 39 matches no step, so UpgradeDatabase returns true and changes nothing.
		/// </summary>
		const int							_minSchema = 39;
        /// <summary>
        /// Target of the last numbered step. The step after it jumps straight from 85 to
        /// _efCoreSchema, so a database reporting 86 to 99 matches no step and is left unchanged.
        /// </summary>
        const int							_maxSchema = 85;
		/// <summary>
		/// Version written after UpgradeToEfCore succeeds. A database already at 100 or higher
		/// passes through every call without a step running.
		/// </summary>
		const int							_efCoreSchema = 100;
		/// <summary>
		/// Set by Cancel and read only in UpgradeToNextVersion. Nothing resets it, so once it is
		/// set this instance refuses every later step, including steps in a later UpgradeDatabase
		/// call.
		/// </summary>
		private bool						_isCanceled;
		/// <summary>
		/// Write-only from outside and read by every step, so it must be assigned before
		/// UpgradeDatabase. When it is non-empty, RunSqlCommand builds a new SqlConnection from it
		/// for each statement. ConvertLaybackChangesFromMagStatus and InitIsTieInGuideLineTable
		/// open their own connections from it.
		/// </summary>
		public string						ConnectionString { private get; set; }

		/// <summary>
		/// Used to calculate tie/line trouble with the guide line table
		/// </summary>
		public IGeoCalculator GeoCalculator { get; private set; }
		/// <summary>
		/// Only the event aggregator is resolved here. GeoCalculator stays null until
		/// InitIsTieInGuideLineTable assigns it, so either IsTie overload called before that step
		/// would dereference null.
		/// </summary>
		public DatabaseUpgrader(IUnityContainer container)
		{
			_container = container;
			_eventAggregator = _container.Resolve<IEventAggregator>();
		}

		/// <summary>
		/// Can be called while UpgradeDatabase is running. A step that is already executing
		/// finishes and its number is stored. The next step whose starting version matches returns
		/// false instead of running, which ends the &amp;&amp; chain and makes UpgradeDatabase
		/// return false.
		/// </summary>
		public void Cancel()
		{
			_isCanceled = true;
		}

		/// <summary>
		/// Used for steps that need no database change. Returning true still lets
		/// UpgradeToNextVersion store and report the next number, so 47 becomes 48 without any SQL
		/// apart from the SchemaVersion update.
		/// </summary>
		private bool DoNothing()
		{
			return true;
		}

		/// <summary>
		/// Used only for the 76 to 77 step. It runs no SQL and returns true, so that step just
		/// advances the stored number to 77.
		/// </summary>
		private bool RefreshMagStructureXml()
		{
			return true;
		}

		/// <summary>
		/// Relies on &amp;&amp; evaluating left to right and on schemaNumber passed by ref, so each
		/// call sees the number left by the call before it. Example starting at 60: the calls for
		/// 39 through 59 return true without running, 60 to 61 runs UpgradeToSchema61 and sets 61,
		/// and every later step then runs in turn up to 100. Returns false at the first failed or
		/// cancelled step. An exception thrown by RunSqlCommand passes straight out, because no
		/// caller here catches it. Calls must stay in ascending version order, or later steps would
		/// never match.
		/// </summary>
		public bool UpgradeDatabase(int schemaNumber)
		{
			return UpgradeToNextVersion(_minSchema, 40, ref schemaNumber, UpgradeToSchema40)
		      && UpgradeToNextVersion(40,  41,  ref schemaNumber, UpgradeToSchema41)
		      && UpgradeToNextVersion(41,  42,  ref schemaNumber, UpgradeToSchema42)
		      && UpgradeToNextVersion(42,  43,  ref schemaNumber, UpgradeSPInsertMagReadingForSchema43)
		      && UpgradeToNextVersion(43,  44,  ref schemaNumber, AddSPInsertGuideLineAndId)
		      && UpgradeToNextVersion(44,  45,  ref schemaNumber, AddSPInsertBaseStationReading)
		      && UpgradeToNextVersion(45,  46,  ref schemaNumber, AddSPUpdateGpsReading)
		      && UpgradeToNextVersion(46,  47,  ref schemaNumber, AddSPMergeGpsReading)
		      && UpgradeToNextVersion(47,  48,  ref schemaNumber, DoNothing)
		      && UpgradeToNextVersion(48,  49,  ref schemaNumber, UpgradeMagReadingToSchema49)
		      && UpgradeToNextVersion(49,  50,  ref schemaNumber, UpgradeMagReadingToSchema50)
		      && UpgradeToNextVersion(50,  51,  ref schemaNumber, AddTargetTable)
		      && UpgradeToNextVersion(51,  52,  ref schemaNumber, DeleteSurveyIDColumns)
		      && UpgradeToNextVersion(52,  53,  ref schemaNumber, UpgradeToSchema53)
		      && UpgradeToNextVersion(53,  54,  ref schemaNumber, UpgradeToSchema54)
		      && UpgradeToNextVersion(54,  55,  ref schemaNumber, DoNothing)
		      && UpgradeToNextVersion(55,  56,  ref schemaNumber, UpgradeToSchema56)
		      && UpgradeToNextVersion(56,  57,  ref schemaNumber, UpgradeToSchema57)
		      && UpgradeToNextVersion(57,  58,  ref schemaNumber, UpgradeToSchema58)
		      && UpgradeToNextVersion(58,  59,  ref schemaNumber, UpgradeToSchema59)
		      && UpgradeToNextVersion(59,  60,  ref schemaNumber, UpgradeToSchema60)
		      && UpgradeToNextVersion(60,  61,  ref schemaNumber, UpgradeToSchema61)
		      && UpgradeToNextVersion(61,  62,  ref schemaNumber, UpgradeToSchema62)
		      && UpgradeToNextVersion(62,  63,  ref schemaNumber, UpgradeToSchema63)
		      && UpgradeToNextVersion(63,  64,  ref schemaNumber, UpgradeToSchema64)
		      && UpgradeToNextVersion(64,  65,  ref schemaNumber, UpgradeToSchema65)
		      && UpgradeToNextVersion(65,  66,  ref schemaNumber, UpgradeToSchema66)
		      && UpgradeToNextVersion(66,  67,  ref schemaNumber, UpgradeToSchema67)
		      && UpgradeToNextVersion(67,  68,  ref schemaNumber, UpgradeToSchema68)
		      && UpgradeToNextVersion(68,  69,  ref schemaNumber, UpgradeToSchema69)
		      && UpgradeToNextVersion(69,  70,  ref schemaNumber, UpgradeToSchema70)
		      && UpgradeToNextVersion(70,  71,  ref schemaNumber, UpgradeToSchema71)
		      && UpgradeToNextVersion(71,  72,  ref schemaNumber, UpgradeToSchema72)
		      && UpgradeToNextVersion(72,  73,  ref schemaNumber, UpgradeToSchema73)
		      && UpgradeToNextVersion(73,  74,  ref schemaNumber, DoNothing)
		      && UpgradeToNextVersion(74,  75,  ref schemaNumber, UpgradeToSchema75)
		      && UpgradeToNextVersion(75,  76,  ref schemaNumber, DoNothing)
		      && UpgradeToNextVersion(76,  77,  ref schemaNumber, RefreshMagStructureXml)
		      && UpgradeToNextVersion(77,  78,  ref schemaNumber, UpgradeToSchema78)
		      && UpgradeToNextVersion(78,  79,  ref schemaNumber, UpgradeToSchema79)
		      && UpgradeToNextVersion(79,  80,  ref schemaNumber, UpgradeToSchema80)
		      && UpgradeToNextVersion(80,  81,  ref schemaNumber, UpgradeToSchema81)
		      && UpgradeToNextVersion(81,  82,  ref schemaNumber, UpgradeToSchema82)
		      && UpgradeToNextVersion(82,  83,  ref schemaNumber, UpgradeToSchema83)
			  && UpgradeToNextVersion(83,  84,  ref schemaNumber, UpgradeToSchema84)
			  && UpgradeToNextVersion(84,  _maxSchema,  ref schemaNumber, UpgradeToSchema85)
			  && UpgradeToNextVersion(_maxSchema, _efCoreSchema,  ref schemaNumber, UpgradeToEfCore);
		}

		/// <summary>
		/// Takes the database to schema 100 by giving tables primary keys. The GPS and MagStatus
		/// keys are added only when the table has none, so repeating those batches does no harm.
		/// StatusChangeTime is made NOT NULL in a separate batch before the MagStatus key is added,
		/// because SQL Server refuses a primary key on a nullable column.
		/// </summary>
		private bool UpgradeToEfCore()
		{
			string command = @"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE OBJECTPROPERTY(object_id, 'TableHasPrimaryKey') = 1 AND name = 'GPS')
BEGIN
	ALTER TABLE GPS
	ADD PRIMARY KEY (GPSID)
END;
";
			string column_command = @"
ALTER TABLE MagStatus
ALTER COLUMN [StatusChangeTime] datetime NOT NULL";
			string command2 = @"
IF NOT EXISTS (SELECT name FROM sys.tables WHERE OBJECTPROPERTY(object_id, 'TableHasPrimaryKey') = 1 AND name = 'MagStatus')
BEGIN
	ALTER TABLE MagStatus
	ADD PRIMARY KEY (StatusChangeTime)
END;
";
			string command3 = @"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE OBJECTPROPERTY(object_id, 'TableHasPrimaryKey') = 0 AND name = 'MarkersGroup')
BEGIN
    ALTER TABLE MarkerGroup
    ADD PRIMARY KEY (MarkerGroupID)
END;
";
			// Drops MarkerNumber before the new key column is added to Markers. The next batch's
			// IDENTITY column fills every existing row with a generated value, so the table keeps
			// a usable key without MarkerNumber.
			string command4 = @"
ALTER TABLE Markers
DROP COLUMN MarkerNumber
";
			string command5 = @"
ALTER TABLE Markers
ADD MarkerId int IDENTITY(1,1) PRIMARY KEY";
			// Adds an identity Id to Survey as its primary key. This needs Survey to have no
			// primary key yet, since a table can hold only one.
			string command6 = @"
ALTER TABLE Survey
ADD Id int IDENTITY(1,1) PRIMARY KEY";
				// The seven batches run in the order written and stop at the first false. No
				// transaction spans them, so batches that already ran stay applied while the
				// stored schema remains 85.
				return RunSqlCommand(command) && RunSqlCommand(column_command) && RunSqlCommand(command2) && RunSqlCommand(command3) && RunSqlCommand(command4) && RunSqlCommand(command5) && RunSqlCommand(command6);
		}

		/// <summary>
		/// Step 84 to 85. VectorMagStatus is created only if it is missing, because any database
		/// that came through the 55 to 56 step already has it from UpgradeToSchema56. TiltX, TiltY
		/// and Flag are then added, and an insert procedure is created for all eight values. The
		/// procedure returns the new ReadingID through SCOPE_IDENTITY.
		/// </summary>
		private bool UpgradeToSchema85()
		{
			string command = @"
IF NOT EXISTS (SELECT * FROM sys.tables Where name = 'VectorMagStatus')
BEGIN
	CREATE TABLE [dbo].[VectorMagStatus](
				[ReadingID]   [int] IDENTITY(1,1) NOT NULL,
				[ReadingTime] [datetime] NOT NULL,
				[SystemTime]  [datetime] NULL,
				[SensorTemperature]		  [FLOAT](53) NULL,
				[Pitch]		  [FLOAT](53) NULL,
				[Roll]		  [FLOAT](53) NULL
			 CONSTRAINT [PK_VectorMagStatus_ID_A] PRIMARY KEY CLUSTERED 
			(
				[ReadingID] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			) ON [PRIMARY]
			;
			CREATE NONCLUSTERED INDEX [IX_VectorMagStatus_ReadingTime_A] ON [dbo].[VectorMagStatus] 
			(
				[ReadingTime] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
END;";
			// These three columns must exist before command3 runs, because the new procedure
			// inserts into them. Existing rows get NULL in each new column.
			string command2 = @"
ALTER TABLE VectorMagStatus
ADD [TiltX]       [FLOAT](53) NULL ,
	[TiltY]       [FLOAT](53) NULL ,	
	[Flag] [int];
";
				// CREATE PROCEDURE has to be the first statement in its batch, so it is sent on
				// its own rather than appended to the table batches.
				string command3 = @"
CREATE PROCEDURE [dbo].[SP_InsertVectorMagStatus]
		(
			@ReadingTime DateTime
			,@SystemTime DateTime
	  
			,@Pitch float
			,@Roll  float
			,@TiltX   float
			,@TiltY   float
			,@SensorTemperature   float
			,@Flag int
		)
AS
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	SET NOCOUNT ON;

			   INSERT into VectorMagStatus
						(
							[ReadingTime]
							,[SystemTime]		  
							,[Pitch]
							,[Roll]    
							,[TiltX]   
							,[TiltY]   
							,[SensorTemperature]
							,[Flag]
						)VALUES(
							@ReadingTime
							,@SystemTime 
							,@Pitch  
							,@Roll    
							,@TiltX   
							,@TiltY   
							,@SensorTemperature   
							,@Flag
						)
	SELECT newID = SCOPE_IDENTITY();
END
;";
			// Runs table creation, column addition and procedure creation in that order, and stops
			// at the first false.
			return RunSqlCommand(command) && RunSqlCommand(command2) && RunSqlCommand(command3);


		}

		/// <summary>
		/// Step 83 to 84. Adds tilt and temperature columns to VectorMagReading, then redefines
		/// SP_InsertVectorMagReading to take all 21 values, including the IMU columns from schema
		/// 82 and the Flag column from schema 83. The column batch runs first because the redefined
		/// procedure inserts into the new columns.
		/// </summary>
		private bool UpgradeToSchema84()
		{
			string command = @"ALTER TABLE [dbo].[VectorMagReading] 
				  ADD 
					[TiltX]       [FLOAT](53) NULL ,
					[TiltY]       [FLOAT](53) NULL ,
					[SensorTemperature] [FLOAT](53) NULL";
			// Each parameter maps one-to-one onto a column of the same name. The procedure returns
			// the new row's identity through SCOPE_IDENTITY, as the version created at schema 81
			// does.
			string command2 = @"

ALTER PROCEDURE [dbo].[SP_InsertVectorMagReading]
		(
			@ReadingTime DateTime
			,@SystemTime DateTime
			,@MagX  float
			,@MagY  float
			,@MagZ 	float 
			,@ImuMagX  float
			,@ImuMagY  float
			,@ImuMagZ 	float 
			,@GyroX  float
			,@GyroY  float
			,@GyroZ 	float 
			,@AccX   float
			,@AccY   float
			,@AccZ 	 float 
			,@Pitch float
			,@Roll  float
			,@Heading float			
			,@TiltX   float
			,@TiltY   float
			,@SensorTemperature   float
			,@Flag int
		)
AS
BEGIN
	SET NOCOUNT ON;
			   INSERT into VectorMagReading 
						(
							[ReadingTime]
							,[SystemTime]
							,[MagX]  
							,[MagY]  
							,[MagZ]   
							,[ImuMagX]	  
							,[ImuMagY]	  
							,[ImuMagZ]	  
							,[GyroX]		  
							,[GyroY]		  
							,[GyroZ]		  
							,[AccX]		  
							,[AccY]		  
							,[AccZ]		  
							,[Pitch]
							,[Roll]   
							,[Heading]
							,[TiltX]   
							,[TiltY]   
							,[SensorTemperature]
							,[Flag]
						)VALUES(
							@ReadingTime
							,@SystemTime
							,@MagX  
							,@MagY  
							,@MagZ  
							,@ImuMagX
							,@ImuMagY
							,@ImuMagZ
							,@GyroX  
							,@GyroY  
							,@GyroZ 
							,@AccX   
							,@AccY   
							,@AccZ 	 
							,@Pitch  
							,@Roll   
							,@Heading
							,@TiltX   
							,@TiltY   
							,@SensorTemperature   
							,@Flag
						)
	SELECT newID = SCOPE_IDENTITY();
END
;";
			return RunSqlCommand(command) && RunSqlCommand(command2);
		}

		/// <summary>
		/// Step 82 to 83. Adds a nullable Flag column to VectorMagReading.
		/// SP_InsertVectorMagReading does not write Flag until schema 84 redefines the procedure,
		/// so rows inserted in between keep NULL.
		/// </summary>
		private bool UpgradeToSchema83()
		{

			string command = @"ALTER TABLE [dbo].[VectorMagReading] 
				  ADD  
					[Flag]        INT NULL";

			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 81 to 82. Adds nine nullable IMU columns in a single ALTER. Existing rows hold NULL
		/// in each, and the insert procedure fills them only after schema 84.
		/// </summary>
		private bool UpgradeToSchema82()
		{

			string command = @"ALTER TABLE [dbo].[VectorMagReading] 
				  ADD 
					[ImuMagX]	  [FLOAT](53) NULL,
					[ImuMagY]	  [FLOAT](53) NULL,
					[ImuMagZ]	  [FLOAT](53) NULL,
					[GyroX]		  [FLOAT](53) NULL,
					[GyroY]		  [FLOAT](53) NULL,
					[GyroZ]		  [FLOAT](53) NULL,
					[AccX]		  [FLOAT](53) NULL,
					[AccY]		  [FLOAT](53) NULL,
					[AccZ]		  [FLOAT](53) NULL";

			return RunSqlCommand(command);	
		}


		/// <summary>
		/// Step 80 to 81. Creates VectorMagReading keyed by an identity ReadingID, with a separate
		/// nonclustered index on ReadingTime. The CREATE TABLE has no existence check, so this step
		/// requires that the table is not yet present.
		/// </summary>
		private bool UpgradeToSchema81()
		{
			string command = @" 
			CREATE TABLE [dbo].[VectorMagReading](
				[ReadingID]   [int] IDENTITY(1,1) NOT NULL,
				[ReadingTime] [datetime] NOT NULL,
				[SystemTime]  [datetime] NULL,
				[MagX]		  [FLOAT](53) NULL,
				[MagY]		  [FLOAT](53) NULL,
				[MagZ]		  [FLOAT](53) NULL,	            
				[Pitch]		  [FLOAT](53) NULL,
				[Roll]		  [FLOAT](53) NULL,
				[Heading]     [FLOAT](53) NULL 
			 CONSTRAINT [PK_VectorMagReading_ID_A] PRIMARY KEY CLUSTERED 
			(
				[ReadingID] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			) ON [PRIMARY]
			;
			CREATE NONCLUSTERED INDEX [IX_VectorMagReading_ReadingTime_A] ON [dbo].[VectorMagReading] 
			(
				[ReadingTime] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			;
			";
			// Sent as its own batch because CREATE PROCEDURE must start a batch. The procedure
			// inserts one row and returns its ReadingID through SCOPE_IDENTITY.
			string command2 = @"
				CREATE PROCEDURE [dbo].[SP_InsertVectorMagReading]
						(
							@ReadingTime DateTime
							,@SystemTime DateTime
							,@MagX  float
							,@MagY  float
							,@MagZ 	float
							,@Pitch float
							,@Roll  float
							,@Heading float
						)
				AS
				BEGIN 
					SET NOCOUNT ON;

							   INSERT into VectorMagReading 
										(
											[ReadingTime]
										   ,[SystemTime]
										   ,[MagX]  
										   ,[MagY]  
										   ,[MagZ]  
											,[Pitch]
											,[Roll]   
											,[Heading]
										)VALUES(
											@ReadingTime
										   ,@SystemTime
										   ,@MagX  
										   ,@MagY  
										   ,@MagZ  
										   ,@Pitch  
										   ,@Roll   
										   ,@Heading
										)
				   SELECT newID = SCOPE_IDENTITY();
				   END
				  ;
				";
			// The table batch runs first, so the procedure is created against an existing table.
			return RunSqlCommand(command) && RunSqlCommand(command2);
		}

		/// <summary>
		/// Step 79 to 80. Adds a nullable binary column; existing GeoImage rows get NULL.
		/// </summary>
		private bool UpgradeToSchema80()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
											   ADD [RefinedData] VarBinary(MAX) NULL";
			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 78 to 79. Adds a nullable NVARCHAR(MAX) Palette column to GeoImage.
		/// </summary>
		private bool UpgradeToSchema79()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
											   ADD [Palette]  NVARCHAR(MAX) NULL";
			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 77 to 78. Adds Created and Modified time columns and makes every insert and update
		/// procedure stamp Modified. The new columns are NOT NULL with a GetUtcDate() default, so
		/// existing rows are filled with the UTC time at which the upgrade ran. The procedures
		/// write GetUtcDate() into Modified explicitly, so each later insert or update records its
		/// own time.
		/// </summary>
		private bool UpgradeToSchema78()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
										 ADD [Created] DATETIME NOT NULL DEFAULT GetUtcDate()";
			string command2 = @"ALTER TABLE [dbo].[BaseStationReading] 
										 ADD [Modified] DATETIME NOT NULL DEFAULT GetUtcDate(),
											 [Created]  DATETIME NOT NULL DEFAULT GetUtcDate()";
			string command3 = @"ALTER TABLE [dbo].[MagReading] 
										 ADD [Modified] DATETIME NOT NULL DEFAULT GetUtcDate()";
			string command4 = @"ALTER TABLE [dbo].[GpsReading] 
										 ADD [Modified] DATETIME NOT NULL DEFAULT GetUtcDate()";
			string command5 = @"ALTER TABLE [dbo].[SecondaryGpsReading] 
											  ADD [Modified] DATETIME NOT NULL DEFAULT GetUtcDate()";
			// Keeps the parameter list of the schema 57 procedure. The only change is the extra
			// Modified column in the insert, filled with GetUtcDate() instead of a parameter.
			string command6 = @"ALTER PROCEDURE [dbo].[SP_InsertMagReading]
	 (
		@ReadingTime datetime=NULL,
		@SystemTime datetime=NULL,
		@GPSTime datetime=NULL, 
		@MagReadingTime datetime=NULL,
		@GPSReadingID int=NULL,
		@Flag int=NULL,
		@MagneticField  float(53)=NULL,
		@BaseStationCorrection float(53)=0,
		@SignalStrength  int=NULL,
		@Depth  float(53)=NULL,
		@Altitude  float(53)=NULL,
		@Depth2  float(53)=NULL,
		@Altitude2  float(53)=NULL,
		@Leak  int=NULL,
		@MeasurementTime  int=NULL,
		@SignalQuality  int=NULL,
		@WeakSignal  bit=NULL,
		@PoorReading  bit=NULL,
		@AltWeakSignal  bit=NULL,
		@AltPoorReading  bit=NULL,
		@InstrumentMistuned  bit=NULL,
		@GradientCondition  bit=NULL,
		@PortField  float(53)=NULL,
		@StarboardField  float(53)=NULL,
		@AftField  float(53)=NULL,
		@VerticalField  float(53)=NULL,
		@TotalGradient  float(53)=NULL,
		@HorizontalGradient  float(53)=NULL,
		@VerticalGradient  float(53)=NULL,
		@LongitudinalGradient  float(53)=NULL,
		@AltitudeSignalStrength  int=NULL,
		@PortMeasurementTime  int=NULL,
		@StarboardMeasurementTime  int=NULL,
		@AftMeasurementTime  int=NULL,
		@VerticalMeasurementTime  int=NULL,
		@PortSignalStrength  int=NULL,
		@StarboardSignalStrength  int=NULL,
		@AftSignalStrength  int=NULL,
		@VerticalSignalStrength  int=NULL,
		@PortGradientCondition  float(53)=NULL,
		@StarboardGradientCondition  float(53)=NULL,
		@AftGradientCondition  float(53)=NULL,
		@VerticalGradientCondition  float(53)=NULL,
		@Pitch  float(53)=NULL,
		@Roll  float(53)=NULL,
		@Heading  float(53)=NULL,
		@FluxGateMagnitude  float(53)=NULL,
		@FluxGateX  float(53)=NULL,
		@FluxGateY  float(53)=NULL,
		@FluxGateZ  float(53)=NULL 
		)
		AS
		BEGIN
		-- SET NOCOUNT ON added to prevent extra result sets from
		-- interfering with SELECT statements.
		SET NOCOUNT ON;
 
		Insert Into MagReading
		(		[ReadingTime]
			,[SystemTime]
			,[GPSTime]
			,[MagReadingTime]
			,[GPSReadingID]
			,[Flag]
			,[MagneticField]
			,[BaseStationCorrection]
			,[SignalStrength]
			,[Depth]
			,[Altitude]
			,[Depth2]
			,[Altitude2]
			,[Leak]
			,[MeasurementTime]
			,[SignalQuality]
			,[WeakSignal]
			,[PoorReading]
			,[AltWeakSignal]
			,[AltPoorReading]
			,[InstrumentMistuned]
			,[GradientCondition]
			,[PortField]
			,[StarboardField]
			,[AftField]
			,[VerticalField]
			,[TotalGradient]
			,[HorizontalGradient]
			,[VerticalGradient]
			,[LongitudinalGradient]
			,[AltitudeSignalStrength]
			,[PortMeasurementTime]
			,[StarboardMeasurementTime]
			,[AftMeasurementTime]
			,[VerticalMeasurementTime]
			,[PortSignalStrength]
			,[StarboardSignalStrength]
			,[AftSignalStrength]
			,[VerticalSignalStrength]
			,[PortGradientCondition]
			,[StarboardGradientCondition]
			,[AftGradientCondition]
			,[VerticalGradientCondition]
			,[Pitch]
			,[Roll]
			,[Heading]
			,[FluxGateMagnitude]
			,[FluxGateX]
			,[FluxGateY]
			,[FluxGateZ]
			,[Modified]
			)
			VALUES
			(  
			@ReadingTime,
			@SystemTime,
			@GPSTime,
			@MagReadingTime,
			@GPSReadingID,
			@Flag,
			@MagneticField,
			@BaseStationCorrection,
			@SignalStrength,
			@Depth,
			@Altitude,
			@Depth2,
			@Altitude2,
			@Leak,
			@MeasurementTime,
			@SignalQuality,
			@WeakSignal,
			@PoorReading,
			@AltWeakSignal,
			@AltPoorReading,
			@InstrumentMistuned,
			@GradientCondition,
			@PortField,
			@StarboardField,
			@AftField,
			@VerticalField,
			@TotalGradient,
			@HorizontalGradient,
			@VerticalGradient,
			@LongitudinalGradient,
			@AltitudeSignalStrength,
			@PortMeasurementTime,
			@StarboardMeasurementTime,
			@AftMeasurementTime,
			@VerticalMeasurementTime,
			@PortSignalStrength,
			@StarboardSignalStrength,
			@AftSignalStrength,
			@VerticalSignalStrength,
			@PortGradientCondition,
			@StarboardGradientCondition,
			@AftGradientCondition,
			@VerticalGradientCondition,
			@Pitch,
			@Roll,
			@Heading,
			@FluxGateMagnitude,
			@FluxGateX,
			@FluxGateY,
			@FluxGateZ,
			GetUtcDate()
		)
		SELECT newID = SCOPE_IDENTITY();
		END
";
			// Redefines the GPS insert to fill Modified with the current UTC time. It still
			// returns the new row's identity through SCOPE_IDENTITY.
			string command7 = @" ALTER PROCEDURE [dbo].[SP_InsertGpsReading] 
			(
			@ReadingTime datetime=NULL,
			@Latitude float=NULL,
			@Longitude float=NULL,
			@FixQuality int=NULL,
			@SatelliteCount int=NULL,
			@HorizontalDilution float=NULL,
			@Altitude float=NULL,
			@AltitudeUnit varchar(20)=NULL,
			@GeoidHeight float=NULL,
			@GeoidHeightUnit varchar(20)=NULL,
			@LastDGPSUpdate int=NULL,
			@DGPSStationID varchar(20)=NULL,
			@FishLatitude float=NULL,
			@FishLongitude float=NULL,
			@SystemTime datetime,
				@ReadingID int=NULL,
			@Flag int=NULL
			)
			AS
				BEGIN
			-- SET NOCOUNT ON added to prevent extra result sets from
				-- interfering with SELECT statements.
				SET NOCOUNT ON;
 
			Insert Into GPSReading
					(	[ReadingTime],
				[Latitude],
				[Longitude],
				[FixQuality],
				[SatelliteCount],
				[HorizontalDilution],
				[Altitude],
				[AltitudeUnit],
				[GeoidHeight],
				[GeoidHeightUnit],
				[LastDGPSUpdate],
				[DGPSStationID],
				[FishLatitude],
				[FishLongitude],
				[SystemTime], 
				[Flag],
				[Modified]
				)
			VALUES
			(@ReadingTime,
				@Latitude,
				@Longitude,
				@FixQuality,
				@SatelliteCount,
				@HorizontalDilution,
				@Altitude,
				@AltitudeUnit,
				@GeoidHeight,
				@GeoidHeightUnit,
				@LastDGPSUpdate,
				@DGPSStationID,
				@FishLatitude,
				@FishLongitude,
				@SystemTime,
				@Flag,
				GetUtcDate())

			SELECT newID = SCOPE_IDENTITY();
			END ";
			// Updates every GPSReading row whose ReadingTime equals @ReadingTime, stamps Modified,
			// and then returns the ReadingID of those rows. When no row matches, nothing changes
			// and the final SELECT returns an empty result.
			string command8 = "ALTER PROCEDURE [dbo].[SP_UpdateGpsReading] \t\t\r\n\t\t(\r\n\t\t@ReadingTime datetime=NULL,\r\n\t\t@Latitude float=NULL,\r\n\t\t@Longitude float=NULL,\r\n\t\t@FixQuality int=NULL,\r\n\t\t@SatelliteCount int=NULL,\r\n\t\t@HorizontalDilution float=NULL,\r\n\t\t@Altitude float=NULL,\r\n\t\t@AltitudeUnit varchar(20)=NULL,\r\n\t\t@GeoidHeight float=NULL,\r\n\t\t@GeoidHeightUnit varchar(20)=NULL,\r\n\t\t@LastDGPSUpdate int=NULL,\r\n\t\t@DGPSStationID varchar(20)=NULL,\r\n\t\t@FishLatitude float=NULL,\r\n\t\t@FishLongitude float=NULL,\r\n\t\t@SystemTime datetime,\r\n\t\t@ReadingID int=NULL,\r\n\t\t@Flag int=NULL \r\n\t\t)\r\nAS\r\nBEGIN\r\n\t-- SET NOCOUNT ON added to prevent extra result sets from\r\n\t-- interfering with SELECT statements.\r\n\tSET NOCOUNT ON;\r\n \r\n\tUPDATE GPSReading\r\n\t\t  SET\t \r\n\t\t\t[Latitude]\t\t    =@Latitude,\r\n\t\t\t[Longitude]\t\t=@Longitude,\r\n\t\t\t[FixQuality]\t    =@FixQuality,\r\n\t\t\t[SatelliteCount]    =@SatelliteCount,\r\n\t\t\t[HorizontalDilution]     =@HorizontalDilution,\r\n\t\t\t[Altitude]\t\t\t     =@Altitude,\r\n\t\t\t[AltitudeUnit]\t\t     =@AltitudeUnit,\r\n\t\t\t[GeoidHeight]\t\t     =@GeoidHeight,\r\n\t\t\t[GeoidHeightUnit]\t     =@GeoidHeightUnit,\r\n\t\t\t[LastDGPSUpdate]\t     =@LastDGPSUpdate,\r\n\t\t\t[DGPSStationID]\t\t =@DGPSStationID,\r\n\t\t\t[FishLatitude]\t\t     =@FishLatitude,\r\n\t\t\t[FishLongitude]\t\t =@FishLongitude,\r\n\t\t\t[SystemTime] \t\t     =@SystemTime,\r\n\t\t\t[Flag]\t\t\t\t     =@Flag,\r\n\t\t\t[Modified] = GetUtcDate()\r\n\t\t\tWhere ReadingTime = @ReadingTime;\r\n\t\t\t;\r\n\t\t\t\r\n\tSELECT [ReadingID] from GPSReading Where ReadingTime = @ReadingTime;\r\nEND\r\n";
			// Works as an upsert keyed on ReadingTime. If the UPDATE touches at least one row, the
			// existing ReadingID is returned. When @@ROWCOUNT is 0, a new row is inserted and its
			// SCOPE_IDENTITY is returned. Example: a ReadingTime already stored takes the update
			// path, while a new ReadingTime inserts a row.
			string command9 = "ALTER PROCEDURE [dbo].[SP_MergeGpsReading]\r\n\t\r\n\t\t(\r\n\t\t@ReadingTime datetime=NULL,\r\n\t\t@Latitude float=NULL,\r\n\t\t@Longitude float=NULL,\r\n\t\t@FixQuality int=NULL,\r\n\t\t@SatelliteCount int=NULL,\r\n\t\t@HorizontalDilution float=NULL,\r\n\t\t@Altitude float=NULL,\r\n\t\t@AltitudeUnit varchar(20)=NULL,\r\n\t\t@GeoidHeight float=NULL,\r\n\t\t@GeoidHeightUnit varchar(20)=NULL,\r\n\t\t@LastDGPSUpdate int=NULL,\r\n\t\t@DGPSStationID varchar(20)=NULL,\r\n\t\t@FishLatitude float=NULL,\r\n\t\t@FishLongitude float=NULL,\r\n\t\t@SystemTime datetime,\r\n\t\t@ReadingID int=NULL,\r\n\t\t@Flag int=NULL\r\n\t\t)\r\nAS\r\nBEGIN \r\n \r\n\tSET NOCOUNT ON;\r\n   \r\n\tUPDATE GPSReading\r\n\t\tSET\t \r\n\t\t\t[Latitude]\t\t    = @Latitude,\r\n\t\t\t[Longitude]\t\t    = @Longitude,\r\n\t\t\t[FixQuality]\t    = @FixQuality,\r\n\t\t\t[SatelliteCount]\t= @SatelliteCount,\r\n\t\t\t[HorizontalDilution]= @HorizontalDilution,\r\n\t\t\t[Altitude]\t\t\t= @Altitude,\r\n\t\t\t[AltitudeUnit]\t\t= @AltitudeUnit,\r\n\t\t\t[GeoidHeight]\t\t= @GeoidHeight,\r\n\t\t\t[GeoidHeightUnit]\t= @GeoidHeightUnit,\r\n\t\t\t[LastDGPSUpdate]\t= @LastDGPSUpdate,\r\n\t\t\t[DGPSStationID]\t\t= @DGPSStationID,\r\n\t\t\t[FishLatitude]\t\t= @FishLatitude,\r\n\t\t\t[FishLongitude]\t\t= @FishLongitude,\r\n\t\t\t[SystemTime] \t\t= @SystemTime,\r\n\t\t\t[Flag]\t\t\t\t= @Flag,\r\n\t\t\t[Modified] = GetUtcDate()\r\n\t\tWHERE ReadingTime = @ReadingTime;\r\n\t\t\t\r\n\tIF @@ROWCOUNT >= 1\r\n\tBEGIN\r\n\t\tSELECT [ReadingID] from GPSReading Where ReadingTime = @ReadingTime;\r\n\tEND\r\n\tELSE\r\n\tBEGIN \r\n\t\tInsert Into GPSReading\r\n\t\t\t  (\t[ReadingTime],\r\n\t\t\t\t[Latitude],\r\n\t\t\t\t[Longitude],\r\n\t\t\t\t[FixQuality],\r\n\t\t\t\t[SatelliteCount],\r\n\t\t\t\t[HorizontalDilution],\r\n\t\t\t\t[Altitude],\r\n\t\t\t\t[AltitudeUnit],\r\n\t\t\t\t[GeoidHeight],\r\n\t\t\t\t[GeoidHeightUnit],\r\n\t\t\t\t[LastDGPSUpdate],\r\n\t\t\t\t[DGPSStationID],\r\n\t\t\t\t[FishLatitude],\r\n\t\t\t\t[FishLongitude],\r\n\t\t\t\t[SystemTime], \r\n\t\t\t\t[Flag],\r\n\t\t\t\t[Modified]\r\n\t\t\t\t)\r\n\t\t\t   VALUES\r\n\t\t\t\t(@ReadingTime,\r\n\t\t\t\t@Latitude,\r\n\t\t\t\t@Longitude,\r\n\t\t\t\t@FixQuality,\r\n\t\t\t\t@SatelliteCount,\r\n\t\t\t\t@HorizontalDilution,\r\n\t\t\t\t@Altitude,\r\n\t\t\t\t@AltitudeUnit,\r\n\t\t\t\t@GeoidHeight,\r\n\t\t\t\t@GeoidHeightUnit,\r\n\t\t\t\t@LastDGPSUpdate,\r\n\t\t\t\t@DGPSStationID,\r\n\t\t\t\t@FishLatitude,\r\n\t\t\t\t@FishLongitude,\r\n\t\t\t\t@SystemTime,\r\n\t\t\t\t@Flag,\r\n\t\t\t\tGetUtcDate())\r\n\r\n\t\tSELECT newID = SCOPE_IDENTITY();\r\n\tEND\r\nEND";
			// Same insert shape as SP_InsertGpsReading, applied to the SecondaryGPSReading table
			// and also stamping Modified.
			string command10 = " ALTER PROCEDURE [dbo].[SP_InsertSecondaryGpsReading]\r\n\t\t(\r\n\t\t@ReadingTime datetime=NULL,\r\n\t\t@Latitude float=NULL,\r\n\t\t@Longitude float=NULL,\r\n\t\t@FixQuality int=NULL,\r\n\t\t@SatelliteCount int=NULL,\r\n\t\t@HorizontalDilution float=NULL,\r\n\t\t@Altitude float=NULL,\r\n\t\t@AltitudeUnit varchar(20)=NULL,\r\n\t\t@GeoidHeight float=NULL,\r\n\t\t@GeoidHeightUnit varchar(20)=NULL,\r\n\t\t@LastDGPSUpdate int=NULL,\r\n\t\t@DGPSStationID varchar(20)=NULL,\r\n\t\t@FishLatitude float=NULL,\r\n\t\t@FishLongitude float=NULL,\r\n\t\t@SystemTime datetime,\r\n\t\t@ReadingID int=NULL,\r\n\t\t@Flag int=NULL\r\n\t\t)\r\nAS\r\nBEGIN \r\n\tSET NOCOUNT ON;\r\n \r\n\tInsert Into SecondaryGPSReading\r\n\t\t  (\t[ReadingTime],\r\n\t\t\t[Latitude],\r\n\t\t\t[Longitude],\r\n\t\t\t[FixQuality],\r\n\t\t\t[SatelliteCount],\r\n\t\t\t[HorizontalDilution],\r\n\t\t\t[Altitude],\r\n\t\t\t[AltitudeUnit],\r\n\t\t\t[GeoidHeight],\r\n\t\t\t[GeoidHeightUnit],\r\n\t\t\t[LastDGPSUpdate],\r\n\t\t\t[DGPSStationID],\r\n\t\t\t[FishLatitude],\r\n\t\t\t[FishLongitude],\r\n\t\t\t[SystemTime], \r\n\t\t\t[Flag],\r\n\t\t\t[Modified]\r\n\t\t\t)\r\n\t\t   VALUES\r\n\t\t\t(@ReadingTime,\r\n\t\t\t@Latitude,\r\n\t\t\t@Longitude,\r\n\t\t\t@FixQuality,\r\n\t\t\t@SatelliteCount,\r\n\t\t\t@HorizontalDilution,\r\n\t\t\t@Altitude,\r\n\t\t\t@AltitudeUnit,\r\n\t\t\t@GeoidHeight,\r\n\t\t\t@GeoidHeightUnit,\r\n\t\t\t@LastDGPSUpdate,\r\n\t\t\t@DGPSStationID,\r\n\t\t\t@FishLatitude,\r\n\t\t\t@FishLongitude,\r\n\t\t\t@SystemTime,\r\n\t\t\t@Flag,\r\n\t\t\tGetUtcDate())\r\n\r\n\tSELECT newID = SCOPE_IDENTITY();\r\nEND\r\n";
			// Upsert keyed on ReadingTime. The UPDATE runs first, and only when it changes 0 rows
			// is a new row inserted. Both paths write Modified; Created is filled only on insert,
			// from its column default.
			string command11 = " \r\nALTER PROCEDURE dbo.SP_InsertBaseStationReading\r\n\t@ReadingTime DateTime,\r\n\t@MagneticField Float,\r\n\t@WeakSignal Bit, \r\n\t@GradientCondition Bit,\r\n\t@Deleted DateTime\r\nAS \r\nBEGIN\r\n\tSET NOCOUNT ON;\r\n\t-- Update the row if it exists.    \r\n\tUPDATE BaseStationReading\r\n\t\t\tSET MagneticField\t\t= @MagneticField,\r\n\t\t\t\tWeakSignal\t\t\t= @WeakSignal , \r\n\t\t\t\tGradientCondition\t= @GradientCondition,\r\n\t\t\t\tDeleted\t\t\t\t= @Deleted,\r\n\t\t\t\tModified = GetUtcDate()\r\n\t\t\tWHERE ReadingTime = @ReadingTime\r\n\t-- Insert the row if the UPDATE statement failed.\r\n\tIF (@@ROWCOUNT = 0 )\r\n\t\tBEGIN\r\n\t\tINSERT INTO BaseStationReading \r\n\t\t\t\t\t  (ReadingTime,    MagneticField,  WeakSignal,  GradientCondition,  Deleted, Modified)\r\n\t\t\t   VALUES ( @ReadingTime, @MagneticField, @WeakSignal, @GradientCondition, @Deleted, GetUtcDate())\r\n\tEND\r\nEND;";
			// The column batches come before the procedure batches. ALTER PROCEDURE checks column
			// names against existing tables, so a procedure naming Modified before that column
			// exists would fail.
			return RunSqlCommand(command) && RunSqlCommand(command4) && RunSqlCommand(command5) && RunSqlCommand(command3) && RunSqlCommand(command2) && RunSqlCommand(command7) && RunSqlCommand(command6) && RunSqlCommand(command10) && RunSqlCommand(command8) && RunSqlCommand(command9) && RunSqlCommand(command11);
		}

		/// <summary>
		/// Step 74 to 75. Adds a nullable integer UtmZone column to GeoImage.
		/// </summary>
		private bool UpgradeToSchema75()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
											   ADD [UtmZone] INT NULL";
			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 72 to 73. Adds a nullable binary Mask column to GeoImage.
		/// </summary>
		private bool UpgradeToSchema73()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
											   ADD [Mask] VARBINARY(MAX) NULL";
			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 71 to 72. Adds both nullable binary gradient columns in one ALTER.
		/// </summary>
		private bool UpgradeToSchema72()
		{
			string command = @"ALTER TABLE [dbo].[GeoImage] 
											   ADD [GradientX] VARBINARY(MAX) NULL, 
											   [GradientY] VARBINARY(MAX) NULL";
			return RunSqlCommand(command);
		}

		private bool UpgradeToSchema71()
		{
			string command = @"ALTER PROCEDURE [dbo].[SP_UpdateGpsReading]
	
		(
		@ReadingTime datetime=NULL,
		@Latitude float=NULL,
		@Longitude float=NULL,
		@FixQuality int=NULL,
		@SatelliteCount int=NULL,
		@HorizontalDilution float=NULL,
		@Altitude float=NULL,
		@AltitudeUnit varchar(20)=NULL,
		@GeoidHeight float=NULL,
		@GeoidHeightUnit varchar(20)=NULL,
		@LastDGPSUpdate int=NULL,
		@DGPSStationID varchar(20)=NULL,
		@FishLatitude float=NULL,
		@FishLongitude float=NULL,
		@SystemTime datetime,
		@ReadingID int=NULL,
		@Flag int=NULL
		)
AS
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	SET NOCOUNT ON;
 
	UPDATE GPSReading
		  SET	 
			[Latitude]		    =@Latitude,
			[Longitude]		=@Longitude,
			[FixQuality]	    =@FixQuality,
			[SatelliteCount]    =@SatelliteCount,
			[HorizontalDilution]     =@HorizontalDilution,
			[Altitude]			     =@Altitude,
			[AltitudeUnit]		     =@AltitudeUnit,
			[GeoidHeight]		     =@GeoidHeight,
			[GeoidHeightUnit]	     =@GeoidHeightUnit,
			[LastDGPSUpdate]	     =@LastDGPSUpdate,
			[DGPSStationID]		 =@DGPSStationID,
			[FishLatitude]		     =@FishLatitude,
			[FishLongitude]		 =@FishLongitude,
			[SystemTime] 		     =@SystemTime,
			[Flag]				     =@Flag
			Where ReadingTime = @ReadingTime
			
	SELECT [ReadingID] from GPSReading Where ReadingTime = @ReadingTime
END;";
			return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 69 to 70. Adds TargetTime and fills it with the midpoint of each target's StartTime
		/// and EndTime. The '1800-01-01' default only satisfies NOT NULL for existing rows until
		/// command2 overwrites them. Targets added later keep that default unless a value is
		/// supplied.
		/// </summary>
		private bool UpgradeToSchema70()
		{
			string command = @"ALTER TABLE[dbo].[Target]
							ADD [TargetTime] [datetime] NOT NULL DEFAULT '1800-01-01'
							";

			// DATEDIFF returns an int, so a target's span in milliseconds must fit in an int,
			// which is about 24.8 days. Example: 10:00:00 to 10:00:10 gives 10000, halved to 5000,
			// so TargetTime is 10:00:05. Integer division drops the remainder, so a 7 ms span
			// gives an offset of 3 ms.
			string command2 = @"UPDATE  [dbo].[Target]
					   SET TargetTime = DATEADD(millisecond, DATEDIFF(millisecond , StartTime, EndTime)/2, StartTime)
					";

				return RunSqlCommand(command) && RunSqlCommand(command2);
		}

        /// <summary>
        /// Step 68 to 69. Creates a palette table keyed by an identity ID. Name is required and the
        /// palette body is a nullable NVARCHAR(MAX).
        /// </summary>
        private bool UpgradeToSchema69()
        {
            string command = @"
			   CREATE TABLE [dbo].[GeoImagePalette] (
							[ID]        INT IDENTITY (1, 1) NOT NULL,
							[Name]      VARCHAR (255) NOT NULL,  
							[PaletteObject]  NVARCHAR(MAX) NULL, 
							CONSTRAINT [PK_GeoImagePalette] PRIMARY KEY CLUSTERED ([ID] ASC)
						)
						;";
				return RunSqlCommand(command);
        }

        /// <summary>
        /// Step 67 to 68. Adds a nullable binary IlluminationData column to GeoImage.
        /// </summary>
        private bool UpgradeToSchema68()
        {
            string command = @"
				ALTER TABLE [dbo].[GeoImage] 
				  ADD [IlluminationData] VARBINARY(MAX) Null		
			;";
				return RunSqlCommand(command);
        }

		/// <summary>
		/// Step 66 to 67. Adds IsTie to GuideLine, lets SP_InsertGuideLine store it, and then
		/// classifies existing lines. WITH VALUES writes 0 into existing rows instead of leaving
		/// NULL, so every line starts as not a tie before InitIsTieInGuideLineTable marks the ties.
		/// The column must exist before both the procedure change and the update.
		/// </summary>
		private bool UpgradeToSchema67()
		{
			string command = @"ALTER TABLE [dbo].[GuideLine] 
						ADD [IsTie] BIT  DEFAULT 0 WITH VALUES";
			string command2 = @" 
ALTER PROCEDURE [dbo].[SP_InsertGuideLine]
		(
			@lineName [nvarchar](max)=NULL,
			@startLatitude float,
			@startLongitude float,
			@endLatitude float,
			@endLongitude float,
			@gridId int, 
			@isTie bit
		)
AS
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	SET NOCOUNT ON;

	Insert Into GuideLine
		  (
			[LineName],
			[StartLatitude],
			[StartLongitude],
			[EndLatitude],
			[EndLongitude],
			[GridId],
			[IsTie])
		   VALUES( 
			@lineName,
			@startLatitude,
			@startLongitude,
			@endLatitude,
			@endLongitude,
			@gridId,
			@isTie
		   )
	SELECT newID = SCOPE_IDENTITY();
	END
";
			// Both batches must return true before the existing rows are classified. The first
			// false skips the second batch and the classification.
			if (!RunSqlCommand(command) || !RunSqlCommand(command2))
			{
				return false;
			}

			return InitIsTieInGuideLineTable();
		}

		/// <summary>
		/// Sets the "Is Tie" State for the guide lines that
		/// are being upgraded. 
		/// </summary>
		private bool InitIsTieInGuideLineTable()
		{
			// The inner JOIN pairs each line with the Bearing of its grid. Lines whose GridId is
			// NULL or points at no grid are skipped and keep IsTie = 0. Ordinals used below: 0 is
			// the name, 1 to 4 are the start and end coordinates, and 5 is the grid bearing.
			const string selectSQL = @"
SELECT 
	GuideLine.LineName,
	GuideLine.StartLatitude,
	GuideLine.StartLongitude,
	GuideLine.EndLatitude,
	GuideLine.EndLongitude, 
	GuideGrid.Bearing	
FROM 
	GuideLine
JOIN 
	GuideGrid
ON 
	GuideLine.GridId = GuideGrid.Id";
			// Renames and flags in one statement matched on the old name, so every line sharing
			// that name is changed together. A repeated name in tieNames finds nothing left to
			// update on its second pass.
			const string updateSQL = @"
UPDATE GuideLine
SET IsTie = 1, LineName = @NewName
WHERE LineName = @OldName";
			// Assigns the calculator that IsTie uses. This must happen before the first IsTie call
			// in the read loop below.
			GeoCalculator = new GeoCalculator();
			using (var updateConnection = new SqlConnection(ConnectionString))
			{
				var getGuideCommand = new SqlCommand(selectSQL, updateConnection);
				var updateNameCommand = new SqlCommand(updateSQL, updateConnection);
				var newNameParam = new SqlParameter("@NewName", SqlDbType.NVarChar);
				var oldName = new SqlParameter("@OldName", SqlDbType.NVarChar);

				// One open connection serves both the read command and the update command.
				updateConnection.Open();
				// Names are collected first and the updates run only after reader.Close. A
				// SqlConnection cannot execute another command while one of its data readers is
				// open, unless multiple active result sets are enabled.
				var tieNames = new List<string>();
				var reader = getGuideCommand.ExecuteReader();
				if (reader.HasRows)
				{
					while (reader.Read())
					{
						// Arguments are passed in the order the query selects them, latitude then
						// longitude. A NULL coordinate or name makes the typed Get call throw,
						// which ends the upgrade with an exception.
						var start = new GeoPoint(reader.GetDouble(1), reader.GetDouble(2));
						var end = new GeoPoint(reader.GetDouble(3), reader.GetDouble(4));
						var bearing = reader.GetDouble(5);
						if (IsTie(start, end, bearing))
						{
							tieNames.Add(reader.GetString(0));
						}
					}
				}
				reader.Close();
				foreach (var tieName in tieNames)
				{
					// Every "L" in the name becomes "T", so "L12" becomes "T12" and "GL03" becomes
					// "GT03". The original name is kept in @OldName to find the row.
					newNameParam.Value = tieName.Replace("L", "T");
					oldName.Value = tieName;
					// The same two parameter objects are reused on each pass. Clear after each
					// execute empties the collection, so the next pass adds the pair fresh instead
					// of piling up duplicates.
					updateNameCommand.Parameters.Add(newNameParam);
					updateNameCommand.Parameters.Add(oldName);
					updateNameCommand.ExecuteNonQuery();
					updateNameCommand.Parameters.Clear();
				}
			}
			// Returns true whenever no exception is thrown, including when no line qualifies as a
			// tie.
			return true;
		}

		/// <summary>
		/// Step 65 to 66. Creates LaybackChange keyed by ChangeTime if it is missing, then fills it
		/// from MagStatus. The conversion runs only when the create batch returns true.
		/// </summary>
		private bool UpgradeToSchema66()
		{
			string command = @"
IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = 'LaybackChange' )
BEGIN
	CREATE TABLE [dbo].[LaybackChange] (
						[ChangeTime] [datetime] NOT NULL,	
						[Distance]   FLOAT (53) NOT NULL,
						[Offset]     FLOAT (53) NOT NULL
					CONSTRAINT[PK_LaybackChange] PRIMARY KEY CLUSTERED([ChangeTime] ASC))
END;";
			return RunSqlCommand(command) && ConvertLaybackChangesFromMagStatus();			
		}

		/// <summary>
		/// Builds a time series of layback distance and offset from MagStatus, filling a missing
		/// value from the previous row. It inserts one LaybackChange row for each MagStatus row
		/// that has at least one value.
		/// </summary>
		private bool ConvertLaybackChangesFromMagStatus()
		{
			// Keeps only rows with at least one layback value. Ordering by StatusChangeTime makes
			// the carry-forward below follow time order.
			const string getMagStatus = @"SELECT StatusChangeTime, LaybackDistance, LaybackOffset FROM MagStatus 
								 WHERE LaybackDistance IS NOT NULL OR LaybackOffset IS NOT NULL
								ORDER BY StatusChangeTime";
			var success = true;
			// Closed and disposed explicitly at the end of the method rather than by a using
			// block.
			var conn = new SqlConnection(ConnectionString);
			SqlDataReader reader;
			try
			{
				// If the first attempt throws, the same query is tried once more. An exception
				// from the second attempt propagates to the caller.
				reader = SQLUtils.ExecuteQuery(getMagStatus, conn);
			}
			catch
			{
				reader = SQLUtils.ExecuteQuery(getMagStatus, conn);
			}
			
			if (reader.HasRows)
			{
				// Values used when the first row lacks one of the two fields; such a gap is stored
				// as 0.
				var lastDistanceValue = 0.0;
				var lastOffsetValue   = 0.0;
				while (reader.Read())
				{
					// A NaN from DoubleOrNaN is replaced by the last stored value. Example: rows
					// (t1, 50, NULL) and (t2, NULL, 3) become (t1, 50, 0) and (t2, 50, 3).
					var distance = SQLUtils.DoubleOrNaN(reader[1]);
					var offset = SQLUtils.DoubleOrNaN(reader[2]);
					var change = new LaybackChangeVO
					{
						ChangeTime = reader.GetDateTime(0),
						Distance   = double.IsNaN(distance) ? lastDistanceValue : distance,
						Offset     = double.IsNaN(offset)   ? lastOffsetValue   : offset
					};
					lastDistanceValue = change.Distance;
					lastOffsetValue   = change.Offset;
					// Values are written into the SQL text rather than passed as parameters. The
					// time goes through ToSqlString and a convert using SQLDateTimeConversionCode.
					// Doubles use InvariantCulture, so 12.5 is written as "12.5" even where the
					// current culture uses a comma.
					var sql = $@"
INSERT INTO LaybackChange(ChangeTime, Distance, Offset) 
VALUES(convert(varchar, '{change.ChangeTime.ToSqlString(true)}', {SQLUtils.SQLDateTimeConversionCode}), {change.Distance.ToString(CultureInfo.InvariantCulture)}, {change.Offset.ToString(CultureInfo.InvariantCulture)})";
					// &= does not short-circuit, so every row is attempted even after an insert
					// returns false. The method returns false if any insert did.
					success &= RunSqlCommand(sql, "Unable to insert LaybackChange");
				}
			}

			// The reader is closed before its connection is closed and disposed.
			reader.Close();
			BOBDBConnection.CloseDBConnection(conn);
			conn.Dispose();
			return success;
		}

		/// <summary>
		/// Step 64 to 65. Rebuilds the guide grid storage. It drops GuideLineGrid and any existing
		/// GuideGrid, creates GuideGrid with Width and Height, and creates the GuideGrid insert
		/// procedure.
		/// </summary>
		private bool UpgradeToSchema65()
		{
			// OBJECT_ID with type 'U' matches only user tables. Dropping GuideLineGrid discards
			// the table created at schema 63 together with its rows.
			const string dropGuideLineGridTable = @"
				IF OBJECT_ID(N'dbo.GuideLineGrid', N'U') IS NOT NULL
				   DROP TABLE dbo.GuideLineGrid";
			const string dropGuideGridTable = @"
				IF OBJECT_ID(N'dbo.GuideGrid', N'U') IS NOT NULL
				   DROP TABLE dbo.GuideGrid";
			// Every geometry column is NOT NULL, so SP_InsertGuideGrid must always receive all of
			// them. Id is the identity that the procedure returns.
			const string createGuideGridTable1 = @"
			CREATE TABLE[dbo].[GuideGrid](
					[Id] INT IDENTITY(1, 1) NOT NULL,
					[Name] [nvarchar] (max) NULL,
					[StartLatitude] [float] NOT NULL,
					[StartLongitude] [float] NOT NULL,
					[LineSpacing] [float] NOT NULL,
					[TieSpacing] [float] NOT NULL,
					[Width] [float] NOT NULL,
					[Height] [float] NOT NULL,
					[Bearing] [float] NOT NULL
				CONSTRAINT[PK_GuideGrid] PRIMARY KEY CLUSTERED([Id] ASC)
				) ON[PRIMARY]";
	
			const string dropGuideGridSP = @"
				IF OBJECT_ID(N'SP_InsertGuideGrid', N'U') IS NOT NULL
				  DROP PROCEDURE SP_InsertGuideGrid;";
			// Inserts one grid and returns its new Id through SCOPE_IDENTITY.
			const string createGuideGridSP = @"
			CREATE PROCEDURE [dbo].[SP_InsertGuideGrid]
					(
						@name [nvarchar](max)=NULL,
						@startLatitude float,
						@startLongitude float,
						@lineSpacing float,
						@tieSpacing float,
						@width float, 
						@height float,
						@bearing float
					)
			AS
			BEGIN
				-- SET NOCOUNT ON added to prevent extra result sets from
				-- interfering with SELECT statements.
				SET NOCOUNT ON;

				Insert Into GuideGrid
					  (
						[Name],
						[StartLatitude],
						[StartLongitude],
						[LineSpacing],
						[TieSpacing],
						[Width],
						[Height],
						[Bearing])
					   VALUES( 
						@name,
						@startLatitude,
						@startLongitude,
						@lineSpacing,
						@tieSpacing,
						@width,
						@height,
						@bearing
					   )
				SELECT newID = SCOPE_IDENTITY();
			END
			";
			// The five batches run in the order written and stop at the first false. GuideGrid is
			// created before its procedure.
			return  RunSqlCommand(dropGuideLineGridTable) &&
					RunSqlCommand(dropGuideGridTable) &&
					RunSqlCommand(createGuideGridTable1) &&
					RunSqlCommand(dropGuideGridSP) &&
					RunSqlCommand(createGuideGridSP);
		}

		private bool UpgradeToSchema64()
		{
			string command = @"

			ALTER PROCEDURE [dbo].[SP_InsertGuideLine]
					(
						@lineName [nvarchar](max)=NULL,
						@startLatitude float,
						@startLongitude float,
						@endLatitude float,
						@endLongitude float,
						@gridId int
					)
			AS
			BEGIN
				-- SET NOCOUNT ON added to prevent extra result sets from
				-- interfering with SELECT statements.
				SET NOCOUNT ON;

				Insert Into GuideLine
					  (
						[LineName],
						[StartLatitude],
						[StartLongitude],
						[EndLatitude],
						[EndLongitude],
						[GridId])
					   VALUES( 
						@lineName,
						@startLatitude,
						@startLongitude,
						@endLatitude,
						@endLongitude,
						@gridId
					   )
				SELECT newID = SCOPE_IDENTITY();
			END
			";

				return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 62 to 63. Adds GridId to GuideLine, creates GuideLineGrid, and creates its insert
		/// procedure.
		/// </summary>
		private bool UpgradeToSchema63()
		{
			// GridId is nullable, so existing lines stay valid without a grid.
			const string alterGuidelineTable = @"
				ALTER TABLE [dbo].[GuideLine] 
					ADD [GridId] INT NULL
					;";
			const string createGuidelineGridSP = @"
				CREATE PROCEDURE [dbo].[SP_InsertGuideLineGrid]
						(
							@name [nvarchar](max)=NULL,
							@startLatitude float,
							@startLongitude float,
							@lineSpacing float,
							@tieSpacing float,
							@bearing float
						)
				AS
				BEGIN
					-- SET NOCOUNT ON added to prevent extra result sets from
					-- interfering with SELECT statements.
					SET NOCOUNT ON;

					Insert Into GuideLineGrid
						  (
							[Name],
							[StartLatitude],
							[StartLongitude],
							[LineSpacing],
							[TieSpacing],
							[Bearing])
						   VALUES( 
							@name,
							@startLatitude,
							@startLongitude,
							@lineSpacing,
							@tieSpacing,
							@bearing
						   )
					SELECT newID = SCOPE_IDENTITY();
				END
				";
			const string createGuideLineTableGrid = @"
				CREATE TABLE [dbo].[GuideLineGrid](
					[Id] INT IDENTITY (1, 1) NOT NULL,
					[Name] [nvarchar](max) NULL,
					[LineSpacing] [float] NOT NULL,
					[TieSpacing] [float] NOT NULL,
					[StartLatitude] [float] NOT NULL,
					[StartLongitude] [float] NOT NULL,
					[Bearing] [float] NOT NULL
				   CONSTRAINT [PK_GuideLineGrid] PRIMARY KEY CLUSTERED ([Id] ASC)
				) ON [PRIMARY]";
			// The table is created before the procedure that inserts into it, and the chain stops
			// at the first false.
			return RunSqlCommand(alterGuidelineTable) && RunSqlCommand(createGuideLineTableGrid) && RunSqlCommand(createGuidelineGridSP);
		}

		/// <summary>
		/// Step 61 to 62. Adds a nullable NVARCHAR(MAX) ExportOptions column to GeoImage.
		/// </summary>
		private bool UpgradeToSchema62()
		{
			string command = @"
				ALTER TABLE [dbo].[GeoImage] 
					ADD [ExportOptions] NVARCHAR(MAX) NULL
			;";
				return RunSqlCommand(command);
		}

		/// <summary>
		/// Step 60 to 61. Adds Encoding, then marks every existing image as 'tiff'. All existing
		/// rows hold NULL there right after the ALTER, so the WHERE matches all of them.
		/// </summary>
		private bool UpgradeToSchema61()
		{
			string command = @"
				ALTER TABLE [dbo].[GeoImage] 
					ADD [Encoding] VARCHAR(80) NULL 
			;";
			// Runs as a separate batch, because the new column cannot be referenced in the same
			// batch that adds it.
			string command2 = @"
			  UPDATE [dbo].[GeoImage] 
					SET [Encoding] = 'tiff'
					WHERE [Encoding] IS NULL;
			;";

			return RunSqlCommand(command) && RunSqlCommand(command2);
		}

		/// <summary>
		/// Step 59 to 60. Adds a nullable binary SourceData column to GeoImage.
		/// </summary>
		private bool UpgradeToSchema60()
		{
			string command = @"
				ALTER TABLE [dbo].[GeoImage] 
				  ADD [SourceData] VARBINARY(MAX) Null		
			;";
				return RunSqlCommand(command);
		}

		private bool UpgradeToSchema59()
		{
			
			string command = @" 
					ALTER PROCEDURE dbo.SP_InsertBaseStationReading
						@ReadingTime DateTime,
						@MagneticField Float,
						@WeakSignal Bit, 
						@GradientCondition Bit,
						 @Deleted DateTime
					AS 
					BEGIN
						SET NOCOUNT ON;
						-- Update the row if it exists.    
						UPDATE BaseStationReading
								SET MagneticField		= @MagneticField,
									WeakSignal			= @WeakSignal , 
									GradientCondition	= @GradientCondition,
									Deleted				= @Deleted
								WHERE ReadingTime = @ReadingTime
						-- Insert the row if the UPDATE statement failed.
						IF (@@ROWCOUNT = 0 )
							BEGIN
							INSERT INTO BaseStationReading (ReadingTime, MagneticField, WeakSignal, GradientCondition, Deleted)
								   VALUES ( @ReadingTime, @MagneticField, @WeakSignal, @GradientCondition, @Deleted)
						END
					END;
					";

			return RunSqlCommand(command, "Did not update stored procedure that inserts base station readings.");

		}

		/// <summary>
		/// Step 57 to 58. Adds a nullable Deleted column to BaseStationReading; existing rows get
		/// NULL.
		/// </summary>
		private bool UpgradeToSchema58()
		{

			 string command = @" ALTER TABLE BaseStationReading ADD [Deleted] DateTime NULL DEFAULT NULL;";

			return RunSqlCommand(command, "Did not add 'Deleted' column to BaseStationReading table.");

		}

		
		/// <summary>
		/// Step 56 to 57. Adds three nullable flux gate columns to MagReading, then redefines
		/// SP_InsertMagReading to accept and store them. The columns are added first because the
		/// procedure inserts into them.
		/// </summary>
		private bool UpgradeToSchema57()
		{
			string command = @"
				ALTER TABLE [dbo].[MagReading] 
				  ADD 
					[FluxGateX] [float] NULL,
					[FluxGateY] [float] NULL,
					[FluxGateZ] [float] NULL
			;";

			// Extends the schema 49 procedure with @FluxGateX, @FluxGateY and @FluxGateZ. Every
			// parameter defaults to NULL except @BaseStationCorrection, which defaults to 0.
			string command2 = @"
				  
						ALTER PROCEDURE [dbo].[SP_InsertMagReading] 
								(
								@ReadingTime datetime=NULL,
								@SystemTime datetime=NULL,
								@GPSTime datetime=NULL, 
								@MagReadingTime datetime=NULL,
								@GPSReadingID int=NULL,
								@Flag int=NULL,
								@MagneticField  float(53)=NULL,
								@BaseStationCorrection float(53)=0,
								@SignalStrength  int=NULL,
								@Depth  float(53)=NULL,
								@Altitude  float(53)=NULL,
								@Depth2  float(53)=NULL,
								@Altitude2  float(53)=NULL,
								@Leak  int=NULL,
								@MeasurementTime  int=NULL,
								@SignalQuality  int=NULL,
								@WeakSignal  bit=NULL,
								@PoorReading  bit=NULL,
								@AltWeakSignal  bit=NULL,
								@AltPoorReading  bit=NULL,
								@InstrumentMistuned  bit=NULL,
								@GradientCondition  bit=NULL,
								@PortField  float(53)=NULL,
								@StarboardField  float(53)=NULL,
								@AftField  float(53)=NULL,
								@VerticalField  float(53)=NULL,
								@TotalGradient  float(53)=NULL,
								@HorizontalGradient  float(53)=NULL,
								@VerticalGradient  float(53)=NULL,
								@LongitudinalGradient  float(53)=NULL,
								@AltitudeSignalStrength  int=NULL,
								@PortMeasurementTime  int=NULL,
								@StarboardMeasurementTime  int=NULL,
								@AftMeasurementTime  int=NULL,
								@VerticalMeasurementTime  int=NULL,
								@PortSignalStrength  int=NULL,
								@StarboardSignalStrength  int=NULL,
								@AftSignalStrength  int=NULL,
								@VerticalSignalStrength  int=NULL,
								@PortGradientCondition  float(53)=NULL,
								@StarboardGradientCondition  float(53)=NULL,
								@AftGradientCondition  float(53)=NULL,
								@VerticalGradientCondition  float(53)=NULL,
								@Pitch  float(53)=NULL,
								@Roll  float(53)=NULL,
								@Heading  float(53)=NULL,
								@FluxGateMagnitude  float(53)=NULL, 
								@FluxGateX  float(53)=NULL,
								@FluxGateY  float(53)=NULL,
								@FluxGateZ  float(53)=NULL
						)
						AS
						BEGIN
							-- SET NOCOUNT ON added to prevent extra result sets from
							-- interfering with SELECT statements.
							SET NOCOUNT ON;

							-- Insert statements for procedure here
							Insert Into MagReading
							  (		[ReadingTime]
									,[SystemTime]
									,[GPSTime]
									,[MagReadingTime]
									,[GPSReadingID]
									,[Flag]
									,[MagneticField]
									,[BaseStationCorrection]
								   ,[SignalStrength]
								   ,[Depth]
								   ,[Altitude]
								   ,[Depth2]
								   ,[Altitude2]
								   ,[Leak]
								   ,[MeasurementTime]
								   ,[SignalQuality]
								   ,[WeakSignal]
								   ,[PoorReading]
								   ,[AltWeakSignal]
								   ,[AltPoorReading]
								   ,[InstrumentMistuned]
								   ,[GradientCondition]
								   ,[PortField]
								   ,[StarboardField]
								   ,[AftField]
								   ,[VerticalField]
								   ,[TotalGradient]
								   ,[HorizontalGradient]
								   ,[VerticalGradient]
								   ,[LongitudinalGradient]
								   ,[AltitudeSignalStrength]
								   ,[PortMeasurementTime]
								   ,[StarboardMeasurementTime]
								   ,[AftMeasurementTime]
								   ,[VerticalMeasurementTime]
								   ,[PortSignalStrength]
								   ,[StarboardSignalStrength]
								   ,[AftSignalStrength]
								   ,[VerticalSignalStrength]
								   ,[PortGradientCondition]
								   ,[StarboardGradientCondition]
								   ,[AftGradientCondition]
								   ,[VerticalGradientCondition]
								   ,[Pitch]
								   ,[Roll]
								   ,[Heading]
								   ,[FluxGateMagnitude]
								   ,[FluxGateX]
								   ,[FluxGateY]
								   ,[FluxGateZ]
								 )
								   VALUES
								 (  
									@ReadingTime,
									@SystemTime,
									@GPSTime,
									@MagReadingTime,
									@GPSReadingID,
									@Flag,
									@MagneticField,
									@BaseStationCorrection,
									@SignalStrength,
									@Depth,
									@Altitude,
									@Depth2,
									@Altitude2,
									@Leak,
									@MeasurementTime,
									@SignalQuality,
									@WeakSignal,
									@PoorReading,
									@AltWeakSignal,
									@AltPoorReading,
									@InstrumentMistuned,
									@GradientCondition,
									@PortField,
									@StarboardField,
									@AftField,
									@VerticalField,
									@TotalGradient,
									@HorizontalGradient,
									@VerticalGradient,
									@LongitudinalGradient,
									@AltitudeSignalStrength,
									@PortMeasurementTime,
									@StarboardMeasurementTime,
									@AftMeasurementTime,
									@VerticalMeasurementTime,
									@PortSignalStrength,
									@StarboardSignalStrength,
									@AftSignalStrength,
									@VerticalSignalStrength,
									@PortGradientCondition,
									@StarboardGradientCondition,
									@AftGradientCondition,
									@VerticalGradientCondition,
									@Pitch,
									@Roll,
									@Heading,
									@FluxGateMagnitude,
									@FluxGateX,
									@FluxGateY,
									@FluxGateZ)
							SELECT newID = SCOPE_IDENTITY();
						END
				 ";

			return RunSqlCommand(command, "Did not create Vector Mag Status table.") && RunSqlCommand(command2, "Did not update stored procedure that inserts mag readings.");
		}

		/// <summary>
		/// Step 55 to 56. Creates VectorMagStatus keyed by an identity ReadingID, with a
		/// nonclustered index on ReadingTime. The table statement and the index statement share one
		/// batch, separated by a semicolon.
		/// </summary>
		private bool UpgradeToSchema56()
		{
			string command= @"
			CREATE TABLE [dbo].[VectorMagStatus](
				[ReadingID]   [int] IDENTITY(1,1) NOT NULL,
				[ReadingTime] [datetime] NOT NULL,
				[SystemTime]  [datetime] NULL,
				[SensorTemperature]		  [FLOAT](53) NULL,
				[Pitch]		  [FLOAT](53) NULL,
				[Roll]		  [FLOAT](53) NULL
			 CONSTRAINT [PK_VectorMagStatus_ID_A] PRIMARY KEY CLUSTERED 
			(
				[ReadingID] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			) ON [PRIMARY]
			;
			CREATE NONCLUSTERED INDEX [IX_VectorMagStatus_ReadingTime_A] ON [dbo].[VectorMagStatus] 
			(
				[ReadingTime] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			;";
			// A false result stops the chain at 55.
			return RunSqlCommand(command, "Did not create Vector Mag Status table.");
		}

		/// <summary>
		/// Step 53 to 54. Adds ScaleX and ScaleY as NOT NULL with a default of -1, so every
		/// existing GeoImage row gets -1 in both. Each column is added in its own batch, and ScaleY
		/// is skipped if ScaleX fails.
		/// </summary>
		private bool UpgradeToSchema54()
		{
			string command = @" ALTER TABLE GeoImage ADD [ScaleX] FLOAT(53) NOT NULL DEFAULT -1;";
			string command2 = @" ALTER TABLE GeoImage ADD [ScaleY] FLOAT(53) NOT NULL DEFAULT -1;";
			return RunSqlCommand(command, "Did not add scaleX to GeoImage table.") && RunSqlCommand(command2, "Did not add scaleY to GeoImage table.");
		}

		/// <summary>
		/// Step 52 to 53. Adds LaybackOffset to MagStatus and Projection to GeoImage, then
		/// recreates the Target table.
		/// </summary>
		private bool UpgradeToSchema53()
		{
			// SPARSE stores NULL values without using space, which suits a column that stays empty
			// in most rows.
			string command1 = @" ALTER TABLE MagStatus ADD [LaybackOffset] [float] SPARSE  NULL;";
			string command2 = @" ALTER TABLE GeoImage ADD [Projection] VARCHAR(255) NULL;";
			// TRY/CATCH absorbs the error when no Target table exists. When the table does exist,
			// the drop discards its rows.
			string command3 = @"begin try drop table target end try begin catch end catch";
			// StartTime and EndTime are NOT NULL here. Unlike the table from AddTargetTable, this
			// one has no clustered index on StartTime.
			string command4 = @"
CREATE TABLE [dbo].[Target](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](max) NULL,
	[StartTime] [datetime] NOT NULL,
	[EndTime] [datetime] NOT NULL,
	[Notes] [nvarchar](max) NULL
 CONSTRAINT [PK_Target] PRIMARY KEY NONCLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]
";
			// The four batches run in order, each with its own failure text, and stop at the first
			// false.
			return RunSqlCommand(command1, "Did not add layback offset to Mag Status table.") &&
				RunSqlCommand(command2, "Did not add projection to Geo Image table.") &&
				RunSqlCommand(command3, "Could not drop old Target Table.") &&
				RunSqlCommand(command4, "Did not fix dates in Target Table.");
		}
		
		/// <summary>
		/// Advances the schema by one step. When current equals before, it runs the delegate, moves
		/// current to the step's target, stores the number and reports progress. Any other current
		/// value skips the step and returns true. Example: current 60 with before 59 skips, and
		/// with before 60 it runs and sets current to 61.
		/// </summary>
		private bool UpgradeToNextVersion(int before, int to, ref int current, Func<bool> upgradeDelegate)
		{
			if (current == before)
			{
				// The cancel check comes first, so after Cancel the delegate is never called. A
				// false from the delegate leaves current and the stored number unchanged.
				if (_isCanceled || !upgradeDelegate())
				{
					return false;
				}

				// The number in memory changes first and is then stored in the database, so the
				// next call in the chain sees the new value.
				current = to;
				SetSchemaNumber(current);

				// Percent carries the schema number itself, for example 61 after the 60 to 61 step
				// and 100 at the end. It is not scaled to a 0 to 100 range.
				ReportProgress.Execute(new ProgressReportArgs
				{
					Message = $"Updating schema to {current}",
					Percent = current
				});
			}
			// Returns true both when the step ran and when it did not match, so non-matching steps
			// never break the chain.
			return true;
		}

		/// <summary>
		/// Step 51 to 52. Drops SurveyID from SurveyLines, Survey and Markers in one batch.
		/// </summary>
		private bool DeleteSurveyIDColumns()
		{
			const string command = @"

				ALTER TABLE dbo.SurveyLines
				DROP COLUMN SurveyID;
								
				ALTER TABLE dbo.Survey
				DROP COLUMN SurveyID;

				ALTER TABLE dbo.Markers
				DROP COLUMN SurveyID;";
			return RunSqlCommand(command, "Did not remove all survey id columns. Saving surveys, lines, and markers may be affected.");
		}

		/// <summary>
		/// Step 43 to 44. Gives GuideLine an identity key, then creates the procedure that inserts
		/// a line and returns that key.
		/// </summary>
		private bool AddSPInsertGuideLineAndId()
		{
			// The identity column is added first so the following statement can make it the
			// primary key. Existing rows get generated values.
			const string addIdColumn = @"
				ALTER TABLE dbo.GuideLine
				ADD ID INT IDENTITY(1,1);
								
				ALTER TABLE dbo.GuideLine
				ADD CONSTRAINT PK_GuideLine PRIMARY KEY(ID);";
			// Inserts a line and returns its new ID through SCOPE_IDENTITY, which reads the
			// identity column added above.
			const string createSP = @"
			CREATE PROCEDURE [dbo].[SP_InsertGuideLine]
					(
						@lineName [nvarchar](max)=NULL,
						@startLatitude float,
						@startLongitude float,
						@endLatitude float,
						@endLongitude float 
					)
			AS
			BEGIN
				-- SET NOCOUNT ON added to prevent extra result sets from
				-- interfering with SELECT statements.
				SET NOCOUNT ON;

				Insert Into GuideLine
					  (
						[LineName],
						[StartLatitude],
						[StartLongitude],
						[EndLatitude],
						[EndLongitude] )
					   VALUES( 
						@lineName,
						@startLatitude,
						@startLongitude,
						@endLatitude,
						@endLongitude 
					   )
				SELECT newID = SCOPE_IDENTITY();
			END
			";
			// The procedure is created only if the key batch returns true.
			return RunSqlCommand(addIdColumn, "You will not be able to save guide lines.") && RunSqlCommand(createSP, "You will not be able to save guide lines.");
		}

		private bool AddSPInsertBaseStationReading()
		{
			const string createSP = @"
					CREATE PROCEDURE dbo.SP_InsertBaseStationReading
						@ReadingTime DateTime,
						@MagneticField Float,
						@WeakSignal Bit, 
						@GradientCondition Bit
					AS 
					BEGIN
						SET NOCOUNT ON;
						-- Update the row if it exists.    
						UPDATE BaseStationReading
								SET MagneticField		= @MagneticField,
									WeakSignal			= @WeakSignal , 
									GradientCondition	= @GradientCondition
								WHERE ReadingTime = @ReadingTime
						-- Insert the row if the UPDATE statement failed.
						IF (@@ROWCOUNT = 0 )
							BEGIN
							INSERT INTO BaseStationReading (ReadingTime, MagneticField, WeakSignal, GradientCondition)
								   VALUES ( @ReadingTime, @MagneticField, @WeakSignal, @GradientCondition)
						END
					END;
					";
			return RunSqlCommand(createSP, "You will not be able to save base station readings.");

		}

		private bool AddSPUpdateGpsReading()
		{
			const string createSP = @"
				CREATE PROCEDURE [dbo].[SP_UpdateGpsReading]
					-- Add the parameters for the stored procedure here
						(
						@ReadingTime datetime=NULL,
						@Latitude float=NULL,
						@Longitude float=NULL,
						@FixQuality int=NULL,
						@SatelliteCount int=NULL,
						@HorizontalDilution float=NULL,
						@Altitude float=NULL,
						@AltitudeUnit varchar(20)=NULL,
						@GeoidHeight float=NULL,
						@GeoidHeightUnit varchar(20)=NULL,
						@LastDGPSUpdate int=NULL,
						@DGPSStationID varchar(20)=NULL,
						@FishLatitude float=NULL,
						@FishLongitude float=NULL,
						@SystemTime datetime,
						@ReadingID int=NULL,
						@Flag int=NULL
						)
				AS
				BEGIN
					-- SET NOCOUNT ON added to prevent extra result sets from
					-- interfering with SELECT statements.
					SET NOCOUNT ON;

					-- Insert statements for procedure here
					UPDATE GPSReading
						  SET     
							[Latitude]            =@Latitude,
							[Longitude]        =@Longitude,
							[FixQuality]        =@FixQuality,
							[SatelliteCount]    =@SatelliteCount,
							[HorizontalDilution]     =@HorizontalDilution,
							[Altitude]                 =@Altitude,
							[AltitudeUnit]             =@AltitudeUnit,
							[GeoidHeight]             =@GeoidHeight,
							[GeoidHeightUnit]         =@GeoidHeightUnit,
							[LastDGPSUpdate]         =@LastDGPSUpdate,
							[DGPSStationID]         =@DGPSStationID,
							[FishLatitude]             =@FishLatitude,
							[FishLongitude]         =@FishLongitude,
							[SystemTime]              =@SystemTime,
							[Flag]                     =@Flag
							;
			
					SELECT [ReadingID] from GPSReading Where ReadingTime = @ReadingTime;
				END;";
			return RunSqlCommand(createSP, "You will not be able to import mag readings.");
		}

		/// <summary>
		/// Step 46 to 47. Creates SP_MergeGpsReading, which UpgradeToSchema78 later redefines in
		/// the chain. It returns either an existing ReadingID or the new row's SCOPE_IDENTITY.
		/// </summary>
		private bool AddSPMergeGpsReading()
		{
			const string createSP = @"
			CREATE PROCEDURE [dbo].[SP_MergeGpsReading]
				-- Add the parameters for the stored procedure here
					(
					@ReadingTime datetime=NULL,
					@Latitude float=NULL,
					@Longitude float=NULL,
					@FixQuality int=NULL,
					@SatelliteCount int=NULL,
					@HorizontalDilution float=NULL,
					@Altitude float=NULL,
					@AltitudeUnit varchar(20)=NULL,
					@GeoidHeight float=NULL,
					@GeoidHeightUnit varchar(20)=NULL,
					@LastDGPSUpdate int=NULL,
					@DGPSStationID varchar(20)=NULL,
					@FishLatitude float=NULL,
					@FishLongitude float=NULL,
					@SystemTime datetime,
					@ReadingID int=NULL,
					@Flag int=NULL
					)
			AS
			BEGIN 
				-- SET NOCOUNT ON added to prevent extra result sets from
				-- interfering with SELECT statements.
				SET NOCOUNT ON;
  
				-- Insert statements for procedure here
				UPDATE GPSReading
					  SET     
						[Latitude]            =@Latitude,
						[Longitude]        =@Longitude,
						[FixQuality]        =@FixQuality,
						[SatelliteCount]    =@SatelliteCount,
						[HorizontalDilution]     =@HorizontalDilution,
						[Altitude]                 =@Altitude,
						[AltitudeUnit]             =@AltitudeUnit,
						[GeoidHeight]             =@GeoidHeight,
						[GeoidHeightUnit]         =@GeoidHeightUnit,
						[LastDGPSUpdate]         =@LastDGPSUpdate,
						[DGPSStationID]         =@DGPSStationID,
						[FishLatitude]             =@FishLatitude,
						[FishLongitude]         =@FishLongitude,
						[SystemTime]              =@SystemTime,
						[Flag]                     =@Flag
						;
			
				IF @@ROWCOUNT > 1
				BEGIN
					SELECT [ReadingID] from GPSReading Where ReadingTime = @ReadingTime;
				END
				ELSE
				BEGIN
					-- Insert statements for procedure here
					Insert Into GPSReading
						  (    [ReadingTime],
							[Latitude],
							[Longitude],
							[FixQuality],
							[SatelliteCount],
							[HorizontalDilution],
							[Altitude],
							[AltitudeUnit],
							[GeoidHeight],
							[GeoidHeightUnit],
							[LastDGPSUpdate],
							[DGPSStationID],
							[FishLatitude],
							[FishLongitude],
							[SystemTime], 
							[Flag]
							)
						   VALUES
							(@ReadingTime,
							@Latitude,
							@Longitude,
							@FixQuality,
							@SatelliteCount,
							@HorizontalDilution,
							@Altitude,
							@AltitudeUnit,
							@GeoidHeight,
							@GeoidHeightUnit,
							@LastDGPSUpdate,
							@DGPSStationID,
							@FishLatitude,
							@FishLongitude,
							@SystemTime,
							@Flag)

					SELECT newID = SCOPE_IDENTITY();
				END
			END;
";
			return RunSqlCommand(createSP, "You will not be able to import mag readings.");
		}


		/// <summary>
		/// Step 50 to 51. Creates Target with nullable times, a nonclustered primary key on Id, and
		/// a clustered index on StartTime, so rows are stored in StartTime order.
		/// </summary>
		private bool AddTargetTable()
		{
			const string command = @"
			SET ANSI_NULLS ON
			SET QUOTED_IDENTIFIER ON
			CREATE TABLE [dbo].[Target](
				[Id] [int] IDENTITY(1,1) NOT NULL,                
				[Name] [nvarchar](max) NULL,
				[StartTime] [datetime] NULL,
				[EndTime] [datetime] NULL,
				[Notes] [nvarchar](max) NULL,                
				CONSTRAINT [PK_Target] PRIMARY KEY NONCLUSTERED 
			(
				[Id] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			) ON [PRIMARY]
			
			CREATE CLUSTERED INDEX [IX_Target_StartTime] ON [dbo].[Target] 
			(
				[StartTime] ASC
			)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
			";
			return RunSqlCommand(command, "Failed to create Target table. Creating targets will not work.");
		}

		/// <summary>
		/// Step 39 to 40. Creates GeoImage only if INFORMATION_SCHEMA shows no table by that name,
		/// so running it again does no harm.
		/// </summary>
		private bool UpgradeToSchema40()
		{
			const string command = @"
									IF (NOT EXISTS (SELECT * 
												 FROM INFORMATION_SCHEMA.TABLES 
												 WHERE TABLE_NAME = 'GeoImage'))
									BEGIN
									 CREATE TABLE [dbo].[GeoImage] (
										[ID]        INT           IDENTITY (1, 1) NOT NULL,
										[Name]      VARCHAR (255) NOT NULL,
										[ImageData] IMAGE         NULL,
										[North]     FLOAT (53)    NOT NULL,
										[South]     FLOAT (53)    NOT NULL,
										[East]      FLOAT (53)    NOT NULL,
										[West]      FLOAT (53)    NOT NULL,
										CONSTRAINT [PK_GeoImage] PRIMARY KEY CLUSTERED ([ID] ASC)
									 )
									END
									";
			return RunSqlCommand(command, "Failed to create GeoImage table. Saving images will not work.");
		}

		/// <summary>
		/// Writes the number as invariant digits, so 61 becomes N'61'. With no level arguments,
		/// sp_updateextendedproperty targets a database-level property, which must already exist
		/// for the update to succeed.
		/// </summary>
		private bool SetSchemaNumber(int schemaNumber)
		{
			var schemaString = schemaNumber.ToString(CultureInfo.InvariantCulture);
			return RunSqlCommand(@"EXEC sys.sp_updateextendedproperty @name=N'SchemaVersion', @value=N'" + schemaString + "'", "Failed to update schema number. You may have trouble updating this survey database.");
		}

		/// <summary>
		/// Runs one statement and returns the result of SQLUtils.ExecuteNonQuery. Any exception is
		/// rethrown as a new Exception whose message is failMessage, so callers receive an
		/// exception rather than false when the database reports an error.
		/// </summary>
		public bool RunSqlCommand(string sCommand, string failMessage = null)
		{

			try
			{
				// A non-empty string gets a new SqlConnection. An empty or null string goes to the
				// overload that takes the string itself.
				if (!string.IsNullOrEmpty(ConnectionString))
				{
					return SQLUtils.ExecuteNonQuery(sCommand, new SqlConnection(ConnectionString));
				}
				return SQLUtils.ExecuteNonQuery(sCommand, ConnectionString);
            }
			catch (Exception ex)
			{
				if (string.IsNullOrWhiteSpace(failMessage))
				{
					MessageBox.Show(string.Format("{0}\n[ {1}]", failMessage, ex.Message), "Error occured while updating the database.");
				}
				// No caller in the chain catches this exception, so it leaves UpgradeDatabase, and
				// the stored schema is whatever the last successful step wrote.
				throw new Exception(failMessage);
			}
		}

		/// <summary>
		/// Step 40 to 41. Creates SP_SetBaseStationCorrectionFileName only if it does not exist
		/// already. The || short-circuits, so an existing procedure counts as success without
		/// running the batch.
		/// </summary>
		private bool UpgradeToSchema41()
		{
			// Stores the file name as an extended property on the BaseStationReading table. It
			// updates the property when fn_listextendedproperty finds it and adds it otherwise, so
			// repeated calls overwrite a single value.
			const string command = @"
			CREATE PROCEDURE [dbo].[SP_SetBaseStationCorrectionFileName]
					(
					 @Name varchar(7000)=NULL
					)
			AS
			BEGIN
				if EXISTS (select * from ::fn_listextendedproperty ('LastBaseStationCorrectionFileName','SCHEMA','dbo','TABLE','BaseStationReading',NULL,NULL))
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
					@value=@Name , 
					@level0type=N'SCHEMA',
					@level0name=N'dbo', 
					@level1type=N'TABLE',
					@level1name=N'BaseStationReading' 
				end
			END  
			";
			return SQLUtils.StoredProcedureExists("SP_SetBaseStationCorrectionFileName", ConnectionString) || RunSqlCommand(command, "You will not be able to save the base station data file name.");
		}

		/// <summary>
		/// Gets the line's bearing from GeoCalculator, using 0 when that bearing is NaN. It then
		/// tests the bearing against two windows beside the grid bearing, one around bearing + 90
		/// and one around bearing - 90. Example: grid bearing 30 passes (130, 110) and then (-70,
		/// -50) to AngleIsBetween.
		/// </summary>
		public bool IsTie(GeoPoint start, GeoPoint end, double bearing)
		{
			var brg = GeoCalculator.Bearing(start, end);
			if (brg.IsNaN())
			{
				brg = 0;
			}
			return brg.AngleIsBetween(bearing + 100, bearing + 80) ||
			       brg.AngleIsBetween(bearing - 100, bearing - 80);
		}

		/// <summary>
		/// Applies the same bearing test as the other overload, using the grid's Bearing and the
		/// guide's start and end points. It returns false when the guide's GridId differs from the
		/// grid's Id, or when the guide's GridId is -1.
		/// </summary>
		public bool IsTie(GuideLineVO guide, GuideGridVO grid)
		{
			if (guide?.GridId != grid?.Id)
			{
				return false;
			}
			if (guide.GridId == -1)
			{
				return false;
			}
			var brg = GeoCalculator.Bearing(guide.Start, guide.End);
			if (brg.IsNaN())
			{
				brg = 0;
			}
			return brg.AngleIsBetween(grid.Bearing + 100, grid.Bearing + 80) ||
			       brg.AngleIsBetween(grid.Bearing - 100, grid.Bearing - 80);
		}

		/// <summary>
		/// Step 48 to 49. Runs three phases in order: create the ImuReading and FluxGateReading
		/// tables, add FluxGateMagnitude to MagReading, then redefine SP_InsertMagReading. Each
		/// phase catches its own exception, shows a message box and returns false. That stops the
		/// chain at 48 while any earlier phases stay applied.
		/// </summary>
		public bool UpgradeMagReadingToSchema49()
		{
			// The script separates batches with GO lines, so it is passed to SQLUtils.RunScript
			// rather than sent as a single command. Each table gets a clustered key on an identity
			// ReadingID and an index on ReadingTime.
			const string sCommand = @"  
			   SET ANSI_NULLS ON
				GO
				SET QUOTED_IDENTIFIER ON
				GO
				CREATE TABLE [dbo].[ImuReading](
					[ReadingID]   [int] IDENTITY(1,1) NOT NULL,
					[ReadingTime] [datetime] NOT NULL,
					[SystemTime]  [datetime] NULL,
					[GyroX]		  [FLOAT](53) NULL,
					[GyroY]		  [FLOAT](53) NULL,
					[GyroZ]		  [FLOAT](53) NULL,
					[AccX]		  [FLOAT](53) NULL,
					[AccY]		  [FLOAT](53) NULL,
					[AccZ]		  [FLOAT](53) NULL,
					[MagX]		  [FLOAT](53) NULL,
					[MagY]		  [FLOAT](53) NULL,
					[MagZ]		  [FLOAT](53) NULL,
					[DeltaAngleX] [FLOAT](53) NULL,
					[DeltaAngleY] [FLOAT](53) NULL,
					[DeltaAngleZ] [FLOAT](53) NULL    
				 CONSTRAINT [PK_ImuReading_ID_A] PRIMARY KEY CLUSTERED 
				(
					[ReadingID] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				GO
				CREATE NONCLUSTERED INDEX [IX_ImuReading_ReadingTime_A] ON [dbo].[ImuReading] 
				(
					[ReadingTime] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				GO
				CREATE TABLE [dbo].[FluxGateReading](
					[ReadingID]   [int] IDENTITY(1,1) NOT NULL,
					[ReadingTime] [datetime] NOT NULL,
					[SystemTime]  [datetime] NULL,
					[MagX]		  [FLOAT](53) NULL,
					[MagY]		  [FLOAT](53) NULL,
					[MagZ]		  [FLOAT](53) NULL 
				 CONSTRAINT [PK_FluxGateReading_ID_A] PRIMARY KEY CLUSTERED 
				(
					[ReadingID] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				GO
				CREATE NONCLUSTERED INDEX [IX_FluxGateReading_ReadingTime_A] ON [dbo].[FluxGateReading] 
				(
					[ReadingTime] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				GO
";
			try
			{
				// The connection supplies the database name passed to RunScript and is closed
				// afterwards if it was left open.
				var conn = new SqlConnection(ConnectionString);
				SQLUtils.RunScript(sCommand, conn.Database, conn);
				if (conn.State == ConnectionState.Open)
				{
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not create ImuReading and FluxGate tables." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}

			// The column is added with no existence check, so this phase expects MagReading not to
			// have it yet.
			const string command2 = @" 
					ALTER TABLE [dbo].[MagReading] ADD [FluxGateMagnitude] FLOAT NULL;
			";
			try
			{
				SQLUtils.ExecuteNonQuery(command2, ConnectionString);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not update MagReading table column." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}

			// Extends the schema 43 procedure with @FluxGateMagnitude. It runs after the column
			// batch because the insert names that column.
			const string sCommand3 = @"
				  
						ALTER PROCEDURE [dbo].[SP_InsertMagReading] 
								(
								@ReadingTime datetime=NULL,
								@SystemTime datetime=NULL,
								@GPSTime datetime=NULL, 
								@MagReadingTime datetime=NULL,
								@GPSReadingID int=NULL,
								@Flag int=NULL,
								@MagneticField  float(53)=NULL,
								@BaseStationCorrection float(53)=0,
								@SignalStrength  int=NULL,
								@Depth  float(53)=NULL,
								@Altitude  float(53)=NULL,
								@Depth2  float(53)=NULL,
								@Altitude2  float(53)=NULL,
								@Leak  int=NULL,
								@MeasurementTime  int=NULL,
								@SignalQuality  int=NULL,
								@WeakSignal  bit=NULL,
								@PoorReading  bit=NULL,
								@AltWeakSignal  bit=NULL,
								@AltPoorReading  bit=NULL,
								@InstrumentMistuned  bit=NULL,
								@GradientCondition  bit=NULL,
								@PortField  float(53)=NULL,
								@StarboardField  float(53)=NULL,
								@AftField  float(53)=NULL,
								@VerticalField  float(53)=NULL,
								@TotalGradient  float(53)=NULL,
								@HorizontalGradient  float(53)=NULL,
								@VerticalGradient  float(53)=NULL,
								@LongitudinalGradient  float(53)=NULL,
								@AltitudeSignalStrength  int=NULL,
								@PortMeasurementTime  int=NULL,
								@StarboardMeasurementTime  int=NULL,
								@AftMeasurementTime  int=NULL,
								@VerticalMeasurementTime  int=NULL,
								@PortSignalStrength  int=NULL,
								@StarboardSignalStrength  int=NULL,
								@AftSignalStrength  int=NULL,
								@VerticalSignalStrength  int=NULL,
								@PortGradientCondition  float(53)=NULL,
								@StarboardGradientCondition  float(53)=NULL,
								@AftGradientCondition  float(53)=NULL,
								@VerticalGradientCondition  float(53)=NULL,
								@Pitch  float(53)=NULL,
								@Roll  float(53)=NULL,
								@Heading  float(53)=NULL,
								@FluxGateMagnitude  float(53)=NULL 
						)
						AS
						BEGIN
							-- SET NOCOUNT ON added to prevent extra result sets from
							-- interfering with SELECT statements.
							SET NOCOUNT ON;

							-- Insert statements for procedure here
							Insert Into MagReading
							  (		[ReadingTime]
									,[SystemTime]
									,[GPSTime]
									,[MagReadingTime]
									,[GPSReadingID]
									,[Flag]
									,[MagneticField]
									,[BaseStationCorrection]
								   ,[SignalStrength]
								   ,[Depth]
								   ,[Altitude]
								   ,[Depth2]
								   ,[Altitude2]
								   ,[Leak]
								   ,[MeasurementTime]
								   ,[SignalQuality]
								   ,[WeakSignal]
								   ,[PoorReading]
								   ,[AltWeakSignal]
								   ,[AltPoorReading]
								   ,[InstrumentMistuned]
								   ,[GradientCondition]
								   ,[PortField]
								   ,[StarboardField]
								   ,[AftField]
								   ,[VerticalField]
								   ,[TotalGradient]
								   ,[HorizontalGradient]
								   ,[VerticalGradient]
								   ,[LongitudinalGradient]
								   ,[AltitudeSignalStrength]
								   ,[PortMeasurementTime]
								   ,[StarboardMeasurementTime]
								   ,[AftMeasurementTime]
								   ,[VerticalMeasurementTime]
								   ,[PortSignalStrength]
								   ,[StarboardSignalStrength]
								   ,[AftSignalStrength]
								   ,[VerticalSignalStrength]
								   ,[PortGradientCondition]
								   ,[StarboardGradientCondition]
								   ,[AftGradientCondition]
								   ,[VerticalGradientCondition]
								   ,[Pitch]
								   ,[Roll]
								   ,[Heading]
								   ,[FluxGateMagnitude])
								   VALUES
								 (  
									@ReadingTime,
									@SystemTime,
									@GPSTime,
									@MagReadingTime,
									@GPSReadingID,
									@Flag,
									@MagneticField,
									@BaseStationCorrection,
									@SignalStrength,
									@Depth,
									@Altitude,
									@Depth2,
									@Altitude2,
									@Leak,
									@MeasurementTime,
									@SignalQuality,
									@WeakSignal,
									@PoorReading,
									@AltWeakSignal,
									@AltPoorReading,
									@InstrumentMistuned,
									@GradientCondition,
									@PortField,
									@StarboardField,
									@AftField,
									@VerticalField,
									@TotalGradient,
									@HorizontalGradient,
									@VerticalGradient,
									@LongitudinalGradient,
									@AltitudeSignalStrength,
									@PortMeasurementTime,
									@StarboardMeasurementTime,
									@AftMeasurementTime,
									@VerticalMeasurementTime,
									@PortSignalStrength,
									@StarboardSignalStrength,
									@AftSignalStrength,
									@VerticalSignalStrength,
									@PortGradientCondition,
									@StarboardGradientCondition,
									@AftGradientCondition,
									@VerticalGradientCondition,
									@Pitch,
									@Roll,
									@Heading,
									@FluxGateMagnitude)
							SELECT newID = SCOPE_IDENTITY();
						END
				 ";
			try
			{
				SQLUtils.ExecuteNonQuery(sCommand3, ConnectionString);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not update SP_InsertMagReading procedure." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Step 49 to 50. Adds a nullable Deleted column to MagReading. The COL_LENGTH check skips
		/// the change when the column already exists, so running the step again does no harm.
		/// </summary>
		public bool UpgradeMagReadingToSchema50()
		{	const string sCommand = @"
				 IF COL_LENGTH('dbo.MagReading','Deleted') IS NULL
				 BEGIN
					BEGIN TRANSACTION
						ALTER TABLE dbo.MagReading 
							  ADD Deleted datetime NULL
				
						ALTER TABLE dbo.MagReading SET (LOCK_ESCALATION = TABLE)
					COMMIT 
				 END";
			// Failure shows a message box and returns false instead of throwing, which stops the
			// chain at 49.
			try
			{
				SQLUtils.ExecuteNonQuery(sCommand, ConnectionString);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not add \"Deleted\" column to the MagReading table." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}

		}

		/// <summary>
		/// Step 42 to 43. Redefines SP_InsertMagReading to include BaseStationCorrection, which
		/// defaults to 0 when the caller omits it. The procedure returns the new row's identity
		/// through SCOPE_IDENTITY.
		/// </summary>
		public bool UpgradeSPInsertMagReadingForSchema43()
		{
			const string command3 = @"
				  
						ALTER PROCEDURE [dbo].[SP_InsertMagReading]
							-- Add the parameters for the stored procedure here
								(
								@ReadingTime datetime=NULL,
								@SystemTime datetime=NULL,
								@GPSTime datetime=NULL, 
								@MagReadingTime datetime=NULL,
								@GPSReadingID int=NULL,
								@Flag int=NULL,
								@MagneticField  float(53)=NULL,
								@BaseStationCorrection float(53)=0,
								@SignalStrength  int=NULL,
								@Depth  float(53)=NULL,
								@Altitude  float(53)=NULL,
								@Depth2  float(53)=NULL,
								@Altitude2  float(53)=NULL,
								@Leak  int=NULL,
								@MeasurementTime  int=NULL,
								@SignalQuality  int=NULL,
								@WeakSignal  bit=NULL,
								@PoorReading  bit=NULL,
								@AltWeakSignal  bit=NULL,
								@AltPoorReading  bit=NULL,
								@InstrumentMistuned  bit=NULL,
								@GradientCondition  bit=NULL,
								@PortField  float(53)=NULL,
								@StarboardField  float(53)=NULL,
								@AftField  float(53)=NULL,
								@VerticalField  float(53)=NULL,
								@TotalGradient  float(53)=NULL,
								@HorizontalGradient  float(53)=NULL,
								@VerticalGradient  float(53)=NULL,
								@LongitudinalGradient  float(53)=NULL,
								@AltitudeSignalStrength  int=NULL,
								@PortMeasurementTime  int=NULL,
								@StarboardMeasurementTime  int=NULL,
								@AftMeasurementTime  int=NULL,
								@VerticalMeasurementTime  int=NULL,
								@PortSignalStrength  int=NULL,
								@StarboardSignalStrength  int=NULL,
								@AftSignalStrength  int=NULL,
								@VerticalSignalStrength  int=NULL,
								@PortGradientCondition  float(53)=NULL,
								@StarboardGradientCondition  float(53)=NULL,
								@AftGradientCondition  float(53)=NULL,
								@VerticalGradientCondition  float(53)=NULL,
								@Pitch  float(53)=NULL,
								@Roll  float(53)=NULL,
								@Heading  float(53)=NULL
						)
						AS
						BEGIN
							-- SET NOCOUNT ON added to prevent extra result sets from
							-- interfering with SELECT statements.
							SET NOCOUNT ON;

							-- Insert statements for procedure here
							Insert Into MagReading
							  (		[ReadingTime]
									,[SystemTime]
									,[GPSTime]
									,[MagReadingTime]
									,[GPSReadingID]
									,[Flag]
									,[MagneticField]
									,[BaseStationCorrection]
								   ,[SignalStrength]
								   ,[Depth]
								   ,[Altitude]
								   ,[Depth2]
								   ,[Altitude2]
								   ,[Leak]
								   ,[MeasurementTime]
								   ,[SignalQuality]
								   ,[WeakSignal]
								   ,[PoorReading]
								   ,[AltWeakSignal]
								   ,[AltPoorReading]
								   ,[InstrumentMistuned]
								   ,[GradientCondition]
								   ,[PortField]
								   ,[StarboardField]
								   ,[AftField]
								   ,[VerticalField]
								   ,[TotalGradient]
								   ,[HorizontalGradient]
								   ,[VerticalGradient]
								   ,[LongitudinalGradient]
								   ,[AltitudeSignalStrength]
								   ,[PortMeasurementTime]
								   ,[StarboardMeasurementTime]
								   ,[AftMeasurementTime]
								   ,[VerticalMeasurementTime]
								   ,[PortSignalStrength]
								   ,[StarboardSignalStrength]
								   ,[AftSignalStrength]
								   ,[VerticalSignalStrength]
								   ,[PortGradientCondition]
								   ,[StarboardGradientCondition]
								   ,[AftGradientCondition]
								   ,[VerticalGradientCondition]
								   ,[Pitch]
								   ,[Roll]
								   ,[Heading])
								   VALUES
								 (  
									@ReadingTime,
									@SystemTime,
									@GPSTime,
									@MagReadingTime,
									@GPSReadingID,
									@Flag,
									@MagneticField,
									@BaseStationCorrection,
									@SignalStrength,
									@Depth,
									@Altitude,
									@Depth2,
									@Altitude2,
									@Leak,
									@MeasurementTime,
									@SignalQuality,
									@WeakSignal,
									@PoorReading,
									@AltWeakSignal,
									@AltPoorReading,
									@InstrumentMistuned,
									@GradientCondition,
									@PortField,
									@StarboardField,
									@AftField,
									@VerticalField,
									@TotalGradient,
									@HorizontalGradient,
									@VerticalGradient,
									@LongitudinalGradient,
									@AltitudeSignalStrength,
									@PortMeasurementTime,
									@StarboardMeasurementTime,
									@AftMeasurementTime,
									@VerticalMeasurementTime,
									@PortSignalStrength,
									@StarboardSignalStrength,
									@AftSignalStrength,
									@VerticalSignalStrength,
									@PortGradientCondition,
									@StarboardGradientCondition,
									@AftGradientCondition,
									@VerticalGradientCondition,
									@Pitch,
									@Roll,
									@Heading)

							SELECT newID = SCOPE_IDENTITY();
						END
				 ";
			try
			{
				SQLUtils.ExecuteNonQuery(command3, ConnectionString);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not SP_InsertMagReading procedure." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}
		}

		/// <summary>
		/// Step 41 to 42. Adds BaseStationCorrection to MagReading only if COL_LENGTH reports no
		/// such column. The ALTER and the lock escalation setting run inside one transaction.
		/// </summary>
		private bool UpgradeToSchema42()
		{
			const string sCommand = @"
				 IF COL_LENGTH('dbo.MagReading','BaseStationCorrection') IS NULL
				 BEGIN
					BEGIN TRANSACTION
						ALTER TABLE dbo.MagReading 
							  ADD BaseStationCorrection float(53) NULL
				
						ALTER TABLE dbo.MagReading SET (LOCK_ESCALATION = TABLE)
					COMMIT 
				 END";
			// Any exception is shown in a message box and turned into false, so the chain stops at
			// 41 instead of propagating the error.
			try
			{
				SQLUtils.ExecuteNonQuery(sCommand, ConnectionString);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not add \"BaseStationCorrection\" column to the MagReading table." + "\n[ " + ex.Message + " ]", "Error occurred while updating the database.");
				return false;
			}
		}
	}
}
