/*
 * Adds five nullable binary columns to the GeoImage table, next to its existing text columns that
 * share the same base names, and removes them again on rollback. EF Core runs Up when the database
 * moves forward to this migration and Down when it moves back past it, and the two mirror each
 * other column for column. BuildTargetModel records the whole model as it stands once Up has run:
 * every mapped entity, key, index and relationship. EF Core compares against that record when it
 * works out what later migrations must change. The two class attributes bind the migration to
 * BOBDbContext and give it the identifier that fixes its place in the migration order.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ELREVEX.DataAccess.EFCore;

#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ELREVEX.DataAccess.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(BOBDbContext))]
    [Migration("20230825170318_GeoImage_RevertToBin")]
    public class GeoImage_RevertToBin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each added column is nullable and has no default, so every existing GeoImage row
            // gets NULL here. No data is copied from the matching nvarchar(max) column GradientX.
            // The two columns simply sit side by side after Up.
            migrationBuilder.AddColumn<byte[]>(
                name: "GradientXBin",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true);

            // Same shape as GradientXBin and independent of it. Each AddColumn becomes its own
            // ALTER TABLE statement, so the order of these five calls does not affect the result.
            migrationBuilder.AddColumn<byte[]>(
                name: "GradientYBin",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true);

            // The binary twin of the Mask text column. It starts as NULL in all existing rows.
            migrationBuilder.AddColumn<byte[]>(
                name: "MaskBin",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true);

            // The binary twin of RefinedData. varbinary(max) on SQL Server holds up to 2 GB per
            // value, so no length check applies here as it does for the varchar(n) columns.
            migrationBuilder.AddColumn<byte[]>(
                name: "RefinedDataBin",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true);

            // The last of the five additions. After Up, GeoImage holds both SourceData
            // (nvarchar(max)) and SourceDataBin (varbinary(max)), as the target model below also
            // records.
            migrationBuilder.AddColumn<byte[]>(
                name: "SourceDataBin",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the five columns in the same order Up added them, which is fine because
            // none depends on another. Dropping discards whatever bytes were stored. Migrating
            // back and then forward again gives NULL columns, not the old contents.
            migrationBuilder.DropColumn(
                name: "GradientXBin",
                table: "GeoImage");

            // Removes the GradientYBin column added by Up, together with any data written to it
            // since.
            migrationBuilder.DropColumn(
                name: "GradientYBin",
                table: "GeoImage");

            // Removes MaskBin. The Mask text column it sat beside is untouched, because this
            // migration never changed it.
            migrationBuilder.DropColumn(
                name: "MaskBin",
                table: "GeoImage");

            // Removes RefinedDataBin. After this step GeoImage has the same column set it had
            // before Up ran.
            migrationBuilder.DropColumn(
                name: "RefinedDataBin",
                table: "GeoImage");

            // Removes SourceDataBin, the last of the five. This completes the exact reverse of Up.
            migrationBuilder.DropColumn(
                name: "SourceDataBin",
                table: "GeoImage");
        }

        /// <summary>
        /// Describes the model that EF Core expects once Up has been applied, including the five
        /// byte[] properties on GeoImage. Editing this method changes no database by itself. It
        /// only changes what EF Core believes the schema looks like at this point in the migration
        /// chain, and later diffs build on that belief.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The identifier length of 128 matches the SQL Server limit for object names. Key,
            // index and constraint names that EF Core generates and that run past it are shortened
            // to fit.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets IDENTITY as the model-wide strategy for generated integer keys. The
            // per-property UseIdentityColumn calls below mark each column that gets a
            // database-assigned value on insert.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // The table is keyed on ReadingTime alone, so only one row can exist per datetime2
            // value, which has 100-nanosecond precision. Saving two readings with identical
            // timestamps makes the second insert fail with a primary key violation.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.BaseStationReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    // ValueGeneratedOnAdd together with the getutcdate default means that when
                    // Created still holds the DateTime default, EF Core leaves the column out of
                    // the INSERT and reads back the server UTC time. Any other value is sent as
                    // given, so a local time set in code is stored unconverted.
                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime2");

                    b.Property<bool?>("GradientCondition")
                        .HasColumnType("bit");

                    b.Property<double?>("MagneticField")
                        .HasColumnType("float");

                    // The database default applies only on insert. Nothing in this model refreshes
                    // Modified on later updates, so it keeps its insert value unless code writes
                    // it.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<bool?>("WeakSignal")
                        .HasColumnType("bit");

                    b.HasKey("ReadingTime");

                    // The primary key is created nonclustered. The model defines no other index on
                    // this table, so no clustered index is declared for it.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ReadingTime"), false);

                    b.ToTable("BaseStationReading");
                });

            // Mapped to neither a table nor a view and given no key. Migrations therefore create
            // or alter no schema object for it, and its Name and Value properties describe only
            // the shape of rows.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ExtendedProperty", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToTable((string)null);

                    b.ToView((string)null, (string)null);
                });

            // ReadingId is an identity key with an explicit constraint name. Unlike
            // BaseStationReading, ReadingTime here is only indexed, not unique, so several rows
            // may share a timestamp.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.FluxGateReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    // SQL Server assigns ReadingId on insert. Code should leave it at 0; a nonzero
                    // value is sent explicitly, and SQL Server rejects that while IDENTITY_INSERT
                    // is off.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("MagX")
                        .HasColumnType("float");

                    b.Property<double?>("MagY")
                        .HasColumnType("float");

                    b.Property<double?>("MagZ")
                        .HasColumnType("float");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime2");

                    b.HasKey("ReadingId")
                        .HasName("PK_FluxGateReading_ID_A");

                    // A non-unique index on ReadingTime that serves time-range queries. Duplicate
                    // timestamps are allowed, unlike on the tables keyed by time.
                    b.HasIndex(new[] { "ReadingTime" })
                        .HasDatabaseName("IX_FluxGateReading_ReadingTime_A");

                    b.ToTable("FluxGateReading");
                });

            // The five byte[] properties ending in Bin appear here next to their nvarchar(max)
            // twins. This reflects the state right after Up, when both representations of each
            // dataset exist in the table at once.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    // Filled with the server UTC time when the property is left at the DateTime
                    // default on insert, as described for BaseStationReading.
                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    // The four bound properties East, North, South and West are non-nullable
                    // double with no database default. An unset bound is stored as 0 rather than
                    // rejected.
                    b.Property<double>("East")
                        .HasColumnType("float");

                    // A non-Unicode varchar(80). On SQL Server a value longer than 80 characters
                    // makes the save fail. Characters outside the column's collation code page may
                    // be replaced when stored.
                    b.Property<string>("Encoding")
                        .HasMaxLength(80)
                        .IsUnicode(false)
                        .HasColumnType("varchar(80)");

                    b.Property<string>("ExportOptions")
                        .HasColumnType("nvarchar(max)");

                    // The text form of the X gradient, kept alongside GradientXBin. Both are
                    // optional, so a row may fill either, both or neither.
                    b.Property<string>("GradientX")
                        .HasColumnType("nvarchar(max)");

                    // Matches the column added first in Up: byte[], varbinary(max), nullable.
                    b.Property<byte[]>("GradientXBin")
                        .HasColumnType("varbinary(max)");

                    // The text form of the Y gradient. Its binary twin, GradientYBin, follows.
                    b.Property<string>("GradientY")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("GradientYBin")
                        .HasColumnType("varbinary(max)");

                    // Uses the SQL Server image type, not varbinary(max) like the five new
                    // columns. Both hold byte[] on the .NET side, but the types differ in the
                    // database.
                    b.Property<byte[]>("ImageData")
                        .HasColumnType("image");

                    b.Property<string>("ImageName")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired makes this column NOT NULL, so saving a GeoImage whose ImageType
                    // is null fails. Non-null values are limited to 255 non-Unicode characters.
                    b.Property<string>("ImageType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    // The text form of the mask. It is paired with MaskBin just below.
                    b.Property<string>("Mask")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("MaskBin")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("North")
                        .HasColumnType("float");

                    b.Property<string>("Palette")
                        .HasColumnType("nvarchar(max)");

                    // Optional, unlike ImageType, but it has the same 255-character non-Unicode
                    // limit.
                    b.Property<string>("Projection")
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    // The text twin of RefinedDataBin. It keeps its nvarchar(max) type after this
                    // migration.
                    b.Property<string>("RefinedData")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("RefinedDataBin")
                        .HasColumnType("varbinary(max)");

                    // The default of -1 applies whenever ScaleX holds the CLR default on insert.
                    // For example, a GeoImage saved with ScaleX = 0 is stored with -1, because EF
                    // Core omits the column and the database fills it. Only a nonzero value is
                    // written as given.
                    b.Property<double>("ScaleX")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    // Same rule as ScaleX: a ScaleY of 0 at insert becomes -1 in the database, and
                    // other values pass through.
                    b.Property<double>("ScaleY")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    // The text twin of SourceDataBin, the last binary column added by Up.
                    b.Property<string>("SourceData")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("SourceDataBin")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("South")
                        .HasColumnType("float");

                    // Nullable, so a row can have no UTM zone at all. Unlike the bound
                    // coordinates, it is not forced to 0.
                    b.Property<int?>("UtmZone")
                        .HasColumnType("int");

                    b.Property<double>("West")
                        .HasColumnType("float");

                    // Id, an identity int stored in column ID, is the only key. No index is
                    // declared on any other GeoImage column.
                    b.HasKey("Id");

                    b.ToTable("GeoImage");
                });

            // Name is required and capped at 255 non-Unicode characters, and PaletteObject is
            // free-form text. The model configures no relationship between this table and the
            // Palette column of GeoImage.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImagePalette", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    b.Property<string>("PaletteObject")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("GeoImagePalette");
                });

            // The property names differ in case from the column names (Gpsid and GPSID, for
            // example). HasColumnName keeps the database names fixed whatever the property
            // spelling.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gps", b =>
                {
                    b.Property<int>("Gpsid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("GPSID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Gpsid"));

                    b.Property<string>("Gpsmodel")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSModel");

                    b.Property<string>("Gpsname")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSName");

                    b.HasKey("Gpsid");

                    // The null schema argument leaves the table in the database's default schema,
                    // the same as the single-argument ToTable calls elsewhere.
                    b.ToTable("GPS", (string)null);
                });

            // Keyed on ReadingTime rather than ReadingId, so two fixes with the same timestamp
            // cannot both be stored. The second insert fails on PK_GPSReadingTime_A. ReadingId
            // still gets an identity value and is made unique by its own index.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GpsReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<string>("AltitudeUnit")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("varchar(10)");

                    // varchar(max) here, while the same column in SecondaryGPSReading is
                    // varchar(50). A 60-character station ID fits in this table but fails to save
                    // in the other.
                    b.Property<string>("DgpsstationId")
                        .IsUnicode(false)
                        .HasColumnType("varchar(max)")
                        .HasColumnName("DGPSStationID");

                    // The non-nullable fish coordinates always hold a value, 0 if left unset. In
                    // SecondaryGpsReading the same properties are nullable.
                    b.Property<double>("FishLatitude")
                        .HasColumnType("float");

                    b.Property<double>("FishLongitude")
                        .HasColumnType("float");

                    b.Property<int?>("FixQuality")
                        .HasColumnType("int");

                    b.Property<int?>("Flag")
                        .HasColumnType("int");

                    b.Property<double?>("GeoidHeight")
                        .HasColumnType("float");

                    b.Property<string>("GeoidHeightUnit")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("varchar(10)");

                    b.Property<double?>("HorizontalDilution")
                        .HasColumnType("float");

                    b.Property<int?>("LastDgpsupdate")
                        .HasColumnType("int")
                        .HasColumnName("LastDGPSUpdate");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    // Given the server UTC time on insert when left at the DateTime default.
                    // SecondaryGpsReading has no such default for its Modified column.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    // An identity column that is not the key. SQL Server allows one identity
                    // column per table, and here it is this one rather than the ReadingTime key.
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    // Marks the column as SQL Server IDENTITY, so the database assigns the number
                    // and EF Core reads it back after the insert.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime2");

                    b.HasKey("ReadingTime")
                        .HasName("PK_GPSReadingTime_A");

                    // The index on FishLatitude stands alone, separate from the FishLongitude
                    // index below. A query filtering on both can use only one of them as a seek.
                    b.HasIndex(new[] { "FishLatitude" })
                        .HasDatabaseName("IX_Latitude_A");

                    // The companion single-column index on FishLongitude.
                    b.HasIndex(new[] { "FishLongitude" })
                        .HasDatabaseName("IX_Longitude_A");

                    // Makes ReadingId unique even though it is not the key. Together with the
                    // identity assignment, each row gets a distinct number.
                    b.HasIndex(new[] { "ReadingId" })
                        .IsUnique()
                        .HasDatabaseName("IX_GPSReadingID");

                    b.ToTable("GPSReading", (string)null);
                });

            // Id has no HasColumnName, so its column is named Id, while several other tables use
            // ID. All size and spacing values are required doubles.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideGrid", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<double>("Bearing")
                        .HasColumnType("float");

                    b.Property<double>("Height")
                        .HasColumnType("float");

                    b.Property<double>("LineSpacing")
                        .HasColumnType("float");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double>("StartLatitude")
                        .HasColumnType("float");

                    b.Property<double>("StartLongitude")
                        .HasColumnType("float");

                    b.Property<double>("TieSpacing")
                        .HasColumnType("float");

                    b.Property<double>("Width")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.ToTable("GuideGrid");
                });

            // GridId is a plain nullable int. The model configures no relationship from it to
            // GuideGrid, so the database does not check that it matches an existing grid.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideLine", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<double>("EndLatitude")
                        .HasColumnType("float");

                    b.Property<double>("EndLongitude")
                        .HasColumnType("float");

                    b.Property<int?>("GridId")
                        .HasColumnType("int");

                    // For a bool? property the CLR default is null. A GuideLine inserted with
                    // IsTie null therefore gets the database default 0 and reads back as false,
                    // while true or false are sent as given.
                    b.Property<bool?>("IsTie")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValueSql("((0))");

                    b.Property<string>("LineName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double>("StartLatitude")
                        .HasColumnType("float");

                    b.Property<double>("StartLongitude")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.ToTable("GuideLine");
                });

            // Keyed by identity ReadingId, with a non-unique index on ReadingTime. This is the
            // same layout as FluxGateReading, widened with accelerometer, delta-angle and gyro
            // axes.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ImuReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("AccX")
                        .HasColumnType("float");

                    b.Property<double?>("AccY")
                        .HasColumnType("float");

                    b.Property<double?>("AccZ")
                        .HasColumnType("float");

                    b.Property<double?>("DeltaAngleX")
                        .HasColumnType("float");

                    b.Property<double?>("DeltaAngleY")
                        .HasColumnType("float");

                    b.Property<double?>("DeltaAngleZ")
                        .HasColumnType("float");

                    b.Property<double?>("GyroX")
                        .HasColumnType("float");

                    b.Property<double?>("GyroY")
                        .HasColumnType("float");

                    b.Property<double?>("GyroZ")
                        .HasColumnType("float");

                    b.Property<double?>("MagX")
                        .HasColumnType("float");

                    b.Property<double?>("MagY")
                        .HasColumnType("float");

                    b.Property<double?>("MagZ")
                        .HasColumnType("float");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime2");

                    b.HasKey("ReadingId")
                        .HasName("PK_ImuReading_ID_A");

                    b.HasIndex(new[] { "ReadingTime" })
                        .HasDatabaseName("IX_ImuReading_ReadingTime_A");

                    b.ToTable("ImuReading");
                });

            // Keyed on ChangeTime, so only one layback change can be recorded per instant. The key
            // is not generated, so the caller supplies it.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.LaybackChange", b =>
                {
                    b.Property<DateTime>("ChangeTime")
                        .HasColumnType("datetime2");

                    b.Property<double>("Distance")
                        .HasColumnType("float");

                    b.Property<double>("Offset")
                        .HasColumnType("float");

                    b.HasKey("ChangeTime");

                    b.ToTable("LaybackChange");
                });

            // Every measurement column is nullable, so a reading can be saved with only some
            // sensors filled. Only ReadingId, ReadingTime and Modified always hold values.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("AftField")
                        .HasColumnType("float");

                    b.Property<bool?>("AftGradientCondition")
                        .HasColumnType("bit");

                    b.Property<int?>("AftMeasurementTime")
                        .HasColumnType("int");

                    b.Property<int?>("AftSignalStrength")
                        .HasColumnType("int");

                    b.Property<bool?>("AltPoorReading")
                        .HasColumnType("bit");

                    b.Property<bool?>("AltWeakSignal")
                        .HasColumnType("bit");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<double?>("Altitude2")
                        .HasColumnType("float");

                    b.Property<int?>("AltitudeSignalStrength")
                        .HasColumnType("int");

                    b.Property<double?>("BaseStationCorrection")
                        .HasColumnType("float");

                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Depth")
                        .HasColumnType("float");

                    b.Property<double?>("Depth2")
                        .HasColumnType("float");

                    b.Property<int?>("Flag")
                        .HasColumnType("int");

                    b.Property<double?>("FluxGateMagnitude")
                        .HasColumnType("float");

                    b.Property<double?>("FluxGateX")
                        .HasColumnType("float");

                    b.Property<double?>("FluxGateY")
                        .HasColumnType("float");

                    b.Property<double?>("FluxGateZ")
                        .HasColumnType("float");

                    // Stored as a plain nullable column. No relationship to GpsReading is
                    // configured here, and that table's primary key is ReadingTime, not ReadingId.
                    b.Property<int?>("GpsReadingId")
                        .HasColumnType("int")
                        .HasColumnName("GPSReadingID");

                    // The property is spelled Gpstime but maps to column GPSTime. Queries written
                    // in raw SQL must use the column name.
                    b.Property<DateTime?>("Gpstime")
                        .HasColumnType("datetime2")
                        .HasColumnName("GPSTime");

                    b.Property<bool?>("GradientCondition")
                        .HasColumnType("bit");

                    b.Property<double?>("Heading")
                        .HasColumnType("float");

                    b.Property<double?>("HorizontalGradient")
                        .HasColumnType("float");

                    b.Property<bool?>("InstrumentMistuned")
                        .HasColumnType("bit");

                    b.Property<int?>("Leak")
                        .HasColumnType("int");

                    b.Property<double?>("LongitudinalGradient")
                        .HasColumnType("float");

                    b.Property<DateTime?>("MagReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("MagneticField")
                        .HasColumnType("float");

                    b.Property<int?>("MeasurementTime")
                        .HasColumnType("int");

                    // Filled with the server UTC time on insert when left at the DateTime default.
                    // Later updates leave it alone unless code sets it.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<double?>("Pitch")
                        .HasColumnType("float");

                    b.Property<bool?>("PoorReading")
                        .HasColumnType("bit");

                    b.Property<double?>("PortField")
                        .HasColumnType("float");

                    b.Property<bool?>("PortGradientCondition")
                        .HasColumnType("bit");

                    b.Property<int?>("PortMeasurementTime")
                        .HasColumnType("int");

                    b.Property<int?>("PortSignalStrength")
                        .HasColumnType("int");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Roll")
                        .HasColumnType("float");

                    b.Property<int?>("SignalQuality")
                        .HasColumnType("int");

                    b.Property<int?>("SignalStrength")
                        .HasColumnType("int");

                    b.Property<double?>("StarboardField")
                        .HasColumnType("float");

                    b.Property<bool?>("StarboardGradientCondition")
                        .HasColumnType("bit");

                    b.Property<int?>("StarboardMeasurementTime")
                        .HasColumnType("int");

                    b.Property<int?>("StarboardSignalStrength")
                        .HasColumnType("int");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("TotalGradient")
                        .HasColumnType("float");

                    b.Property<double?>("VerticalField")
                        .HasColumnType("float");

                    b.Property<double?>("VerticalGradient")
                        .HasColumnType("float");

                    b.Property<bool?>("VerticalGradientCondition")
                        .HasColumnType("bit");

                    b.Property<int?>("VerticalMeasurementTime")
                        .HasColumnType("int");

                    b.Property<int?>("VerticalSignalStrength")
                        .HasColumnType("int");

                    b.Property<bool?>("WeakSignal")
                        .HasColumnType("bit");

                    b.HasKey("ReadingId")
                        .HasName("PK_MagReading_ID_A");

                    b.HasIndex(new[] { "ReadingTime" })
                        .HasDatabaseName("IX_MagReading_ReadingTime_A");

                    // Mapped to table MagReading. MagReadingVO, further down, maps to a different
                    // table, DevReading, so the two types do not share rows.
                    b.ToTable("MagReading", (string)null);
                });

            // No key is configured, and no property fits the Id or MagStatusId naming convention.
            // EF Core therefore treats the type as keyless: rows can be queried, but it cannot
            // track them for insert, update or delete.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MagStatus", b =>
                {
                    b.Property<bool?>("AmpTest")
                        .HasColumnType("bit");

                    b.Property<double?>("Amperage")
                        .HasColumnType("float");

                    b.Property<bool?>("AutoTuning")
                        .HasColumnType("bit");

                    b.Property<string>("Checksum")
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("varchar(50)");

                    b.Property<string>("ConnectionName")
                        .HasColumnType("nvarchar(max)");

                    // nchar(50) is fixed length, so SQL Server pads shorter values with spaces. A
                    // status saved as "Open" reads back as "Open" followed by 46 spaces. SQL
                    // comparisons ignore the trailing spaces, but C# string equality does not.
                    b.Property<string>("ConnectionStatus")
                        .HasMaxLength(50)
                        .IsFixedLength(true)
                        .HasColumnType("nchar(50)");

                    b.Property<bool?>("IsLogging")
                        .HasColumnType("bit");

                    b.Property<bool?>("IsOn")
                        .HasColumnType("bit");

                    b.Property<bool?>("IsSampling")
                        .HasColumnType("bit");

                    b.Property<string>("LastSyncDevice")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double?>("LaybackDistance")
                        .HasColumnType("float");

                    b.Property<double?>("LaybackOffset")
                        .HasColumnType("float");

                    // Fixed length of 10, so a 3-character value reads back with 7 trailing
                    // spaces.
                    b.Property<string>("LongDeflect")
                        .HasMaxLength(10)
                        .IsFixedLength(true)
                        .HasColumnType("nchar(10)");

                    b.Property<int?>("MagId")
                        .HasColumnType("int")
                        .HasColumnName("MagID");

                    b.Property<bool?>("OverhauserSensorOn")
                        .HasColumnType("bit");

                    b.Property<double?>("PressureResolution")
                        .HasColumnType("float");

                    b.Property<double?>("PressureScale")
                        .HasColumnType("float");

                    b.Property<double?>("PressureSensorGain")
                        .HasColumnType("float");

                    b.Property<double?>("PressureSensorMaximum")
                        .HasColumnType("float");

                    b.Property<double?>("PressureZeroLevel")
                        .HasColumnType("float");

                    b.Property<bool?>("Rfon")
                        .HasColumnType("bit")
                        .HasColumnName("RFOn");

                    b.Property<double?>("SampleRate")
                        .HasColumnType("float");

                    b.Property<string>("SelectedPortType")
                        .HasMaxLength(50)
                        .IsFixedLength(true)
                        .HasColumnType("nchar(50)");

                    b.Property<DateTime?>("StatusChangeTime")
                        .HasColumnType("datetime2");

                    // The SQL Server xml type checks that the value is well-formed when it is
                    // written. Saving text that is not well-formed XML makes the save fail.
                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.Property<DateTime?>("TimeSynchronized")
                        .HasColumnType("datetime2");

                    b.Property<int?>("TuningValue")
                        .HasColumnType("int");

                    // Fixed length of 30, so unit numbers come back right-padded with spaces to 30
                    // characters.
                    b.Property<string>("UnitNumber")
                        .HasMaxLength(30)
                        .IsFixedLength(true)
                        .HasColumnType("nchar(30)");

                    b.Property<bool?>("UseTopsideTimestamp")
                        .HasColumnType("bit");

                    b.Property<double?>("Voltage")
                        .HasColumnType("float");

                    b.Property<double?>("Wattage")
                        .HasColumnType("float");

                    b.ToTable("MagStatus");
                });

            // Id has no value generation and no identity, so the caller must set it. Leaving it at
            // 0 stores 0, and a second such row collides on the key.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Magnetometer", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.HasKey("Id");

                    b.ToTable("Magnetometer");
                });

            // The entity maps to a table named Markers, in the plural. Label and MarkerText are
            // NOT NULL, so both must be set before saving.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Marker", b =>
                {
                    b.Property<int>("MarkerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MarkerId"));

                    b.Property<bool>("AutoLabel")
                        .HasColumnType("bit");

                    b.Property<bool?>("IsLocked")
                        .HasColumnType("bit");

                    b.Property<string>("Label")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    b.Property<DateTime>("MarkerDateTime")
                        .HasColumnType("datetime2");

                    // A required int with no relationship configured to MarkerGroup. A Marker
                    // saved without setting it stores 0, and nothing in the schema checks that
                    // group 0 exists.
                    b.Property<int>("MarkerGroupId")
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID");

                    b.Property<string>("MarkerText")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerId");

                    b.ToTable("Markers", (string)null);
                });

            // IsUserEditable is an int rather than a bit, so values other than 0 and 1 can be
            // stored. MarkerGroupColor is a nullable bigint.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MarkerGroup", b =>
                {
                    b.Property<int>("MarkerGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MarkerGroupId"));

                    b.Property<int>("IsUserEditable")
                        .HasColumnType("int");

                    b.Property<long?>("MarkerGroupColor")
                        .HasColumnType("bigint");

                    b.Property<string>("MarkerGroupName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerGroupId");

                    b.ToTable("MarkerGroup");
                });

            // Like ExtendedProperty, this type is mapped to no table or view and declares no key.
            // Migrations create nothing for it.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarInt", b =>
                {
                    b.Property<int>("Value")
                        .HasColumnType("int");

                    b.ToTable((string)null);

                    b.ToView((string)null, (string)null);
                });

            // The string counterpart of ScalarInt. It has no table, no view and no key.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarString", b =>
                {
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToTable((string)null);

                    b.ToView((string)null, (string)null);
                });

            // Laid out like GpsReading and keyed on ReadingTime in the same way, but it differs in
            // four points. FishLatitude and FishLongitude are nullable, DGPSStationID is
            // varchar(50), Modified has no default, and there are no coordinate indexes.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SecondaryGpsReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<string>("AltitudeUnit")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("varchar(10)");

                    b.Property<string>("DgpsstationId")
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("DGPSStationID");

                    b.Property<double?>("FishLatitude")
                        .HasColumnType("float");

                    b.Property<double?>("FishLongitude")
                        .HasColumnType("float");

                    b.Property<int?>("FixQuality")
                        .HasColumnType("int");

                    b.Property<int?>("Flag")
                        .HasColumnType("int");

                    b.Property<double?>("GeoidHeight")
                        .HasColumnType("float");

                    b.Property<string>("GeoidHeightUnit")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("varchar(10)");

                    b.Property<double?>("HorizontalDilution")
                        .HasColumnType("float");

                    b.Property<int?>("LastDgpsupdate")
                        .HasColumnType("int")
                        .HasColumnName("LastDGPSUpdate");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    // No database default and no value generation. Whatever Modified holds is
                    // written, so an unset value is stored as DateTime.MinValue, which datetime2
                    // accepts.
                    b.Property<DateTime>("Modified")
                        .HasColumnType("datetime2");

                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime2");

                    // Only one secondary reading can exist per timestamp. A duplicate fails on
                    // PK_SGPSReadingTime_A.
                    b.HasKey("ReadingTime")
                        .HasName("PK_SGPSReadingTime_A");

                    b.HasIndex(new[] { "ReadingId" })
                        .IsUnique()
                        .HasDatabaseName("IX_SecondaryGPSReadingID");

                    b.ToTable("SecondaryGPSReading", (string)null);
                });

            // MagId is a nullable int with no relationship configured to any magnetometer table.
            // StartDate and EndDate are both optional.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Survey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime?>("EndDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("Location")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("MagId")
                        .HasColumnType("int")
                        .HasColumnName("MagID");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("SurveyName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Surveyor")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("Survey");
                });

            // The identity key is made nonclustered so that the StartDateTime index can be the
            // clustered one. SQL Server allows only one clustered index per table, so rows are
            // stored in start-time order.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SurveyLines", b =>
                {
                    b.Property<int>("SurveyLineId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("SurveyLineID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SurveyLineId"));

                    b.Property<DateTime?>("EndDateTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("LineName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDateTime")
                        .HasColumnType("datetime2");

                    b.HasKey("SurveyLineId");

                    // Without this call the primary key would take the single clustered slot, and
                    // the clustered index below could not be created.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("SurveyLineId"), false);

                    b.HasIndex(new[] { "StartDateTime" })
                        .HasDatabaseName("IX_SurveyLines_StartTime");

                    // The clustered index is not unique and its column is nullable. Several lines
                    // may share a start time, and rows with no start time sort together.
                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex(new[] { "StartDateTime" }));

                    b.ToTable("SurveyLines");
                });

            // Uses the same pattern as SurveyLines: a nonclustered identity key and a clustered
            // index on StartTime. The index name here is left to EF Core's default naming.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Target", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("datetime2");

                    // When TargetTime holds the DateTime default on insert, EF Core omits it and
                    // the database stores its literal default date. Any other value is written as
                    // given.
                    b.Property<DateTime>("TargetTime")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("('1800-01-01')");

                    b.HasKey("Id");

                    // Frees the clustered slot for the StartTime index, as in SurveyLines.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("Id"), false);

                    b.HasIndex(new[] { "StartTime" });

                    // Stores Target rows in StartTime order. The index is not unique, so targets
                    // may share a start time.
                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex(new[] { "StartTime" }));

                    b.ToTable("Target");
                });

            // Keyed by identity ReadingId with a non-unique ReadingTime index. It holds separate
            // MagX/Y/Z and ImuMagX/Y/Z columns, so the two magnetic measurements of a reading are
            // stored side by side.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("AccX")
                        .HasColumnType("float");

                    b.Property<double?>("AccY")
                        .HasColumnType("float");

                    b.Property<double?>("AccZ")
                        .HasColumnType("float");

                    b.Property<int?>("Flag")
                        .HasColumnType("int");

                    b.Property<double?>("GyroX")
                        .HasColumnType("float");

                    b.Property<double?>("GyroY")
                        .HasColumnType("float");

                    b.Property<double?>("GyroZ")
                        .HasColumnType("float");

                    b.Property<double?>("Heading")
                        .HasColumnType("float");

                    b.Property<double?>("ImuMagX")
                        .HasColumnType("float");

                    b.Property<double?>("ImuMagY")
                        .HasColumnType("float");

                    b.Property<double?>("ImuMagZ")
                        .HasColumnType("float");

                    b.Property<double?>("MagX")
                        .HasColumnType("float");

                    b.Property<double?>("MagY")
                        .HasColumnType("float");

                    b.Property<double?>("MagZ")
                        .HasColumnType("float");

                    b.Property<double?>("Pitch")
                        .HasColumnType("float");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Roll")
                        .HasColumnType("float");

                    b.Property<double?>("SensorTemperature")
                        .HasColumnType("float");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("TiltX")
                        .HasColumnType("float");

                    b.Property<double?>("TiltY")
                        .HasColumnType("float");

                    b.HasKey("ReadingId")
                        .HasName("PK_VectorMagReading_ID_A");

                    b.HasIndex(new[] { "ReadingTime" })
                        .HasDatabaseName("IX_VectorMagReading_ReadingTime_A");

                    b.ToTable("VectorMagReading");
                });

            // The same key and index layout as VectorMagReading, with only the attitude and
            // temperature values.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagStatus", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("Pitch")
                        .HasColumnType("float");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("Roll")
                        .HasColumnType("float");

                    b.Property<double?>("SensorTemperature")
                        .HasColumnType("float");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime2");

                    b.Property<double?>("TiltX")
                        .HasColumnType("float");

                    b.Property<double?>("TiltY")
                        .HasColumnType("float");

                    b.HasKey("ReadingId")
                        .HasName("PK_VectorMagStatus_ID_A");

                    b.HasIndex(new[] { "ReadingTime" })
                        .HasDatabaseName("IX_VectorMagStatus_ReadingTime_A");

                    b.ToTable("VectorMagStatus");
                });

            // One of five child tables hanging off MagReadingVO through the nullable
            // DeviceReadingId. The relationship itself is configured in the block further down.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.AltimeterReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<int>("SignalStrength")
                        .HasColumnType("int");

                    // The property name is the field _altitude, and HasColumnName gives it the
                    // column Altitude. Changing the field name without keeping this mapping would
                    // point EF Core at a different property.
                    b.Property<double?>("_altitude")
                        .HasColumnType("float")
                        .HasColumnName("Altitude");

                    b.HasKey("Id");

                    // This index has no explicit name and serves lookups of all sensor rows that
                    // belong to one DevReading row.
                    b.HasIndex("DeviceReadingId");

                    b.ToTable("AltimeterSensorReading", (string)null);
                });

            // The depth counterpart of the altimeter table. Its layout is the same apart from the
            // measurement field.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.DepthSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    // The field _depth is stored in column Depth. The same field-to-column pattern
                    // appears throughout the VO types.
                    b.Property<double?>("_depth")
                        .HasColumnType("float")
                        .HasColumnName("Depth");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("DepthSensorReading", (string)null);
                });

            // Mapped to table FluxSensorReading. It stores three axes plus a separate magnitude
            // column, and nothing here derives the magnitude from the axes.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.FluxGateSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<double?>("_magX")
                        .HasColumnType("float")
                        .HasColumnName("MagX");

                    b.Property<double?>("_magY")
                        .HasColumnType("float")
                        .HasColumnName("MagY");

                    b.Property<double?>("_magZ")
                        .HasColumnType("float")
                        .HasColumnName("MagZ");

                    // The field _magnitude maps to column Magnitude and is stored as given.
                    b.Property<double?>("_magnitude")
                        .HasColumnType("float")
                        .HasColumnName("Magnitude");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("FluxSensorReading", (string)null);
                });

            // Mapped to table DevReading and acts as the parent row for the five sensor tables.
            // Its identity ReadingId is the value those tables store in DeviceReadingId.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagReadingVO", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime2");

                    b.Property<int>("Flag")
                        .HasColumnType("int");

                    // Unlike GpsTime in MagReading, this is non-nullable. Every row holds a GPS
                    // time, DateTime.MinValue if unset.
                    b.Property<DateTime>("GPSTime")
                        .HasColumnType("datetime2");

                    b.Property<int?>("GpsReadingId")
                        .HasColumnType("int")
                        .HasColumnName("GPSReadingID");

                    b.Property<int>("LeakSensor")
                        .HasColumnType("int");

                    b.Property<DateTime>("MagReadingTime")
                        .HasColumnType("datetime2");

                    // Modified is DateTime? here, so its CLR default is null. A null Modified on
                    // insert gets the server UTC time, while an explicit value is written as
                    // given.
                    b.Property<DateTime?>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime2");

                    b.Property<int>("SignalQuality")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime2");

                    // The gradient and correction values live in fields prefixed with an
                    // underscore and are stored under column names without it.
                    b.Property<double?>("_baseStationCorrection")
                        .HasColumnType("float")
                        .HasColumnName("BaseStationCorrection");

                    b.Property<double?>("_horizontalGradient")
                        .HasColumnType("float")
                        .HasColumnName("HorizontalGradient");

                    b.Property<double?>("_longitudinalGradient")
                        .HasColumnType("float")
                        .HasColumnName("LongitudinalGradient");

                    b.Property<double?>("_totalGradient")
                        .HasColumnType("float")
                        .HasColumnName("TotalGradient");

                    b.Property<double?>("_verticalGradient")
                        .HasColumnType("float")
                        .HasColumnName("VerticalGradient");

                    b.HasKey("ReadingId");

                    // A non-unique index on ReadingTime with a default name, for time-range
                    // queries over DevReading.
                    b.HasIndex("ReadingTime");

                    b.ToTable("DevReading", (string)null);
                });

            // GradientCondition, Mistuned, Poor and Weak are non-nullable here. Each sensor row
            // always records false rather than an unknown state.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<bool>("GradientCondition")
                        .HasColumnType("bit");

                    b.Property<int>("MagFlags")
                        .HasColumnType("int");

                    b.Property<int>("MeasurementTimeSpan")
                        .HasColumnType("int");

                    b.Property<bool>("Mistuned")
                        .HasColumnType("bit");

                    b.Property<bool>("Poor")
                        .HasColumnType("bit");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<int>("SignalStrength")
                        .HasColumnType("int");

                    b.Property<bool>("Weak")
                        .HasColumnType("bit");

                    // The field _field is stored in column Field. It is the only nullable
                    // measurement in this table.
                    b.Property<double?>("_field")
                        .HasColumnType("float")
                        .HasColumnName("Field");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("MagSensorReading", (string)null);
                });

            // Heading, pitch and roll come from the fields _heading, _pitch and _roll. The columns
            // are named without the underscore.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.TiltSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<double?>("_heading")
                        .HasColumnType("float")
                        .HasColumnName("Heading");

                    b.Property<double?>("_pitch")
                        .HasColumnType("float")
                        .HasColumnName("Pitch");

                    b.Property<double?>("_roll")
                        .HasColumnType("float")
                        .HasColumnName("Roll");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("TiltSensorReading", (string)null);
                });

            // Each sensor type gets an optional many-to-one link to MagReadingVO through the
            // nullable DeviceReadingId. Passing null to HasOne gives the sensor no navigation back
            // to its reading, and WithMany names the collection on the reading. A sensor row with
            // DeviceReadingId null belongs to no reading.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.AltimeterReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("Altimeters")
                        .HasForeignKey("DeviceReadingId");
                });

            // Depth rows join their reading through the DepthSensors collection.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.DepthSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("DepthSensors")
                        .HasForeignKey("DeviceReadingId");
                });

            // Flux-gate rows join through FluxGateMags.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.FluxGateSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("FluxGateMags")
                        .HasForeignKey("DeviceReadingId");
                });

            // Magnetometer sensor rows join through Mags.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("Mags")
                        .HasForeignKey("DeviceReadingId");
                });

            // Tilt rows join through TiltSensors, the last of the five children.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.TiltSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("TiltSensors")
                        .HasForeignKey("DeviceReadingId");
                });

            // Registers the five collections named in the WithMany calls above as navigations of
            // MagReadingVO. The names must match those calls exactly, and EF Core loads a
            // reading's sensor rows through them.
            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagReadingVO", b =>
                {
                    b.Navigation("Altimeters");

                    b.Navigation("DepthSensors");

                    b.Navigation("FluxGateMags");

                    b.Navigation("Mags");

                    b.Navigation("TiltSensors");
                });
#pragma warning restore 612, 618
        }
    }
}
