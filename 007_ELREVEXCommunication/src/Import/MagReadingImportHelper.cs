/*
 * Builds one magnetometer reading per CSV row and passes the rows that survive filtering on for
 * saving. Mapped CSV columns supply the reading and its altimeter, depth, tilt and mag sensor
 * values. A raw instrument response string, when mapped, is decoded by the parser and by
 * MagResponder, and fills in any data that has no CSV column. Each reading is checked against
 * LastItem for a repeated field, a repeated time or a time that goes backwards. Init must run
 * before rows are handled, because it sets the response-string flags and the layback flag that
 * HandleRow and ConsumeEntityBufferAsync read.
 */
using System.Collections.ObjectModel;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using ELREVEX.Communication.Responders;
using ELREVEX.DataAccess;
using ELREVEX.DataAccess.Storages;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Import;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Parsing;
using IParser = ELREVEX.Parsing.IParser;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Templates;
using Prism.Events;
using System.Windows;

namespace ELREVEX.Communication.Import;

/// <summary>
/// The source and entity types are the same, so ConvertToEntity passes each reading through
/// unchanged.
/// </summary>
internal class MagReadingImportHelper : ImportHelper<MagReadingVO, MagReadingVO>
{
    #region Constructor

    public MagReadingImportHelper(IEventAggregator eventAggregator,
        IImportReporter errorReporter,
        MagImportedResponder magImportedResponder,
        Parser parser,
        MagReadingStorage magStorage,
        ILaybackHistory laybackHistory,
        LaybackStorage laybackStorage)
        : base(eventAggregator, errorReporter)
    {
        MagResponder = magImportedResponder;
        Parser = parser;
        // Assigning Templates replaces any templates the injected parser already had, and the next
        // line appends the array template to this new list, so these two lines must stay in this
        // order.
        Parser.Templates = MagTemplateList.GetOriginalReadingTemplateList();
        Parser.Templates.Add(MagSyn1TemplateList.SetMagArrayReadingTemplateNoCheckSum());
        MagStorage = magStorage;
        LaybackHistory = laybackHistory;
        LaybackStorage = laybackStorage;
        EntityBuffer.Clear();
        // LastItem is seeded from storage, so the duplicate and backwards-time checks in Filter
        // also compare the first imported row against the last reading already stored.
        LastItem = magStorage.ReadLastMagReading();
        ImportTypeName = "Mag Reading";
    }

    #endregion Constructor

    #region Properties

    public MagImportedResponder MagResponder { get; set; }
    public IParser Parser { get; set; }

    protected MagReadingStorage MagStorage { get; }
    public ILaybackHistory LaybackHistory { get; }
    public LaybackStorage LaybackStorage { get; }

    /// <summary>
    /// Each flag is true when no class map targets that kind of data. The matching values are then
    /// copied from the decoded response string instead of from CSV columns.
    /// </summary>
    protected bool UseResponseStringTimeData { get; set; }
    protected bool UseResponseStringMagData { get; set; }
    protected bool UseResponseStringAltData { get; set; }
    protected bool UseResponseStringDepthData { get; set; }
    protected bool UseResponseStringTiltData { get; set; }

    #endregion Properties

    #region Variables

    /// <summary>
    /// Holds the date-plus-time of the previous response-string reading when rows have no date of
    /// their own, so a later time of day earlier than this one can be read as a day rollover. Init
    /// resets it.
    /// </summary>
    protected DateTime? _lastDateTime = null;
    /// <summary>
    /// Set by Init when the import's layback distance or offset differs from the latest history
    /// entry. It is cleared after the first layback entry is written.
    /// </summary>
    protected bool _isNewLaybackRequired = false;

    #endregion Variables

    #region Methods

    /// <summary>
    /// No header columns are appended, so this always returns an empty string.
    /// </summary>
    public override string CreateHeader(MagDataImportArgs args)
    {
        StringBuilder headerLine = new();
        return headerLine.ToString();
    }

