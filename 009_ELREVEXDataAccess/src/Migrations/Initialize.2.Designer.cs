using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ELREVEX.DataAccess.EFCore;

#pragma warning disable 1591

namespace ELREVEX.DataAccess.Migrations
{
    [DbContext(typeof(BOBDbContext))]
    [Migration("20211123130931_Initialize")]
    public partial class Initialize : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.18")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.BaseStationReading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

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

                    b.Property<DateTime>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<bool?>("WeakSignal")
                        .HasColumnType("bit");

                    b.HasKey("ReadingTime")
                        .HasAnnotation("SqlServer:Clustered", false);

                    b.ToTable("BaseStationReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ExtendedProperty", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToTable("ExtendedProperty");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.FluxGateReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
                        .HasName("IX_FluxGateReading_ReadingTime_A");

                    b.ToTable("FluxGateReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<double>("East")
                        .HasColumnType("float");

                    b.Property<string>("Encoding")
                        .HasColumnType("varchar(80)")
                        .HasMaxLength(80)
                        .IsUnicode(false);

                    b.Property<string>("ExportOptions")
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("GradientX")
                        .HasColumnType("varbinary(max)");

                    b.Property<byte[]>("GradientY")
                        .HasColumnType("varbinary(max)");

                    b.Property<byte[]>("IlluminationData")
                        .HasColumnType("varbinary(max)");

                    b.Property<byte[]>("ImageData")
                        .HasColumnType("image");

                    b.Property<byte[]>("Mask")
                        .HasColumnType("varbinary(max)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar(255)")
                        .HasMaxLength(255)
                        .IsUnicode(false);

                    b.Property<double>("North")
                        .HasColumnType("float");

                    b.Property<string>("Palette")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Projection")
                        .HasColumnType("varchar(255)")
                        .HasMaxLength(255)
                        .IsUnicode(false);

                    b.Property<byte[]>("RefinedData")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("ScaleX")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    b.Property<double>("ScaleY")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("float")
                        .HasDefaultValueSql("((-1))");

                    b.Property<byte[]>("SourceData")
                        .HasColumnType("varbinary(max)");

                    b.Property<double>("South")
                        .HasColumnType("float");

                    b.Property<int?>("UtmZone")
                        .HasColumnType("int");

                    b.Property<double>("West")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.ToTable("GeoImage");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImagePalette", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("varchar(255)")
                        .HasMaxLength(255)
                        .IsUnicode(false);

                    b.Property<string>("PaletteObject")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("GeoImagePalette");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gps", b =>
                {
                    b.Property<int>("Gpsid")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("GPSID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Gpsmodel")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSModel");

                    b.Property<string>("Gpsname")
                        .HasColumnType("nvarchar(max)")
                        .HasColumnName("GPSName");

                    b.HasKey("Gpsid");

                    b.ToTable("GPS");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gpsreading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<string>("AltitudeUnit")
                        .HasColumnType("varchar(10)")
                        .HasMaxLength(10)
                        .IsUnicode(false);

                    b.Property<string>("DgpsstationId")
                        .HasColumnType("varchar(max)")
                        .HasColumnName("DGPSStationID")
                        .IsUnicode(false);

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
                        .HasColumnType("varchar(10)")
                        .HasMaxLength(10)
                        .IsUnicode(false);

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
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingTime")
                        .HasName("PK_GPSReadingTime_A");

                    b.HasIndex("FishLatitude")
                        .HasName("IX_Latitude_A");

                    b.HasIndex("FishLongitude")
                        .HasName("IX_Longitude_A");

                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasName("IX_GPSReadingID");

                    b.ToTable("GPSReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideGrid", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideLine", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<double>("EndLatitude")
                        .HasColumnType("float");

                    b.Property<double>("EndLongitude")
                        .HasColumnType("float");

                    b.Property<int?>("GridId")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ImuReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
                        .HasName("IX_ImuReading_ReadingTime_A");

                    b.ToTable("ImuReading");
                });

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
                        .HasName("IX_MagReading_ReadingTime_A");

                    b.ToTable("MagReading");
                });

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
                        .HasColumnType("varchar(50)")
                        .HasMaxLength(50)
                        .IsUnicode(false);

