using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using System.ComponentModel;

namespace ELREVEX.Model;

/// <summary>
/// Magnetometer contract: connection, timing, sampling, instrument status, pressure sensor, layback
/// and structure.
/// </summary>
public interface IMag : IMagReadingsModel, INotifyPropertyChanged
{
    IDeviceConnection Connection { get; set; }

    DateTime MagTime { get; set; }

    DateTime MagTimeUpdated { get; set; }

    /// <summary>
    /// Offset between instrument and local time; AdjustTimeOffset shifts it by a clock change.
    /// </summary>
    TimeSpan MagTimeOffset { get; set; }

    DateTime TimeSynchronized { get; set; }
    DateTime TimeReadingReceived { get; set; }

    /// <summary>
    /// When true, readings use the topside receive time instead of the instrument clock.
    /// </summary>
    bool UseTopsideTimestamp { get; set; }

    /// <summary>
    /// Depth at a given time, for positions between readings.
    /// </summary>
    double DepthAt(DateTime time);

    /// <summary>
    /// True iff IsLogging and SampleRate > 0.
    /// </summary>
    bool IsSampling { get; }

    /// <summary>
    /// IsSampling has no setter, so this raises its change notice when IsLogging or SampleRate
    /// change.
    /// </summary>
    void NotifyIsSamplingChanged();

    bool IsLogging { get; set; }

    /// <summary>
    /// Requested rate; ActualSampleRate holds what is measured in Hz.
    /// </summary>
    double SampleRate { get; set; }

    /// <summary>
    /// In Hz
    /// </summary>
    double ActualSampleRate { get; set; }

    double Altitude { get; set; }
    /// <summary>
    /// Nullable power values mean the instrument has not reported them.
    /// </summary>
    double? Amperage { get; set; }
    bool AmpTest { get; set; }
    bool? AutoTuning { get; set; }
    string FirmwareChecksum { get; set; }

    List<double> SampleRates { get; }

    double Depth { get; set; }

    int ErrorCode { get; set; }
    bool GradientCondition { get; set; }
    bool InstrumentMistuned { get; set; }
    int LeakSensor { get; set; }
    LongDeflectSetting LongDeflect { get; set; }
    double MagneticField { get; set; }  // aka ECMF or MagneticFieldValue.  EarthCurrentMagneticField			
    int MeasurementTime { get; set; }
    string Name { get; set; }
    bool OverhauserSensor { get; set; }
    bool PoorReading { get; set; }
    DateTime ReadingTime { get; set; }	// time we got the reading.
    int SignalQuality { get; set; }
    int SignalStrength { get; set; }
    int StepNumber { get; set; }
    int TuningValue { get; set; }       
    string UnitNumber { get; set; }
    double? Voltage { get; set; }
    double? Wattage { get; set; }
    bool WeakSignal { get; set; }       

    /// <summary>
    /// Validated and immutable ints sent into AT command as string.
    /// </summary>
    int ManualTuningParameter { get; set; }
    bool? IsRfOn { get; set; }
    string PressurePreset { get; set; }
    double PressureZeroLevel { get; set; }
    DateTime PressureSensorZeroedTime { get; set; }
    double PressureSensorGain { get; set; }
    double PressureResolution { get; set; }
    double PressureSensorMaximum { get; set; }
    int TransmitterZeroFrequency { get; set; }
    string CalibratePressureSensorPromptResponse { get; set; }
    int PressureSensorPresetParameter { get; set; }
    int PressureSensorCurrentDepthParameter { get; set; }
    ILayback Layback { get; set; }
    /// <summary>
    /// Read-only views of the Layback settings.
    /// </summary>
    double LaybackDistance { get; }
    double LaybackOffset { get; }
    MagStructure Structure { get; set; }
    SyncDevices LastSyncDevice { get; set; }

    /// <summary>
    /// Indicates whether structures are  allowed to change.
    /// </summary>
    bool IsStructureReadOnly { get; set; }

    double TotalGradient { get; set; }

    string ToXmlString();


    /// <summary>
    /// When in DI mode, it is sufficient to validate CMS timestamp.
    /// </summary>
    bool ImportReading(MagReadingVO magReading);

    /// <summary>
    /// Index of the reading at readingTime in MagReadings.
    /// </summary>
    int ReadingIndexAt(DateTime readingTime);

    /// <summary>
    /// gpsReadingID links the reading to the GPS fix in use when it arrived.
    /// </summary>
    void AddReading(MagReadingVO magReading, int gpsReadingID);
    double Pitch { get; set; }
    double Roll { get; set; }


    /// <summary>
    /// Indicates whether we're getting a regular stream of data from the instrument.
    /// Used to drive timed Get commands.
    /// </summary>
    SamplingState SamplingState { get; }

    /// <summary>
    /// Helper. Calls (@link SamplingDetector).CheckSamplingState().
    /// </summary>
    void CheckSamplingState();

    /// <summary>
    /// Sets the state directly, unlike CheckSamplingState, which compares it with the instrument.
    /// </summary>
    void SetSamplingState(SamplingState state);

    bool IsTestSampling();
    ISamplingDetector SamplingDetector { get; set; }

    /// <summary>
    /// False indictes that sampling shouldn't be turned on under any circumstance.
    /// </summary>
    bool IsLoggingWanted { get; set; }
    MagReadingVO LastReading { get; }
    MagReadingVO FirstReading { get; }
    List<double> SampleRateList { get; set; }

    /// <summary>
    /// read in SLOT1.DESC and find main depth sensor 
    /// matching, else from LastStructureUsedXml table
    /// mostly for when no matching structure from old magstructure table on file... this should never happen
    /// </summary>
    int MainDepthSensorSlotId { get; set; }

    /// <summary>
    /// Read in SLOT1.DESC and find nested artm. otherwise, use LastStructureUsedXml table
    /// </summary>
    int MainAltimeterSlotId { get; set; }

    /// <summary>
    /// When the actual Get Current Time command was sent to the instrument
    /// </summary>
    DateTime GetTimeCommandSent { get; set; }

    /// <summary>
    /// Sample rate of the last reading received
    /// </summary>
    double SampleRateOfLastReading { get; set; }

    /// <summary>
    /// The in-cable temperature.
    /// </summary>
    double SensorTemperature { get; set; }

    /// <summary>
    /// Firmware version of instrument
    /// </summary>
    string FirmwareVersion { get; set; }


    /// <summary>
    /// Copy layback parameters into current
    /// </summary>
    /// <param name="magReading"></param>
    void UpdateProperties(MagReadingVO magReading);

    void RaiseOnMasterCleared();
    void RaiseOnMasterSet();
    void RaiseOnNodeListChanged();
    /// <summary>
    /// Makes the node with this serial number the master; the Raise methods notify listeners of
    /// master and node changes.
    /// </summary>
    void SetMaster(string serialNumber);


    /// <summary>
    /// Keep current structure up to date for displaying node data
    /// </summary>
    void SaveCurrentStructure();

    void RaiseOnDataStringFormatChanged(MagArrayReadingFormat format);

    void SetDefaultMainSensorPositions();

    void InitCurrentLayback();

    Node GetMainAltimeterNode();

    Node GetMainTiltSensorNode();

    void SetGradients(MagReadingVO mr);

    /// <summary>
    /// Same meaning as the GPS method, so both clocks can be shifted by one change.
    /// </summary>
    void AdjustTimeOffset(TimeSpan clockChange);

    /// <summary>
    /// Unlike AddReading, combines the reading with stored data instead of adding a new entry.
    /// </summary>
    void MergeReading(MagReadingVO magReading, int gpsReadingID);
}
