using System;
using ELREVEX.DataAccess.EFCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ELREVEX.DataAccess.Migrations
{
    [DbContext(typeof(BOBDbContext))]
    [Migration("20220711190529_MagReading_Normalized")]
    partial class MagReading_Normalized
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            modelBuilder.Entity("GeoImagePlotOptionsSurveyLines", b =>
                {
                    b.Property<int>("GeoImagePlotOptionsId")
                        .HasColumnType("int");

                    b.Property<int>("SurveyLinesSurveyLineId")
                        .HasColumnType("int");

                    b.HasKey("GeoImagePlotOptionsId", "SurveyLinesSurveyLineId");

                    b.HasIndex("SurveyLinesSurveyLineId");

                    b.ToTable("GeoImagePlotOptionsSurveyLines");
                });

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

                    b.HasKey("ReadingTime");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ReadingTime"), false);

                    b.ToTable("BaseStationReading");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.ExtendedProperty", b =>
                {
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    b.ToView(null);
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.FluxGateReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("Created")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<double>("East")
                        .HasColumnType("float");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GeoImagePalette", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Gps", b =>
                {
                    b.Property<int>("Gpsid")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("GPSID")
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Gpsid"));

                    b.Property<string>("Gpsmodel")
                        .HasColumnName("GPSModel")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Gpsname")
                        .HasColumnName("GPSName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Gpsid");

                    b.ToTable("GPS", (string)null);
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GpsReading", b =>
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
                        .HasColumnName("DGPSStationID")
                        .IsUnicode(false)
                        .HasColumnType("varchar(max)");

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
                        .HasColumnName("LastDGPSUpdate")
                        .HasColumnType("int");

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
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.GuideLine", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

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
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.Magnetometer", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnName("ID")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.HasKey("Id");

                    b.ToTable("Magnetometer");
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
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("varchar(50)");

                    b.Property<string>("ConnectionName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ConnectionStatus")
                        .HasMaxLength(50)
                        .IsFixedLength()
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
                        .IsFixedLength()
                        .HasColumnType("nchar(10)");

                    b.Property<int?>("MagId")
                        .HasColumnName("MagID")
                        .HasColumnType("int");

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
                        .HasColumnName("RFOn")
                        .HasColumnType("bit");

                    b.Property<double?>("SampleRate")
                        .HasColumnType("float");

                    b.Property<string>("SelectedPortType")
                        .HasMaxLength(50)
                        .IsFixedLength()
                        .HasColumnType("nchar(50)");

                    b.Property<string>("Structure")
                        .HasColumnType("xml");

                    b.Property<DateTime?>("TimeSynchronized")
                        .HasColumnType("datetime");

                    b.Property<int?>("TuningValue")
                        .HasColumnType("int");

                    b.Property<string>("UnitNumber")
                        .HasMaxLength(30)
                        .IsFixedLength()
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
                        .HasColumnName("MarkerGroupID")
                        .HasColumnType("int");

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
                        .HasColumnName("MarkerGroupID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.SecondaryGpsReading", b =>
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
                        .HasColumnName("DGPSStationID")
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("varchar(50)");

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
                        .HasColumnName("LastDGPSUpdate")
                        .HasColumnType("int");

                    b.Property<double?>("Latitude")
                        .HasColumnType("float");

                    b.Property<double?>("Longitude")
                        .HasColumnType("float");

                    b.Property<DateTime>("Modified")
                        .HasColumnType("datetime2");

                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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
                        .HasColumnName("MagID")
                        .HasColumnType("int");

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
                        .HasColumnName("SurveyLineID")
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SurveyLineId"));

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

                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("StartDateTime"));

                    b.ToTable("SurveyLines");
                });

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

                    b.Property<DateTime>("TargetTime")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("('1800-01-01')");

                    b.HasKey("Id");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("Id"), false);

                    b.HasIndex("StartTime");

                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("StartTime"));

                    b.ToTable("Target");
                });

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagReading", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.DataAccess.EFCore.VectorMagStatus", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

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

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.AltimeterReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<double>("Altitude")
                        .HasColumnType("float");

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<int>("SignalStrength")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("AltimeterSensorReading", (string)null);
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.DepthSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<double>("Depth")
                        .HasColumnType("float");

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("DepthSensorReading", (string)null);
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.FluxGateSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<double>("MagX")
                        .HasColumnType("float");

                    b.Property<double>("MagY")
                        .HasColumnType("float");

                    b.Property<double>("MagZ")
                        .HasColumnType("float");

                    b.Property<double>("Magnitude")
                        .HasColumnType("float");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("FluxSensorReading", (string)null);
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagReadingVO", b =>
                {
                    b.Property<int>("ReadingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ReadingID")
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ReadingId"));

                    b.Property<bool>("AltPoorReading")
                        .HasColumnType("bit");

                    b.Property<bool>("AltWeakSignal")
                        .HasColumnType("bit");

                    b.Property<double>("Altitude2")
                        .HasColumnType("float");

                    b.Property<double>("BaseStationCorrection")
                        .HasColumnType("float");

                    b.Property<DateTime?>("Deleted")
                        .HasColumnType("datetime");

                    b.Property<double>("Depth2")
                        .HasColumnType("float");

                    b.Property<int>("Flag")
                        .HasColumnType("int");

                    b.Property<DateTime>("GPSTime")
                        .HasColumnType("datetime");

                    b.Property<int?>("GpsReadingId")
                        .HasColumnName("GPSReadingID")
                        .HasColumnType("int");

                    b.Property<double>("HorizontalGradient")
                        .HasColumnType("float");

                    b.Property<int>("LeakSensor")
                        .HasColumnType("int");

                    b.Property<double>("LongitudinalGradient")
                        .HasColumnType("float");

                    b.Property<DateTime>("MagReadingTime")
                        .HasColumnType("datetime");

                    b.Property<DateTime?>("Modified")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getutcdate())");

                    b.Property<DateTime>("ReadingTime")
                        .HasColumnType("datetime");

                    b.Property<int>("SignalQuality")
                        .HasColumnType("int");

                    b.Property<DateTime>("SystemTime")
                        .HasColumnType("datetime");

                    b.Property<double>("TotalGradient")
                        .HasColumnType("float");

                    b.Property<double>("VerticalGradient")
                        .HasColumnType("float");

                    b.HasKey("ReadingId");

                    b.HasIndex("ReadingTime");

                    b.ToTable("DevReading", (string)null);
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<double>("Field")
                        .HasColumnType("float");

                    b.Property<bool>("GradientCondition")
                        .HasColumnType("bit");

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

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("MagSensorReading", (string)null);
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.TiltSensorReadingVO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int?>("DeviceReadingId")
                        .HasColumnType("int");

                    b.Property<double>("Heading")
                        .HasColumnType("float");

                    b.Property<double>("Pitch")
                        .HasColumnType("float");

                    b.Property<int>("Position")
                        .HasColumnType("int");

                    b.Property<double>("Roll")
                        .HasColumnType("float");

                    b.HasKey("Id");

                    b.HasIndex("DeviceReadingId");

                    b.ToTable("TiltSensorReading", (string)null);
                });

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

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.AltimeterReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("Altimeters")
                        .HasForeignKey("DeviceReadingId");
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.DepthSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("DepthSensors")
                        .HasForeignKey("DeviceReadingId");
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.FluxGateSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("FluxGateMags")
                        .HasForeignKey("DeviceReadingId");
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.MagSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("Mags")
                        .HasForeignKey("DeviceReadingId");
                });

            modelBuilder.Entity("ELREVEX.Infrastructure.VO.TiltSensorReadingVO", b =>
                {
                    b.HasOne("ELREVEX.Infrastructure.VO.MagReadingVO", null)
                        .WithMany("TiltSensors")
                        .HasForeignKey("DeviceReadingId");
                });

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
