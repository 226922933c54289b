/*
 * Models one magnetometer for a WPF front end. It keeps the mag's configuration as a MagStructure,
 * mirrors the latest reading into dependency properties for binding, and holds the accumulated
 * readings in an injected accumulator. Live data enters through MergeReading, which buffers
 * partial readings until they are complete, or through AddReading. AddReading blanks zero fields,
 * computes gradients, updates the displayed values, checks and if needed corrects the reading
 * time, then stores the reading while logging or publishes it as a test reading otherwise. Load
 * replaces structure and readings from storage with IsLoading raised, so the Structure setter does
 * not write back what it just read. IsLogging is derived from IsLoggingWanted and the sampling
 * detector's state, and many status values report their changes through LogStatusChange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Globalization;
using Unity;
using Prism.Events;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Buffer;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.MagStructureEvents;
using ELREVEX.Infrastructure.Events.MagArray;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Infrastructure.VO;
using System.Threading.Tasks;

namespace ELREVEX.Model
{
  /// <summary>
  /// ToXmlString serializes instances with XmlSerializer on the runtime type, and members tagged
  /// XmlIgnore are left out of that output. The public constructor needs a container, an event
  /// aggregator and a sync master, and everything else is wired in Initialize. The protected
  /// parameterless constructor runs none of that, so Container, EventAggregator and the members
  /// resolved through them stay null on such an instance.
  /// </summary>
  [Serializable]
  public class Mag : DependencyObject, IMag, IMagReadingsModel, INotifyPropertyChanged
  {
    // Default Sample Rates
    [XmlIgnore]
    private static List<double> _sampleRates = new List<double> { 0.2, 0.3, 1.0, 2.0, 4.0 };
    /// <summary>
    /// These are the rates offered when Structure.MagType is PodArray. SetSampleRates swaps
    /// SampleRateList between this list and the default one. Both lists are static, so every Mag
    /// instance hands out the same list objects.
    /// </summary>
    [XmlIgnore]
    private static List<double> _magArraySampleRates = new List<double> { 2.0, 5.0, 10.0, 20.0 };
    /// <summary>
    /// The metadata default is the shared static default-rate list, so a Mag whose SampleRateList
    /// was never assigned reports the default rates. SetSampleRates assigns the list whenever the
    /// structure's MagType changes, including on the first structure assignment.
    /// </summary>
    public static readonly DependencyProperty SampleRateListProperty =
        DependencyProperty.Register(
            "SampleRateList",
            typeof(List<double>),
            typeof(Mag),
            new PropertyMetadata(_sampleRates));

    /// <summary>
    /// Collaborators are resolved from here on demand: the reading-time validator, mag storage and
    /// vector mag storage. Initialize resolves the readings accumulator, layback, connection,
    /// reading storage and sampling detector from it as well.
    /// </summary>
    [XmlIgnore]
    protected IUnityContainer Container;

    /// <summary>
    /// Used to publish model events, such as structure changes, readings, status changes and time
    /// warnings. It is also used to subscribe to survey reloads and mag array events.
    /// </summary>
    [XmlIgnore]
    protected IEventAggregator EventAggregator;

    private ReadingTimeValidator _readingTimeValidator;

    /// <summary>
    /// The validator is created on first access rather than in Initialize. The handler is attached
    /// inside the null check, so repeated access does not stack ExceededMaximumErrorCount
    /// subscriptions. NormalReadingDelay is fixed at 1.5 seconds here, and nothing in this class
    /// updates it when SampleRate changes.
    /// </summary>
    [XmlIgnore]
    protected ReadingTimeValidator ReadingTimeValidator
    {
      get
      {
        if (_readingTimeValidator == null)
        {
          _readingTimeValidator = Container.Resolve<ReadingTimeValidator>();
          _readingTimeValidator.NormalReadingDelay = TimeSpan.FromSeconds(1.5);
          _readingTimeValidator.ExceededMaximumErrorCount += ReadingTimeValidator_ExceededMaximumErrorCount;
        }

        return _readingTimeValidator;
      }
    }

    /// <summary>
    /// Staging area for MergeReading, created with 100 as its constructor argument. Readings leave
    /// it when DequeueOverflow gives them up, or when they lie at or before the last complete
    /// reading in the buffer.
    /// </summary>
    protected SortedMagReadingBuffer BufferedReadings { get; set; } = new SortedMagReadingBuffer(100);

    /// <summary>
    /// Mag id passed to MagStatusStorage with each status entry. It is 1 after Initialize or after
    /// loading a stored structure, and 0 when storage had no structure. Until Initialize assigns
    /// it, the field holds the default 0, and status changes logged earlier in Initialize carry
    /// that 0.
    /// </summary>
    private int _magID;

    [XmlIgnore]
    private IMagStorage _magStorage;

    private MagStructure _structure;

    private VectorMagReadingStorage _vectorMagReadingStorage;

    /// <summary>
    /// Undo stack of reading batches hidden through HideReadings(IEnumerable).
    /// UnhideReadingsAsync(progress, ...) pops the newest batch first, so repeated undo restores
    /// batches in reverse order of hiding. The date-range and list overloads of UnhideReadings do
    /// not touch it.
    /// </summary>
    protected Stack<List<MagReadingVO>> DeletedReadingLists;

    /// <summary>
    /// Slot ids of the sensors whose values feed Depth and Altitude. Both start at -1 and change
    /// only through their property setters, which persist the new value. Load sets them through
    /// SetDefaultMainSensorPositions.
    /// </summary>
    private int _mainDepthSensorSlotId = -1;

    private int _mainAltimeterSlotId = -1;

    /// <summary>
    /// Builds an instance with no container, aggregator or sync master, and without calling
    /// Initialize.
    /// </summary>
    protected Mag()
    {
    }

    /// <summary>
    /// The three collaborators are assigned before Initialize runs. Initialize resolves services
    /// through Container and subscribes through EventAggregator, so it needs both in place.
    /// </summary>
    public Mag(IUnityContainer container, IEventAggregator eventAggregator, ISyncMaster syncmaster)
    {
      Container = container;
      EventAggregator = eventAggregator;
      SyncMaster = syncmaster;

      Initialize();
    }

    /// <summary>
    /// Persistence for individual readings. AddReading writes through it while logging, Load reads
    /// the full list from it, and the hide and unhide calls mirror in-memory changes into it.
    /// </summary>
    [XmlIgnore]
    protected IMagReadingStorage MagReadingStorage { get; set; }

    [XmlIgnore]
    private IMagStorage MagStorage
    {
      get
      {
        // Resolved on first use and then cached in _magStorage.
        return _magStorage ?? (_magStorage = Container.Resolve<IMagStorage>());
      }
    }

    /// <summary>
    /// Raised by Load for its duration. Together with IsInitializing, it stops the Structure setter
    /// from writing the structure to storage and logging it.
    /// </summary>
    public bool IsLoading { get; set; }

    /// <summary>
    /// Raised for the whole of Initialize. Besides suppressing the Structure setter's storage
    /// write, it stops OnSampleRateChanged from sending a SetSampleRate command to the device.
    /// </summary>
    public bool IsInitializing { get; set; }

    [XmlIgnore]
    public ISyncMaster SyncMaster { get; set; }

    /// <summary>
    /// Returns the static default list whatever the mag type is. The list that depends on the mag
    /// type is SampleRateList.
    /// </summary>
    public List<double> SampleRates { get { return _sampleRates; } }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Containsnformation about the mag's current configuration. Updating this
    /// will update the mag in storage.
    /// </summary>
    public MagStructure Structure
    {
      get { return _structure; }
      set
      {
        // Assigning a value equal to the current structure does nothing, so it neither persists
        // the structure nor raises MagStructureChangedEvent.
        if (_structure == value)
        {
          return;
        }

        // The old structure is deep-copied before the field is overwritten, so its MagType can
        // still be compared afterwards. On the first assignment the old structure is null, and so
        // is the copy.
        MagStructure oldValue = _structure?.DeepCopy();

        _structure = value;
        // Assigned through the MagReadingVO type rather than an instance, so the structure is held
        // at type level for readings.
        MagReadingVO.Structure = _structure;

        // A structure without a vector mag disconnects the vector mag straight away.
        if (!_structure.HasVectorMag)
        {
          VectorMagCommands.DisconnectCommand.Execute(null);
        }

        // Only direct edits persist and log the structure. The default structure assigned in
        // Initialize and the stored structure assigned in Load are not written back here.
        if (!IsInitializing && !IsLoading)
        {
          MagStorage.UpdateMagnetometer(_structure, true);
          LogStatusChange("Structure", Structure.ToXmlString());
        }

        // A null old type differs from any new type, so the first assignment also resets the rate
        // list and SampleRate. Example: the structure assigned in Initialize has no predecessor,
        // so SampleRate becomes that structure's DefaultSampleRate, replacing the value parsed
        // from app settings just before. Switching from a non-array type to PodArray swaps the
        // list to 2, 5, 10 and 20.
        MagType? oldType = oldValue?.MagType;
        MagType newType = _structure.MagType;
        if (oldType != newType) 
        {
          SetSampleRates();
          // Setting SampleRate runs OnSampleRateChanged, which saves the value to app settings and
          // logs it. Outside Initialize, it also sends SetSampleRate to the device when the value
          // differs from ActualSampleRate.
          SampleRate = Structure.DefaultSampleRate;
        }

        // PropertyChanged reaches bindings, and the aggregator event carries the new structure to
        // other modules.
        OnPropertyChanged("Structure");
        EventAggregator.GetEvent<MagStructureChangedEvent>().Publish(new MagStructureChangedEventArgs(_structure));
      }
    }

    /// <summary>
    /// Chooses the rate list from MagType: PodArray gets the array list, and every other type gets
    /// the default list.
    /// </summary>
    private void SetSampleRates()
    {
      if (Structure.MagType == MagType.PodArray)
      {
        SampleRateList = _magArraySampleRates;
      }
      else
      {
        SampleRateList = _sampleRates;
      }
    }

    /// <summary>
    /// Stored as a dependency property, so bound controls follow the switch made by SetSampleRates.
    /// </summary>
    public List<double> SampleRateList
    {
      get { return (List<double>)GetValue(SampleRateListProperty); }
      set { SetValue(SampleRateListProperty, value); }
    }

    /// <summary>
    /// Holds the actual readings.
    /// </summary>
    [XmlIgnore]
    public IDataAccumulatorMagReading MagReadings { get; set; }

    /// <summary>
    /// Holds the last reading that went through AddReading, whether it was logged, flagged with an
    /// error or only published as a test reading.
    /// </summary>
    public MagReadingVO CurrentReading { get; set; }

    /// <summary>
    /// Order matters here. IsInitializing stays true until the end, so no structure write or rate
    /// command reaches storage or the device. The Connection is created before SamplingDetector.
    /// Each of the two setters hands the connection to the detector when the other already exists,
    /// so both end up wired.
    /// </summary>
    private void Initialize()
    {
      IsInitializing = true;
      IsLoading = false;

      MagReadings = Container.Resolve<IDataAccumulatorMagReading>();

      // The app setting "Mag.SampleRate" defaults to "2" when absent and is parsed with
      // Utils.AppSettingsCulture. OnSampleRateChanged writes it back using the invariant culture.
      SampleRate = double.Parse(Utils.SafeGetAppSetting("Mag.SampleRate", "2"), Utils.AppSettingsCulture);
      UseTopsideTimestamp = UserSettings.Default.SyncDefaultToTopsideTiming;
      IsLogging = false;
      // The IsLoggingWanted field starts true, so assigning false runs UpdateLoggingStatus. The
      // false value short-circuits the && there before SamplingState is read, and SamplingState
      // reads SamplingDetector, which is not assigned until below. Assigning true at this point
      // would dereference a null detector.
      IsLoggingWanted = false;
      Name = "Magnetometer";

      _magID = 1;
      DeletedReadingLists = new Stack<List<MagReadingVO>>();
      // Assigning the first structure runs the full setter. It publishes MagStructureChangedEvent,
      // resets the rate list and SampleRate, and disconnects the vector mag when the structure has
      // none.
      Structure = new MagStructure();

      Layback = Container.Resolve<ILayback>("Main");

      Connection = CreateMultiDeviceConnection();
      RegisterCommands();

      MagReadingStorage = Container.Resolve<IMagReadingStorage>();

      // Resolved under the name "MagSamplingDetector". Setting SamplingDetector subscribes to its
      // property changes and hands it the connection created above, and the next line gives the
      // detector this mag.
      SamplingDetector = Container.Resolve<ISamplingDetector>("MagSamplingDetector");
      SamplingDetector.Mag = this;

      EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey);

      // Subscribes the mag array handlers, which run on the UI thread.
      SubscribeToMagArrayEvents();
      IsInitializing = false;
    }

    /// <summary>
    /// Acts only on the event raised after a survey load, and ignores events with IsAfterLoad
    /// false. It resets the reading-time validator, zeroes SampleRateOfLastReading and sets
    /// FirmwareVersion to "0.0.0".
    /// </summary>
    private void OnReloadSurvey(ReloadSurveyEventArgs args)
    {
      if (args.IsAfterLoad)
      {
        ReadingTimeValidator.Reset();
        SampleRateOfLastReading = 0.0;
        FirmwareVersion = "0.0.0";
      }
    }

    /// <summary>
    /// The connection describes a Mag device, starts Disconnected and offers COM, USB and Internal
    /// serial ports.
    /// </summary>
    private IMultiDeviceConnection CreateMultiDeviceConnection()
    {
      var result = Container.Resolve<IMultiDeviceConnection>();
      result.DeviceDescriptor = Container.Resolve<IDeviceDescriptor>();
      result.DeviceDescriptor.DeviceType = DeviceType.Mag;
      result.ConnectionStatus = DeviceConnectionStatus.Disconnected;
      result.AvailableSerialPortTypes = new List<SerialPortType>(new[] { SerialPortType.COM, SerialPortType.USB, SerialPortType.Internal });
      return result;
    }

    /// <summary>
    /// The index lookup is done by the accumulator, and DepthAt relies on it.
    /// </summary>
    public int ReadingIndexAt(DateTime readingTime)
    {
      return MagReadings.IndexAt(readingTime);
    }

    /// <summary>
    /// Appends without time checks, gradients, storage writes or events, and returns true in every
    /// case. The structure becomes read-only as soon as the accumulator holds a reading.
    /// </summary>
    public bool ImportReading(MagReadingVO magReading)
    {
      TimeReadingReceived = magReading.SystemTime;
      MagReadings.Append(magReading);
      IsStructureReadOnly = MagReadings.Count > 0;
      return true;
    }

    public MagReadingVO FirstReading { get { return MagReadings.FirstReading; } }

    public MagReadingVO LastReading
    {
      get { return MagReadings?.LastReading; }
    }

    /// <summary>
    /// The incoming part is merged into the buffer first. A reading is complete when each sensor
    /// list has as many entries as there are online nodes with that sensor type enabled. Every
    /// buffered reading up to and including the last complete one is released, complete or not.
    /// Example: a buffer of A complete, B incomplete, C complete, D incomplete gives index 2 and
    /// three removals, so A, B and C go to AddReading while D waits. With no complete reading, the
    /// index is -1 and nothing is released.
    /// </summary>
    public void MergeReading(MagReadingVO magReading, int gpsReadingID)
    {
      BufferedReadings.MergeReading(magReading);

      MagReadingVO overflow = null;
      // Readings the buffer gives up as overflow are added before completeness is checked, so they
      // may be incomplete.
      while (BufferedReadings.DequeueOverflow(out overflow))
      {
        AddReading(overflow, 0);
      }

      // The expected counts are taken from the current structure on each call, so enabling or
      // disabling sensors changes what counts as complete for readings already buffered.
      int magCount = Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Mag));
      int altCount = Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Altimeter));
      int depthCount = Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Pressure));
      int tiltCount = Structure.NodeList.OnlineNodes.Count(n => n.EnabledSensorTypes.Contains(SensorType.Tilt));

      // Counts must match exactly, so a reading with more entries than enabled sensors is also
      // incomplete.
      bool IsComplete(MagReadingVO mr) =>
        mr.Mags.Count == magCount
        && mr.Altimeters.Count == altCount
        && mr.DepthSensors.Count == depthCount
        && mr.TiltSensors.Count == tiltCount;

      int readingsToProcess = FindIndexOfLast(IsComplete, BufferedReadings) + 1;
      for (int i = 0; i < readingsToProcess; i++)
      {
        AddReading(BufferedReadings.RemoveFirst(), 0);
      }
    }

    /// <summary>
    /// Walks the whole buffer and keeps the last match rather than stopping at the first. It
    /// returns -1 for an empty buffer or when nothing matches.
    /// </summary>
    private int FindIndexOfLast(Func<MagReadingVO, bool> isComplete, SortedMagReadingBuffer bufferedReadings)
    {
      int result = -1;
      int index = 0;
      foreach (MagReadingVO reading in bufferedReadings)
      {
        if (isComplete(reading))
        {
          result = index;
        }

        index++;
      }

      return result;
    }

    /// <summary>
    /// Counts the leading run of readings that satisfy the predicate and stops at the first that
    /// does not. Example: results true, true, false, true give 2.
    /// </summary>
    protected int CountWhile(Func<MagReadingVO, bool> canCount, SortedMagReadingBuffer magReadingBuffer)
    {
      int result = 0;
      foreach (MagReadingVO reading in magReadingBuffer)
      {
        if (!canCount(reading))
        {
          break;
        }

        result++;
      }

      return result;
    }

    /// <summary>
    /// Zero fields are turned into NaN before SetGradients, so the gradient step receives the
    /// blanked values. The gpsReadingID goes on to storage and to the reading list unchanged. When
    /// the time check fails and no correction succeeds, the reading is still stored with the Error
    /// flag while logging. It is not added to MagReadings or used for slot usages.
    /// </summary>
    public void AddReading(MagReadingVO magReading, int gpsReadingID)
    {
      // TimeReadingReceived takes the reading's computer SystemTime, not its ReadingTime.
      TimeReadingReceived = magReading.SystemTime;

      FilterZeroFields(magReading);
      SetGradients(magReading);
      UpdateProperties(magReading);
      SampleRateOfLastReading = SampleRate;

      int flags = ReadingFlags.Ok;
      TimeErrorFlag timeError = 0;

      // With topside timing, ReadingTime is replaced by the computer time converted through
      // SyncMaster before any check runs.
      if (UseTopsideTimestamp)
      {
        magReading.ReadingTime = SyncMaster.ConvertToSurveyTime(magReading.SystemTime);
      }

      // Multiport structures skip the time validator entirely. The && order means CheckReadingTime
      // is not even called for them.
      if (!Structure.IsMultiport 
          && !ReadingTimeValidator.CheckReadingTime(magReading, out TimeSpan errorSpan, out timeError))
      {
        // The correction helpers rewrite magReading.ReadingTime in place. flags becomes Error only
        // when HandleOutOfSequenceReading returns a flag other than Ok.
        timeError = HandleOutOfSequenceReading(ref magReading, timeError, errorSpan);
        flags = (timeError == TimeErrorFlag.Ok)
            ? ReadingFlags.Ok 
            : ReadingFlags.Error;
      }

      // CreateMagReadingAsync receives the reading before the flag is tested, so error-flagged
      // readings are persisted too. UpdateSensorTypeSlotUsages runs before AddToMagReadings, so
      // LastReading inside it is still the previous reading.
      if (IsLogging)
      {
        IsStructureReadOnly = true;
        MagReadingStorage.CreateMagReadingAsync(magReading, gpsReadingID, flags);

        if (flags == ReadingFlags.Ok)
        {
          UpdateSensorTypeSlotUsages(magReading);
          AddToMagReadings(magReading, gpsReadingID);
        }
      }
      else
      {
        // Outside logging nothing is stored, and the reading goes out as a test reading with index
        // -1.
        EventAggregator.GetEvent<TestMagReadingReceivedEvent>().Publish(new MagDataEventArgs(magReading, -1));
      }

      CurrentReading = magReading;
    }

    /// <summary>
    /// Fields that are exactly zero become NaN on the reading's own sensor objects. Other values,
    /// negative ones included, are left alone.
    /// </summary>
    private void FilterZeroFields(MagReadingVO mr)
    {
      var zeroMags = mr.Mags.Where(msr => msr.Field == 0.0);

      foreach (MagSensorReadingVO mag in zeroMags)
      {
        mag.Field = Double.NaN;
      }
    }

    private void UpdateSensorTypeSlotUsages(MagReadingVO mr)
    {
      // New slot usages are recorded only when the structure was modified after the last stored
      // reading. This means one pass per structure change. With no stored reading yet, the usages
      // are always checked.
      if (LastReading != null && Structure.Modified <= LastReading.SystemTime)
      {
        return;
      }

      // Five sensor groups are scanned, each against usages of its own type. After the new usages
      // are appended, the structure is stored as a slot change even when no new usage was found.
      Structure.SensorSlotUsages.AddRange(GetNewUsagesFromSensorReadings(mr.Mags, SensorType.Mag));
      Structure.SensorSlotUsages.AddRange(GetNewUsagesFromSensorReadings(mr.Altimeters, SensorType.Altimeter));
      Structure.SensorSlotUsages.AddRange(GetNewUsagesFromSensorReadings(mr.DepthSensors, SensorType.Pressure));
      Structure.SensorSlotUsages.AddRange(GetNewUsagesFromSensorReadings(mr.FluxGateMags, SensorType.FluxGateMag));
      Structure.SensorSlotUsages.AddRange(GetNewUsagesFromSensorReadings(mr.TiltSensors, SensorType.Tilt));

      MagStorage.CreateSensorSlotChangeAsync(Structure);
      OnPropertyChanged("Structure");
    }

    /// <summary>
    /// A sensor reading counts as new when no usage of the same type already names its slot. New
    /// sensors whose slot id is absent from Structure.Frame.Slots are dropped. Example: usages hold
    /// a Mag on slot 3 and the reading has mags on slots 3 and 5, so only slot 5 is looked up and,
    /// if the frame has it, returned. The test reads SensorSlotUsages, which gains results only
    /// after the caller's AddRange, so two readings with one slot id in a list both produce an
    /// entry.
    /// </summary>
    private List<SensorTypeSlotUsage> GetNewUsagesFromSensorReadings(IEnumerable<SensorReadingVO> sensorReadings, SensorType type)
    {
      var result = new List<SensorTypeSlotUsage>();
      IEnumerable<SensorReadingVO> untrackedSensors = sensorReadings
        .Where(sr => Structure.SensorSlotUsages
        .Where(ssu => ssu.SensorType == type)
        .All(ssu => ssu.Slot.Id != sr.SlotId));
      foreach (SensorReadingVO sr in untrackedSensors)
      {
        Slot deviceSlot = Structure.Frame.Slots.FirstOrDefault(s => s.Id == sr.SlotId);
        if (deviceSlot != null)
        {
          result.Add(new SensorTypeSlotUsage { Slot = deviceSlot, SensorType = type });
        }
      }

      return result;
    }

    /// <summary>
    /// Vector mag structures go through the ordered insert, and other structures append at the end.
    /// The published index is the reading's position in MagReadings.Readings after the change.
    /// </summary>
    public MagReadingVO AddToMagReadings(MagReadingVO magReading, int gpsReadingID)
    {
      int insertIndex = -1;
      if (Structure.HasVectorMag)
      {
        insertIndex = InsertIntoMagReadings(magReading);
      }
      else
      {
        MagReadings.Append(magReading);
        insertIndex = MagReadings.Readings.Count - 1;
      }

      EventAggregator.GetEvent<MagReadingReceivedEvent>().Publish(new MagDataEventArgs(magReading, insertIndex));

      IsStructureReadOnly = true;
      return magReading;
    }

    /// <summary>
    /// Appends when the list is empty or the time is strictly later than the last reading.
    /// Otherwise it scans back past readings later than the new one and inserts there. Example:
    /// with times 10, 20, 30, a new 25 stops the scan at index 1, the index becomes 2, and the list
    /// becomes 10, 20, 25, 30. A new 5 runs the scan to -1 and is inserted at 0.
    /// </summary>
    private int InsertIntoMagReadings(MagReadingVO mr)
    {
      int result = -1;
      if (MagReadings.Count == 0 || mr.ReadingTime > MagReadings.LastReading.ReadingTime)
      {
        MagReadings.Append(mr);
        result = MagReadings.Count - 1;
        MagReadings.Timeline.AppendTime(mr.ReadingTime);
      }
      else
      {
        int insertIndex = MagReadings.Count - 1;
        for (; insertIndex >= 0 && mr.ReadingTime < MagReadings[insertIndex].ReadingTime; insertIndex--)
        {
        }
        // The increment is skipped only when the scan did not move. That happens when the new time
        // equals the last reading's time, so such a reading is inserted before the last one.
        if (insertIndex < MagReadings.Count - 1)
        {
          insertIndex++;
        }

        MagReadings.Readings.Insert(insertIndex, mr);
        // The timeline gets AppendTime in both branches, also for a reading inserted in the
        // middle.
        MagReadings.Timeline.AppendTime(mr.ReadingTime);
        result = insertIndex;
      }

      return result;
    }

    /// <summary>
    /// Temperature, pitch and roll are always copied for display. The status itself is persisted
    /// only while logging, with the vector mag storage resolved the first time it is needed.
    /// </summary>
    public void SaveVectorMagStatus(VectorMagStatusVO status)
    {
      SensorTemperature = status.SensorTemperature;
      Pitch = status.Pitch;
      Roll = status.Roll;

      if (IsLogging)
      {
        if (_vectorMagReadingStorage == null)
        {
          _vectorMagReadingStorage = Container.Resolve<VectorMagReadingStorage>();
        }

        _vectorMagReadingStorage.SaveStatus(status);
      }
    }

    /// <summary>
    /// Calculates the bounded horizontal gradient(BHG) as defined in the manual
    /// </summary>
    /// <param name="mr">A complete set of sensor readings for a point in time</param>
    /// <returns>The horizontal gradient as calculated by the mag structure's frame.</returns>
    /// <remarks>
    /// The bounded horizontal gradient (BHG) is defined by the formula: BHG = (Sp - Ss) / W,
    /// where Sp and Ss are the field strength at the port and starboard sensor locations
    /// W is the width of the metalic component.
    /// </remarks>
    protected double CalcHorizontalGradient(MagReadingVO mr)
    {
      // A frame width that VirtuallyEquals zero gives NaN instead of a division by zero.
      // CalcTotalGradient then leaves this term out.
      if (Structure.Frame.Width.VirtuallyEquals(0.0))
      {
        return Double.NaN;
      }

      // Example: a field of 50010 at the MaxX slot and 50000 at the MinX slot with a width of 2
      // give (50010 - 50000) / 2 = 5.
      return (mr.GetField(Structure.Frame.MaxXSlot.Id)
                       - mr.GetField(Structure.Frame.MinXSlot.Id))
                      / Structure.Frame.Width;
    }

    /// <summary>
    /// The vertical sensor is compared with the mean of port and starboard, then divided by the
    /// frame height. A height that VirtuallyEquals zero gives NaN. Example: port 50000, starboard
    /// 50010 and vertical 50015 with height 2 give (50015 - 50005) / 2 = 5.
    /// </summary>
    protected double CalcVerticalGradient(MagReadingVO mr)
    {
      if (Structure.Frame.Height.VirtuallyEquals(0.0))
      {
        return Double.NaN;
      }

      double midLevel = (mr.PortField + mr.StarboardField) / 2.0;

      return (mr.VerticalField - midLevel) / Structure.Frame.Height;
    }

    /// <summary>
    /// TotalGradient comes last because CalcTotalGradient reads the three components already stored
    /// on mr.
    /// </summary>
    public void SetGradients(MagReadingVO mr)
    {
      mr.VerticalGradient = CalcVerticalGradient(mr);
      mr.HorizontalGradient = CalcHorizontalGradient(mr);
      mr.LongitudinalGradient = CalcLongitudinalGradient(mr);
      mr.TotalGradient = CalcTotalGradient(mr);
    }

    /// <summary>
    /// Takes the root of the sum of squares of the components that are not NaN. Example: horizontal
    /// 3, longitudinal NaN and vertical 4 give sqrt(9 + 16) = 5. When all three are NaN, the result
    /// is 0 rather than NaN.
    /// </summary>
    protected double CalcTotalGradient(MagReadingVO mr)
    {
      double gradient = 0.0;
      if (!Double.IsNaN(mr.HorizontalGradient))
      {
        gradient += Math.Pow(mr.HorizontalGradient, 2);
      }
      if (!Double.IsNaN(mr.LongitudinalGradient))
      {
        gradient += Math.Pow(mr.LongitudinalGradient, 2);
      }
      if (!Double.IsNaN(mr.VerticalGradient))
      {
        gradient += Math.Pow(mr.VerticalGradient, 2);
      }
      return Math.Sqrt(gradient);
    }

    /// <summary>
    /// Returns NaN when the structure has no longitudinal gradient. The forward value is the
    /// port/starboard mean when there is a horizontal gradient, and the fore field otherwise. The
    /// aft field is subtracted from it before dividing by the frame length, and a length that
    /// VirtuallyEquals zero gives NaN. Example: port 100, starboard 110, aft 95 and length 5 give
    /// (105 - 95) / 5 = 2.
    /// </summary>
    protected double CalcLongitudinalGradient(MagReadingVO curr)
    {
      if (!Structure.HasLongitudinalGradient)
      {
        return Double.NaN;
      }

      double farFieldStrength = Structure.HasHorizontalGradient
          ? (curr.PortField + curr.StarboardField) / 2.0
          : curr.ForeField;

      double nearFieldStrength = curr.AftField;

      if (!Structure.Frame.Length.VirtuallyEquals(0.0))
      {
        return (farFieldStrength - nearFieldStrength) / Structure.Frame.Length;
      }

      return Double.NaN;
    }


    /// <summary>
    /// Stops sampling on both the main mag and the vector mag through their commands.
    /// </summary>
    private void StopSampling()
    {
      MagCommands.StopSampling.Execute(null);
      VectorMagCommands.StopSamplingCommand.Execute(null);
    }


    #region Methods

    #region Load

    /// <summary>
    /// Reloads from storage with IsLoading raised, so the Structure setter skips its write.
    /// Sampling stops before anything is replaced. The structure is loaded before the steps that
    /// read it: device connections, main sensor slots and layback. The validator is seeded with the
    /// last stored reading so the next live reading is checked against it. Display properties are
    /// filled from that reading, or cleared when storage is empty.
    /// </summary>
    public virtual void Load()
    {
      IsLoading = true;

      StopSampling();
      LoadMagStructureFromStorage();
      InitDeviceConnections();
      // The main slot setters persist through SaveCurrentStructure whatever IsLoading says.
      SetDefaultMainSensorPositions();
      InitCurrentLayback();

      MagReadings.Clear();
      // The accumulator is cleared first, then its list is replaced with everything storage
      // returns.
      MagReadings.Readings = MagReadingStorage.ReadMagReadings();
      if (MagReadings.Count > 0)
      {
        UpdateProperties(MagReadings.LastReading);
        TimeReadingReceived = MagReadings.LastReading.SystemTime;
        ReadingTimeValidator.LastReading = MagReadings.LastReading;
      }
      else
      {
        ClearProperties();
      }

      // A mag with stored readings keeps its structure read-only.
      IsStructureReadOnly = MagReadings.Count > 0;
      IsLoading = false;
    }

    /// <summary>
    /// Disconnects the vector mag when the structure has none; nothing is connected here.
    /// </summary>
    private void InitDeviceConnections()
    {
      if (!Structure.HasVectorMag)
      {
        VectorMagCommands.DisconnectCommand.Execute(null);
      }
    }

    public void InitCurrentLayback()
    {
      Layback.InitLayback();
    }

    #endregion

    #region Utilties

    /// <summary>
    /// The serializer is built for the runtime type, so a subclass serializes its own public
    /// members too. StreamWriter writes UTF-8 by default, which matches the decode below. Close
    /// flushes the writer into the stream, which has to happen before ToArray.
    /// </summary>
    public string ToXmlString()
    {
      var memStreamObj = new MemoryStream();
      var streamWriter = new StreamWriter(memStreamObj);
      var xmlSerializer = new XmlSerializer(GetType());

      xmlSerializer.Serialize(streamWriter, this);
      streamWriter.Close();
      // ToArray returns only the written bytes, without the unused zero bytes of the backing
      // array. Trim removes surrounding whitespace.
      byte[] xmlArray = memStreamObj.ToArray();

      return System.Text.Encoding.UTF8.GetString(xmlArray).Trim();
    }

    /// <summary>
    /// Starts true from its metadata. Load and ImportReading set it from whether readings exist,
    /// and logging or adding a reading sets it true.
    /// </summary>
    public bool IsStructureReadOnly
    {
      get { return (bool)GetValue(IsStructureReadOnlyProperty); }
      set { SetValue(IsStructureReadOnlyProperty, value); }
    }

    public static readonly DependencyProperty IsStructureReadOnlyProperty =
    DependencyProperty.Register(
      "IsStructureReadOnly",
      typeof(bool),
      typeof(Mag),
      new FrameworkPropertyMetadata(true, OnIsStructureReadOnlyChanged));

    /// <summary>
    /// Static callbacks registered in dependency property metadata forward to protected virtual
    /// instance methods that subclasses can override. The other dependency properties below use the
    /// same pattern.
    /// </summary>
    private static void OnIsStructureReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnIsStructureReadOnlyChanged(e);
    }

    protected virtual void OnIsStructureReadOnlyChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    #region Private Methods

    /// <summary>
    /// With nothing stored, the default structure is used, the name is cleared and the mag id
    /// becomes 0. Otherwise the name and id are set first and the structure is assigned last. The
    /// method does not raise IsLoading itself, so called outside Load, the Structure setter writes
    /// the loaded structure back and logs it.
    /// </summary>
    public void LoadMagStructureFromStorage()
    {
      MagStructure newStructure = MagStorage.GetStructure();

      if (newStructure == null)
      {
        Structure = MagStructure.GetDefault();
        Name = "";
        _magID = 0;

        return;
      }

      Name = newStructure.Name;
      _magID = 1;

      Structure = newStructure;
    }

    /// <summary>
    /// Returns the node with a tilt sensor in it.
    /// </summary>
    /// <remarks>
    /// A more precise description would be "a slot with a tilt sensor in it", since there's
    /// only one tilt sensor per mag online node.
    /// </remarks>
    /// <returns>The tilt sensor node</returns>
    public Node GetMainTiltSensorNode()
    {
      // Returns the first online node with Tilt enabled, or null when no node has it.
      return Structure.NodeList.OnlineNodes.FirstOrDefault(n => n.EnabledSensorTypes.Contains(SensorType.Tilt));
    }

    /// <summary>
    /// Returns the node with the current altimeter in it.
    /// </summary>
    /// <returns>The slot with the altimeter in it currently</returns>
    public Node GetMainAltimeterNode()
    {
      // Matches online nodes by slot id against MainAltimeterSlotId and returns null when none has
      // that slot.
      return Structure.NodeList.OnlineNodes.FirstOrDefault(n => n.SlotId == MainAltimeterSlotId);
    }

    private void RegisterCommands()
    {
    }

    /// <summary>
    /// The one-argument form reports this object as sender. The two-argument form lets
    /// OnSamplingDetectorPropertyChanged re-raise events with the detector as sender.
    /// </summary>
    private void OnPropertyChanged(string propName = "")
    {
      OnPropertyChanged(this, propName);
    }

    private void OnPropertyChanged(object sender, string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(propName));
      }
    }

    /// <summary>
    /// Writes each status change through MagStatusStorage under the current mag id, then publishes
    /// it stamped with the current UTC time. It also runs during Initialize whenever a logged
    /// property changes there.
    /// </summary>
    protected void LogStatusChange(string propName, string sqlStringValue)
    {
      MagStatusStorage.CreateMagStatus(_magID, propName, sqlStringValue);

      MagStatusChangedEventArgs args =
          new MagStatusChangedEventArgs(DateTime.UtcNow, propName, sqlStringValue);
      EventAggregator.GetEvent<MagStatusChangedEvent>().Publish(args);
    }

    /// <summary>
    /// Runs when the validator reports too many time errors. It opens the error monitor for time
    /// errors and asks the mag for its clock.
    /// </summary>
    private void ReadingTimeValidator_ExceededMaximumErrorCount(object sender, EventArgs e)
    {
      ViewCommands.ShowErrorMonitorCommand.Execute(MessageTypes.TimeError);
      MagCommands.GetTime.Execute(null);
    }

    /// <summary>
    /// Tries corrections in a fixed order: the mag clock offset, then topside time via GPS, then
    /// the computer clock. The || means the computer clock is tried only when GPS fails. Each
    /// attempt rewrites the reading's ReadingTime in place. The result is Ok after a successful
    /// correction and the original flag otherwise.
    /// </summary>
    private TimeErrorFlag HandleOutOfSequenceReading(ref MagReadingVO reading, TimeErrorFlag timeError, TimeSpan errorSpan)
    {
      if (timeError == TimeErrorFlag.Ok)
      {
        return TimeErrorFlag.Ok;
      }

      TimeErrorFlag postAdjustmentFlag;
      if (CorrectWithClockOffset(reading, timeError, errorSpan, out postAdjustmentFlag, out TimeSpan _))
      {
        return TimeErrorFlag.Ok;
      }

      if (CorrectTopsideWithGps(reading, timeError, errorSpan, out postAdjustmentFlag)
          || CorrectTopsideWithComputer(reading, timeError, errorSpan, out postAdjustmentFlag))
      {
        return TimeErrorFlag.Ok;
      }

      // When every correction fails, the reading keeps the last attempted time and the original
      // error flag is returned.
      string errorName = postAdjustmentFlag.ToString().ToLower();
      // postAdjustmentFlag still equals the original flag here, because each helper starts from
      // the incoming flag and changes it only on success. The first message is chosen when the
      // stored last reading is later than the reading's final time.
      User.Tell(LastReading != null && LastReading.ReadingTime > reading.ReadingTime
          ? "Skipped reading. The last recorded reading is ahead of both reference clocks."
          : "Skipped reading. Cannot correct time " + errorName + " of reference clock",
        MessageTypes.Error);
      return timeError;
    }

    /// <summary>
    /// A MagTimeUpdated of MinValue means the mag's clock was never read, so a time request is sent
    /// and this correction gives up. After more than 100 minutes a fresh request is sent, but the
    /// current conversion is still used. GPS conversion is used when SyncMaster allows GPS sync
    /// relative to LastReading, and conversion to computer time otherwise. Success is decided by a
    /// new validator check, and afterDelta then carries that check's delta.
    /// </summary>
    private bool CorrectWithClockOffset(MagReadingVO reading, TimeErrorFlag timeErrorFlag, TimeSpan errorSpan, out TimeErrorFlag postAdjustmentFlag, out TimeSpan afterDelta)
    {
      postAdjustmentFlag = timeErrorFlag;
      afterDelta = errorSpan;

      if (MagTimeUpdated == DateTime.MinValue)
      {
        MagCommands.GetTime.Execute(null);
        return false;
      }

      if (DateTime.UtcNow - MagTimeUpdated > TimeSpan.FromMinutes(100))
      {
        MagCommands.GetTime.Execute(null);
      }

      SyncDevices syncDevice;
      if (SyncMaster.CanGpsSync(LastReading))
      {
        reading.ReadingTime = SyncMaster.ConvertFromMagToGpsTime(reading.MagReadingTime);
        syncDevice = SyncDevices.GPS;
      }
      else
      {
        reading.ReadingTime = SyncMaster.ConvertFromMagToSystemTime(reading.MagReadingTime);
        syncDevice = SyncDevices.Computer;
      }

      if (ReadingTimeValidator.CheckReadingTime(reading, out TimeSpan delta, out TimeErrorFlag _))
      {
        afterDelta = delta;
        string reason = $"Auto-correcting time to {syncDevice} time";
        NotifyAutoCorrect(reading, timeErrorFlag, errorSpan, reason);
        postAdjustmentFlag = TimeErrorFlag.Ok;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Falls back to the computer's receive time unchanged. AutoCorrectDevice is set to Computer
    /// before the check and stays set even when the check fails.
    /// </summary>
    private bool CorrectTopsideWithComputer(MagReadingVO reading, TimeErrorFlag timeError, TimeSpan errorSpan, out TimeErrorFlag postAdjFlag)
    {
      postAdjFlag = timeError;
      reading.ReadingTime = reading.SystemTime;
      SyncMaster.AutoCorrectDevice = SyncDevices.Computer;

      if (ReadingTimeValidator.CheckReadingTime(reading, out TimeSpan _, out TimeErrorFlag _))
      {
        NotifyAutoCorrectTopside(reading, timeError, errorSpan);
        postAdjFlag = TimeErrorFlag.Ok;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Gives up without touching the reading when GPS sync is unavailable. Otherwise SystemTime is
    /// moved 550 ms earlier and converted to GPS time. AutoCorrectDevice stays GPS whatever the
    /// check result.
    /// </summary>
    private bool CorrectTopsideWithGps(MagReadingVO reading, TimeErrorFlag timeError, TimeSpan errorSpan, out TimeErrorFlag postAdjFlag)
    {
      postAdjFlag = timeError;
      if (SyncMaster.CanGpsSync(LastReading))
      {
        reading.ReadingTime = SyncMaster.ConvertToGpsTime(reading.SystemTime - TimeSpan.FromMilliseconds(550));
        SyncMaster.AutoCorrectDevice = SyncDevices.GPS;
      }
      else
      {
        return false;
      }

      if (ReadingTimeValidator.CheckReadingTime(reading, out TimeSpan _, out TimeErrorFlag _))
      {
        NotifyAutoCorrectTopside(reading, timeError, errorSpan);
        postAdjFlag = TimeErrorFlag.Ok;
        return true;
      }

      return false;
    }

    /// <summary>
    /// The reason names the device just stored in SyncMaster.AutoCorrectDevice by the topside
    /// helper that succeeded.
    /// </summary>
    private void NotifyAutoCorrectTopside(MagReadingVO reading, TimeErrorFlag timeError, TimeSpan errorSpan)
    {
      string reason = $"Correcting with topside time on {SyncMaster.AutoCorrectDevice}";
      NotifyAutoCorrect(reading, timeError, errorSpan, reason);
    }

    /// <summary>
    /// The warning carries the mag's own MagReadingTime with the original flag and error span, not
    /// the corrected time.
    /// </summary>
    private void NotifyAutoCorrect(MagReadingVO reading, TimeErrorFlag timeError, TimeSpan errorSpan, string reason)
    {
      EventAggregator.GetEvent<AutoCorrectTimeWarningEvent>().Publish(
        new ReadingTimeErrorEventArgs(reading.MagReadingTime, DeviceType.Mag, timeError, errorSpan, reason));
    }

    /// <summary>
    /// Fills the display properties from MagReadingVO.Null and sets TimeReadingReceived to
    /// MinValue. Load uses this when storage has no readings.
    /// </summary>
    private void ClearProperties()
    {
      UpdateProperties(MagReadingVO.Null);
      TimeReadingReceived = DateTime.MinValue;
    }

    /// <summary>
    /// Copies reading values into the bound dependency properties. Altitude and depth come from the
    /// sensors at the main slot ids. Subclasses may override it to copy more.
    /// </summary>
    public virtual void UpdateProperties(MagReadingVO magReading)
    {
      ReadingTime = magReading.ReadingTime;
      MagneticField = magReading.MagneticField;
      SignalStrength = magReading.SignalStrength;
      UpdateAltitudeAndDepth(magReading);
      LeakSensor = magReading.LeakSensor;
      MeasurementTime = magReading.MeasurementTime;
      SignalQuality = magReading.SignalQuality;
      WeakSignal = magReading.WeakSignal;
      PoorReading = magReading.PoorReading;
      InstrumentMistuned = magReading.InstrumentMistuned;
      GradientCondition = magReading.GradientCondition;
      TotalGradient = magReading.TotalGradient;
    }

    /// <summary>
    /// Assigning the current value does nothing. A change is recorded on the structure and in user
    /// settings, which are saved at once. The structure is then written through
    /// SaveCurrentStructure, and MainDepthSensorChangedEvent is published.
    /// </summary>
    public int MainDepthSensorSlotId
    {
      get { return _mainDepthSensorSlotId; }
      set
      {
        if (value == _mainDepthSensorSlotId)
        {
          return;
        }

        _mainDepthSensorSlotId = value;
        Structure.LastMainDepthSensorSlotId = _mainDepthSensorSlotId;
        UserSettings.Default.MainDepthSensorSlotId = _mainDepthSensorSlotId;
        UserSettings.Default.Save();
        SaveCurrentStructure();
        EventAggregator.GetEvent<MainDepthSensorChangedEvent>().Publish(new PropertyChangedEventArgs("MainDepthSensorSlotId"));
        OnPropertyChanged("Structure");
      }
    }

    /// <summary>
    /// Follows the same sequence as MainDepthSensorSlotId for the altimeter, ending with
    /// MainAltimeterChangedEvent.
    /// </summary>
    public int MainAltimeterSlotId
    {
      get { return _mainAltimeterSlotId; }
      set
      {
        if (value == _mainAltimeterSlotId)
        {
          return;
        }

        _mainAltimeterSlotId = value;
        Structure.LastMainAltimeterSlotId = _mainAltimeterSlotId;
        UserSettings.Default.MainAltimeterSlotId = _mainAltimeterSlotId;
        UserSettings.Default.Save();
        SaveCurrentStructure();
        EventAggregator.GetEvent<MainAltimeterChangedEvent>().Publish(new PropertyChangedEventArgs("MainAltimeterSlotId"));
        OnPropertyChanged("Structure");
      }
    }

    /// <summary>
    /// Starts from the slot ids saved in user settings and lets the structure replace them through
    /// the ref parameters. The altimeter is applied before depth, and each setter persists only on
    /// a change.
    /// </summary>
    public void SetDefaultMainSensorPositions()
    {
      int altimeterSlotId = UserSettings.Default.MainAltimeterSlotId;
      int depthSensorSlotId = UserSettings.Default.MainDepthSensorSlotId;
      Structure.GetBestLastMainSensorSlots(ref altimeterSlotId, ref depthSensorSlotId);
      MainAltimeterSlotId = altimeterSlotId;
      MainDepthSensorSlotId = depthSensorSlotId;
    }

    /// <summary>
    /// Looks up the altimeter and depth readings by the main slot ids and copies their values to
    /// Altitude and Depth.
    /// </summary>
    private void UpdateAltitudeAndDepth(MagReadingVO magReading)
    {
      AltimeterReadingVO altimeter = magReading.GetAltimeter(MainAltimeterSlotId, false);
      Altitude = altimeter.Altitude;
      DepthSensorReadingVO depthSensor = magReading.GetDepth(MainDepthSensorSlotId, false);
      Depth = depthSensor.Depth;
    }

    public string Name { get; set; }

    #endregion Private Methods

    #region Time Properties

    public DateTime MagTime
    {
      get { return (DateTime)GetValue(MagTimeProperty); }
      set { SetValue(MagTimeProperty, value); }
    }

    public static readonly DependencyProperty MagTimeProperty =
        DependencyProperty.Register(
            "MagTime",
            typeof(DateTime),
            typeof(Mag),
            new FrameworkPropertyMetadata(DateTime.MinValue, OnMagTimeChanged));

    private static void OnMagTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnMagTimeChanged(e);
    }

    protected virtual void OnMagTimeChanged(DependencyPropertyChangedEventArgs e)
    {
      // The offset is MagTime minus MagTimeUpdated, recomputed only when MagTime changes, because
      // MagTimeUpdated's callback is empty. MagTimeUpdated therefore has to be set before MagTime
      // for the offset to use its new value. Example: MagTime 10:00:05 with MagTimeUpdated
      // 10:00:00 gives 5 seconds.
      MagTimeOffset = MagTime - MagTimeUpdated;
      OnPropertyChanged("MagTime");
    }

    public TimeSpan MagTimeOffset
    {
      get { return (TimeSpan)GetValue(MagTimeOffsetProperty); }
      set { SetValue(MagTimeOffsetProperty, value); }
    }

    public static readonly DependencyProperty MagTimeOffsetProperty =
        DependencyProperty.Register(
            "MagTimeOffset",
            typeof(TimeSpan),
            typeof(Mag),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMagTimeOffsetChanged));

    private static void OnMagTimeOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnMagTimeOffsetChanged(e);
    }

    protected virtual void OnMagTimeOffsetChanged(DependencyPropertyChangedEventArgs e)
    {
      OnPropertyChanged("MagTimeOffset");
    }

    public DateTime MagTimeUpdated
    {
      get { return (DateTime)GetValue(MagTimeUpdatedProperty); }
      set { SetValue(MagTimeUpdatedProperty, value); }
    }

    public static readonly DependencyProperty MagTimeUpdatedProperty =
        DependencyProperty.Register(
            "MagTimeUpdated",
            typeof(DateTime),
            typeof(Mag),
            new FrameworkPropertyMetadata(DateTime.MinValue, OnMagTimeUpdatedChanged));

    private static void OnMagTimeUpdatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnMagTimeUpdatedChanged(e);
    }

    protected virtual void OnMagTimeUpdatedChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Shifts the offset against a clock change and leaves MagTime untouched. Example: an offset of
    /// 5 s with a change of 2 s leaves 3 s.
    /// </summary>
    public void AdjustTimeOffset(TimeSpan clockChange)
    {
      MagTimeOffset -= clockChange;
    }

    public static readonly DependencyProperty GetTimeCommandSentProperty =
        DependencyProperty.Register(
            "GetTimeCommandSent",
            typeof(DateTime),
            typeof(Mag),
            new FrameworkPropertyMetadata(DateTime.MinValue));

    public DateTime GetTimeCommandSent
    {
      get { return (DateTime)GetValue(GetTimeCommandSentProperty); }
      set { SetValue(GetTimeCommandSentProperty, value); }
    }

    /// <summary>
    /// The last time a reading was received.
    /// </summary>
    public DateTime TimeReadingReceived
    {
      get { return (DateTime)GetValue(TimeReadingReceivedProperty); }
      set { SetValue(TimeReadingReceivedProperty, value); }
    }

    /// <summary>
    /// DateTime.UtcNow in the metadata is evaluated once, when the property is registered. The
    /// default is therefore the time of type initialization, not of instance creation.
    /// </summary>
    public static readonly DependencyProperty TimeReadingReceivedProperty =
    DependencyProperty.Register(
      "TimeReadingReceived",
      typeof(DateTime),
      typeof(Mag),
      new FrameworkPropertyMetadata(DateTime.UtcNow));

    public bool UseTopsideTimestamp
    {
      get { return (bool)GetValue(UseTopsideTimestampProperty); }
      set { SetValue(UseTopsideTimestampProperty, value); }
    }

    /// <summary>
    /// The callback logs changes. Initialize assigns the value from user settings, which logs only
    /// when the setting differs from the false default.
    /// </summary>
    public static readonly DependencyProperty UseTopsideTimestampProperty =
        DependencyProperty.Register(
            "UseTopsideTimestamp",
            typeof(bool),
            typeof(Mag),
            new FrameworkPropertyMetadata(false, OnUseTopsideTimestampChanged));

    private static void OnUseTopsideTimestampChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnUseTopsideTimestampChanged(e);
    }

    protected virtual void OnUseTopsideTimestampChanged(DependencyPropertyChangedEventArgs e)
    {
      LogStatusChange("UseTopsideTimestamp", UseTopsideTimestamp.ToSqlString());
    }

    public SyncDevices LastSyncDevice
    {
      get { return (SyncDevices)GetValue(LastSyncDeviceProperty); }
      set { SetValue(LastSyncDeviceProperty, value); }
    }

    public static readonly DependencyProperty LastSyncDeviceProperty =
        DependencyProperty.Register(
            "LastSyncDevice",
            typeof(SyncDevices),
            typeof(Mag),
            new FrameworkPropertyMetadata(SyncDevices.Nothing, OnLastSyncDeviceChanged));

    private static void OnLastSyncDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnLastSyncDeviceChanged(e);
    }

    protected virtual void OnLastSyncDeviceChanged(DependencyPropertyChangedEventArgs e)
    {
      LogStatusChange("LastSyncDevice", LastSyncDevice.ToString());
    }

    public DateTime TimeSynchronized
    {
      get { return (DateTime)GetValue(TimeSynchronizedProperty); }
      set { SetValue(TimeSynchronizedProperty, value); }
    }

    public static readonly DependencyProperty TimeSynchronizedProperty =
    DependencyProperty.Register(
      "TimeSynchronized",
      typeof(DateTime),
      typeof(Mag),
      new FrameworkPropertyMetadata(DateTime.MinValue, OnTimeSynchronizedChanged));

    private static void OnTimeSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnTimeSynchronizedChanged(e);
    }

    protected virtual void OnTimeSynchronizedChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue != e.OldValue)
      {
        LogStatusChange("TimeSynchronized", ((DateTime)e.NewValue).ToSqlString(true));
      }
    }

    #endregion Time Properties

    #region Connection Properties

    public IDeviceConnection _connection;

    /// <summary>
    /// Gets or sets the connection.
    /// </summary>
    /// <value>The connection.</value>
    public IDeviceConnection Connection
    {
      // Replacing the connection moves the PropertyChanged subscription from the old connection to
      // the new one, and passes the new one to the sampling detector when it exists. Assigning the
      // same instance does nothing.
      get { return _connection; }
      set
      {
        if (_connection != value)
        {
          if (_connection != null)
          {
            _connection.PropertyChanged -= Connection_PropertyChanged;
          }

          _connection = value;
          _connection.PropertyChanged += Connection_PropertyChanged;
          if (SamplingDetector != null)
          {
            SamplingDetector.Connection = Connection;
          }

          OnPropertyChanged("Connection");
        }
      }
    }

    /// <summary>
    /// Handles the PropertyChanged event of the Connection control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Logs three connection properties as status changes. On a Disconnected to Connected
      // transition with automatic commands allowed, it resets the Julian date converter. For pod
      // arrays it then sets the array master when multiport and requests node ids. The sampling
      // state is checked on that transition either way. A NoResponse to Connected transition on a
      // pod array requests node ids without the AllowAutomaticCommands check.
      if (e.PropertyName == "ConnectionName")
      {
        LogStatusChange("ConnectionName", Connection.ConnectionName);
      }

      if (e.PropertyName == "SelectedPortType")
      {
        LogStatusChange("SelectedPortType", Connection.ConnectionName);
      }

      if (e.PropertyName == "ConnectionStatus")
      {
        LogStatusChange("ConnectionStatus", Connection.ConnectionStatus.ToString());

        if (Connection.PreviousConnectionStatus == DeviceConnectionStatus.Disconnected
            && Connection.ConnectionStatus == DeviceConnectionStatus.Connected)
        {
          if (Structure.AllowAutomaticCommands)
          {
            MagJulianDateConverter.Reset();
            if (Structure.MagType == MagType.PodArray)
            {
              if (Structure.IsMultiport)
              {
                MagCommands.SetMagArrayMaster.Execute(null);
              }
              MagCommands.GetMagArrayNodeIds.Execute(null);
            }
          }

          CheckSamplingState();
        }

        if (Connection.PreviousConnectionStatus == DeviceConnectionStatus.NoResponse
            && Connection.ConnectionStatus == DeviceConnectionStatus.Connected 
            && Structure.MagType == MagType.PodArray)
        {
          MagCommands.GetMagArrayNodeIds.Execute(null);
        }


        switch (Connection.ConnectionStatus)
        {
          // A disconnect warns the user unless the previous status was Disconnecting. It sets
          // IsRfOn to null, which is not logged, and forces sampling off, which also recomputes
          // logging.
          case DeviceConnectionStatus.Disconnected:
            if (Connection.PreviousConnectionStatus != DeviceConnectionStatus.Disconnecting)
            {
              User.Tell("Mag disconnected.", MessageTypes.Warning);
            }

            IsRfOn = null;

            SetSamplingState(SamplingState.Off);
            break;
          // A timeout warns the user and forces sampling off, which recomputes logging.
          case DeviceConnectionStatus.NoResponse:
            User.Tell("Timed out waiting for response from mag.", MessageTypes.Warning);

            SetSamplingState(SamplingState.Off);
            break;
        }
      }
    }

    #endregion Connection Properties

    #region Logging

    /// <summary>
    /// Read from the detector, so SamplingDetector has to be set first.
    /// </summary>
    public SamplingState SamplingState { get { return SamplingDetector.SamplingState; } }

    private ISamplingDetector _samplingDetector;

    public ISamplingDetector SamplingDetector
    {
      get { return _samplingDetector; }
      // There is no equality check: assigning a detector re-subscribes, and it is given Connection
      // when one already exists.
      set
      {
        if (_samplingDetector != null)
        {
          _samplingDetector.PropertyChanged -= OnSamplingDetectorPropertyChanged;
        }

        _samplingDetector = value;
        if (Connection != null)
        {
          _samplingDetector.Connection = Connection;
        }
        _samplingDetector.PropertyChanged += OnSamplingDetectorPropertyChanged;
      }
    }

    private void OnSamplingDetectorPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A SamplingState change recomputes IsLogging. IsSampling turning true sets IsRfOn to true;
      // false is not copied. Every detector property change is then re-raised under the same name,
      // with the detector as sender.
      if (e.PropertyName == "SamplingState")
      {
        UpdateLoggingStatus();
      }

      if (e.PropertyName == "IsSampling" && SamplingDetector.IsSampling)
      {
        IsRfOn = true;
      }

      OnPropertyChanged(sender, e.PropertyName);
    }

    private void UpdateLoggingStatus()
    {
      // Logging needs both the user's wish and an On sampling state. Example: IsLoggingWanted true
      // with SamplingState Off gives false, and switching the state to On flips it to true.
      bool newLogValue = IsLoggingWanted
                         && SamplingState == SamplingState.On;
      IsLogging = newLogValue;
    }

    public void CheckSamplingState()
    {
      SamplingDetector.CheckSamplingState();
    }

    /// <summary>
    /// Forcefully sets the state of the mag.
    /// </summary>
    /// <param name="state">State.</param>
    public void SetSamplingState(SamplingState state)
    {
      // The state is forced first, then the detector's check runs. Logging is recomputed last, so
      // it reflects the state after the check.
      SamplingDetector.SetSamplingState(state);
      CheckSamplingState();
      UpdateLoggingStatus();
    }

    private bool _isLogging;

    public bool IsSampling { get { return SamplingDetector.IsSampling; } }

    public bool IsTestSampling()
    {
      // Test sampling means sampling that is not being logged.
      return !IsLogging && IsSampling;
    }

    public void NotifyIsSamplingChanged()
    {
      // IsSampling is computed from the detector and has no setter, so callers use this to
      // announce its change and log it.
      OnPropertyChanged("IsSampling");
      LogStatusChange("IsSampling", IsSampling.ToSqlString());
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Model.Mag"/> is logging.
    /// </summary>
    /// <value><c>true</c> if this instance is logging; otherwise, <c>false</c>.</value>
    public bool IsLogging
    {
      // Changes raise PropertyChanged and add a status entry. UpdateLoggingStatus and Initialize
      // are the setters within this class.
      get { return _isLogging; }
      set
      {
        if (_isLogging == value)
        {
          return;
        }

        _isLogging = value;
        OnPropertyChanged("IsLogging");
        LogStatusChange("IsLogging", value.ToSqlString());
      }
    }

    /// <summary>
    /// Starts true, so the false assigned in Initialize counts as a change and runs
    /// UpdateLoggingStatus.
    /// </summary>
    private bool _isLoggingWanted = true;

    public bool IsLoggingWanted
    {
      get { return _isLoggingWanted; }
      set
      {
        if (_isLoggingWanted == value)
        {
          return;
        }

        _isLoggingWanted = value;
        UpdateLoggingStatus();
        OnPropertyChanged("IsLoggingWanted");
      }
    }

    #endregion Logging

    public double ActualSampleRate
    {
      get { return (double)GetValue(ActualSampleRateProperty); }
      set { SetValue(ActualSampleRateProperty, value); }
    }

    /// <summary>
    /// Defaults to 4.0, and a change is copied into SampleRate. OnSampleRateChanged sends
    /// SetSampleRate only when the new rate differs from ActualSampleRate, so a rate arriving here
    /// is saved and logged but not echoed back. Example: setting ActualSampleRate to 5 makes
    /// SampleRate 5, and since 5 equals 5, no command goes out.
    /// </summary>
    public static readonly DependencyProperty ActualSampleRateProperty =
        DependencyProperty.Register(
            "ActualSampleRate",
            typeof(double),
            typeof(Mag),
            new FrameworkPropertyMetadata(4.0, OnActualSampleRateChanged));

    private static void OnActualSampleRateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnActualSampleRateChanged(e);
    }

    /// <summary>
    /// When this value changes the SampleRate property is changed as well.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnActualSampleRateChanged(DependencyPropertyChangedEventArgs e)
    {
      SampleRate = (double)e.NewValue;
    }

    /// <summary>
    /// Gets or sets the sample rate.
    /// </summary>
    /// <value>The sample rate.</value>
    /// <seealso cref="SampleRates"/>
    public double SampleRate
    {
      get { return (double)GetValue(SampleRateProperty); }
      set { SetValue(SampleRateProperty, value); }
    }

    public static readonly DependencyProperty SampleRateProperty =
        DependencyProperty.Register(
            "SampleRate",
            typeof(double),
            typeof(Mag),
            new FrameworkPropertyMetadata(2.0, OnSampleRateChanged));

    private static void OnSampleRateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnSampleRateChanged(e);
    }

    /// <summary>
    /// If the new value doesn't match the last actual collection rate the mag should collect, set
    /// the mag to collect at the value specified.  Also, if the value differs from the existing
    /// default config sample rate, update the config file with the new rate.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnSampleRateChanged(DependencyPropertyChangedEventArgs e)
    {
      // The rate is formatted with the invariant culture, so 0.2 becomes "0.2" for the command,
      // the app setting and the log.
      string val = ((double)e.NewValue).ToString(CultureInfo.InvariantCulture);

      if (e.NewValue != e.OldValue)
      {
        switch (e.NewValue)
        {
          // The command is sent only when the new rate differs from ActualSampleRate and
          // Initialize is not running. The setting is saved and the change logged in either case.
          case double dub when dub != ActualSampleRate && !IsInitializing:
            MagCommands.SetSampleRate.Execute(val);
            break;
        }

        Utils.SaveAppSetting("Mag.SampleRate", val);
        OnPropertyChanged("SampleRate");

        LogStatusChange("SampleRate", val);
      }
    }

    /// <summary>
    /// Set to SampleRate for each reading passed to AddReading, and reset to 0 after a survey
    /// reload.
    /// </summary>
    public double SampleRateOfLastReading { get; set; }


    #endregion Utilties

    #region Reading Properties

    /// <summary>
    /// The reading properties below are filled by UpdateProperties, and most of their change
    /// callbacks are empty virtual methods.
    /// </summary>
    public DateTime ReadingTime
    {
      get { return (DateTime)GetValue(ReadingTimeProperty); }
      set { SetValue(ReadingTimeProperty, value); }
    }

    public static readonly DependencyProperty ReadingTimeProperty =
        DependencyProperty.Register(
            "ReadingTime",
            typeof(DateTime),
            typeof(Mag),
            new FrameworkPropertyMetadata(DateTime.MinValue, OnReadingTimeChanged));

    private static void OnReadingTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnReadingTimeChanged(e);
    }

    protected virtual void OnReadingTimeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public double MagneticField
    {
      get { return (double)GetValue(MagneticFieldProperty); }
      set { SetValue(MagneticFieldProperty, value); }
    }

    public static readonly DependencyProperty MagneticFieldProperty =
        DependencyProperty.Register(
            "MagneticField",
            typeof(double),
            typeof(Mag),
            new FrameworkPropertyMetadata(0.0, OnMagneticFieldChanged));

    private static void OnMagneticFieldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnMagneticFieldChanged(e);
    }

    protected virtual void OnMagneticFieldChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public int SignalStrength
    {
      get { return (int)GetValue(SignalStrengthProperty); }
      set { SetValue(SignalStrengthProperty, value); }
    }

    public static readonly DependencyProperty SignalStrengthProperty =
        DependencyProperty.Register(
            "SignalStrength",
            typeof(int),
            typeof(Mag),
            new FrameworkPropertyMetadata(0, OnSignalStrengthChanged));

    private static void OnSignalStrengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnSignalStrengthChanged(e);
    }

    protected virtual void OnSignalStrengthChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public double Depth
    {
      get { return (double)GetValue(DepthProperty); }
      set { SetValue(DepthProperty, value); }
    }

    public static readonly DependencyProperty DepthProperty =
        DependencyProperty.Register(
            "Depth",
            typeof(double),
            typeof(Mag),
            new FrameworkPropertyMetadata(0.0, OnDepthChanged));

    private static void OnDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnDepthChanged(e);
    }

    protected virtual void OnDepthChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public double Altitude
    {
      get { return (double)GetValue(AltitudeProperty); }
      set { SetValue(AltitudeProperty, value); }
    }

    public static readonly DependencyProperty AltitudeProperty =
        DependencyProperty.Register(
            "Altitude",
            typeof(double),
            typeof(Mag),
            new FrameworkPropertyMetadata(0.0, OnAltitudeChanged));

    private static void OnAltitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnAltitudeChanged(e);
    }

    protected virtual void OnAltitudeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public int LeakSensor
    {
      get { return (int)GetValue(LeakSensorProperty); }
      set { SetValue(LeakSensorProperty, value); }
    }

    public static readonly DependencyProperty LeakSensorProperty =
        DependencyProperty.Register(
            "LeakSensor",
            typeof(int),
            typeof(Mag),
            new FrameworkPropertyMetadata(0, OnLeakSensorChanged));

    private static void OnLeakSensorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnLeakSensorChanged(e);
    }

    /// <summary>
    /// The callback runs only on a change, so a positive value repeated across readings raises one
    /// message. Another message follows only when the value changes again to a positive number.
    /// </summary>
    protected virtual void OnLeakSensorChanged(DependencyPropertyChangedEventArgs e)
    {
      if (LeakSensor > 0)
      {
        User.Tell("Leak Detected!", MessageTypes.Error);
      }
    }

    public int MeasurementTime
    {
      get { return (int)GetValue(MeasurementTimeProperty); }
      set { SetValue(MeasurementTimeProperty, value); }
    }

    public static readonly DependencyProperty MeasurementTimeProperty =
        DependencyProperty.Register(
            "MeasurementTime",
            typeof(int),
            typeof(Mag),
            new FrameworkPropertyMetadata(0, OnMeasurementTimeChanged));

    private static void OnMeasurementTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnMeasurementTimeChanged(e);
    }

    protected virtual void OnMeasurementTimeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public int SignalQuality
    {
      get { return (int)GetValue(SignalQualityProperty); }
      set { SetValue(SignalQualityProperty, value); }
    }

    public static readonly DependencyProperty SignalQualityProperty =
        DependencyProperty.Register(
            "SignalQuality",
            typeof(int),
            typeof(Mag),
            new FrameworkPropertyMetadata(0, OnSignalQualityChanged));

    private static void OnSignalQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnSignalQualityChanged(e);
    }

    protected virtual void OnSignalQualityChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool WeakSignal
    {
      get { return (bool)GetValue(WeakSignalProperty); }
      set { SetValue(WeakSignalProperty, value); }
    }

    public static readonly DependencyProperty WeakSignalProperty =
        DependencyProperty.Register(
            "WeakSignal",
            typeof(bool),
            typeof(Mag),
            new FrameworkPropertyMetadata(false, OnWeakSignalChanged));

    private static void OnWeakSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnWeakSignalChanged(e);
    }

    protected virtual void OnWeakSignalChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool PoorReading
    {
      get { return (bool)GetValue(PoorReadingProperty); }
      set { SetValue(PoorReadingProperty, value); }
    }

    public static readonly DependencyProperty PoorReadingProperty =
        DependencyProperty.Register(
            "PoorReading",
            typeof(bool),
            typeof(Mag),
            new FrameworkPropertyMetadata(false, OnPoorReadingChanged));

    private static void OnPoorReadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnPoorReadingChanged(e);
    }

    protected virtual void OnPoorReadingChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool InstrumentMistuned
    {
      get { return (bool)GetValue(InstrumentMistunedProperty); }
      set { SetValue(InstrumentMistunedProperty, value); }
    }

    public static readonly DependencyProperty InstrumentMistunedProperty =
        DependencyProperty.Register(
            "InstrumentMistuned",
            typeof(bool),
            typeof(Mag),
            new FrameworkPropertyMetadata(false, OnInstrumentMistunedChanged));

    private static void OnInstrumentMistunedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnInstrumentMistunedChanged(e);
    }

    protected virtual void OnInstrumentMistunedChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool GradientCondition
    {
      get { return (bool)GetValue(GradientConditionProperty); }
      set { SetValue(GradientConditionProperty, value); }
    }

    public static readonly DependencyProperty GradientConditionProperty =
        DependencyProperty.Register(
            "GradientCondition",
            typeof(bool),
            typeof(Mag),
            new FrameworkPropertyMetadata(false, OnGradientConditionChanged));

    private static void OnGradientConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnGradientConditionChanged(e);
    }

    protected virtual void OnGradientConditionChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public string FirmwareChecksum
    {
      get { return (string)GetValue(FirmwareChecksumProperty); }
      set { SetValue(FirmwareChecksumProperty, value); }
    }

    public static readonly DependencyProperty FirmwareChecksumProperty =
        DependencyProperty.Register(
            "FirmwareChecksum",
            typeof(string),
            typeof(Mag),
            new FrameworkPropertyMetadata(string.Empty, OnFirmwareChecksumChanged));

    private static void OnFirmwareChecksumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnFirmwareChecksumChanged(e);
    }

    protected virtual void OnFirmwareChecksumChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public string FirmwareVersion
    {
      get { return (string)GetValue(FirmwareVersionProperty); }
      set { SetValue(FirmwareVersionProperty, value); }
    }

    public static readonly DependencyProperty FirmwareVersionProperty =
        DependencyProperty.Register(
            "FirmwareVersion",
            typeof(string),
            typeof(Mag),
            new FrameworkPropertyMetadata(string.Empty, OnFirmwareVersionChanged));

    private static void OnFirmwareVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((Mag)d).OnFirmwareVersionChanged(e);
    }

    protected virtual void OnFirmwareVersionChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// SensorTemperature, Pitch and Roll start as NaN and are filled by SaveVectorMagStatus.
    /// </summary>
    public static readonly DependencyProperty SensorTemperatureProperty = DependencyProperty.Register(
        "SensorTemperature",
        typeof(double),
        typeof(Mag),
        new FrameworkPropertyMetadata(double.NaN));

    public double SensorTemperature
    {
      get { return (double)GetValue(SensorTemperatureProperty); }
      set { SetValue(SensorTemperatureProperty, value); }
    }

    public static readonly DependencyProperty PitchProperty = DependencyProperty.Register(
        "Pitch",
        typeof(double),
        typeof(Mag),
        new FrameworkPropertyMetadata(double.NaN));

    public double Pitch
    {
      get { return (double)GetValue(PitchProperty); }
      set { SetValue(PitchProperty, value); }
    }

    public static readonly DependencyProperty RollProperty = DependencyProperty.Register(
        "Roll",
        typeof(double),
        typeof(Mag),
        new FrameworkPropertyMetadata(double.NaN));

    public double Roll
    {
      get
      {
        return (double)GetValue(RollProperty);
      }

      set
      {
        SetValue(RollProperty, value);
      }
    }

    /// <summary>
    /// Passes through to the accumulator's list, so Load and the inserts work on this same list.
    /// </summary>
    public List<MagReadingVO> Readings
    {
      get => MagReadings.Readings;
      set => MagReadings.Readings = value;
    }

    private void NotifyReadingsChanged()
    {
      EventAggregator.GetEvent<MagReadingListChangedEvent>().Publish(new EventArgs());
    }

    /// <summary>
    /// Readings whose ReadingTime falls in the range, tested through a TimeSegment cast of it, are
    /// collected into a list before hiding starts.
    /// </summary>
    public virtual void HideReadings(DateRange range)
    {
      List<MagReadingVO> hiddenReadings = Readings
        .Where(r => ((TimeSegment)range).Contains(r.ReadingTime)).ToList();

      HideReadings(hiddenReadings);

      NotifyReadingsChanged();
    }

    /// <summary>
    /// The batch is pushed before hiding, so UnhideReadingsAsync can later restore exactly this
    /// set.
    /// </summary>
    public virtual void HideReadings(IEnumerable<MagReadingVO> hiddenReadings)
    {
      // Save the ones that got hidden away on their own stack... 
      DeletedReadingLists.Push(hiddenReadings.ToList());

      //...and then hide it from the model...
      MagReadings.HideReadings(hiddenReadings);

      //...and the database.
      MagReadingStorage.HideReadings(hiddenReadings);

      NotifyReadingsChanged();
    }

    /// <summary>
    /// Restores a given set in memory and storage without touching DeletedReadingLists.
    /// </summary>
    public virtual void UnhideReadings(IEnumerable<MagReadingVO> hiddenReadings)
    {
      MagReadings.UnhideReadings(hiddenReadings);
      MagReadingStorage.UnhideReadings(hiddenReadings);
      NotifyReadingsChanged();
    }

    /// <summary>
    /// Undoes the newest HideReadings batch; with an empty or absent stack it returns true and does
    /// nothing. The batch is unhidden in storage, added back to MagReadings, and the callback runs
    /// before the change is announced. All of this happens on the calling thread before the method
    /// returns.
    /// </summary>
    public virtual bool UnhideReadingsAsync(
        IProgress<ProgressEventArgs> progress,
        System.Threading.CancellationToken cancellationToken,
        Action onCompletion)
    {
      if (DeletedReadingLists == null || DeletedReadingLists.Count == 0)
      {
        return true;
      }

      List<MagReadingVO> deletedReadings = DeletedReadingLists.Pop();
      Action addBackToReadings = () =>
      {
        MagReadings.Add(deletedReadings);
        if (onCompletion != null)
        {
          onCompletion();
        }
      };

      MagReadingStorage.UnhideReadings(deletedReadings);
      addBackToReadings();
      NotifyReadingsChanged();
      return true;
    }

    /// <summary>
    /// Relies on storage and the accumulator each keeping their own last hidden set.
    /// DeletedReadingLists is left as it is.
    /// </summary>
    public virtual void UnhideLastHiddenReadings()
    {
      MagReadingStorage.UnhideLastHiddenReadings();
      MagReadings.UnhideLastHiddenReadings();
      NotifyReadingsChanged();
    }

    /// <summary>
    /// Runs the date-range unhide on a thread-pool thread, so its change event is published from
    /// there.
    /// </summary>
    public virtual async Task UnhideReadingsAsync(DateRange dateRange)
    {
      await Task.Run(() => UnhideReadings(dateRange));
    }

    public virtual void UnhideReadings(DateRange dateRange)
    {
      MagReadingStorage.UnhideReadings(dateRange);
      MagReadings.UnhideReadings(dateRange);
      NotifyReadingsChanged();
    }

    /// <summary>
    /// An index of 0 or below gives NaN, so the reading at index 0 is not used here.
    /// </summary>
    public double DepthAt(DateTime time)
    {
      int index = ReadingIndexAt(time);

      if (index <= 0)
      {
        return Double.NaN;
      }

      return MagReadings[index].Depth;
    }

    /// <summary>
    /// Defaults to NaN until UpdateProperties copies a value in.
    /// </summary>
    public static readonly DependencyProperty TotalGradientProperty = DependencyProperty.Register(
      "TotalGradient",
      typeof(double),
      typeof(Mag),
      new FrameworkPropertyMetadata(double.NaN));

    public double TotalGradient
    {
      get { return (double)GetValue(TotalGradientProperty); }
      set { SetValue(TotalGradientProperty, value); }
    }

    /// <summary>
    /// The nullable power values are logged with up to six decimals in the current culture, and a
    /// null value logs an empty string. Example: 12.3456789 is logged as 12.345679.
    /// </summary>
    private double? _voltage;

    public double? Voltage
    {
      get { return _voltage; }
      set
      {
        if (_voltage != value)
        {
          _voltage = value;
          OnPropertyChanged("Voltage");
          LogStatusChange("Voltage", $"{value:0.######}");
        }
      }
    }

    private double? _amperage;

    public double? Amperage
    {
      get { return _amperage; }
      set
      {
        if (_amperage != value)
        {
          _amperage = value;
          OnPropertyChanged("Amperage");
          LogStatusChange("Amperage", $"{value:0.######}");
        }
      }
    }

    private double? _wattage;

    public double? Wattage
    {
      get { return _wattage; }
      set
      {
        if (_wattage != value)
        {
          _wattage = value;
          OnPropertyChanged("Wattage");
          LogStatusChange("Wattage", $"{value:0.######}");
        }
      }
    }

    private string _unitNumber;

    public string UnitNumber
    {
      get { return _unitNumber; }
      set
      {
        if (_unitNumber != value)
        {
          _unitNumber = value;
          OnPropertyChanged("UnitNumber");
          LogStatusChange("UnitNumber", value);
        }
      }
    }

    private bool? _autoTuning;

    public bool? AutoTuning
    {
      get { return _autoTuning; }
      set
      {
        if (_autoTuning != value)
        {
          _autoTuning = value;
          OnPropertyChanged("AutoTuning");
          // A null AutoTuning is logged as false.
          LogStatusChange("AutoTuning", _autoTuning.GetValueOrDefault().ToSqlString());
        }
      }
    }

    private LongDeflectSetting _longDeflect;

    public LongDeflectSetting LongDeflect
    {
      get { return _longDeflect; }
      set
      {
        if (_longDeflect != value)
        {
          _longDeflect = value;
          OnPropertyChanged("LongDeflect");
          LogStatusChange("LongDeflect", value.ToString());
        }
      }
    }

    private bool _ampTest;

    public bool AmpTest
    {
      get { return _ampTest; }
      set
      {
        if (_ampTest != value)
        {
          _ampTest = value;
          OnPropertyChanged("AmpTest");
          LogStatusChange("AmpTest", value.ToSqlString());
        }
      }
    }

    private int _errorCode;

    public int ErrorCode
    {
      get { return _errorCode; }
      set
      {
        if (_errorCode != value)
        {
          _errorCode = value;
          OnPropertyChanged("ErrorCode");
          LogStatusChange("ErrorCode", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private int _stepNumber;

    public int StepNumber
    {
      get { return _stepNumber; }
      set
      {
        if (_stepNumber != value)
        {
          _stepNumber = value;
          // Changes only notify bindings; no status entry is written.
          OnPropertyChanged("StepNumber");
        }
      }
    }

    private int _tuningValue;

    public int TuningValue
    {
      get { return _tuningValue; }
      set
      {
        if (_tuningValue != value)
        {
          _tuningValue = value;
          OnPropertyChanged("TuningValue");
          LogStatusChange("TuningValue", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private bool _overhauserSensor;

    public bool OverhauserSensor
    {
      get { return _overhauserSensor; }
      set
      {
        if (_overhauserSensor != value)
        {
          _overhauserSensor = value;
          OnPropertyChanged("OverhauserSensor");
          // Logged under the name "OverhauserSensorOn".
          LogStatusChange("OverhauserSensorOn", value.ToSqlString());
        }
      }
    }

    private bool? _isRfOn;

    public bool? IsRfOn
    {
      get { return _isRfOn; }
      set
      {
        if (_isRfOn != value)
        {
          _isRfOn = value;
          OnPropertyChanged("IsRfOn");
          // Only true and false are logged; the null set on disconnect just notifies bindings.
          if (value.HasValue)
          {
            LogStatusChange("RfOn", _isRfOn.ToSqlString());
          }
        }
      }
    }

    private double _pressureSensorGain;

    public double PressureSensorGain
    {
      get { return _pressureSensorGain; }
      set
      {
        if (_pressureSensorGain != value)
        {
          _pressureSensorGain = value;
          OnPropertyChanged("PressureSensorGain");
          LogStatusChange("PressureSensorGain", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private double _pressureResolution;

    public double PressureResolution
    {
      get { return _pressureResolution; }
      set
      {
        if (_pressureResolution != value)
        {
          _pressureResolution = value;
          OnPropertyChanged("PressureResolution");
          LogStatusChange("PressureResolution", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private double _pressureSensorMaximum;

    public double PressureSensorMaximum
    {
      get { return _pressureSensorMaximum; }
      set
      {
        if (_pressureSensorMaximum != value)
        {
          _pressureSensorMaximum = value;
          OnPropertyChanged("PressureSensorMaximum");
          LogStatusChange("PressureSensorMaximum", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    [XmlIgnore]
    public ILayback Layback { get; set; }

    /// <summary>
    /// Layback distance and offset are read from the layback on each access.
    /// </summary>
    public double LaybackDistance => Layback.CableLength;

    public double LaybackOffset => Layback.Offset;

    private int _transmitterZeroFrequency;

    public int TransmitterZeroFrequency
    {
      get { return _transmitterZeroFrequency; }
      set
      {
        if (_transmitterZeroFrequency != value)
        {
          _transmitterZeroFrequency = value;
          OnPropertyChanged("TransmitterZeroFrequency");
          LogStatusChange("TransmitterZeroFrequency", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    private DateTime _pressureSensorZeroedTime;

    public DateTime PressureSensorZeroedTime
    {
      get
      {
        return _pressureSensorZeroedTime;
      }
      set
      {
        if (_pressureSensorZeroedTime != value)
        {
          _pressureSensorZeroedTime = value;
          // Changes notify bindings without a status entry.
          OnPropertyChanged("PressureSensorZeroedTime");
        }
      }
    }

    private string _pressurePreset;

    public string PressurePreset
    {
      get
      {
        return _pressurePreset;
      }

      set
      {
        if (_pressurePreset != value)
        {
          _pressurePreset = value;
          OnPropertyChanged("PressurePreset");
          LogStatusChange("PressurePreset", value);
        }
      }
    }

    private double _pressureZeroLevel;

    public double PressureZeroLevel
    {
      get
      {
        return _pressureZeroLevel;
      }
      set
      {
        if (_pressureZeroLevel != value)
        {
          _pressureZeroLevel = value;
          OnPropertyChanged("PressureZeroLevel");
          LogStatusChange("PressureZeroLevel", value.ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    public int ManualTuningParameter { get; set; }

    public string CalibratePressureSensorPromptResponse { get; set; }

    public int PressureSensorPresetParameter { get; set; }

    public int PressureSensorCurrentDepthParameter { get; set; }
    #endregion Reading Properties


    /// <summary>
    /// Unhides in storage, then in memory, without raising MagReadingListChangedEvent.
    /// </summary>
    public void UnhideReading(IList<MagReadingVO> readings)
    {
      MagReadingStorage.UnhideReadings(readings);
      MagReadings.UnhideReadings(readings);
    }

    /// <summary>
    /// Discard the saved mag structure, replacing it with whatever is currently there.
    /// </summary>
    public void SaveCurrentStructure() 
    {
      // Without readings, the sensor list is rebuilt from the online nodes; once readings exist,
      // it is updated from them instead. The structure is then written to storage whatever
      // IsLoading says, and bindings are notified.
      if (Readings == null || Readings.Count == 0)
      {
        Structure.RebuildSensorListFromOnlineNodes();
      }
      else
      {
        Structure.UpdateSensorListFromOnlineNodes();
      }

      MagStorage.UpdateMagnetometer(Structure, true);
      OnPropertyChanged("Structure");
    }

    /* Events that affect the structure of the array */

    public void SubscribeToMagArrayEvents()
    {
      // ThreadOption.UIThread makes Prism deliver these events to the handlers on the UI thread.
      EventAggregator.GetEvent<MasterNodeClearedEvent>().Subscribe(OnMasterNodeCleared, ThreadOption.UIThread);
      EventAggregator.GetEvent<MasterNodeSetEvent>().Subscribe(OnMasterNodeSet, ThreadOption.UIThread);
      EventAggregator.GetEvent<NodeListChangedEvent>().Subscribe(OnNodeListChanged, ThreadOption.UIThread);
    }

    /// <summary>
    /// Raises the master cleared event.
    /// </summary>
    public void RaiseOnMasterCleared()
    {
      EventAggregator.GetEvent<MasterNodeClearedEvent>().Publish();
    }

    /// <summary>
    /// Called when [master cleared].
    /// </summary>
    private void OnMasterNodeCleared()
    {
    }

    /// <summary>
    /// Raises the master set event.
    /// </summary>
    public void RaiseOnMasterSet()
    {
      EventAggregator.GetEvent<MasterNodeSetEvent>().Publish();
    }

    private void OnMasterNodeSet()
    {
    }

    /// <summary>
    /// Raises the node list changed event.
    /// </summary>
    public void RaiseOnNodeListChanged()
    {
      EventAggregator.GetEvent<NodeListChangedEvent>().Publish();
    }

    /// <summary>
    /// Called when [node list changed].
    /// </summary>
    private void OnNodeListChanged()
    {
      // A node list change re-raises Structure for bindings without persisting anything.
      OnPropertyChanged("Structure");
    }

    /// <summary>
    /// Sets the master.
    /// </summary>
    /// <param name="masterId">The master id.</param>
    public void SetMaster(string masterId)
    {
      // The set event is published only when the node list's master ends up with the requested
      // serial number.
      Structure.NodeList.SetMasterNode(masterId);

      if (Structure.NodeList.MasterNode.SerialNumber == masterId)
      {
        RaiseOnMasterSet();
      }
    }

    public void RaiseOnDataStringFormatChanged(MagArrayReadingFormat format)
    {
      // Publishes the new array reading format for other modules; no state in this class changes
      // with it.
      EventAggregator.GetEvent<ReadingFormatChangedEvent>().Publish(new ReadingFormatChangedArgs { Format = format });
    }
    #endregion Methods
  }
}
