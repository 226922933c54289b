/*
 * Holds the currently open survey as a WPF dependency object whose descriptive fields (name,
 * location, times, surveyor, notes, reading count, database name) mirror a SurveyVO and are
 * persisted through SurveyStorage. Editing the name, location, surveyor or notes runs
 * UpdateSurvey. UpdateSurvey rebuilds a SurveyVO from the current values plus the live database
 * name and magnetometer reading count, starts saving it and publishes SurveyDataEvent. Load
 * resolves the UTM zone master, computes Bounds, applies the stored record and refreshes the times
 * from the magnetometer. Later GPS-driven bound updates depend on that zone master and Bounds.
 * Incoming GPS readings either recompute the bounds from scratch or only widen them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using Unity;
using System.Threading;
using MessageTypes = ELREVEX.Infrastructure.Events.Errors.MessageTypes;
using ELREVEX.DataAccess;

namespace ELREVEX.Model;

public class Survey : DependencyObject, ISurvey
{


    #region Properties
    // ISurvey interface
    public static readonly DependencyProperty SurveyNameProperty = DependencyProperty.Register(
        "SurveyName", typeof(string), typeof(Survey), new FrameworkPropertyMetadata("", OnSurveyNameChanged));
    public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(
       nameof(Location), typeof(string), typeof(Survey), new FrameworkPropertyMetadata("", OnLocationChanged));
    /// <summary>
    /// StartTime defaults to DateTime.MinValue and EndTime to DateTime.MaxValue. Until
    /// UpdateProperties or UpdateSurveyDates sets them, an unloaded survey spans the whole
    /// representable time range.
    /// </summary>
    public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
        nameof(StartTime), typeof(DateTime), typeof(Survey), new FrameworkPropertyMetadata(DateTime.MinValue, OnStartTimeChanged));
    public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(
        nameof(EndTime), typeof(DateTime), typeof(Survey), new FrameworkPropertyMetadata(DateTime.MaxValue, OnEndTimeChanged));
    public static readonly DependencyProperty SurveyorProperty = DependencyProperty.Register(
        nameof(Surveyor), typeof(string), typeof(Survey), new FrameworkPropertyMetadata("", OnSurveyorChanged));
    public static readonly DependencyProperty NotesProperty = DependencyProperty.Register(
        nameof(Notes), typeof(string), typeof(Survey), new FrameworkPropertyMetadata("", OnNotesChanged));
    public static readonly DependencyProperty MagReadingCountProperty = DependencyProperty.Register(
        nameof(MagReadingCount), typeof(int), typeof(Survey), new FrameworkPropertyMetadata(0, OnMagReadingCountChanged));
    public static readonly DependencyProperty DatabaseNameProperty = DependencyProperty.Register(
        nameof(DatabaseName), typeof(string), typeof(Survey), new FrameworkPropertyMetadata("", OnDatabaseNameChanged));
    public static readonly DependencyProperty IsLoadedProperty = DependencyProperty.Register(
        nameof(IsLoaded), typeof(bool), typeof(Survey), new FrameworkPropertyMetadata(false, OnIsLoadedChanged));
    public string SurveyName
    {
        get => (string)GetValue(SurveyNameProperty);
        set => SetValue(SurveyNameProperty, value);
    }
    /// <summary>
    /// WPF invokes this callback only when the effective value actually changes. UpdateSurvey
    /// writes identical values back through UpdateProperties, and that write-back does not recurse
    /// into another save.
    /// </summary>
    private static void OnSurveyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnSurveyNameChanged(e);
    /// <summary>
    /// A name change persists and broadcasts the whole survey immediately. Location, Surveyor and
    /// Notes behave the same way. The StartTime, EndTime, MagReadingCount, DatabaseName and
    /// IsLoaded hooks are empty.
    /// </summary>
    protected virtual void OnSurveyNameChanged(DependencyPropertyChangedEventArgs e)
    {
        UpdateCache();
    }
    public string Location
    {
        get => (string)GetValue(LocationProperty);
        set => SetValue(LocationProperty, value);
    }
    private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    => ((Survey)d).OnLocationChanged(e);
    protected virtual void OnLocationChanged(DependencyPropertyChangedEventArgs e)
    {
        UpdateCache();
    }
    public DateTime StartTime
    {
        get => (DateTime)GetValue(StartTimeProperty);
        set => SetValue(StartTimeProperty, value);
    }
    private static void OnStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    => ((Survey)d).OnStartTimeChanged(e);
    protected virtual void OnStartTimeChanged(DependencyPropertyChangedEventArgs e)
    {
    }
    public DateTime EndTime
    {
        get => (DateTime)GetValue(EndTimeProperty);
        set => SetValue(EndTimeProperty, value);
    }
    private static void OnEndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnEndTimeChanged(e);
    protected virtual void OnEndTimeChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public string Surveyor
    {
        get => (string)GetValue(SurveyorProperty);
        set => SetValue(SurveyorProperty, value);
    }
    private static void OnSurveyorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnSurveyorChanged(e);
    protected virtual void OnSurveyorChanged(DependencyPropertyChangedEventArgs e)
    {
        UpdateCache();
    }
    public string Notes
    {
        get => (string)GetValue(NotesProperty);
        set => SetValue(NotesProperty, value);
    }
    private static void OnNotesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnNotesChanged(e);
    protected virtual void OnNotesChanged(DependencyPropertyChangedEventArgs e)
    {
        UpdateCache();
    }

    public int MagReadingCount
    {
        get => (int)GetValue(MagReadingCountProperty);
        set => SetValue(MagReadingCountProperty, value);
    }
    private static void OnMagReadingCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnMagReadingCountChanged(e);
    protected virtual void OnMagReadingCountChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public string DatabaseName
    {
        get => (string)GetValue(DatabaseNameProperty);
        set => SetValue(DatabaseNameProperty, value);
    }
    private static void OnDatabaseNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnDatabaseNameChanged(e);
    protected virtual void OnDatabaseNameChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public bool IsLoaded
    {
        get => (bool)GetValue(IsLoadedProperty);
        set => SetValue(IsLoadedProperty, value);
    }
    private static void OnIsLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((Survey)d).OnIsLoadedChanged(e);
    protected virtual void OnIsLoadedChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    protected IEventAggregator EventAggregator;

    public IUnityContainer Container { get; }

    protected SurveyStorage SurveyStorage;

    public GeoPoint StartPosition { get; set; }

    // This is the UTM zone of the survey
    public int? UtmZone => utmZoneMaster?.UtmZone;
    /// <summary>
    /// Resolved lazily from the container by SetSurveyUtmZone or LoadSurveyUtmZoneFromDb.
    /// SetSurveyBounds dereferences it without a null check, so one of those two must have run
    /// before any bounds are computed.
    /// </summary>
    private IUtmZoneMaster utmZoneMaster;

    // Computed and set by the SetSurveyBounds
    // Which is called as events reset the setting
    public GeoBounds Bounds { get; set; }

    protected IMag Mag;
    public IGPS Gps { get; }
    protected IGuideLine GuideLine;
    #endregion // Properties
    public Survey(IUnityContainer container, IMag mag, IEventAggregator ea, IGuideLine guideLine, IGPS gps)
    {
        Container = container;
        Gps = gps;
        SurveyStorage = container.Resolve<SurveyStorage>();
        Mag = mag;
        EventAggregator = ea;
        GuideLine = guideLine;
        // Passing true makes Prism hold a strong reference to this handler, and the handler runs
        // on the publisher's thread. As a result, the survey keeps receiving GPS data as long as
        // the aggregator lives.
        EventAggregator.GetEvent<GPSDataReceivedEvent>().Subscribe(OnGpsDataReceived, true);
    }

    /// <summary>
    /// Any edit of a tracked field goes through the full UpdateSurvey path: the properties are
    /// reapplied, the save is started and SurveyDataEvent is published.
    /// </summary>
    private void UpdateCache()
    {
        UpdateSurvey();
    }

    protected void OnGpsDataReceived(GPSDataEventArgs args)
    {
        // Note: the event only triggers when the sample is valid,
        // but we validate here anyway.
        if (args.GPSReading != null
            && args.GPSReading.IsValid
            && Gps.IsLogging)
        {
            // Below 200 stored readings, the bounds are rebuilt on every reading, which also
            // reapplies the UTM zone. From 200 on, Bounds is only widened in place by the
            // reading's ToFishGeoPoint and ToGeoPoint positions, so Bounds must already be set by
            // then.
            if (Gps.GPSReadings.Count < 200)
            {
                // Slurry up GPS readings while the Bounds are emptish
                SetSurveyBounds();
            }
            else
            {
                Bounds.UpdateBounds(args.GPSReading.ToFishGeoPoint());
                Bounds.UpdateBounds(args.GPSReading.ToGeoPoint());
            }
        }
    }

    /// <summary>
    /// Uses GeoBounds computed from the stored GPS positions,
    /// or from the guidelines if there are none.
    /// If none of the above exist, a past known GPS position is used 
    /// If no GPS position is known the bounds are set around 0,0.
    /// The UTM zone is the survey zone if set, otherwise the zone of the NW corner.
    /// </summary>
    /// <returns></returns>
    public GeoBounds GetSurveyBounds()
    {
        var geoBounds = new GeoBounds();

        // GetBounds fills geoBounds from the stored GPS positions and returns false when there are
        // none. Only in that case, and only if at least one guideline exists, are the guideline
        // bounds copied in.
        if (!GPSStorage.GetBounds(ref geoBounds)
            && GuideLine.GuideLines.Count > 0)
        {
            // GPSReadings were empty, try first guideline
            geoBounds.Copy(GuideLine.Bounds);
        }

        // Still invalid means neither source gave a point. A box is then built around the last
        // valid GPS fix, or around GeoPoint(0, 0), stretched by 100 in each of the four
        // directions, so callers never receive empty bounds.
        if (!geoBounds.IsValid())
        {
            // Really? Nothing in database?
            if (Gps.HasValidPosition)
            {
                var pos = Gps.LastValidPosition;
                geoBounds
                    .UpdateBounds(pos)
                    .StretchSouthEast(100d, 100d)
                    .StretchNorthWest(100d, 100d);
            }
            else
            {
                geoBounds
                    .UpdateBounds(new GeoPoint(0d, 0d))
                    .StretchSouthEast(100d, 100d)
                    .StretchNorthWest(100d, 100d);
            }

        }

        // A zone of 0 is treated like no zone, so the zone of the north-west corner is used
        // instead. SetSurveyBounds later applies any non-null master zone on top of this.
        if (this.UtmZone == null || this.UtmZone == 0)
        {
            geoBounds.UtmZone = geoBounds.NorthWest.Zone;
        }
        else
        {
            geoBounds.UtmZone = (int)this.UtmZone;
        }

        return geoBounds;
    }
    public SurveyVO ToSurveyVO()
    {
        // The database name comes from the live connection and the count from the in-memory
        // readings, not from the DatabaseName and MagReadingCount properties. UpdateSurvey
        // therefore overwrites those two properties with current values.
        return new SurveyVO(SurveyName, Location, StartTime, EndTime, 
            Surveyor, Notes, BOBDBConnection.GetDatabaseName(), Mag.MagReadings.Count);
    }

    /// <summary>
    /// IsLoaded stays false for the whole sequence. The zone master must be set up before
    /// SetSurveyBounds. The stored values are applied first, then UpdateSurveyDates overrides the
    /// times and count from the magnetometer, and finally the merged state is saved and published.
    /// </summary>
    public void Load()
    {
        IsLoaded = false;
        SetSurveyUtmZone();
        SetSurveyBounds();

        SurveyVO vo = SurveyStorage.ReadSurveyVO();

        UpdateProperties(vo);
        UpdateSurveyDates();
        UpdateSurvey();
        IsLoaded = true;
    }

    private void SetSurveyUtmZone()
    {
        if (utmZoneMaster == null)
        {
            utmZoneMaster = Container.Resolve<IUtmZoneMaster>();
        }
        utmZoneMaster.InitSurveyUtmZone(null);
    }


    public void LoadSurveyUtmZoneFromDb()
    {
        if (utmZoneMaster == null)
        {
            utmZoneMaster = Container.Resolve<IUtmZoneMaster>();
        }
        // Bounds are recomputed from the re-read zone before UtmZoneChangedEvent is published, so
        // subscribers see bounds that already match the new zone.
        utmZoneMaster.InitSurveyUtmZoneFromDb(31);
        SetSurveyBounds();
        EventAggregator.GetEvent<UtmZoneChangedEvent>().Publish(utmZoneMaster.UtmZone);
    }

    public void SetSurveyBounds()
    {
        // gets survey bounds, zone is calculated from NW corner
        Bounds = GetSurveyBounds();

        // override with the survey UTM zone if we have one
        if (utmZoneMaster.UtmZone != null)
        {
            // The master's zone, when it is not null, replaces whichever zone GetSurveyBounds
            // picked for the bounds.
            Bounds.UtmZone = (int)utmZoneMaster.UtmZone;
        }
    }
    private void RetryFetchSurvey(int timeoutSeconds)
    {
        var watch = new Stopwatch();
        var frameTime = TimeSpan.FromSeconds(timeoutSeconds);
        
        watch.Start();
        while (watch.Elapsed < frameTime)
        {
            try
            {
            }
            catch (Exception e)
            {
                if (watch.Elapsed >= frameTime)
                {
                    throw new Exception("Retry Fetch Surveys timed out.", e);
                }
                Thread.Sleep(1);
                continue;
            }
            break;
        }
    }

    public void UpdateSurvey()
    {
        UpdateSurvey(ToSurveyVO());
    }

    public void UpdateSurvey(SurveyVO survey)
    {
        // The VO is applied to the properties before saving, so the object and the stored record
        // carry the same values.
        UpdateProperties(survey);

        // This guarantees UI won't freeze during queries
        _ = SurveyStorage.UpdateSurveyAsync(survey);
        // The save is started but not awaited, so this publish happens before the save finishes.
        // It is sent with DataAction.Add on every call, including updates of an existing survey.
        EventAggregator.GetEvent<SurveyDataEvent>().Publish(new SurveyDataEventArgs(survey, DataAction.Add));
    }

    public void DeleteSurvey(SurveyVO survey)
    {
        SurveyStorage.DeleteSurvey(survey);
    }

    /// <summary>
    /// The condition is true when Mag or MagReadings is null as well, because null != 0;
    /// Mag.FirstReading is then read regardless.
    /// </summary>
    public void UpdateSurveyDates()
    {
        if (Mag?.MagReadings?.Count != 0)
        {
            StartTime = Mag.FirstReading.ReadingTime;
            // With no last reading, EndTime falls back to StartTime. For example, a single reading
            // at 10:00 gives both StartTime and EndTime as 10:00.
            EndTime = Mag.LastReading?.ReadingTime ?? StartTime;
            MagReadingCount = Mag.MagReadings.Count;
        }
    }

    private void UpdateProperties(SurveyVO survey)
    {
        // A null VO leaves every property unchanged.
        if (survey == null)
        {
            // Nothing to do
            return;
        }
        // Each change to SurveyName, Location, Surveyor or Notes triggers its own save, using the
        // values assigned up to that point. Changes to StartTime, EndTime, MagReadingCount and
        // DatabaseName trigger no save.
        SurveyName = survey.SurveyName;
        Location = survey.Location;
        StartTime = survey.StartTime;
        EndTime = survey.EndTime;
        Surveyor = survey.Surveyor;
        Notes = survey.Notes;
        MagReadingCount = survey.MagReadingCount;
        DatabaseName = survey.DatabaseName;
    }
}