    public override void Init(Microsoft.Data.SqlClient.SqlTransaction transaction, MagDataImportArgs args)
    {
        base.Init(transaction, args);

        _lastDateTime = null;

        // For example, with maps for MagResponseStringVO and AltimeterReadingVO only, the Alt flag
        // is false and the Time, Mag, Depth and Tilt flags are true. Subclasses count as a match
        // for the sensor types but not for the time types.
        UseResponseStringTimeData = ClassMaps
            .All(cm => cm.ClassType != typeof(ReadingVO) && cm.ClassType != typeof(ImportLineVO));
        UseResponseStringMagData = ClassMaps
            .All(cm => cm.ClassType != typeof(MagSensorReadingVO) && !cm.ClassType.IsSubclassOf(typeof(MagSensorReadingVO)));
        UseResponseStringAltData = ClassMaps
            .All(cm => cm.ClassType != typeof(AltimeterReadingVO) && !cm.ClassType.IsSubclassOf(typeof(AltimeterReadingVO)));
        UseResponseStringDepthData = ClassMaps
            .All(cm => cm.ClassType != typeof(DepthSensorReadingVO) && !cm.ClassType.IsSubclassOf(typeof(DepthSensorReadingVO)));
        UseResponseStringTiltData = ClassMaps
            .All(cm => cm.ClassType != typeof(TiltSensorReadingVO) && !cm.ClassType.IsSubclassOf(typeof(TiltSensorReadingVO)));

        // The "!= true" comparison also catches a null last change, so a missing or differing
        // distance or offset sets the flag.
        if (LaybackHistory.IsEmpty
            || LaybackHistory.Changes.LastOrDefault()?.Distance.Equals(args.LaybackDistance) != true
            || LaybackHistory.Changes.LastOrDefault()?.Offset.Equals(args.LaybackOffset) != true)
            _isNewLaybackRequired = true;
    }

