/*
 * Declares plain property classes that EF Core uses as entity and query-result shapes: timed
 * readings from several instruments, status snapshots, images with cached grid data and plot
 * settings, markers, laybacks, and survey, target and guide records. The classes hold only
 * properties, with no behaviour. Links appear either as navigation properties (GeoImage.Series,
 * GeoImageCachedData.GeoImage, GeoImagePlotOptions.SurveyLines, SensorSlotChange's Node, Slot and
 * Sensor) or as plain ids such as GuideLine.GridId. Nullable properties mark values a row may
 * lack, while non-nullable ones read as 0, false or DateTime.MinValue until set. ExtendedProperty
 * is the row shape that GetSchemaNumber reads.
 */
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.DataAccess.EFCore;

/// <summary>
/// No property matches EF Core's key naming convention (Id or BaseStationReadingId), so any key
/// this type has must come from explicit configuration.
/// </summary>
public class BaseStationReading
{
    public DateTime ReadingTime { get;  set; }
    public double? MagneticField { get;  set; }
    public bool? WeakSignal { get;  set; }
    public bool? GradientCondition { get;  set; }
    /// <summary>
    /// Deleted is nullable but Modified and Created are not, so an unassigned Modified or Created
    /// holds DateTime.MinValue rather than null.
    /// </summary>
    public DateTime? Deleted { get;  set; }
    public DateTime Modified { get;  set; }
    public DateTime Created { get;  set; }
}

/// <summary>
/// Only ReadingId and ReadingTime are non-nullable. SystemTime and each of the three axes may be
/// absent from a row.
/// </summary>
public class FluxGateReading
{
    public int ReadingId { get;  set; }
    public DateTime ReadingTime { get;  set; }
    public DateTime? SystemTime { get;  set; }
    public double? MagX { get;  set; }
    public double? MagY { get;  set; }
    public double? MagZ { get;  set; }
}

public class GeoImage
{
    public int Id { get;  set; }
    public string ImageName { get;  set; }
    public string ImageType { get;  set; }
    public byte[] ImageData { get;  set; }
    public double North { get;  set; }
    public double South { get;  set; }
    public double East { get;  set; }
    public double West { get;  set; }
    public string Projection { get;  set; }
    public double ScaleX { get;  set; }
    public double ScaleY { get;  set; }
    public string Encoding { get;  set; }
    public string ExportOptions { get;  set; }
    /// <summary>
    /// Series and SeriesId form the pair that EF Core's convention treats as one foreign key.
    /// Because SeriesId is nullable, an image can exist without a series.
    /// </summary>
    public Series Series { get;  set; }
    public int? SeriesId { get;  set; }
    /// <summary>
    /// Each grid layer (source, refined, gradient X, gradient Y, mask) is held twice: as a string
    /// here and as a byte array below. The class does not keep the two forms in step.
    /// </summary>
    public string SourceData { get;  set; }
    public string RefinedData { get;  set; }
    public string GradientX { get;  set; }
    public string GradientY { get;  set; }
    public string Mask { get;  set; }
    public byte[] SourceDataBin { get;  set; }
    public byte[] RefinedDataBin { get;  set; }
    public byte[] GradientXBin { get;  set; }
    public byte[] GradientYBin { get;  set; }
    public byte[] MaskBin { get;  set; }
    /// <summary>
    /// Nullable, unlike the four bounds and two scales, which read 0 when unset.
    /// </summary>
    public int? UtmZone { get;  set; }
    public DateTime Created { get;  set; }
    public string Palette { get;  set; }
}

/// <summary>
/// Repeats GeoImage's five string layers. It holds a GeoImage reference but no GeoImageId property,
/// so the relationship's key column is not one of its members.
/// </summary>
public class GeoImageCachedData
{
    public GeoImage GeoImage { get;  set; }
    public int Id { get;  set; }
    public string SourceData { get;  set; }
    public string RefinedData { get;  set; }
    public string GradientX { get;  set; }
    public string GradientY { get;  set; }
    public string Mask { get;  set; }
}

public class GeoImagePalette
{
    public int Id { get;  set; }
    public string Name { get;  set; }
    public string PaletteObject { get;  set; }
}

