using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

public class ReadingTimeValidator
{
    #region Dependency Injection

    protected ISyncMaster SyncMaster { get; set; }
    protected IGPS Gps { get; }
    protected IMag Mag { get; }

    #endregion Dependency Injection


    #region Constants

    public string DefaultTimeSpanFormat = @"d\d\ hh\:mm\:ss\.fff";

    public const double MinSampleRate = 0.5; // never allow the app to expect data more frequently than this (check for app.configs that reduce it lower than this)

    #endregion Constants

    #region Fields

    public IStopwatch InterReadingTimer;

    private ReadingVO _lastReading;
    protected TimeSpan MaximumReadingInterval;

    #endregion Fields

    #region Constructors

    public ReadingTimeValidator(ISyncMaster syncMaster, IGPS gps, IMag mag)
    {
        SyncMaster = syncMaster;
        Gps = gps;
        Mag = mag;
        MaximumSequentialTimeErrors = int.Parse(Utils.SafeGetAppSetting("MaximumSequentialTimeErrors", "5")); //not using AppSettings because of timing issues
        MaximumReadingInterval = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("MaximumReadingDelay", "2000"))); //not using AppSettings because of timing issues
        InterReadingTimer = new MyStopwatch();
    }


    #endregion Constructors

    #region Properties

    public TimeSpan NormalReadingDelay { get; set; }

    public int BehindErrorCount { get; set; }

    public int AheadErrorCount { get; set; }

    public event EventHandler ExceededMaximumErrorCount;

    public TimeSpan BehindThreshold { get; set; }

    public TimeSpan AheadThreshold { get; set; }

    private double LastSampleRate { get; set; }

    public ReadingVO LastReading
    {
        get => _lastReading;
        set
        {
            _lastReading = value;
            InterReadingTimer.Restart();
        }
    }

    /// <summary>
    ///     The maximum number of sequential bad times to allow before asking the user for options.  In general, the slower the
    ///     SampleRate, the higher the number of errors we wait for before asking.  Also, Simulation should wait for many while
    ///     Rover should wait for few.
    /// </summary>
    public int MaximumSequentialTimeErrors { get; set; }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Accepts a reading only if it is not older than the last accepted one and lies within the
    /// behind and ahead thresholds of the survey clock. On acceptance it becomes LastReading and
    /// both error counts reset; on rejection nothing changes and the flag tells why.
    /// </summary>
    public bool CheckReadingTime(ReadingVO reading, out TimeSpan elapsedΔt, out TimeErrorFlag timeErrorFlag)
    {
        // Thresholds are re-read on every call so a changed setting takes effect on the next
        // reading.
        AheadThreshold = AppSettings.ReadingTimeAheadThreshold;
        BehindThreshold = AppSettings.ReadingTimeBehindThreshold;

        var readingTime = reading.ReadingTime;
        elapsedΔt = TimeSpan.Zero;

        // check error
        if (LastReading != null)
        {
            // A reading equal in time to the last one gives zero and passes this check, so
            // duplicates are allowed through here.
            elapsedΔt = readingTime - LastReading.ReadingTime;
            if (elapsedΔt < TimeSpan.Zero)
            {
                timeErrorFlag = TimeErrorFlag.Behind;
                return false;
            }
        }

        // check error
        elapsedΔt = SyncMaster.SurveyTime - readingTime;
        if (elapsedΔt > BehindThreshold)
        {
            timeErrorFlag = TimeErrorFlag.Behind;
            return false;
        }

        // check error
        elapsedΔt = readingTime - SyncMaster.SurveyTime;
        if (elapsedΔt > AheadThreshold)
        {
            timeErrorFlag = TimeErrorFlag.Ahead;
            return false;
        }

        AcceptReading(reading);
        timeErrorFlag = TimeErrorFlag.Ok;
        return true;
    }

    private void HandleError(TimeErrorFlag flag, string reason)
    {
        User.Tell(reason, MessageTypes.TimeError);
        TallyError(TimeErrorFlag.Ahead);
        ReportIfTooManyErrors(TimeErrorFlag.Ahead);
    }

    private void AcceptReading(ReadingVO reading)
    {
        // Setting LastReading also restarts InterReadingTimer, so the timer measures time since
        // the last accepted reading.
        LastReading = reading;
        ClearErrorCount();
    }

    private void ClearErrorCount()
    {
        AheadErrorCount = 0;
        BehindErrorCount = 0;
    }

    /// <summary>
    /// Counts are sequential: an error of one kind resets the count of the other kind, and OK
    /// resets both.
    /// </summary>
    private void TallyError(TimeErrorFlag error)
    {
        switch (error)
        {
            case TimeErrorFlag.Ok:
                ClearErrorCount();
                break;
            case TimeErrorFlag.Behind:
                ++BehindErrorCount;
                AheadErrorCount = 0;
                break;
            case TimeErrorFlag.Ahead:
                ++AheadErrorCount;
                BehindErrorCount = 0;
                break;
        }
    }

    private void ReportIfTooManyErrors(TimeErrorFlag error)
    {
        if (error == TimeErrorFlag.Behind)
        {
            // The counts are cleared after the event is raised, so the event fires again only
            // after another full run of MaximumSequentialTimeErrors errors.
            if (BehindErrorCount >= MaximumSequentialTimeErrors)
            {
                NotifyMaximumErrorExceeded();
                ClearErrorCount();
            }
        }
    }

    private void NotifyMaximumErrorExceeded()
    {
        if (ExceededMaximumErrorCount != null)
            ExceededMaximumErrorCount(this, new EventArgs());
    }

    /// <summary>
    ///     calculate the lag between the timestamp of the previous reading processed and the timestamp of this reading.
    /// </summary>
    /// <remarks>Call this before updating lastTime variables.</remarks>
    public TimeSpan CalculateLag(DateTime readingTime, DateTime lastReadingTime, DateTime lastSystemTime)
    {
        // Reading time gap minus wall time since the last accepted reading; e.g. readings 1 s
        // apart arriving 1.2 s apart gives -0.2 s. The other two parameters do not affect the
        // result.
        return readingTime - lastReadingTime - InterReadingTimer.Elapsed;
    }

    /// <summary>
    ///     calculate the lag between the timestamp of the reading and the computer's wall clock time.  This is to determine if
    ///     we're falling behind.
    /// </summary>
    /// <remarks>Call this before updating lastTime variables.</remarks>
    public TimeSpan CalculateLag(DateTime readingTime)
    {
        // Same sign as the behind check in CheckReadingTime: positive means the reading trails the
        // survey clock.
        return SyncMaster.SurveyTime - readingTime;
    }

    public void Reset()
    {
        // Clearing LastReading restarts InterReadingTimer and makes the next reading skip the
        // ordering check.
        LastReading = null;
        ClearErrorCount();
    }

    #endregion Public Methods
}