    /// <summary>
    /// Assembles one row into a candidate reading and returns every rejection found for the line.
    /// The reading is stored in CurrentItem only if it passes all checks.
    /// </summary>
    protected override List<FilterResult> HandleRow(CsvReader csvReader, DateTime rowDateTime)
    {
        IEnumerable<ClassMap> classMaps = ClassMaps;

        // This default is kept, and filled from the sensor maps below, when no map reads a
        // MagReadingVO record.
        MagReadingVO currentItem = new(false);
        List<FilterResult> lineFilterResults = new();

        // These must be read in a certain order and have one record per line.
        if (classMaps.Any(x => x.ClassType == typeof(MagReadingVO)))
            currentItem = csvReader.GetRecord<MagReadingVO>();
        // Sensor readings that fail a member filter are left out of the lists, and their
        // rejections are added to lineFilterResults.
        currentItem.Altimeters.AddRange(GetSensorReadings<AltimeterReadingVO>(csvReader, classMaps, ref lineFilterResults));
        currentItem.DepthSensors.AddRange(GetSensorReadings<DepthSensorReadingVO>(csvReader, classMaps, ref lineFilterResults));
        currentItem.TiltSensors.AddRange(GetSensorReadings<TiltSensorReadingVO>(csvReader, classMaps, ref lineFilterResults));
        currentItem.Mags.AddRange(GetSensorReadings<MagSensorReadingVO>(csvReader, classMaps, ref lineFilterResults));

        // Both times start as the row time and may be overridden from the response string below.
        // SystemTime records when the row was imported, in UTC.
        currentItem.ReadingTime = rowDateTime;
        currentItem.GPSTime = rowDateTime;
        currentItem.SystemTime = DateTime.UtcNow;

        ClassMap? responseStringClassMapping = classMaps.FirstOrDefault(x => x.ClassType == typeof(MagResponseStringVO));
        if (responseStringClassMapping is not null)
        {
            // If the response string cannot be read, the whole line is discarded. The first member
            // map of the response mapping is attached so the rejection has a column to point at.
            MagResponseStringVO? record = csvReader.GetRecord<MagResponseStringVO>();
            if (record is null)
            {
                ErrorReporter.ReportLineError("Unable to parse mag response string.", LineCount);
                lineFilterResults.Add(new FilterResult()
                {
                    IsRejected = true,
                    ImportFilterBehavior = ImportFilterBehavior.DiscardLine(),
                    MemberMap = responseStringClassMapping.MemberMaps.FirstOrDefault()!
                });
                return lineFilterResults;
            }

            // The parser is given the current UTC time, not the row time, and the CSV value with a
            // newline appended.
            Collection<IDeviceRO> responses = Parser.Parse(DateTime.UtcNow, record.MagResponseString + "\n");

            if (responses.Count == 0)
            {
                lineFilterResults.Add(new FilterResult()
                {
                    IsRejected = true,
                    ImportFilterBehavior = ImportFilterBehavior.DiscardLine(),
                    MemberMap = responseStringClassMapping.MemberMaps.FirstOrDefault()!,
                    RejectReason = "Unable to parse response from string " + record.MagResponseString
                });
                return lineFilterResults;
            }

            // Extra responses are reported but ignored.
            if (responses.Count > 1)
                ErrorReporter.ReportLineError($"{responses.Count} responses detected in Mag Response String - using first response only", LineCount);

            // The responder handles the first response whatever its type. For the reading cases
            // below, its MagReading then holds the values decoded from this response.
            MagResponder.HandleResponse(responses[0]);

            switch (responses[0].ResponseName)
            {
                case "SynReadingRO":
                case "ExplorerGradReadingRO":
                case "LongReadingRO":
                    MagReadingVO internalMagReading = MagResponder.MagReading;

                    if (UseResponseStringTimeData)
                        currentItem.ReadingTime = internalMagReading.ReadingTime;
                    // Dates are rebuilt only when a start date is given and the row carried no
                    // date (MinValue). For example, with a start date of 1 March, a first response
                    // at 23:59:50 gives 1 March 23:59:50. A next response at 00:00:05 has an
                    // earlier time of day, so it moves to 2 March. An equal or later time keeps
                    // the previous date.
                    if (ImportArgs.StartDate.HasValue && rowDateTime == DateTime.MinValue)
                    {
                        DateOnly? dateTime = null;
                        TimeOnly responseTime = TimeOnly.FromDateTime(internalMagReading.ReadingTime);

                        if (!_lastDateTime.HasValue)
                            dateTime = ImportArgs.StartDate.Value;
                        else if (TimeOnly.FromDateTime(_lastDateTime.Value) > responseTime)
                            dateTime = DateOnly.FromDateTime(_lastDateTime.Value.Date.AddDays(1));
                        else
                            dateTime = DateOnly.FromDateTime(_lastDateTime.Value);

                        // The unconverted local value is stored, so the rollover check compares
                        // raw times of day, not times after the zone and offset are applied.
                        _lastDateTime = new DateTime(dateTime.Value, responseTime);

                        // This replaces any ReadingTime set just above, whatever the time flag
                        // says.
                        currentItem.ReadingTime = SetLineReadingTime(new DateTime(dateTime.Value, responseTime), ImportArgs.TimeOffset, ImportArgs.TimeZoneInfo);
                    }
                    // Values taken from the response string replace the lists wholesale and do not
                    // pass through the member filters that CSV-mapped sensors go through.
                    if (UseResponseStringMagData)
                        currentItem.Mags = internalMagReading.Mags.ToList();
                    if (UseResponseStringAltData)
                        currentItem.Altimeters = internalMagReading.Altimeters.ToList();
                    if (UseResponseStringDepthData)
                        currentItem.DepthSensors = internalMagReading.DepthSensors.ToList();
                    if (UseResponseStringTiltData)
                        currentItem.TiltSensors = internalMagReading.TiltSensors.ToList();
                    break;
                case "ResponseChecksumErrorVO":
                    lineFilterResults.Add(new FilterResult()
                    {
                        IsRejected = true,
                        ImportFilterBehavior = ImportFilterBehavior.DiscardLine(),
                        MemberMap = responseStringClassMapping.MemberMaps.FirstOrDefault()!,
                        RejectReason = "Invalid checksum for " + record.MagResponseString
                    });
                    break;
                default:
                    lineFilterResults.Add(new FilterResult()
                    {
                        IsRejected = true,
                        ImportFilterBehavior = ImportFilterBehavior.DiscardLine(),
                        MemberMap = responseStringClassMapping.MemberMaps.FirstOrDefault()!,
                        RejectReason = "Unable to parse response from string " + record.MagResponseString
                    });
                    break;
            };
        }

        // "&&" binds tighter than "||". The reading is dropped on a DiscardReading rejection of a
        // MagReadingVO member, on any DiscardLine rejection, or when no sensor values of any kind
        // remain. A DiscardReading rejection on a sensor type only drops that sensor, which
        // GetSensorReadings has already done.
        if (lineFilterResults.Any(fr => fr.ImportFilterBehavior.CompareTo(ImportFilterBehavior.DiscardReading()) == 0
            && fr.MemberMap.Data.Member.ReflectedType == typeof(MagReadingVO)
            || fr.ImportFilterBehavior.CompareTo(ImportFilterBehavior.DiscardLine()) == 0) || currentItem.Mags.Count + currentItem.Altimeters.Count + currentItem.DepthSensors.Count + currentItem.TiltSensors.Count == 0)
        {
            // If we have a bad reading record but a good checksum error record, don't keep the reading.
            ClearCurrentItem();
            return lineFilterResults;
        }

        // Rejections are still returned even when the reading passes the duplicate and time
        // checks.
        if (Filter(currentItem, csvReader.Parser.RawRecord))
            CurrentItem = currentItem;

        return lineFilterResults; // For accounting for MagReadingVO not being filtered when mag/other data discard behavior different.
    }

