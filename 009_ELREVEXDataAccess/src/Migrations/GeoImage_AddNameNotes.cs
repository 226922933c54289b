/*
 * Renames the GeoImage table's Name column to ImageType, adds a nullable ImageName column, and
 * then uses raw SQL to copy each row's old text into ImageName before removing a substring from
 * ImageType. Down drops ImageName and renames the column back, but runs no SQL, so the ImageType
 * text is not rebuilt. BuildTargetModel records every entity, column type, default, key and index
 * as they stand once Up has run. EF Core's migration tooling reads that record; the database never
 * executes it. Within Up the four steps depend on running in order, and each data step affects
 * every row.
 */
using System;
using ELREVEX.DataAccess.EFCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to BOBDbContext, and the Migration attribute
    /// supplies its id. EF Core orders a context's migrations by that id and records applied ids in
    /// its history table, so changing the id makes an applied migration look new.
    /// </summary>
    [DbContext(typeof(BOBDbContext))]
    [Migration("20220503180606_GeoImage_AddName+Notes")]
    public class GeoImage_AddNameNotes : Migration
    {
        /// <summary>
        /// Order is required here. The rename must come first so ImageType exists for the UPDATEs,
        /// ImageName must exist before it is filled, and the copy must run before the strip so
        /// ImageName keeps the full text. Example: a row whose Name was "SurfacePlotMagnetic" ends
        /// with ImageName "SurfacePlotMagnetic" and ImageType "Magnetic".
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename changes only the column name, so type, nullability and existing values
            // carry over into ImageType. Up and Down both pass the dbo schema explicitly.
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "GeoImage",
                newName: "ImageType",
                schema: "dbo");

            // This column is nullable and has no default, so adding it to a table that already
            // holds rows cannot fail. Each existing row holds NULL until the UPDATE below fills
            // it.
            migrationBuilder.AddColumn<string>(
                name: "ImageName",
                table: "GeoImage",
                type: "nvarchar(max)",
                nullable: true);

            // The statement has no WHERE clause, so it covers every row, including rows where
            // ImageType is NULL. The table name is not schema-qualified, so it resolves through
            // the connection's default schema.
            migrationBuilder.Sql(@"UPDATE GeoImage SET ImageName = ImageType;");
            // REPLACE removes every occurrence, not just a leading one. Matching follows the
            // column's collation. A value that is exactly the substring becomes an empty string
            // rather than NULL, which still satisfies the required ImageType in the target model.
            // Rows without the substring keep their text.
            migrationBuilder.Sql(@"UPDATE GeoImage SET ImageType = REPLACE ([ImageType], 'SurfacePlot', '');");
        }

        /// <summary>
        /// Down undoes only the schema changes, and in reverse order. ImageName and its contents
        /// are dropped, and the column is renamed back to Name with the values ImageType held at
        /// that moment. Text removed by Up's REPLACE is not restored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every ImageName value. No schema is passed here, so the
            // default schema applies, as it did for AddColumn in Up.
            migrationBuilder.DropColumn(
                name: "ImageName",
                table: "GeoImage");

            // The column keeps its current values and type, so Name receives the ImageType text as
            // it stands.
            migrationBuilder.RenameColumn(
                name: "ImageType",
                table: "GeoImage",
                newName: "Name",
                schema: "dbo");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // A maximum identifier length of 128 matches SQL Server's identifier limit. EF Core
            // uses it when generating or shortening names for keys, indexes and constraints.
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets identity columns as the model-wide value-generation strategy. Integer keys
            // marked ValueGeneratedOnAdd get their values from SQL Server rather than from the
            // application.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // The key is ReadingTime, so the table holds at most one row per timestamp, and a
            // second insert with the same time fails. The key is made nonclustered below.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.BaseStationReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    // Because the property is ValueGeneratedOnAdd with a SQL default, EF leaves
                    // the column out of the INSERT while the property holds its CLR default. The
                    // database then supplies getutcdate(). An explicitly set time is sent as is.
                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    // A nullable timestamp. The model gives it no default or generation rule, so
                    // it stays NULL unless the application writes it.
                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime");

                    b.Property<bool?>("GradientCondition")
                        .HasColumnType("bit");

                    b.Property<double?>("MagneticField")
                        .HasColumnType("float");

                    // This uses the same pattern as Created: the database fills it on insert only.
                    // Nothing in this model updates it when a row later changes.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<bool?>("WeakSignal")
                        .HasColumnType("bit");

                    b.HasKey("ReadingTime");

                    // Declares the ReadingTime primary key as nonclustered, which leaves the
                    // table's clustered index free for another index.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ReadingTime"), false);

                    b.ToTable("BaseStationReading");
                });

            // No key is declared, and ToView(null) maps the type to no table or view. Migrations
            // therefore create nothing for it, and its rows can only come from queries shaped to
            // its Name and Value columns.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ExtendedProperty", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToView(null);
                });

            // Rows are identified by an identity ReadingID. ReadingTime has a non-unique index, so
            // several readings may share a timestamp, unlike tables keyed on their reading time.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.FluxGateReading", b =>
                {
                    // HasColumnName maps the property ReadingId to the column ReadingID. Code uses
                    // the property name and SQL uses the column name.
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    // Seed 1 and increment 1: the first row gets ReadingID 1, and later rows count
                    // upward. Values lost to failed inserts are not reused.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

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

                    // HasName fixes the constraint name instead of letting EF generate one. Later
                    // migrations that alter this key refer to it by this name.
                    b.HasKey("ReadingId")
                        .HasName("PK_FluxGateReading_ID_A");

                    b.HasIndex("ReadingTime")
                        .HasDatabaseName("IX_FluxGateReading_ReadingTime_A");

                    b.ToTable("FluxGateReading");
                });

            // This entity reflects Up. ImageName is the added nvarchar(max) column, and ImageType
            // is the renamed former Name column, stored as required varchar(255).
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<double>("East")
                        .HasColumnType("float");

                    // IsUnicode(false) with a length of 80 gives varchar(80). Longer values are
                    // rejected by SQL Server on save, and characters outside the column's code
                    // page may not round-trip.
                    b.Property<string>("Encoding")
                        .HasMaxLength(80)
                        .IsUnicode(false)
                        .HasColumnType("varchar(80)");

                    b.Property<string>("ExportOptions")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("GradientX")
                        .HasColumnType("varbinary(max)");

                    b.Property<byte[]>("GradientY")
                        .HasColumnType("varbinary(max)");

                    // ImageData uses SQL Server's legacy image type, while the other binary
                    // columns in this entity use varbinary(max).
                    b.Property<byte[]>("ImageData")
                        .HasColumnType("image");

                    // This is the column Up adds. It is nullable because it has no default, and it
                    // starts as a copy of the pre-strip ImageType text.
                    b.Property<string>("ImageName")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired makes the column NOT NULL. Up's REPLACE can leave an empty string
                    // here, which still satisfies this.
                    b.Property<string>("ImageType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    b.Property<byte[]>("Mask")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("North")
                        .HasColumnType("float");

                    b.Property<string>("Palette")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Projection")
                        .HasMaxLength(255)
                        .IsUnicode(false)
                        .HasColumnType("varchar(255)");

                    b.Property<byte[]>("RefinedData")
                        .HasColumnType("varbinary(max)");

                    // The default is -1. Because of ValueGeneratedOnAdd, EF omits the column on
                    // insert whenever the property holds 0.0, its CLR default. An explicit scale
                    // of zero is therefore stored as -1 by the database default.
                    b.Property<double>("ScaleX")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    // Follows the same rule as ScaleX: a ScaleY of 0.0 is left out of the INSERT
                    // and the database writes -1.
                    b.Property<double>("ScaleY")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    b.Property<byte[]>("SourceData")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("South")
                        .HasColumnType("float");

                    // Nullable, so a row can omit a zone. The model places no range limit on the
                    // value.
                    b.Property<int?>("UtmZone")
                        .HasColumnType("int");

                    b.Property<double>("West")
                        .HasColumnType("float");

                    // Id is the only key, and the model declares no index on any other GeoImage
                    // column.
                    b.HasKey("Id");

                    b.ToTable("GeoImage");
                });

            // Name is required non-Unicode text of up to 255 characters. PaletteObject is
            // unbounded nvarchar text; the model does not restrict its format.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImagePalette", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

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

            // Property names such as Gpsid map to the upper-case columns GPSID, GPSModel and
            // GPSName. Passing a null schema to ToTable leaves the table in the default schema.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gps", b =>
                {
                    b.Property<int>("Gpsid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("GPSID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Gpsid"), 1L, 1);

                    b.Property<string>("Gpsmodel")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSModel");

                    b.Property<string>("Gpsname")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSName");

                    b.HasKey("Gpsid");

                    b.ToTable("GPS", (string)null);
                });

            // The primary key is ReadingTime, giving one row per timestamp. ReadingID is a
            // separate identity with its own unique index, so each row can also be found by number
            // even though it is not the key.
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

                    // Here DGPSStationID is varchar(max). The secondary GPS table stores the same
                    // field as varchar(50), so values longer than 50 characters fit here but not
                    // there.
                    b.Property<string>("DgpsstationId")
                        .IsUnicode(false)
                        .HasColumnType("varchar(max)")
                        .HasColumnName("DGPSStationID");

                    // FishLatitude and FishLongitude are non-nullable doubles, unlike Latitude and
                    // Longitude. An unset value is stored as 0 rather than NULL.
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

                    // The database supplies getutcdate() on insert when the property holds its CLR
                    // default. The model defines no refresh on update.
                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    // An identity on a column that is not the key. SQL Server allows one identity
                    // column per table, and here it is ReadingID rather than the ReadingTime key.
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingTime")
                        .HasName("PK_GPSReadingTime_A");

                    // Separate non-unique indexes on FishLatitude and FishLongitude serve lookups
                    // on either coordinate alone. They do not form a combined index.
                    b.HasIndex("FishLatitude")
                        .HasDatabaseName("IX_Latitude_A");

                    b.HasIndex("FishLongitude")
                        .HasDatabaseName("IX_Longitude_A");

                    // IsUnique makes SQL Server reject a duplicate ReadingID. Together with the
                    // identity, this gives each row a stable number alongside its timestamp key.
                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasDatabaseName("IX_GPSReadingID");

                    b.ToTable("GPSReading", (string)null);
                });

            // Unlike most entities here, Id has no HasColumnName, so the column is named Id.
            // Bearing, Height, LineSpacing and TieSpacing are non-nullable doubles and default to
            // 0 when left unset.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideGrid", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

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

            // GridId is a nullable int. The model configures no relationship or foreign key for
            // it, so the database does not check it against GuideGrid.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideLine", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<double>("EndLatitude")
                        .HasColumnType("float");

                    b.Property<double>("EndLongitude")
                        .HasColumnType("float");

                    b.Property<int?>("GridId")
                        .HasColumnType("int");

                    // The database default is 0. Because the property is a nullable bool, EF omits
                    // it on insert only when it is null. An explicit false is sent, and a null
                    // becomes 0 through the default.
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

            // Structured like FluxGateReading: an identity key plus a non-unique ReadingTime
            // index. It adds nullable accelerometer, gyro and delta-angle axes to the magnetic
            // axes.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ImuReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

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

            // ChangeTime is the key and has no generated value, so the caller supplies it and at
            // most one change is stored per timestamp.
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

            // No ValueGeneratedOnAdd or identity is recorded for Id, so the application must
            // supply each ID, and inserting a duplicate fails. Structure uses SQL Server's xml
            // type, which rejects text that is not well-formed XML.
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

            // Rows are keyed by an identity ReadingID and indexed on ReadingTime. Almost every
            // measurement column is nullable, so a row can carry any subset of the recorded
            // fields.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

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

                    // GPSReadingID is a plain nullable int. No relationship to the GPS reading
                    // table is configured, so the database does not enforce a link.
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

                    // Only Modified has a generated default in this entity. Deleted and the other
                    // timestamps are left to the application.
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

            // StatusChangeTime is declared as a nullable DateTime, but because it is the primary
            // key it is required in practice. The column is NOT NULL and each status row needs a
            // distinct time.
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

                    // IsUnicode(false) with a length of 50 gives varchar(50).
                    b.Property<string>("Checksum")
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("varchar(50)");

                    b.Property<string>("ConnectionName")
                        .HasColumnType("nvarchar(max)");

                    // IsFixedLength with a length of 50 gives nchar(50). SQL Server pads shorter
                    // values with trailing spaces to 50 characters, so values read back include
                    // that padding and plain string comparisons need trimming.
                    b.Property<string>("ConnectionStatus")
                        .IsFixedLength()
                        .HasMaxLength(50)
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

                    // Fixed-length nchar(10). Values are padded to ten characters, and anything
                    // longer is rejected on save.
                    b.Property<string>("LongDeflect")
                        .IsFixedLength()
                        .HasMaxLength(10)
                        .HasColumnType("nchar(10)");

                    // MagID is a nullable int. No relationship to Magnetometer is configured.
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

                    // The property Rfon maps to the column RFOn. Code and raw SQL must each use
                    // their own spelling.
                    b.Property<bool?>("Rfon")
                        .HasColumnType("bit")
                        .HasColumnName("RFOn");

                    b.Property<double?>("SampleRate")
                        .HasColumnType("float");

                    // Another padded nchar(50) field, with the same trailing-space behaviour as
                    // ConnectionStatus.
                    b.Property<string>("SelectedPortType")
                        .IsFixedLength()
                        .HasMaxLength(50)
                        .HasColumnType("nchar(50)");

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.Property<DateTime?>("TimeSynchronized")
                        .HasColumnType("datetime");

                    b.Property<int?>("TuningValue")
                        .HasColumnType("int");

                    // nchar(30) fixed length: unit numbers shorter than 30 characters come back
                    // space-padded.
                    b.Property<string>("UnitNumber")
                        .IsFixedLength()
                        .HasMaxLength(30)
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

            // The table name is Markers, while the entity is Marker. Label and MarkerText are
            // required, so saving a null string fails. MarkerGroupID is a non-nullable int with no
            // relationship configured in this model.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Marker", b =>
                {
                    b.Property<int>("MarkerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MarkerId"), 1L, 1);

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

            // IsUserEditable is stored as an int rather than a bit, so the model itself does not
            // limit it to two values. MarkerGroupColor uses a nullable bigint.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MarkerGroup", b =>
                {
                    b.Property<int>("MarkerGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MarkerGroupId"), 1L, 1);

                    b.Property<int>("IsUserEditable")
                        .HasColumnType("int");

                    b.Property<long?>("MarkerGroupColor")
                        .HasColumnType("bigint");

                    b.Property<string>("MarkerGroupName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerGroupId");

                    b.ToTable("MarkerGroup");
                });

            // Keyless and mapped to no table or view, like ExtendedProperty. It only shapes single
            // int results from queries, and migrations create nothing for it.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarInt", b =>
                {
                    b.Property<int>("Value")
                        .HasColumnType("int");

                    b.ToView(null);
                });

            // Shapes single string results in the same way. No table is created.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarString", b =>
                {
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToView(null);
                });

            // This follows the GPS reading layout with differences. Its DGPSStationID is limited
            // to 50 characters, its fish coordinates are nullable, it has no coordinate indexes,
            // and its Modified column is datetime2 with no database default.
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

                    // No default or generation rule is recorded. The application must set Modified
                    // on every insert, or the CLR default DateTime is stored, which datetime2 can
                    // hold.
                    b.Property<DateTime>("Modified")
                        .HasColumnType("datetime2");

                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    // As in the primary GPS table, the key is the timestamp, with a distinct
                    // constraint name, and ReadingID is a separate identity with a unique index.
                    b.HasKey("ReadingTime")
                        .HasName("PK_SGPSReadingTime_A");

                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasDatabaseName("IX_SecondaryGPSReadingID");

                    b.ToTable("SecondaryGPSReading", (string)null);
                });

            // Survey rows have an identity Id. MagID is a nullable int with no configured
            // relationship, and the start and end dates are both optional.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Survey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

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

            // The key is made nonclustered and the StartDateTime index clustered. SQL Server
            // allows one clustered index per table, so rows are stored in start-time order rather
            // than ID order.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SurveyLines", b =>
                {
                    b.Property<int>("SurveyLineId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("SurveyLineID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SurveyLineId"), 1L, 1);

                    b.Property<DateTime?>("EndDateTime")
                        .HasColumnType("datetime");

                    b.Property<string>("LineName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDateTime")
                        .HasColumnType("datetime");

                    b.HasKey("SurveyLineId");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("SurveyLineId"), false);

                    b.HasIndex("StartDateTime")
                        .HasDatabaseName("IX_SurveyLines_StartTime");

                    // Marks the StartDateTime index as clustered. It is not unique, so several
                    // lines may share a start time.
                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("StartDateTime"));

                    b.ToTable("SurveyLines");
                });

            // Target uses the same layout as SurveyLines: a nonclustered identity key and a
            // clustered index on StartTime.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Target", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("datetime");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("datetime");

                    // When TargetTime holds its CLR default, EF omits it on insert and the
                    // database writes the fixed date in the default expression. DateTime.MinValue
                    // lies outside SQL Server datetime's range, so that default also keeps such
                    // inserts from failing.
                    b.Property<DateTime>("TargetTime")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("('1800-01-01')");

                    b.HasKey("Id");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("Id"), false);

                    // This clustered index has no HasDatabaseName, so EF's naming convention
                    // supplies the index name.
                    b.HasIndex("StartTime")
                        .IsClustered();

                    b.ToTable("Target");
                });

            // Keyed by identity ReadingID and indexed on ReadingTime. It stores IMU-labelled
            // magnetic axes separately from the MagX, MagY and MagZ axes, and every measurement is
            // nullable.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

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

            // The same identity-key and ReadingTime-index layout as VectorMagReading, holding only
            // attitude and sensor temperature. As with the other reading tables, the timestamp
            // index is not unique.
            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagStatus", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"), 1L, 1);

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
#pragma warning restore 612, 618
        }
    }
}
