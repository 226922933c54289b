/*
 * Maps survey, sensor-structure, chart-series and image data onto SQL Server tables through EF
 * Core. When the context is first used, OnConfiguring picks the connection: the SqlConnection
 * passed to the constructor, or else the one from BOBDBConnection.GetDBConnection(). It also swaps
 * in a custom migrations SQL generator and pins the SQL dialect to compatibility level 120.
 * ConfigureConventions routes every double through NaNConverter. OnModelCreating then maps each
 * entity and finishes with OnLegacyModelCreating for the older MagReading table. Many value-object
 * types hide a public property from EF and persist a private field of the same meaning by its
 * string name.
 */
using ELREVEX.Infrastructure.Analysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Prism.Events;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using Microsoft.Data.SqlClient;
using System.Windows.Media;
using Newtonsoft.Json.Bson;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using Mag = ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.SqlServer.Storage.Internal;



namespace ELREVEX.DataAccess.EFCore
{
    /// <summary>
    /// A DbContext instance tracks the entities it loads and is not safe for use from more than one
    /// thread at a time, so each unit of work should get its own instance.
    /// </summary>
    public class BOBDbContext : DbContext
    {
        private const string _migrationConnectionString = "Data Source=(localDB)\\MMLocalDB2022;Initial Catalog=Null_Survey;Integrated Security=True";

        #region Database Sets

        /// <summary>
        /// ExtendedProperty, ScalarInt and ScalarString are keyless and mapped with ToView(null) in
        /// OnModelCreating. No table backs them, so they can only be read through a SQL query
        /// supplied at the call.
        /// </summary>
        public DbSet<ExtendedProperty> ExtendedProperty { get; set; }

        public DbSet<ScalarInt> ScalarInt { get; set; }

        public DbSet<ScalarString> ScalarString { get; set; }

        /// <summary>
        /// The null-forgiving initialiser only silences nullable warnings; the DbContext base
        /// constructor assigns a working DbSet to each of these properties.
        /// </summary>
        public  virtual DbSet<AltimeterReadingVO> AltimeterReading { get; set; } = null!;
        public virtual DbSet<BaseStationReading> BaseStationReading { get; set; } = null!;
        public virtual DbSet<SeriesValueVO> SeriesValue { get; set; } = null!;
        public virtual DbSet<Series> Series { get; set; } = null!;
        public virtual DbSet<DepthSensorReadingVO> DepthReading { get; set; } = null!;
        public virtual DbSet<FluxGateReading> FluxGateReading { get; set; } = null!;
        public virtual DbSet<FluxGateSensorReadingVO> FluxGateSensorReading { get; set; } = null!;
        public virtual DbSet<GeoImage> GeoImage { get; set; } = null!;
        public virtual DbSet<GeoImagePalette> GeoImagePalette { get; set; } = null!;
        public virtual DbSet<Gps> Gps { get; set; } = null!;
        public virtual DbSet<GpsReading> GpsReading { get; set; } = null!;
        public virtual DbSet<GuideGrid> GuideGrid { get; set; } = null!;
        public virtual DbSet<GuideLine> GuideLine { get; set; } = null!;
        public virtual DbSet<ImuReading> ImuReading { get; set; } = null!;
        public virtual DbSet<Layback> Layback { get; set; } = null!;
        public virtual DbSet<Magnetometer> Magnetometer { get; set; } = null!;
        /// <summary>
        /// Backed by the DevReading table; the configuration in OnModelCreating also auto-loads the
        /// child sensor collections of each reading.
        /// </summary>
        public virtual DbSet<MagReadingVO> DeviceReading { get; set; } = null!;
        public virtual DbSet<MagSensorReadingVO> MagSensorReading { get; set; } = null!;
        public virtual DbSet<MagStatus> MagStatus { get; set; } = null!;
        public virtual DbSet<MagStructure> Structure { get; set; } = null!;
        public virtual DbSet<Marker> Markers { get; set; } = null!;
        public virtual DbSet<MarkerGroup> MarkerGroup { get; set; } = null!;
        public virtual DbSet<Mag.Node> Node { get; set; } = null!;
        public virtual DbSet<SecondaryGpsReading> SecondaryGpsReading { get; set; } = null!;
        public virtual DbSet<Mag.Sensor> Sensor { get; set; } = null!;
        public virtual DbSet<SensorSlotChange> SensorSlotChange { get; set; } = null!;
        public virtual DbSet<Mag.Slot> Slot { get; set; } = null!;
        public virtual DbSet<Survey> Survey { get; set; } = null!;
        public virtual DbSet<SurveyLines> SurveyLines { get; set; } = null!;
        public virtual DbSet<Target> Target { get; set; } = null!;
        public virtual DbSet<TiltSensorReadingVO> TiltReading { get; set; } = null!;
        public virtual DbSet<VectorMagReading> VectorMagReading { get; set; } = null!;
        public virtual DbSet<VectorMagStatus> VectorMagStatus { get; set; } = null!;
        