/// <summary>
/// Apart from the ReadingFilter string and the SurveyLines collection, every setting is a
/// non-nullable value type. A new instance therefore starts with all numbers at 0 and all flags
/// false.
/// </summary>
public class GeoImagePlotOptions
{
    public int Id { get;  set; }
    public bool IsHeadingBiasWanted { get;  set; }
    public bool IsBaseStationCorrectionWanted { get;  set; }
    public double LineBearing { get;  set; }
    public double HeadingTolerance { get;  set; }
    public double LineHeadingBias { get;  set; }
    public double TieHeadingBias { get;  set; }
    public int ArgsVersion { get;  set; }
    public double LineSpacing { get;  set; }
    public bool IsReplacement { get;  set; }
    public double SelectedRegionNorth { get;  set; }
    public double SelectedRegionSouth { get;  set; }
    public double SelectedRegionEast { get;  set; }
    public double SelectedRegionWest { get;  set; }
    public double Tension { get;  set; }
    public bool IsAnalyticSignalPlot { get;  set; }
    public double GridInterval { get;  set; }
    public double ImageScale { get;  set; }
    public double SearchRadius { get;  set; }
    /// <summary>
    /// Has no initializer, so it is null on a new instance until assigned or loaded. SurveyLines
    /// holds no reference back to these options.
    /// </summary>
    public ICollection<SurveyLines> SurveyLines { get;  set; }
    public double Layback { get;  set; }
    public double LaybackOffset { get;  set; }
    public bool IsScaleConstrained { get;  set; }
    public double UpperLimit { get;  set; }
    public double LowerLimit { get;  set; }
    public bool IsIlluminated { get;  set; }
    public double IlluminationAngle { get;  set; }
    public double IlluminationIntensity { get;  set; }
    public string ReadingFilter { get;  set; }
}

public class Gps
{
    public int Gpsid { get;  set; }
    public string Gpsmodel { get;  set; }
    public string Gpsname { get;  set; }
}

public class GpsReading
{
    public DateTime ReadingTime { get;  set; }
    public double? Latitude { get;  set; }
    public double? Longitude { get;  set; }
    public int? FixQuality { get;  set; }
    public int? SatelliteCount { get;  set; }
    public double? HorizontalDilution { get;  set; }
    public double? Altitude { get;  set; }
    public string AltitudeUnit { get;  set; }
    public double? GeoidHeight { get;  set; }
    public string GeoidHeightUnit { get;  set; }
    public int? LastDgpsupdate { get;  set; }
    public string DgpsstationId { get;  set; }
    /// <summary>
    /// Unlike SecondaryGpsReading, the fish position here is non-nullable, so a missing one reads
    /// as 0, 0 rather than null.
    /// </summary>
    public double FishLatitude { get;  set; }
    public double FishLongitude { get;  set; }
    public DateTime SystemTime { get;  set; }
    public int ReadingId { get;  set; }
    public int? Flag { get;  set; }
    public DateTime Modified { get;  set; }
}

/// <summary>
/// Only ReadingId and ReadingTime always have values. Each gyro, accelerometer, magnetometer and
/// delta-angle axis is nullable on its own, so a row may hold any subset.
/// </summary>
public class ImuReading
{
    public int ReadingId { get;  set; }
    public DateTime ReadingTime { get;  set; }
    public DateTime? SystemTime { get;  set; }
    public double? GyroX { get;  set; }
    public double? GyroY { get;  set; }
    public double? GyroZ { get;  set; }
    public double? AccX { get;  set; }
    public double? AccY { get;  set; }
    public double? AccZ { get;  set; }
    public double? MagX { get;  set; }
    public double? MagY { get;  set; }
    public double? MagZ { get;  set; }
    public double? DeltaAngleX { get;  set; }
    public double? DeltaAngleY { get;  set; }
    public double? DeltaAngleZ { get;  set; }
}

/// <summary>
/// Row shape for the fn_listextendedproperty query that GetSchemaNumber runs through FromSqlRaw.
/// Name and Value must keep the names of the selected columns, or the mapping fails.
/// </summary>
public class ExtendedProperty
{
    public string Name { get;  set; }
    public string Value { get;  set; }
}

/// <summary>
/// A single Value property, the shape onto which a raw query selecting one column named Value can
/// be mapped.
/// </summary>
public class ScalarInt
{
    public int Value { get;  set; }
}