    /// <summary>
    /// Reads one record for every map whose class is the sensor type or a subclass of it, so one
    /// row can give several sensors of a type. A null record is skipped without any rejection.
    /// </summary>
    protected List<TSensorReadingVO> GetSensorReadings<TSensorReadingVO>(
        CsvReader csvReader, IEnumerable<ClassMap> classMaps,
        ref List<FilterResult> filterResults)
    {
        List<TSensorReadingVO> sensorReadings = new();
        foreach (var cm in classMaps.Where(x => x.ClassType == typeof(TSensorReadingVO) || x.ClassType.IsSubclassOf(typeof(TSensorReadingVO))))
        {
            TSensorReadingVO sensorReading = (TSensorReadingVO)csvReader.GetRecord(cm.ClassType);
            if (sensorReading is not null)
            {
                var lineFilterResults = Filter(cm, sensorReading!, csvReader.Parser.RawRecord)
                    .Where(fr => fr.IsRejected).ToList();

                if (lineFilterResults.Any())
                {
                    filterResults.AddRange(lineFilterResults);
                }
                else
                {
                    sensorReadings.Add(sensorReading);
                }
            }
        }
        return sensorReadings;
    }

    /// <summary>
    /// Treats the value as wall-clock time in the given zone, converts it to UTC, then adds the
    /// offset. For example, 10:00 in a fixed UTC+2 zone with an offset of +5 s gives 08:00:05 UTC.
    /// When the zone is null or UTC, only the offset is added.
    /// </summary>
    protected DateTime SetLineReadingTime(DateTime lineDateTime, TimeSpan timeOffset, TimeZoneInfo timeZoneInfo)
    {
        DateTime dt = lineDateTime;
        if (timeZoneInfo is not null && !timeZoneInfo.Equals(TimeZoneInfo.Utc))
        {
            // ConvertTimeToUtc throws if the kind does not match the source zone, so the kind is
            // reset to Unspecified first.
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
            dt = TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
        }

        dt += timeOffset;

        return dt;
    }

    /// <summary>
    /// Runs the filter function of each filterable member with one set. Each failure adds a
    /// rejection that carries that member's configured behavior and a reason chosen by member name,
    /// and it increments ErrorCount. Members without a filter function never reject.
    /// </summary>
    protected override List<FilterResult> Filter(ClassMap map, object obj, string line)
    {
        List<FilterResult> rejectResults = new();

        foreach (MemberMap memberMap in map.MemberMaps)
        {
            // If is FilterableMemberMap and filter function is not null and filter function fails
            if (memberMap is FilterableMemberMap filterableMemberMap
                && filterableMemberMap.FilterFunction is not null
                && !filterableMemberMap.FilterFunction(obj, memberMap.Data.Member))
            {
                FilterResult filterResult = new() { IsRejected = true, MemberMap = memberMap, ImportFilterBehavior = filterableMemberMap.FilterBehavior };
                filterResult.RejectReason = memberMap.Data.Member.Name switch
                {
                    "GradientCondition" => "Gradient condition flag found, excluded",
                    "Poor" => "Poor reading flag found, excluded",
                    "Weak" => "Weak signal flag found, excluded",
                    "Mistuned" => "Mistuned flag found, excluded",
                    "Unlocked"
                    or "Scanning"
                    or "Starting"
                    or "Locked"
                    or "HeatingUp"
                    or "Error" => "Discarded due to " + memberMap.Data.Member.Name.DeCamelCap() + " flag",
                    "Field"
                    or "SignalStrength" => memberMap.Data.Member.Name.DeCamelCap() + " not in range, excluded",
                    _ => memberMap.Data.Member.Name.DeCamelCap() + " does not meet filter criteria, excluded",
                };
                rejectResults.Add(filterResult);
                ErrorCount++;
            }
        }
        return rejectResults;
    }