                    b.Property<string>("ConnectionName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ConnectionStatus")
                        .HasColumnType("nchar(50)")
                        .HasMaxLength(50)
                        .IsFixedLength(true);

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
                        .HasColumnType("nchar(10)")
                        .HasMaxLength(10)
                        .IsFixedLength(true);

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
                        .HasColumnType("nchar(50)")
                        .HasMaxLength(50)
                        .IsFixedLength(true);

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.Property<DateTime?>("TimeSynchronized")
                        .HasColumnType("datetime");

                    b.Property<int?>("TuningValue")
                        .HasColumnType("int");

                    b.Property<string>("UnitNumber")
                        .HasColumnType("nchar(30)")
                        .HasMaxLength(30)
                        .IsFixedLength(true);

                    b.Property<bool?>("UseTopsideTimestamp")
                        .HasColumnType("bit");

                    b.Property<double?>("Voltage")
                        .HasColumnType("float");

                    b.Property<double?>("Wattage")
                        .HasColumnType("float");

                    b.HasKey("StatusChangeTime");

                    b.ToTable("MagStatus");
                });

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Marker", b =>
                {
                    b.Property<int>("MarkerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    b.ToTable("Markers");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.MarkerGroup", b =>
                {
                    b.Property<int>("MarkerGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("MarkerGroupID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("IsUserEditable")
                        .HasColumnType("int");

                    b.Property<long?>("MarkerGroupColor")
                        .HasColumnType("bigint");

                    b.Property<string>("MarkerGroupName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("MarkerGroupId");

                    b.ToTable("MarkerGroup");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarInt", b =>
                {
                    b.Property<int>("Value")
                        .HasColumnType("int");

                    b.ToTable("ScalarInt");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ScalarString", b =>
                {
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToTable("ScalarString");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SecondaryGpsreading", b =>
                {
                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    b.Property<double?>("Altitude")
                        .HasColumnType("float");

                    b.Property<string>("AltitudeUnit")
                        .HasColumnType("varchar(10)")
                        .HasMaxLength(10)
                        .IsUnicode(false);

                    b.Property<string>("DgpsstationId")
                        .HasColumnType("varchar(50)")
                        .HasColumnName("DGPSStationID")
                        .HasMaxLength(50)
                        .IsUnicode(false);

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
                        .HasColumnType("varchar(10)")
                        .HasMaxLength(10)
                        .IsUnicode(false);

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
                        .HasColumnType("datetime2");

                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("SatelliteCount")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    b.HasKey("ReadingTime")
                        .HasName("PK_SGPSReadingTime_A");

                    b.HasIndex("ReadingId")
                        .IsUnique()
                        .HasName("IX_SecondaryGPSReadingID");

                    b.ToTable("SecondaryGPSReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Survey", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SurveyLines", b =>
                {
                    b.Property<int>("SurveyLineId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("SurveyLineID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime?>("EndDateTime")
                        .HasColumnType("datetime");

                    b.Property<string>("LineName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartDateTime")
                        .HasColumnType("datetime");

                    b.HasKey("SurveyLineId")
                        .HasAnnotation("SqlServer:Clustered", false);

                    b.HasIndex("StartDateTime")
                        .HasName("IX_SurveyLines_StartTime")
                        .HasAnnotation("SqlServer:Clustered", true);

                    b.ToTable("SurveyLines");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Target", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("datetime");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Notes")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("datetime");

                    b.Property<DateTime>("TargetTime")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("('1800-01-01')");

                    b.HasKey("Id")
                        .HasAnnotation("SqlServer:Clustered", false);

                    b.HasIndex("StartTime")
                        .HasAnnotation("SqlServer:Clustered", true);

                    b.ToTable("Target");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
                        .HasName("IX_VectorMagReading_ReadingTime_A");

                    b.ToTable("VectorMagReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagStatus", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ReadingID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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
                        .HasName("IX_VectorMagStatus_ReadingTime_A");

                    b.ToTable("VectorMagStatus");
                });
#pragma warning restore 612, 618
        }
    }
}