        /// <summary>
        /// Marked obsolete, so any code touching this set gets a compiler warning, but the entity
        /// is still part of the model with Id as its key.
        /// </summary>
        [Obsolete]
        public virtual DbSet<LaybackChange> LaybackChange { get; set; } = null!;
        /// <summary>
        /// Mapped to the MagReading table by OnLegacyModelCreating, separately from DeviceReading,
        /// which uses DevReading.
        /// </summary>
        public virtual DbSet<MagReading> LegacyMagReadings { get; set; } = null!;
        #endregion
        /// <summary>
        /// With neither options nor a connection, _connection stays null, so OnConfiguring falls
        /// back to BOBDBConnection.GetDBConnection().
        /// </summary>
        public BOBDbContext()
        {
        }


        #region Constructors
        /// <summary>
        /// OnConfiguring still runs for contexts built this way, so its provider settings and
        /// connection choice are applied on top of whatever these options already hold.
        /// </summary>
        public BOBDbContext(DbContextOptions<BOBDbContext> options) : base(options)
        { }

        /// <summary>
        /// Keeps the caller's connection so that OnConfiguring hands it to the SQL Server provider
        /// instead of the fallback connection.
        /// </summary>
        public BOBDbContext(SqlConnection connection)
        {
            _connection = connection;
        }
        #endregion

        #region OnConfiguring
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Every SQL statement produced by migrations for this context comes from
            // BOBMigrationSqlGenerator instead of the default SQL Server generator.
            optionsBuilder.ReplaceService<IMigrationsSqlGenerator, BOBMigrationSqlGenerator>();
            // The null-coalescing choice makes an explicitly supplied connection win; only when
            // none was given is the shared connection source asked.
            optionsBuilder.UseSqlServer(_connection ?? BOBDBConnection.GetDBConnection(), o =>
            {
                // Makes the provider emit SQL that works at compatibility level 120, so it avoids
                // constructs that need a higher level, such as the OPENJSON-based translation of
                // parameter collections.
                o.UseCompatibilityLevel(120);
            });
        }
        #endregion