    protected override MagReadingVO ConvertToEntity(MagReadingVO item)
    {
        return item;
    }

    /// <summary>
    /// The checks run in order: null record, same magnetic field as LastItem, same reading time,
    /// then an earlier reading time. The first match reports the line and rejects it. For example,
    /// a row repeating both the field and the time is reported only as a duplicate field.
    /// </summary>
    protected override bool Filter(MagReadingVO? magReading, string line)
    {
        try
        {
            if (magReading == null)
            {
                ErrorReporter.ReportLineError("Did not parse mag reading from line: \r\n " + line, LineCount);
                ErrorCount++;
                return false;
            }

            // Duplicate data
            if (magReading.MagneticField == LastItem?.MagneticField)
            {
                ErrorReporter.ReportLineError("Duplicate magnetic field." +
                                              $"\r\n   {LastItem?.ReadingTime.ToTraceString()} F:{LastItem?.MagneticField}  " +
                                              $"\r\n   {magReading.ReadingTime.ToTraceString()} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return false;
            }

            // Time did not update
            if (magReading.ReadingTime == LastItem?.ReadingTime)
            {
                ErrorReporter.ReportLineError("Duplicate reading time." +
                                              $"\r\n   {LastItem?.ReadingTime.ToTraceString()} F:{LastItem?.MagneticField}  " +
                                              $"\r\n   {magReading.ReadingTime.ToTraceString()} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return false;
            }

            // Time went backwards
            if (magReading.ReadingTime < LastItem?.ReadingTime)
            {
                ErrorReporter.ReportLineError($"Reading time is before last reading time." +
                                              $"\r\n   {LastItem?.ReadingTime.ToTraceString()} F:{LastItem?.MagneticField}  " +
                                              $"\r\n   {magReading.ReadingTime.ToTraceString()} F:{magReading.MagneticField}", LineCount);
                ErrorCount++;
                return false;
            }

            // Only readings that pass every check reach this point and get their flag reset to 0.
            magReading.Flag = 0;
        }
        catch (Exception ex)
        {
            ErrorCount++;

            // On an exception the user decides what to do. Cancel rejects the reading, while OK
            // falls through and accepts it.
            if (User.ShowMessageBox($"An error occurred saving the imported data.\n{ex.Message}\n Continue importing?", "Mag Data Import Error", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The time of the first buffered reading is captured before the base save runs. It becomes the
    /// date of the layback change, which is written only if the save succeeded, a reading was
    /// buffered and a new layback is required.
    /// </summary>
    public override async Task<bool> ConsumeEntityBufferAsync(CancellationToken cancellationToken, bool forceSave = false)
    {
        // Preserve this for the new layback history entry.
        DateTime? laybackDateTime = EntityBuffer.FirstOrDefault()?.ReadingTime;

        // Save mag readings.
        bool entityBufferConsumed = await base.ConsumeEntityBufferAsync(cancellationToken, forceSave);

        // If mag readings are successfully consumed...
        if (entityBufferConsumed && laybackDateTime.HasValue && _isNewLaybackRequired)
        {
            // Add layback history entry.
            ELREVEX.Model.LaybackHistory.AddLaybackChangeFromImport(new LaybackChangeVO(laybackDateTime.Value, ImportArgs.LaybackDistance, ImportArgs.LaybackOffset), DbContext);
            // Clearing the flag means an import writes at most one layback entry, at the first
            // successful save.
            _isNewLaybackRequired = false;
        }

        return entityBufferConsumed;
    }

    #endregion Methods
}