/// <summary>
/// String counterpart of ScalarInt. Its Value may be null.
/// </summary>
public class ScalarString
{
    public string Value { get;  set; }
}

/// <summary>
/// Holds the same four values as Layback, without the timestamps and notes. The Guid Id has no
/// initializer here, so callers must assign it.
/// </summary>
public class LaybackChange
{
    public Guid Id { get;  set; }
    public DateTime ChangeTime { get;  set; }
    public double Distance { get;  set; }
    public double Offset { get;  set; }
}

/// <summary>
/// Created, Modified, Deleted and Applied are all nullable here, unlike the non-nullable Modified
/// and Created on the reading classes.
/// </summary>
public class Layback
{
    public Guid Id { get;  set; }
    public DateTime ChangeTime { get;  set; }
    public double Distance { get;  set; }
    public double Offset { get;  set; }
    public DateTime? Created { get;  set; }
    public DateTime? Modified { get;  set; }
    public DateTime? Deleted { get;  set; }
    public DateTime? Applied { get;  set; }
    public string Notes { get;  set; }
}

/// <summary>
/// Only ReadingId, ReadingTime and Modified are non-nullable. Every measurement, flag and status
/// bit can be null, so code reading a row must handle a missing value for each channel.
/// </summary>
public class MagReading
{
    public int ReadingId { get;  set; }
    public DateTime ReadingTime { get;  set; }
    public DateTime? SystemTime { get;  set; }
    public DateTime? Gpstime { get;  set; }
    public DateTime? MagReadingTime { get;  set; }
    public int? GpsReadingId { get;  set; }
    public int? Flag { get;  set; }
    public double? MagneticField { get;  set; }
    public double? BaseStationCorrection { get;  set; }
    public int? SignalStrength { get;  set; }
    public double? Depth { get;  set; }
    public double? Altitude { get;  set; }
    public double? Depth2 { get;  set; }
    public double? Altitude2 { get;  set; }
    public int? Leak { get;  set; }
    public int? MeasurementTime { get;  set; }
    public int? SignalQuality { get;  set; }
    public bool? WeakSignal { get;  set; }
    public bool? PoorReading { get;  set; }
    public bool? AltWeakSignal { get;  set; }
    public bool? AltPoorReading { get;  set; }
    public bool? InstrumentMistuned { get;  set; }
    public bool? GradientCondition { get;  set; }
    public double? PortField { get;  set; }
    public double? StarboardField { get;  set; }
    public double? AftField { get;  set; }
    public double? VerticalField { get;  set; }
    public double? TotalGradient { get;  set; }
    public double? HorizontalGradient { get;  set; }
    public double? VerticalGradient { get;  set; }
    public double? LongitudinalGradient { get;  set; }
    public int? AltitudeSignalStrength { get;  set; }
    public int? PortMeasurementTime { get;  set; }
    public int? StarboardMeasurementTime { get;  set; }
    public int? AftMeasurementTime { get;  set; }
    public int? VerticalMeasurementTime { get;  set; }
    public int? PortSignalStrength { get;  set; }
    public int? StarboardSignalStrength { get;  set; }
    public int? AftSignalStrength { get;  set; }
    public int? VerticalSignalStrength { get;  set; }
    public bool? PortGradientCondition { get;  set; }
    public bool? StarboardGradientCondition { get;  set; }
    public bool? VerticalGradientCondition { get;  set; }
    public bool? AftGradientCondition { get;  set; }
    public double? Pitch { get;  set; }
    public double? Roll { get;  set; }
    public double? Heading { get;  set; }
    public double? FluxGateMagnitude { get;  set; }
    public DateTime? Deleted { get;  set; }
    public double? FluxGateX { get;  set; }
    public double? FluxGateY { get;  set; }
    public double? FluxGateZ { get;  set; }
    public DateTime Modified { get;  set; }
}

public class Magnetometer
{
    public int Id { get;  set; }
    public string Name { get;  set; }
    public string Structure { get;  set; }
}

