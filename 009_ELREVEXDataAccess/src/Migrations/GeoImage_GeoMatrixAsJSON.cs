/*
 * Converts five matrix columns of the GeoImage table (SourceData, RefinedData, Mask, GradientX and
 * GradientY) from nullable varbinary(max) to nullable nvarchar(max), then empties them in every
 * row. Down turns the same columns back into nullable varbinary(max). EF Core calls Up when the
 * migration is applied and Down when it is rolled back. BuildTargetModel describes the whole
 * mapped schema as it stands after Up, including many tables this migration never touches. It is
 * metadata for EF Core and issues no SQL of its own.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ELREVEX.DataAccess.EFCore;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to BOBDbContext, so only that context's
    /// migrator finds and runs it. EF Core sorts migrations by the ID string in the Migration
    /// attribute and records that ID in its history table once Up succeeds. Renaming the class
    /// leaves the ID alone. Editing the ID makes a database that already ran this migration treat
    /// it as new and pending.
    /// </summary>
    [DbContext(typeof(BOBDbContext))]
    [Migration("20220531121739_GeoImage_GeoMatrixAsJSON")]
    public class GeoImage_GeoMatrixAsJSON : Migration
    {
        /// <summary>
        /// Each AlterColumn names the new type and nullability, and repeats the column's previous
        /// definition (byte[], varbinary(max), nullable) through the old* arguments that the
        /// provider reads when it builds the ALTER statement. The five calls touch separate
        /// columns, so their order among themselves has no effect.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // nullable stays true here and in the four calls below. The UPDATE at the end of Up
            // writes NULL into this column, and that only succeeds while the column allows NULL.
            migrationBuilder.AlterColumn<string>(
                name: "SourceData",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(byte[]),
                oldType: "varbinary(max)",
                oldNullable: true);

            // Same conversion as SourceData. The resulting nvarchar(max) type and nullability
            // match the RefinedData property declared in BuildTargetModel, which keeps EF Core's
            // model and the database in step.
            migrationBuilder.AlterColumn<string>(
                name: "RefinedData",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(byte[]),
                oldType: "varbinary(max)",
                oldNullable: true);

            // Mask gets the same treatment as the data columns. Its earlier binary content is
            // blanked along with the rest by the UPDATE below.
            migrationBuilder.AlterColumn<string>(
                name: "Mask",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(byte[]),
                oldType: "varbinary(max)",
                oldNullable: true);

            // GradientY is converted before GradientX. Neither call depends on the other, so this
            // order is arbitrary.
            migrationBuilder.AlterColumn<string>(
                name: "GradientY",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(byte[]),
                oldType: "varbinary(max)",
                oldNullable: true);

            // Last of the five type changes. The raw SQL statement that follows relies on all five
            // columns already being nvarchar(max).
            migrationBuilder.AlterColumn<string>(
                name: "GradientX",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(byte[]),
                oldType: "varbinary(max)",
                oldNullable: true);
            // This has to run after the five AlterColumn calls. The binary content from before is
            // not JSON text, so readers would get text they cannot parse. Setting the columns to
            // null is the only state this migration guarantees. The statement has no WHERE clause,
            // so it touches every GeoImage row, including ones whose matrix columns were already
            // null.
            migrationBuilder.Sql(
                @"UPDATE [GeoImage]
                                    SET SourceData = null, RefinedData = null, GradientX = null, GradientY = null, Mask = null"
                );
        }

        /// <summary>
        /// Reverses only the type changes. The binary content that Up set to NULL is not brought
        /// back, so rows that existed before Up still hold NULL in these columns after a rollback
        /// unless something wrote them in between.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The roles of the arguments swap compared with Up. The new definition is byte[] and
            // varbinary(max), and the old* arguments now describe the nvarchar(max) column that Up
            // created.
            migrationBuilder.AlterColumn<byte[]>(
                name: "SourceData",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<byte[]>(
                name: "RefinedData",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<byte[]>(
                name: "Mask",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<byte[]>(
                name: "GradientY",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // GradientX is the last of the five reversals. As in Up, each call stands alone and
            // could run in any order.
            migrationBuilder.AlterColumn<byte[]>(
                name: "GradientX",
                table: "GeoImage",
                type: "varbinary(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);
        }

        /// <summary>
        /// Rebuilds the full model EF Core expects once Up has run: every entity, column type, key,
        /// index and relationship. Editing it changes no table. It should stay consistent with the
        /// Up operations, as the five GeoImage matrix properties below already are.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes IDENTITY the default generation strategy for integer keys. Each generated key
            // below still calls UseIdentityColumn itself. A key without ValueGeneratedOnAdd, such
            // as Magnetometer.Id, gets no identity.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Join table for the many-to-many link between GeoImagePlotOptions and SurveyLines. It
            // is declared as a shared-type entity named by a string rather than by a CLR class.
            // The composite key allows each pair only once, so linking the same survey line to the
            // same plot options twice violates the key. Its two foreign keys are configured at the
            // end of this method.
            modelBuilder.Entity("GeoImagePlotOptionsSurveyLines", b =>
                {
                    b.Property<int>("GeoImagePlotOptionsId")
                        .HasColumnType("int");

                    b.Property<int>("SurveyLinesSurveyLineId")
                        .HasColumnType("int");

                    b.HasKey("GeoImagePlotOptionsId", "SurveyLinesSurveyLineId");

                    // The composite key's leading column already serves lookups by
                    // GeoImagePlotOptionsId, so only the second column needs its own index. That
                    // index serves finding every plot options row that uses a given survey line,
                    // and the cascade delete from SurveyLines.
                    b.HasIndex("SurveyLinesSurveyLineId");

                    b.ToTable("GeoImagePlotOptionsSurveyLines");
                });

            // Readings are keyed by timestamp alone, so two rows cannot share a stored datetime
            // value. SQL Server's datetime rounds to steps of .000, .003 and .007 seconds.
            // Readings at 10:00:00.000 and 10:00:00.001 therefore both store as .000, and the
            // second insert fails on the key.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.BaseStationReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    // Created and Modified are filled by getutcdate() on insert. For a
                    // non-nullable DateTime marked ValueGeneratedOnAdd, EF Core leaves the column
                    // out of the INSERT while the property still holds default(DateTime), so the
                    // database value is used. Any other value the caller sets is written as given.
                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime");

                    b.Property<bool?>("GradientCondition")
                        .HasColumnType("bit");

                    b.Property<double?>("MagneticField")
                        .HasColumnType("float");

                    // Modified gets the UTC time only on insert. Nothing in this model updates it
                    // when a row changes.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<bool?>("WeakSignal")
                        .HasColumnType("bit");

                    // The key is declared nonclustered and no other index is declared for this
                    // table, so the model gives it no clustered index at all.
                    b.HasKey("ReadingTime")
                        .IsClustered(false);

                    b.ToTable("BaseStationReading");
                });

            // No key is declared, and ToView(null) maps the type to neither a table nor a view, so
            // migrations create nothing for it. It only describes the Name and Value columns that
            // a result set must supply.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ExtendedProperty", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToView(null);
                });

            // ReadingID is an IDENTITY column, mapped from the property ReadingId through
            // HasColumnName. The key carries the explicit name PK_FluxGateReading_ID_A.
            // ReadingTime has a non-unique index, so unlike BaseStationReading, several readings
            // may share a timestamp here.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.FluxGateReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<double?>("MagX")
                        .HasColumnType("float");

                    b.Property<double?>("MagY")
                        .HasColumnType("float");

                    b.Property<double?>("MagZ")
                        .HasColumnType("float");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingId")
                        .HasName("PK_FluxGateReading_ID_A");

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_FluxGateReading_ReadingTime_A");

                    b.ToTable("FluxGateReading");
                });

            // After this migration the five matrix properties are strings in nvarchar(max),
            // matching the columns Up converted. ImageData stays byte[] in SQL Server's legacy
            // image type. Id is an IDENTITY column named ID.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    // East, North, South and West are non-nullable floats with no default, so
                    // every insert sends them, and an unset bound is stored as 0.
                    b.Property<double>("East")
                        .HasColumnType("float");

                    // Encoding and Projection are non-Unicode varchar columns capped at 80 and 255
                    // characters. Under SQL Server's default settings, a longer value raises a
                    // truncation error on save. Characters the column's code page cannot represent
                    // do not survive the round trip.
                    b.Property<string>("Encoding")
                        .HasMaxLength(80)
                        .IsUnicode(false)
                        .HasColumnType("varchar(80)");

                    b.Property<string>("ExportOptions")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GradientX")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GradientY")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("ImageData")
                        .HasColumnType("image");

                    b.Property<string>("ImageName")
                        .HasColumnType("nvarchar(max)");

                    // ImageType is the only required string on GeoImage. Its column is NOT NULL,
                    // so saving a GeoImage with a null ImageType fails in the database.
                    b.Property<string>("ImageType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    b.Property<string>("Mask")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double>("North")
                        .HasColumnType("float");

                    b.Property<string>("Palette")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Projection")
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    b.Property<string>("RefinedData")
                        .HasColumnType("nvarchar(max)");

                    // ScaleX and ScaleY default to -1 in the database. Being ValueGeneratedOnAdd
                    // doubles, they are left out of the INSERT while they hold 0.0. A new GeoImage
                    // with ScaleX unset, or explicitly set to 0.0, is stored with ScaleX = -1. A
                    // non-zero value such as 2.5 is written unchanged.
                    b.Property<double>("ScaleX")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    b.Property<double>("ScaleY")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    b.Property<string>("SourceData")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double>("South")
                        .HasColumnType("float");

                    b.Property<int?>("UtmZone")
                        .HasColumnType("int");

                    b.Property<double>("West")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.ToTable("GeoImage");
                });

            // Name is a required varchar(255), and PaletteObject holds nvarchar(max) text.
            // GeoImage.Palette is a separate nvarchar(max) column with no relationship to this
            // table in the model, so the database links no GeoImage to a palette row.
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

            // Id keeps its property name as the column and is an IDENTITY. Every numeric and flag
            // setting here is non-nullable without a default, so each save writes the CLR value,
            // which is 0 or false when unset. ReadingFilter is the only nullable property.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImagePlotOptions", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int>("ArgsVersion")
                        .HasColumnType("int");

                    b.Property<double>("GridInterval")
                        .HasColumnType("float");

                    b.Property<double>("HeadingTolerance")
                        .HasColumnType("float");

                    b.Property<double>("IlluminationAngle")
                        .HasColumnType("float");

                    b.Property<double>("IlluminationIntensity")
                        .HasColumnType("float");

                    b.Property<double>("ImageScale")
                        .HasColumnType("float");

                    b.Property<bool>("IsAnalyticSignalPlot")
                        .HasColumnType("bit");

                    b.Property<bool>("IsBaseStationCorrectionWanted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsHeadingBiasWanted")
                        .HasColumnType("bit");

                    b.Property<bool>("IsIlluminated")
                        .HasColumnType("bit");

                    b.Property<bool>("IsReplacement")
                        .HasColumnType("bit");

                    b.Property<bool>("IsScaleConstrained")
                        .HasColumnType("bit");

                    b.Property<double>("Layback")
                        .HasColumnType("float");

                    b.Property<double>("LaybackOffset")
                        .HasColumnType("float");

                    b.Property<double>("LineBearing")
                        .HasColumnType("float");

                    b.Property<double>("LineHeadingBias")
                        .HasColumnType("float");

                    b.Property<double>("LineSpacing")
                        .HasColumnType("float");

                    b.Property<double>("LowerLimit")
                        .HasColumnType("float");

                    b.Property<string>("ReadingFilter")
                        .HasColumnType("nvarchar(max)");

                    b.Property<double>("SearchRadius")
                        .HasColumnType("float");

                    b.Property<double>("SelectedRegionEast")
                        .HasColumnType("float");

                    b.Property<double>("SelectedRegionNorth")
                        .HasColumnType("float");

                    b.Property<double>("SelectedRegionSouth")
                        .HasColumnType("float");

                    b.Property<double>("SelectedRegionWest")
                        .HasColumnType("float");

                    b.Property<double>("Tension")
                        .HasColumnType("float");

                    b.Property<double>("TieHeadingBias")
                        .HasColumnType("float");

                    b.Property<double>("UpperLimit")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.ToTable("GeoImagePlotOptions");
                });

            // The null schema passed to ToTable means the GPS table lives in the default schema.
            // Properties such as Gpsid map to upper-case columns like GPSID through HasColumnName.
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

                    b.ToTable("GPS", (string)null);
                });

            // The primary key is ReadingTime, named PK_GPSReadingTime_A. ReadingID is an IDENTITY
            // that is not part of the key but has its own unique index, IX_GPSReadingID, so a row
            // can be found by either value. The datetime rounding noted for BaseStationReading
            // also limits how close two GPS readings can be in time.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gpsreading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<string>("AltitudeUnit")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("varchar(10)");

                    // DgpsstationId has no length limit here (varchar(max)). SecondaryGpsreading
                    // caps the same property at 50 characters.
                    b.Property<string>("DgpsstationId")
                        .IsUnicode(false)
                        .HasColumnType("varchar(max)")
                        .HasColumnName("DGPSStationID");

                    // FishLatitude and FishLongitude are non-nullable, unlike Latitude and
                    // Longitude, so every insert must supply them. Each column has its own
                    // single-column index rather than one index on the pair.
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

                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingTime")
                        .HasName("PK_GPSReadingTime_A");

                    b.HasIndex("FishLatitude")
                        .HasDatabaseName("IX_Latitude_A");

                    b.HasIndex("FishLongitude")
                        .HasDatabaseName("IX_Longitude_A");

                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasDatabaseName("IX_GPSReadingID");

                    b.ToTable("GPSReading", (string)null);
                });

            // Id is an IDENTITY under its own name. All measures are non-nullable floats with no
            // default, and Name is the only nullable property.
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

            // GridId is a nullable int with no relationship configured in this model. The database
            // therefore does not check it against GuideGrid, and deleting a grid leaves its lines
            // in place.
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

                    // IsTie is a nullable bool with a database default of 0. EF Core omits it from
                    // the INSERT while it is null, so an unset IsTie is stored as false. An
                    // explicit true or false is sent as is.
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

            // Uses the same IDENTITY key and non-unique ReadingTime index as FluxGateReading.
            // Every sensor axis is a nullable float, so a row may carry any subset of the
            // measurements.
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
                        .HasColumnType("datetime");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingId")
                        .HasName("PK_ImuReading_ID_A");

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_ImuReading_ReadingTime_A");

                    b.ToTable("ImuReading");
                });

            // Keyed by ChangeTime with no generated value. The caller supplies the time, and a
            // second change at the same stored datetime fails on the key.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.LaybackChange", b =>
                {
                    b.Property<DateTime>("ChangeTime")
                        .HasColumnType("datetime");

                    b.Property<double>("Distance")
                        .HasColumnType("float");

                    b.Property<double>("Offset")
                        .HasColumnType("float");

                    b.HasKey("ChangeTime");

                    b.ToTable("LaybackChange");
                });

            // Id has neither ValueGeneratedOnAdd nor IDENTITY, so the caller must set it, and an
            // insert with 0 stores 0. Structure uses SQL Server's xml type, which parses the value
            // on write and rejects malformed markup.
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

            // Uses the same IDENTITY key and ReadingTime index as the other reading tables.
            // GpsreadingId is a plain nullable int with no relationship configured, so it is not
            // checked against Gpsreading rows.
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
                        .HasColumnType("datetime");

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

                    b.Property<int?>("GpsreadingId")
                        .HasColumnType("int")
                        .HasColumnName("GPSReadingID");

                    b.Property<DateTime?>("Gpstime")
                        .HasColumnType("datetime")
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
                        .HasColumnType("datetime");

                    b.Property<double?>("MagneticField")
                        .HasColumnType("float");

                    b.Property<int?>("MeasurementTime")
                        .HasColumnType("int");

                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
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
                        .HasColumnType("datetime");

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
                        .HasColumnType("datetime");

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

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_MagReading_ReadingTime_A");

                    b.ToTable("MagReading");
                });

            // Keyed by StatusChangeTime with no generated value, so each status row needs a
            // distinct stored datetime. MagId has no relationship configured and is not checked
            // against Magnetometer.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MagStatus", b =>
                {
                    b.Property<DateTime?>("StatusChangeTime")
                        .HasColumnType("datetime");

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

                    // ConnectionStatus, LongDeflect, SelectedPortType and UnitNumber are
                    // fixed-length nchar columns, which SQL Server pads with spaces. Writing "OK"
                    // to ConnectionStatus reads back as "OK" followed by 48 spaces, and C# string
                    // comparisons see that padding.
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

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.Property<DateTime?>("TimeSynchronized")
                        .HasColumnType("datetime");

                    b.Property<int?>("TuningValue")
                        .HasColumnType("int");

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

                    b.HasKey("StatusChangeTime");

                    b.ToTable("MagStatus");
                });

            // Maps to the table Markers in the default schema. Label and MarkerText are required.
            // MarkerGroupId is a non-nullable int with no relationship configured, so an unset
            // value is stored as 0 and is not checked against MarkerGroup.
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
                        .HasColumnType("datetime");

                    b.Property<int>("MarkerGroupId")
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID");

                    b.Property<string>("MarkerText")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerId");

                    b.ToTable("Markers", (string)null);
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MarkerGroup", b =>
                {
                    b.Property<int>("MarkerGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MarkerGroupId"));

                    // IsUserEditable is an int rather than a bit, so any integer value is
                    // accepted. MarkerGroupColor is a nullable bigint.
                    b.Property<int>("IsUserEditable")
                        .HasColumnType("int");

                    b.Property<long?>("MarkerGroupColor")
                        .HasColumnType("bigint");

                    b.Property<string>("MarkerGroupName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerGroupId");

                    b.ToTable("MarkerGroup");
                });

            // ScalarInt and ScalarString follow the same keyless, unmapped pattern as
            // ExtendedProperty, each describing a single Value column.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarInt", b =>
                {
                    b.Property<int>("Value")
                        .HasColumnType("int");

                    b.ToView(null);
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarString", b =>
                {
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToView(null);
                });

            // Mirrors Gpsreading with a few differences. FishLatitude and FishLongitude are
            // nullable and unindexed, DgpsstationId is capped at 50 characters, and Modified has
            // no database default.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SecondaryGpsreading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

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

                    // Modified is datetime2 with no default and no generated value, so EF Core
                    // always writes the CLR value. datetime2 accepts DateTime.MinValue where
                    // datetime does not, so an unset Modified is stored as that value rather than
                    // the current time.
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
                        .HasColumnType("datetime");

                    b.HasKey("ReadingTime")
                        .HasName("PK_SGPSReadingTime_A");

                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasDatabaseName("IX_SecondaryGPSReadingID");

                    b.ToTable("SecondaryGPSReading", (string)null);
                });

            // StartDate and EndDate are both nullable, and nothing here checks their order. MagId
            // has no relationship configured.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Survey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime?>("EndDate")
                        .HasColumnType("datetime");

                    b.Property<string>("Location")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("MagId")
                        .HasColumnType("int")
                        .HasColumnName("MagID");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDate")
                        .HasColumnType("datetime");

                    b.Property<string>("SurveyName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Surveyor")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("Survey");
                });

            // A SQL Server table can have only one clustered index, so the primary key is made
            // nonclustered and StartDateTime takes the clustered index. Rows are therefore stored
            // in start-time order. That index is not unique, so lines may share a start time or
            // have none.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SurveyLines", b =>
                {
                    b.Property<int>("SurveyLineId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("SurveyLineID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SurveyLineId"));

                    b.Property<DateTime?>("EndDateTime")
                        .HasColumnType("datetime");

                    b.Property<string>("LineName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDateTime")
                        .HasColumnType("datetime");

                    b.HasKey("SurveyLineId")
                        .IsClustered(false);

                    b.HasIndex("StartDateTime")
                        .IsClustered()
                        .HasDatabaseName("IX_SurveyLines_StartTime");

                    b.ToTable("SurveyLines");
                });

            // Follows the SurveyLines layout: a nonclustered IDENTITY key and a clustered index on
            // StartTime. The index is given no explicit name, so EF Core uses its conventional
            // name for it.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Target", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("datetime");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("datetime");

                    // TargetTime is non-nullable with a fixed database default. As with ScaleX,
                    // leaving it at default(DateTime) makes EF Core omit it, so the database
                    // default is stored. Any value the caller sets is written instead.
                    b.Property<DateTime>("TargetTime")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("('1800-01-01')");

                    b.HasKey("Id")
                        .IsClustered(false);

                    b.HasIndex("StartTime")
                        .IsClustered();

                    b.ToTable("Target");
                });

            // Uses the same IDENTITY key and ReadingTime index as ImuReading. It holds two
            // separate sets of magnetic axes, ImuMagX/Y/Z and MagX/Y/Z, plus tilt, attitude and
            // sensor temperature, all nullable.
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
                        .HasColumnType("datetime");

                    b.Property<double?>("Roll")
                        .HasColumnType("float");

                    b.Property<double?>("SensorTemperature")
                        .HasColumnType("float");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime");

                    b.Property<double?>("TiltX")
                        .HasColumnType("float");

                    b.Property<double?>("TiltY")
                        .HasColumnType("float");

                    b.HasKey("ReadingId")
                        .HasName("PK_VectorMagReading_ID_A");

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_VectorMagReading_ReadingTime_A");

                    b.ToTable("VectorMagReading");
                });

            // Uses the same key and index layout as VectorMagReading, but keeps only pitch, roll,
            // sensor temperature and the two timestamps.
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
                        .HasColumnType("datetime");

                    b.Property<double?>("Roll")
                        .HasColumnType("float");

                    b.Property<double?>("SensorTemperature")
                        .HasColumnType("float");

                    b.Property<DateTime?>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingId")
                        .HasName("PK_VectorMagStatus_ID_A");

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_VectorMagStatus_ReadingTime_A");

                    b.ToTable("VectorMagStatus");
                });

            // Both foreign keys of the join table are required and cascade on delete. Deleting a
            // GeoImagePlotOptions row removes its links, and deleting a SurveyLines row removes it
            // from every plot options that referenced it. Rows on the opposite side stay
            // untouched.
            modelBuilder.Entity("GeoImagePlotOptionsSurveyLines", b =>
                {
                    b.HasOne("ELREVEX.DataAccess.EFCore.GeoImagePlotOptions", null)
                        .WithMany()
                        .HasForeignKey("GeoImagePlotOptionsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ELREVEX.DataAccess.EFCore.SurveyLines", null)
                        .WithMany()
                        .HasForeignKey("SurveyLinesSurveyLineId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