        #region ConfigureConventions
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Applies to each property in the model whose CLR type is double, including the
            // backing fields mapped by name below when they are doubles. NaNConverter decides how
            // NaN values are written to and read from the database.
            configurationBuilder.Properties<double>().HaveConversion<NaNConverter>();
        }
        #endregion

        #region OnModelCreating
        /// <summary>
        /// Set only by the SqlConnection constructor and read only by OnConfiguring; it is null for
        /// the other two constructors.
        /// </summary>
        private SqlConnection _connection;
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasNoKey means EF never tracks or saves these rows, and ToView(null) stops
            // migrations from creating any table or view for them.
            modelBuilder.Entity<ExtendedProperty>().HasNoKey().ToView(null);

            modelBuilder.Entity<ScalarString>().HasNoKey().ToView(null);

            modelBuilder.Entity<ScalarInt>().HasNoKey().ToView(null);

            modelBuilder.Entity<BaseStationReading>(entity =>
            {
                // The reading time itself is the primary key, so two base-station readings with
                // the same timestamp cannot both be stored, and the context cannot track both at
                // once either. The key is non-clustered.
                entity.HasKey(e => e.ReadingTime)
                    .IsClustered(false);

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                // With a SQL default, EF leaves the column out of the INSERT whenever the property
                // holds its CLR default. For example, a DateTime of 0001-01-01 gets replaced by
                // the server's UTC time. The default applies only on insert, so Modified is not
                // refreshed by updates through this mapping.
                entity.Property(e => e.Created)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.Deleted).HasColumnType("datetime2");

                entity.Property(e => e.Modified)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");
            });

            modelBuilder.Entity<FluxGateReading>(entity =>
            {
                // The key and index get fixed database names so that the model matches the
                // existing constraint names in the schema.
                entity.HasKey(e => e.ReadingId)
                    .HasName("PK_FluxGateReading_ID_A");

                entity.HasIndex(e => e.ReadingTime)
                    .HasDatabaseName("IX_FluxGateReading_ReadingTime_A");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            modelBuilder.Entity<GeoImage>(entity =>
            {
                entity.Property(e => e.Id).HasColumnName("ID");

                entity.Property(e => e.Created)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.Encoding)
                    .HasMaxLength(80)
                    .IsUnicode(false);

                // Stores the image bytes in SQL Server's legacy image column type.
                entity.Property(e => e.ImageData).HasColumnType("image");

                entity.Property(e => e.ImageName);

                // The image type is a required non-Unicode column of at most 255 characters, so
                // null is rejected by the database on insert.
                entity.Property(e => e.ImageType)
                    .IsRequired()
                    .HasMaxLength(255)
                    .IsUnicode(false);

                entity.Property(e => e.ImageType)
                    .IsRequired()
                    .HasMaxLength(255)
                    .IsUnicode(false);

                entity.Property(e => e.Projection)
                    .HasMaxLength(255)
                    .IsUnicode(false);

                // When ScaleX or ScaleY holds its type's default at insert, EF omits it and the
                // database stores -1. For a double, a real scale of 0 therefore arrives as -1.
                entity.Property(e => e.ScaleX).HasDefaultValueSql("((-1))");

                entity.Property(e => e.ScaleY).HasDefaultValueSql("((-1))");

                // The foreign key SeriesId exists only as a shadow property, and Series has no
                // collection pointing back. The link is optional, and deleting a Series also
                // deletes the images that reference it.
                entity.HasOne(d => d.Series)
                    .WithMany()
                    .HasForeignKey("SeriesId")
                    .IsRequired(false)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<GeoImagePalette>(entity =>
            {
                entity.Property(e => e.Id).HasColumnName("ID");

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(255)
                    .IsUnicode(false);
            });

            modelBuilder.Entity<Gps>(entity =>
            {
                // The key and column names are spelled out because the property casing (Gpsid,
                // Gpsmodel, Gpsname) differs from the upper-case names in the GPS table.
                entity.HasKey(e => e.Gpsid);

                entity.ToTable("GPS");

                entity.Property(e => e.Gpsid).HasColumnName("GPSID");

                entity.Property(e => e.Gpsmodel).HasColumnName("GPSModel");

                entity.Property(e => e.Gpsname).HasColumnName("GPSName");
            });

            modelBuilder.Entity<GpsReading>(entity =>
            {
                // Rows are keyed by ReadingTime, not by ReadingId, so two fixes with the same
                // timestamp collide. ReadingId is only a unique, database-generated secondary
                // identifier.
                entity.HasKey(e => e.ReadingTime)
                    .HasName("PK_GPSReadingTime_A");

                entity.ToTable("GPSReading");

                // Separate indexes on FishLatitude and FishLongitude support lookups by either
                // coordinate alone.
                entity.HasIndex(e => e.FishLatitude)
                    .HasName("IX_Latitude_A");

                entity.HasIndex(e => e.FishLongitude)
                    .HasName("IX_Longitude_A");

                entity.HasIndex(e => e.ReadingId)
                    .IsUnique()
                    .HasName("IX_GPSReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.Altitude);

                entity.Property(e => e.AltitudeUnit)
                    .HasMaxLength(10)
                    .IsUnicode(false);

                entity.Property(e => e.DgpsstationId)
                    .HasColumnName("DGPSStationID")
                    .IsUnicode(false);

                entity.Property(e => e.FixQuality);

                entity.Property(e => e.GeoidHeight);

                entity.Property(e => e.GeoidHeightUnit)
                    .HasMaxLength(10)
                    .IsUnicode(false);

                entity.Property(e => e.HorizontalDilution);

                entity.Property(e => e.LastDgpsupdate).HasColumnName("LastDGPSUpdate");

                entity.Property(e => e.Latitude);

                entity.Property(e => e.Longitude);

                entity.Property(e => e.Modified)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");

                // Because ReadingId is generated on add, EF omits it from the INSERT while it
                // holds its default and reads the database-assigned value back after saving.
                entity.Property(e => e.ReadingId)
                    .HasColumnName("ReadingID")
                    .ValueGeneratedOnAdd();

                entity.Property(e => e.SatelliteCount);

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            modelBuilder.Entity<GuideLine>(entity =>
            {
                entity.Property(e => e.Id).HasColumnName("ID");

                // The default of 0 only takes effect when IsTie holds its CLR default at insert.
                // For a bool, false is omitted and becomes 0, while true is sent explicitly.
                entity.Property(e => e.IsTie).HasDefaultValueSql("((0))");
            });

            modelBuilder.Entity<ImuReading>(entity =>
            {
                entity.HasKey(e => e.ReadingId)
                    .HasName("PK_ImuReading_ID_A");

                entity.HasIndex(e => e.ReadingTime)
                    .HasName("IX_ImuReading_ReadingTime_A");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            modelBuilder.Entity<LaybackChange>(entity =>
            {
                entity.HasKey(e => e.Id);
            });

            

            // Created is filled by the database on insert, but Modified has no SQL default here,
            // unlike most other entities.
            modelBuilder.Entity<Layback>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.Property(e => e.ChangeTime).HasColumnType("datetime2");

                entity.Property(e => e.Created)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");


                entity.Property(e => e.Deleted).HasColumnType("datetime2");

                entity.Property(e => e.Modified).HasColumnType("datetime2");

                entity.Property(e => e.Applied).HasColumnType("datetime2");
            });

            // Each reading from the towed device lives in DevReading. Its per-sensor values live
            // in child tables that are loaded automatically.
            modelBuilder.Entity<MagReadingVO>(entity =>
            {
                entity.ToTable("DevReading");
                entity.HasKey(e => e.ReadingId);
                entity.HasIndex(e => e.ReadingTime);

                // The public property is hidden from EF and the private field
                // _baseStationCorrection is stored instead. EF then reads and writes the field
                // directly, bypassing any logic in the property accessor. Renaming the field
                // breaks model building, because the string must match a real member.
                entity.Ignore(e => e.BaseStationCorrection);
                entity.Property("_baseStationCorrection").HasColumnName("BaseStationCorrection");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.Deleted).HasColumnType("datetime2");

                entity.Property(e => e.GpsReadingId).HasColumnName("GPSReadingID");

                entity.Property(e => e.GPSTime).HasColumnType("datetime2");

                entity.Property(e => e.MagReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.Modified)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");

                // The magnetometer, altimeter, depth, tilt and flux-gate child tables each carry
                // their own shadow DeviceReadingId column pointing at the parent ReadingID.
                // AutoInclude makes every query on DeviceReading load all of these collections
                // unless the query calls IgnoreAutoIncludes.
                entity.HasMany(mr => mr.Mags)
                    .WithOne()
                    .HasForeignKey("DeviceReadingId");

                entity.Navigation(e => e.Mags)
                    .AutoInclude();

                // Series values link to the reading through the explicit DevReadingId property
                // rather than a shadow key, and they also belong to a Series through the mapping
                // on SeriesValueVO.
                entity.HasMany(mr => mr.SeriesValues)
                    .WithOne()
                    .HasForeignKey(e => e.DevReadingId);

                entity.Navigation(e => e.SeriesValues)
                    .AutoInclude();

                // These are per-reading convenience values that read and write one slot's sensor in the
                // child sensor collections. They have no columns of their own.
                entity.Ignore(e => e.MagneticField);
                entity.Ignore(e => e.WeakSignal);
                entity.Ignore(e => e.GradientCondition);
                entity.Ignore(e => e.MeasurementTime);
                entity.Ignore(e => e.PoorReading);
                entity.Ignore(e => e.InstrumentMistuned);
                entity.Ignore(e => e.SignalStrength);
                entity.Ignore(e => e.PortField);
                entity.Ignore(e => e.StarboardField);
                entity.Ignore(e => e.ForeField);
                entity.Ignore(e => e.AftField);
                entity.Ignore(e => e.VerticalField);
                entity.Ignore(e => e.PortMeasurementTime);
                entity.Ignore(e => e.StarboardMeasurementTime);
                entity.Ignore(e => e.ForeMeasurementTime);
                entity.Ignore(e => e.AftMeasurementTime);
                entity.Ignore(e => e.VerticalMeasurementTime);
                entity.Ignore(e => e.PortSignalStrength);
                entity.Ignore(e => e.StarboardSignalStrength);
                entity.Ignore(e => e.ForeSignalStrength);
                entity.Ignore(e => e.AftSignalStrength);
                entity.Ignore(e => e.VerticalSignalStrength);
                entity.Ignore(e => e.PortGradientCondition);
                entity.Ignore(e => e.StarboardGradientCondition);
                entity.Ignore(e => e.ForeGradientCondition);
                entity.Ignore(e => e.AftGradientCondition);
                entity.Ignore(e => e.VerticalGradientCondition);
                // Same pattern as Mags: altimeter rows hang off the reading through a shadow
                // DeviceReadingId and are always loaded with it.
                entity.HasMany(mr => mr.Altimeters)
                    .WithOne()
                    .HasForeignKey("DeviceReadingId");

                entity.Navigation(e => e.Altimeters)
                    .AutoInclude();

                // The altitude, depth and tilt convenience values below have no columns; the child
                // sensor tables hold the stored figures.
                entity.Ignore(e => e.Altitude);
                entity.Ignore(e => e.AltitudeSignalStrength);
                entity.Ignore(e => e.PortAltitude);
                entity.Ignore(e => e.StarboardAltitude);
                entity.Ignore(e => e.ForeAltitude);
                entity.Ignore(e => e.AftAltitude);
                entity.Ignore(e => e.Altitude2);
                entity.Ignore(e => e.AltPoorReading);
                entity.Ignore(e => e.AltWeakSignal);
                entity.HasMany(mr => mr.DepthSensors)
                    .WithOne()
                    .HasForeignKey("DeviceReadingId");

                entity.Navigation(e => e.DepthSensors)
                    .AutoInclude();

                entity.Ignore(e => e.Depth);
                entity.Ignore(e => e.PortDepth);
                entity.Ignore(e => e.StarboardDepth);
                entity.Ignore(e => e.ForeDepth);
                entity.Ignore(e => e.AftDepth);
                entity.Ignore(e => e.Depth2);
                entity.HasMany(mr => mr.TiltSensors)
                    .WithOne()
                    .HasForeignKey("DeviceReadingId");

                entity.Navigation(e => e.TiltSensors)
                    .AutoInclude();

                entity.Ignore(e => e.Pitch);
                entity.Ignore(e => e.Roll);
                entity.Ignore(e => e.Heading);

                // The flux-gate child rows are auto-loaded the same way. The X, Y, Z and magnitude
                // shortcuts that follow are not stored on the reading.
                entity.HasMany(mr => mr.FluxGateMags)
                    .WithOne()
                    .HasForeignKey("DeviceReadingId");

                entity.Navigation(e => e.FluxGateMags)
                    .AutoInclude();

                entity.Ignore(e => e.FluxGateX);
                entity.Ignore(e => e.FluxGateY);
                entity.Ignore(e => e.FluxGateZ);
                entity.Ignore(e => e.FluxGateMagnitude);
                entity.Ignore(e => e.TotalGradient);
                entity.Ignore(e => e.HorizontalGradient);
                entity.Ignore(e => e.VerticalGradient);
                entity.Ignore(e => e.LongitudinalGradient);
                
                // Unlike the convenience values above, the four gradient figures do have columns
                // on DevReading. Each is persisted through its private backing field while the
                // public property stays ignored.
                entity.Ignore(e => e.TotalGradient);
                entity.Property("_totalGradient").HasColumnName("TotalGradient");
                entity.Ignore(e => e.HorizontalGradient);
                entity.Property("_horizontalGradient").HasColumnName("HorizontalGradient");
                entity.Ignore(e => e.VerticalGradient);
                entity.Property("_verticalGradient").HasColumnName("VerticalGradient");
                entity.Ignore(e => e.LongitudinalGradient);
                entity.Property("_longitudinalGradient").HasColumnName("LongitudinalGradient");
            });

            // Each SeriesValue row references a Series through SeriesId without a navigation on
            // either side. The number itself is stored through the _value field rather than the
            // Value property.
            modelBuilder.Entity<SeriesValueVO>(entity =>
            {
                entity.ToTable("SeriesValue");
                entity.HasKey(e => e.Id);
                entity.HasOne<Series>().WithMany().HasForeignKey(e => e.SeriesId);
                entity.Ignore(e => e.Value);
                entity.Property("_value").HasColumnName("Value");

            });

            modelBuilder.Entity<Series>(entity =>
            {
                // Offset is owned, so its members are stored as extra columns in the Series row
                // rather than in a table of their own.
                entity.ToTable("Series");
                entity.HasKey(e => e.Id);
                entity.OwnsOne(e => e.Offset);
                // The brush and pen objects have no columns. What is stored is the three colours
                // and the dash style mapped below.
                entity.Ignore(e => e.Fill);
                entity.Ignore(e => e.HighlightBrush);
                entity.Ignore(e => e.PenBrush);
                entity.Ignore(e => e.Pen);
                // Created is filled by the database only on insert.
                entity.Property(e => e.Created).HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())")
                    .ValueGeneratedOnAdd();
                // Modified is treated as database-generated on both insert and update. EF ignores
                // any value assigned to it in code when updating, and reads the stored value back
                // after saving.
                entity.Property(e => e.Modified).HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())")
                    .ValueGeneratedOnAddOrUpdate();
                // Each WPF Color is stored as an unsigned integer through the ToUInt and ToColor
                // extensions, and converted back the same way when read.
                entity.Property(e => e.PenColor).HasConversion(c => c.ToUInt(), v => v.ToColor());
                entity.Property(e => e.FillColor).HasConversion(c => c.ToUInt(), v => v.ToColor());
                entity.Property(e => e.HighlightColor).HasConversion(c => c.ToUInt(), v => v.ToColor());
                // The dash style is stored as text and parsed back with ToDashStyle on read.
                entity.Property(e => e.PenDashStyle).HasConversion(d => DashStyleEx.ToString(d), s => s.ToDashStyle());
                entity.Navigation(e => e.Offset).AutoInclude();
            });

            // A sensor's stored state is the Field value and the MagFlags enum, saved as an int.
            // The Locked through Error properties get no columns.
            modelBuilder.Entity<MagSensorReadingVO>(entity =>
            {
                entity.ToTable("MagSensorReading");
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.Field);
                entity.Property("_field").HasColumnName("Field");
                entity.Property<MagFlags>("MagFlags").HasConversion<int>();
                entity.Ignore(e => e.Locked);
                entity.Ignore(e => e.Unlocked);
                entity.Ignore(e => e.Starting);
                entity.Ignore(e => e.HeatingUp);
                entity.Ignore(e => e.Scanning);
                entity.Ignore(e => e.Error);
            });
            
            // Altitude is persisted through the _altitude field into the AltimeterSensorReading
            // table.
            modelBuilder.Entity<AltimeterReadingVO>(entity =>
            {
                entity.ToTable("AltimeterSensorReading");
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.Altitude);
                entity.Property("_altitude").HasColumnName("Altitude");
            });

            // Depth is persisted through the _depth field into the DepthSensorReading table.
            modelBuilder.Entity<DepthSensorReadingVO>(entity =>
            {
                entity.ToTable("DepthSensorReading");
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.Depth);
                entity.Property("_depth").HasColumnName("Depth");
            });

            // Pitch, roll and heading are each persisted through their private fields, so EF never
            // goes through the public accessors.
            modelBuilder.Entity<TiltSensorReadingVO>(entity =>
            {
                entity.ToTable("TiltSensorReading");
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.Pitch);
                entity.Property("_pitch").HasColumnName("Pitch");
                entity.Ignore(e => e.Roll);
                entity.Property("_roll").HasColumnName("Roll");
                entity.Ignore(e => e.Heading);
                entity.Property("_heading").HasColumnName("Heading");
            });

            // The flux-gate sensor table is named FluxSensorReading, and all four values are
            // stored through backing fields.
            modelBuilder.Entity<FluxGateSensorReadingVO>(entity =>
            {
                entity.ToTable("FluxSensorReading");
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.MagX);
                entity.Property("_magX").HasColumnName("MagX");
                entity.Ignore(e => e.MagY);
                entity.Property("_magY").HasColumnName("MagY");
                entity.Ignore(e => e.MagZ);
                entity.Property("_magZ").HasColumnName("MagZ");
                entity.Ignore(e => e.Magnitude);
                entity.Property("_magnitude").HasColumnName("Magnitude");
            });

            

            // Keyless, so EF can query these rows but never tracks, inserts or updates them.
            modelBuilder.Entity<MagStatus>(entity =>
            {
                entity.HasNoKey();

                entity.Property(e => e.Checksum)
                    .HasMaxLength(50)
                    .IsUnicode(false);

                // Fixed-length Unicode columns are padded by SQL Server. For example, a status of
                // "OK" written to this 50-character column comes back followed by 48 spaces.
                entity.Property(e => e.ConnectionStatus)
                    .HasMaxLength(50)
                    .IsFixedLength();

                entity.Property(e => e.LongDeflect)
                    .HasMaxLength(10)
                    .IsFixedLength();

                entity.Property(e => e.MagId).HasColumnName("MagID");

                entity.Property(e => e.Rfon).HasColumnName("RFOn");

                entity.Property(e => e.SelectedPortType)
                    .HasMaxLength(50)
                    .IsFixedLength();

                entity.Property(e => e.StatusChangeTime).HasColumnType("datetime2");

                // Structure is held in an xml column, so SQL Server checks that the text is
                // well-formed XML on write.
                entity.Property(e => e.Structure).HasColumnType("xml");

                entity.Property(e => e.TimeSynchronized).HasColumnType("datetime2");

                entity.Property(e => e.UnitNumber)
                    .HasMaxLength(30)
                    .IsFixedLength();
            });

            modelBuilder.Entity<Magnetometer>(entity =>
            {
                // IDs are never generated, so the caller must assign each magnetometer's ID before
                // saving, and a repeated ID fails on the primary key.
                entity.Property(e => e.Id)
                    .HasColumnName("ID")
                    .ValueGeneratedNever();

                entity.Property(e => e.Structure).HasColumnType("xml");
            });

            modelBuilder.Entity<MagStructure>(entity =>
            {
                // Protocols, sensor lists and the flags below have no columns; the vehicle is
                // stored inline in the Structure row, as the Vehicle_ columns.
                entity.Ignore(e => e.Protocol);
                entity.Ignore(e => e.TxcvrProtocol);
                entity.Ignore(e => e.SensorList);
                entity.Ignore(e => e.SensorSlotUsages);
                entity.Ignore(e => e.ProtocolId);
                entity.Ignore(e => e.TxcvrProtocolId);
                entity.Ignore(e => e.HasWingSpanOptions);
                entity.Ignore(e => e.HasAuv);
                entity.Ignore(e => e.Sensors);
                entity.Ignore(e => e.HasCalculatedLongitudinalGradient);
                entity.OwnsOne(e => e.Vehicle);
                // As with Series, Modified is generated on insert and update, and values set in
                // code are ignored on update.
                entity.Property(e => e.Modified).HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())")
                    .ValueGeneratedOnAddOrUpdate();
                // Loading a structure pulls in a whole tree of related rows. Frame brings its
                // Slots, each with its owned Offset, and NodeList brings each Node with its
                // Sensors and its Slot, because every one of those navigations is auto-included
                // below.
                entity.Navigation(e => e.Frame).AutoInclude();
                entity.Navigation(e => e.NodeList).AutoInclude();
            });

            // Node IDs are supplied by the caller, never by the database.
            modelBuilder.Entity<Mag.Node>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.Property(e => e.Id).ValueGeneratedNever();

                // Power, terminator and enabled-sensor state and SlotId have no columns. The slot
                // link is kept only through the shadow NodeSlotId key mapped below.
                entity.Ignore(e => e.EnabledSensorTypes);
                entity.Ignore(e => e.IsPowerOn);
                entity.Ignore(e => e.IsTerminatorOn);

                entity.HasMany(e => e.Sensors);

                entity.Ignore(e => e.SlotId);

                entity
                    .Navigation(e => e.Sensors)
                    .AutoInclude();

                // One-to-one through the shadow foreign key NodeSlotId on the Node table. EF gives
                // that key a unique index, so at most one node can point at a given slot. A node
                // with no slot is allowed.
                entity.HasOne(e => e.Slot)
                    .WithOne()
                    .HasForeignKey<Mag.Node>("NodeSlotId")
                    .IsRequired(false);

                entity.Navigation(e => e.Slot)
                    .AutoInclude();
            });

            // Each change row records a slot, a node and a sensor through shadow keys SlotId,
            // NodeId and SensorId. It also gets a shadow Created timestamp filled by the database
            // on insert.
            modelBuilder.Entity<SensorSlotChange>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property<DateTime>("Created").HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())")
                    .ValueGeneratedOnAdd();
                entity.HasOne(e => e.Slot).WithMany().HasForeignKey("SlotId");
                // These Navigation calls do not auto-include, so a SensorSlotChange query leaves
                // Slot, Node and Sensor unloaded unless the query includes them.
                entity.Navigation(e => e.Slot);
                entity.HasOne(e => e.Node).WithMany().HasForeignKey("NodeId");
                entity.Navigation(e => e.Node);
                entity.HasOne(e => e.Sensor).WithMany().HasForeignKey("SensorId");
                entity.Navigation(e => e.Sensor);
            });

            modelBuilder.Entity<Mag.Sensor>(entity =>
            {
                // Sensor IDs are generated by the database on insert, unlike Node and Slot IDs,
                // which the caller supplies.
                entity.Property(e => e.Id).ValueGeneratedOnAdd();
                entity.HasKey(e => e.Id);
                entity.Ignore(e => e.SlotId);
                entity.Navigation(e => e.Node).AutoInclude();
                entity.Property(e=>e.Modified).HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())")
                    .ValueGeneratedOnAddOrUpdate();
            });

            // Frame has no Id property in code. Its key exists only as the shadow int Id in the
            // Frame table, readable through the change tracker entry. Slots point back through the
            // shadow FrameId.
            modelBuilder.Entity<Mag.Frame>(entity =>
            {
                entity.Property<int>("Id");
                entity.HasKey("Id");
                entity.ToTable("Frame");
                entity.HasMany(e => e.Slots).WithOne().HasForeignKey("FrameId");
                entity.Navigation(e => e.Slots).AutoInclude();
            });

            modelBuilder.Entity<Mag.Slot>(entity =>
            {
                // Slot IDs are caller-assigned. The owned Offset is stored inline in the slot's
                // row.
                entity.Property(e => e.Id).ValueGeneratedNever();
                entity.HasKey(e => e.Id);
                entity.OwnsOne(e => e.Offset);
                entity.Navigation(e => e.Offset).AutoInclude();
            });

            modelBuilder.Entity<MarkerGroup>(entity =>
            {
                entity.HasKey(e => e.MarkerGroupId);

                entity.Property(e => e.MarkerGroupId).HasColumnName("MarkerGroupID");
            });

            // Label and MarkerText are required, so a null in either is rejected by the database
            // when saving.
            modelBuilder.Entity<Marker>(entity =>
            {
                entity.ToTable("Markers");

                entity.HasKey(e => e.MarkerId);

                entity.Property(e => e.Label).IsRequired();

                entity.Property(e => e.MarkerText).IsRequired();

                entity.Property(e => e.MarkerDateTime).HasColumnType("datetime2");

                entity.Property(e => e.MarkerGroupId).HasColumnName("MarkerGroupID");
            });

            // Mirrors GpsReading: keyed by timestamp, with ReadingId as a unique,
            // database-generated secondary identifier.
            modelBuilder.Entity<SecondaryGpsReading>(entity =>
            {
                entity.HasKey(e => e.ReadingTime)
                    .HasName("PK_SGPSReadingTime_A");

                entity.ToTable("SecondaryGPSReading");

                entity.HasIndex(e => e.ReadingId)
                    .IsUnique()
                    .HasName("IX_SecondaryGPSReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.AltitudeUnit)
                    .HasMaxLength(10)
                    .IsUnicode(false);

                // Unlike GpsReading's station ID, this one is capped at 50 non-Unicode characters.
                entity.Property(e => e.DgpsstationId)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("DGPSStationID");

                entity.Property(e => e.GeoidHeightUnit)
                    .HasMaxLength(10)
                    .IsUnicode(false);

                entity.Property(e => e.LastDgpsupdate).HasColumnName("LastDGPSUpdate");

                entity.Property(e => e.ReadingId)
                    .HasColumnName("ReadingID")
                    .ValueGeneratedOnAdd();

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            modelBuilder.Entity<Survey>(entity =>
            {
                entity.HasKey(e => e.Id);

                entity.Property(e => e.EndDate).HasColumnType("datetime2");

                entity.Property(e => e.Location);

                entity.Property(e => e.MagId).HasColumnName("MagID");

                entity.Property(e => e.StartDate).HasColumnType("datetime2");

                entity.Property(e=> e.SurveyName);

                entity.Property(e => e.Surveyor);

                // DatabaseName and MagReadingCount have no columns in the Survey table.
                entity.Ignore(e=>e.DatabaseName);
                entity.Ignore(e => e.MagReadingCount);
            });

            modelBuilder.Entity<SurveyLines>(entity =>
            {
                // The primary key is non-clustered so that the clustered index can be on
                // StartDateTime. Rows are then stored in start-time order.
                entity.HasKey(e => e.SurveyLineId)
                    .IsClustered(false);

                entity.HasIndex(e => e.StartDateTime)
                    .IsClustered()
                    .HasName("IX_SurveyLines_StartTime");

                entity.Property(e => e.SurveyLineId).HasColumnName("SurveyLineID");

                entity.Property(e => e.EndDateTime).HasColumnType("datetime2");

                entity.Property(e => e.LineName);

                entity.Property(e => e.StartDateTime).HasColumnType("datetime2");

                // Start and end coordinates have no columns in SurveyLines.
                entity.Ignore(e => e.StartLatitude);
                entity.Ignore(e => e.StartLongitude);
                entity.Ignore(e => e.EndLatitude);
                entity.Ignore(e => e.EndLongitude);
            });

            modelBuilder.Entity<Target>(entity =>
            {
                // Same layout as SurveyLines: a non-clustered key and a clustered index on
                // StartTime.
                entity.HasKey(e => e.Id)
                    .IsClustered(false);

                entity.HasIndex(e => e.StartTime)
                    .IsClustered();

                entity.Property(e => e.EndTime).HasColumnType("datetime2");

                entity.Property(e => e.StartTime).HasColumnType("datetime2");

                // When TargetTime holds its type's default at insert, EF omits it and the database
                // stores 1800-01-01. For a DateTime, 0001-01-01 is therefore never written.
                entity.Property(e => e.TargetTime)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("('1800-01-01')");
            });

            modelBuilder.Entity<VectorMagReading>(entity =>
            {
                // Vector magnetometer readings use ReadingId as the key, with a named
                // non-clustered index on ReadingTime for time-range lookups.
                entity.HasKey(e => e.ReadingId)
                    .HasName("PK_VectorMagReading_ID_A");

                entity.HasIndex(e => e.ReadingTime)
                    .HasName("IX_VectorMagReading_ReadingTime_A");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            modelBuilder.Entity<VectorMagStatus>(entity =>
            {
                entity.HasKey(e => e.ReadingId)
                    .HasName("PK_VectorMagStatus_ID_A");

                entity.HasIndex(e => e.ReadingTime)
                    .HasName("IX_VectorMagStatus_ReadingTime_A");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");
            });

            // Adds the legacy MagReading mapping to the same model, so both reading tables are
            // available from one context.
            OnLegacyModelCreating(modelBuilder);
        }

        /// <summary>
        /// Maps the older MagReading table, whose columns largely match DevReading but without the
        /// child sensor collections or backing-field mappings.
        /// </summary>
        private void OnLegacyModelCreating(ModelBuilder modelBuilder)
        {
            #region Releaess pre 1.1 Tables

            modelBuilder.Entity<MagReading>(entity =>
            {
                entity.HasKey(e => e.ReadingId)
                    .HasName("PK_MagReading_ID_A");

                entity.HasIndex(e => e.ReadingTime)
                    .HasName("IX_MagReading_ReadingTime_A");

                entity.Property(e => e.ReadingId).HasColumnName("ReadingID");

                entity.Property(e => e.Deleted).HasColumnType("datetime2");

                entity.Property(e => e.GpsReadingId).HasColumnName("GPSReadingID");

                // The property is spelled Gpstime, so the column name GPSTime is given explicitly
                // to match the table.
                entity.Property(e => e.Gpstime)
                    .HasColumnType("datetime2")
                    .HasColumnName("GPSTime");

                entity.Property(e => e.MagReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.Modified)
                    .HasColumnType("datetime2")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.ReadingTime).HasColumnType("datetime2");

                entity.Property(e => e.SystemTime).HasColumnType("datetime2");

                // Explicitly bound to MagReading, because the DbSet for this type is named
                // LegacyMagReadings.
                entity.ToTable("MagReading");
            });
            #endregion

        }
        #endregion
    }
}