/// <summary>
/// Every property is nullable and none matches EF Core's key naming convention, so a row can record
/// any subset of status values.
/// </summary>
public class MagStatus
{
    public DateTime? StatusChangeTime { get;  set; }
    public int? MagId { get;  set; }
    public bool? AutoTuning { get;  set; }
    public int? TuningValue { get;  set; }
    public double? Voltage { get;  set; }
    public double? Amperage { get;  set; }
    public double? PressureZeroLevel { get;  set; }
    public double? PressureScale { get;  set; }
    public double? PressureSensorMaximum { get;  set; }
    public string LongDeflect { get;  set; }
    public string Checksum { get;  set; }
    public bool? OverhauserSensorOn { get;  set; }
    public bool? Rfon { get;  set; }
    public double? LaybackDistance { get;  set; }
    public double? PressureSensorGain { get;  set; }
    public double? PressureResolution { get;  set; }
    public string UnitNumber { get;  set; }
    public double? SampleRate { get;  set; }
    public bool? IsSampling { get;  set; }
    public string ConnectionStatus { get;  set; }
    public string ConnectionName { get;  set; }
    public bool? IsLogging { get;  set; }
    public bool? IsOn { get;  set; }
    public double? Wattage { get;  set; }
    public DateTime? TimeSynchronized { get;  set; }
    public string SelectedPortType { get;  set; }
    public bool? AmpTest { get;  set; }
    public string LastSyncDevice { get;  set; }
    public bool? UseTopsideTimestamp { get;  set; }
    public string Structure { get;  set; }
    public double? LaybackOffset { get;  set; }
}

/// <summary>
/// MarkerId matches EF Core's type-name-plus-Id key convention. MarkerGroupId is non-nullable, so
/// every marker carries a group number (0 if unset), while MarkedItemId is an optional Guid.
/// </summary>
public class Marker
{
    public DateTime MarkerDateTime { get;  set; }
    public int MarkerId { get;  set; }
    public Guid? MarkedItemId { get;  set; }
    public int MarkerGroupId { get;  set; }
    public string Label { get;  set; }
    public string MarkerText { get;  set; }
    public bool AutoLabel { get;  set; }
    public double? Latitude { get;  set; }
    public double? Longitude { get;  set; }
    public bool? IsLocked { get;  set; }
    public bool? SnapToPath { get;  set; }
}

public class MarkerGroup
{
    public int MarkerGroupId { get;  set; }
    public string MarkerGroupName { get;  set; }
    public long? MarkerGroupColor { get;  set; }
    /// <summary>
    /// An int rather than a bool. The class places no limit on which numbers it may hold.
    /// </summary>
    public int IsUserEditable { get;  set; }
}

/// <summary>
/// Has the same fields as GpsReading, but FishLatitude and FishLongitude are nullable here. Code
/// copying from this class into GpsReading must decide what a null fish position becomes.
/// </summary>
public class SecondaryGpsReading
{
    public DateTime ReadingTime { get;  set; }
    public double? Latitude { get;  set; }
    public double? Longitude { get;  set; }
    public int? FixQuality { get;  set; }
    public int? SatelliteCount { get;  set; }
    public double? HorizontalDilution { get;  set; }
    public double? Altitude { get;  set; }
    public string AltitudeUnit { get;  set; }
    public double? GeoidHeight { get;  set; }
    public string GeoidHeightUnit { get;  set; }
    public int? LastDgpsupdate { get;  set; }
    public string DgpsstationId { get;  set; }
    public double? FishLatitude { get;  set; }
    public double? FishLongitude { get;  set; }
    public DateTime SystemTime { get;  set; }
    public int? Flag { get;  set; }
    public int ReadingId { get;  set; }
    public DateTime Modified { get;  set; }
}

/// <summary>
/// Node, Slot and Sensor are navigation properties with no matching id properties, so the foreign
/// keys are not members of this class.
/// </summary>
public class SensorSlotChange
{
    public int Id { get;  set; }
    public DateTime Created { get;  set; }
    public Node Node { get;  set; }
    public Slot Slot { get;  set; }
    public Sensor Sensor { get;  set; }
    public bool SensorIsEnabled { get;  set; }
}

/// <summary>
/// Every measurement, including TiltX, TiltY and SensorTemperature, is nullable. Only ReadingId and
/// ReadingTime always have values.
/// </summary>
public class VectorMagReading
{
    public int ReadingId { get;  set; }
    public DateTime ReadingTime { get;  set; }
    public DateTime? SystemTime { get;  set; }
    public double? MagX { get;  set; }
    public double? MagY { get;  set; }
    public double? MagZ { get;  set; }
    public double? Pitch { get;  set; }
    public double? Roll { get;  set; }
    public double? Heading { get;  set; }
    public double? ImuMagX { get;  set; }
    public double? ImuMagY { get;  set; }
    public double? ImuMagZ { get;  set; }
    public double? GyroX { get;  set; }
    public double? GyroY { get;  set; }
    public double? GyroZ { get;  set; }
    public double? AccX { get;  set; }
    public double? AccY { get;  set; }
    public double? AccZ { get;  set; }
    public int? Flag { get;  set; }
    public double? TiltX { get;  set; }
    public double? TiltY { get;  set; }
    public double? SensorTemperature { get;  set; }
}

public class VectorMagStatus
{
    public int ReadingId { get;  set; }
    public DateTime ReadingTime { get;  set; }
    public DateTime? SystemTime { get;  set; }
    public double? SensorTemperature { get;  set; }
    public double? Pitch { get;  set; }
    public double? Roll { get;  set; }
    public double? TiltY { get;  set; }
    /// <summary>
    /// This is the column that BOBMigrationSqlGenerator's Col_Length guard allows for, since an
    /// upgraded database may already hold it.
    /// </summary>
    public double? TiltX { get;  set; }
}

/// <summary>
/// The survey's own row; DatabaseName and MagReadingCount are filled by the storage and have no
/// columns.
/// </summary>
public class Survey
{
    public int Id { get;  set; }
    public string SurveyName { get;  set; }
    public string Location { get;  set; }
    public DateTime? StartDate { get;  set; }
    public DateTime? EndDate { get;  set; }
    public string Surveyor { get;  set; }
    public string Notes { get;  set; }
    public int? MagId { get;  set; }
    public string DatabaseName { get;  set; }
    /// <summary>
    /// Non-nullable, so it reads 0 until the storage fills it. A 0 alone does not show that the
    /// survey has no readings.
    /// </summary>
    public int MagReadingCount { get;  set; }
}

/// <summary>
/// Survey line between two times; the start and end coordinates have no columns.
/// </summary>
public class SurveyLines
{
    public int SurveyLineId { get;  set; }
    public string LineName { get;  set; }
    public DateTime? StartDateTime { get;  set; }
    public DateTime? EndDateTime { get;  set; }
    /// <summary>
    /// The four coordinates are non-nullable doubles, so any left unfilled read as 0 rather than
    /// null.
    /// </summary>
    public double StartLatitude { get;  set; }
    public double StartLongitude { get;  set; }
    public double EndLatitude { get;  set; }
    public double EndLongitude { get;  set; }
}

/// <summary>
/// Target over a time span; TargetTime defaults to 1800-01-01 in the database.
/// </summary>
public class Target
{
    public int Id { get;  set; }
    public string Name { get;  set; }
    public string Notes { get;  set; }
    public DateTime? StartTime { get;  set; }
    public DateTime? EndTime { get;  set; }
    /// <summary>
    /// Non-nullable, so an instance created in code holds DateTime.MinValue, not the database
    /// default, until it is set.
    /// </summary>
    public DateTime TargetTime { get;  set; }
}

/// <summary>
/// Guide line from start to end point; GridId links it to the GuideGrid that made it.
/// </summary>
public class GuideLine
{
    public int Id { get;  set; }
    public string LineName { get;  set; }
    public double StartLatitude { get;  set; }
    public double StartLongitude { get;  set; }
    public double EndLatitude { get;  set; }
    public double EndLongitude { get;  set; }
    /// <summary>
    /// Nullable, so a guide line may stand alone. GuideGrid holds no list of its lines, so finding
    /// a grid's lines means filtering on this id.
    /// </summary>
    public int? GridId { get;  set; }
    public bool? IsTie { get;  set; }
}

/// <summary>
/// Guide grid laid out from a start point along a bearing.
/// </summary>
public class GuideGrid
{
    /// <summary>
    /// Spacing, size and bearing are non-nullable doubles that read 0 until set. The class does not
    /// state their units.
    /// </summary>
    public int Id { get;  set; }
    public string Name { get;  set; }
    public double StartLatitude { get;  set; }
    public double StartLongitude { get;  set; }
    public double LineSpacing { get;  set; }
    public double TieSpacing { get;  set; }
    public double Width { get;  set; }
    public double Height { get;  set; }
    public double Bearing { get;  set; }
}
