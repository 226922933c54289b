/*
 * Keeps the live state of one GPS receiver as WPF dependency properties and derives position,
 * speed, track and time offset from each reading. Derived classes pass readings to
 * UpdateProperties, which fills the properties, computes speed and track from the reading history,
 * and refreshes LastValidPosition. LogReading and HandleOutOfSequenceReading write to GPSStorage,
 * and RaiseGPSDataEvent publishes readings through the event aggregator. Logging can follow the
 * magnetometer's logging and sampling state, and Load rebuilds the reading history, UTM zone and
 * last valid position from storage when a survey is opened.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.ExtensionMethods;
using Microsoft.VisualBasic;
using ELREVEX.Infrastructure.Geodesy;
using Prism.Events;
using Unity;
using System.Collections.Generic;

namespace ELREVEX.Model
{
    /// <summary>
    /// Abstract base for GPS devices; subclasses feed readings in and override the protected
    /// virtual hooks to react to property changes.
    /// </summary>
    public abstract class GPSBase : DependencyObject, IGPSBase
    {
        /// <summary>
        /// Track, FishTrack, GPSTimeOffset, TimeReadingReceived, ReadingTime and FixQuality
        /// register change callbacks that forward to per-instance virtual methods; the other
        /// properties have no callback.
        /// </summary>
        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register("Track", typeof(double), typeof(GPSBase), new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None, OnTrackChanged));

        public static readonly DependencyProperty FishTrackProperty =
            DependencyProperty.Register("FishTrack", typeof(double), typeof(GPSBase), new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None, OnFishTrackChanged));

        public static readonly DependencyProperty GPSTimeOffsetProperty =
            DependencyProperty.Register("GPSTimeOffset", typeof(TimeSpan), typeof(GPSBase), new FrameworkPropertyMetadata(default(TimeSpan),
                FrameworkPropertyMetadataOptions.None,
                OnGPSTimeOffsetChanged));

        public static readonly DependencyProperty TimeReadingReceivedProperty =
            DependencyProperty.Register("TimeReadingReceived", typeof(DateTime), typeof(GPSBase), new FrameworkPropertyMetadata(default(DateTime),
                FrameworkPropertyMetadataOptions.None,
                OnTimeReadingReceivedChanged));

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(GPSBase), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty ReadingTimeProperty =
            DependencyProperty.Register("ReadingTime", typeof(DateTime), typeof(GPSBase), new FrameworkPropertyMetadata(default(DateTime),
                FrameworkPropertyMetadataOptions.None,
                OnReadingTimeChanged));

        public static readonly DependencyProperty LatitudeProperty =
            DependencyProperty.Register("Latitude", typeof(double), typeof(GPSBase), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty LongitudeProperty =
            DependencyProperty.Register("Longitude", typeof(double), typeof(GPSBase), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty SatelliteCountProperty =
            DependencyProperty.Register("SatelliteCount", typeof(int), typeof(GPSBase), new FrameworkPropertyMetadata(default(int)));

        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(double), typeof(GPSBase), new FrameworkPropertyMetadata(default(double)));

        /// <summary>
        /// Defaults to 1 rather than 0, so IsReadingValid is true until a reading sets a zero fix
        /// quality.
        /// </summary>
        public static readonly DependencyProperty FixQualityProperty =
            DependencyProperty.Register("FixQuality", typeof(int), typeof(GPSBase), new FrameworkPropertyMetadata(1,
                FrameworkPropertyMetadataOptions.None,
                OnFixQualityChanged));

        /// <summary>
        /// Assigned from outside; nothing shown in this class reads it.
        /// </summary>
        public IStopwatch InterReadingTimer { get; set; }

        protected IUnityContainer Container;
        protected IEventAggregator EventAggregator;
        protected GPSStorage GpsStorage;
        protected IGuideLine GuideLine;
        protected IMag Mag;
        /// <summary>
        /// Backing flag for IsLogging, recomputed by SetLoggingState whenever the magnetometer's
        /// logging or sampling state changes.
        /// </summary>
        private bool _isLogging;
        private bool _isSampling;

        /// <summary>
        /// Survives between readings and is reloaded from storage after a survey reload, so the map
        /// keeps a position even when current readings are invalid.
        /// </summary>
        private GeoPlotPoint _lastValidPosition;
        /// <summary>
        /// When true, readings are stored only while the magnetometer is both logging and sampling;
        /// when false, logging is always on.
        /// </summary>
        protected bool LogOnlyWhenMagIsLogging;
        protected int ReadingsToUseToCalculateTrack = 3;
        /// <summary>
        /// Lazily filled from the first stored reading; stays null while storage holds no readings.
        /// </summary>
        private int? _utmZone;

        /// <summary>
        /// Mag must be assigned before SetLoggingState runs at the end, because that method reads
        /// Mag.IsLogging and Mag.IsSampling.
        /// </summary>
        protected GPSBase(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IGeoCalculator geoCalculator,
            IDataAccumulatorGPSReading gpsReadings)
        {
            Container = container;
            GuideLine = container.Resolve<IGuideLine>();
            EventAggregator = eventAggregator;
            GeoCalculator = geoCalculator;
            Mag = mag;
            GPSReadings = gpsReadings;
            Name = "";
            GpsStorage = Container.Resolve<GPSStorage>();

            // Replaces the field's initial value of 3 with the application setting.
            ReadingsToUseToCalculateTrack = Infrastructure.AppSettings.ReadingsToUseToCalculateBoatHeading;
            EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent);
            Mag.PropertyChanged += Mag_PropertyChanged;

            // Any value other than a case-insensitive "true" turns the magnetometer dependency
            // off.
            LogOnlyWhenMagIsLogging = Utils.SafeGetAppSetting("GPS.LogOnlyWhenMagIsLogging", "true").ToUpper() == "TRUE";
            SetLoggingState();
        }

        public GPSReadingVO LastReading
        {
            // Null-conditional so the property returns null instead of throwing while no
            // accumulator is set.
            get { return GPSReadings?.LastReading; }
        }

        public GPSReadingVO FirstReading
        {
            get { return GPSReadings?.FirstReading; }
        }

		/// <summary>
		/// Runs on the survey reload event and acts only once loading has finished, so the position
		/// read from storage belongs to the new survey.
		/// </summary>
		private void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
		{
			if (args.IsAfterLoad)
			{
				_lastValidPosition = GpsStorage.GetLastValidReading()?.ToGeoPlotPoint();
			}
		}

		/// <summary>
		/// Detaches the handler from the previous connection first; otherwise status changes on the
		/// old connection would keep reaching this object after the swap.
		/// </summary>
		public void SetDeviceConnection(IDeviceConnection conn)
        {
            if (Connection != null)
            {
                Connection.PropertyChanged -= Connection_PropertyChanged;
            }
            Connection = conn;
            Connection.PropertyChanged += Connection_PropertyChanged;
        }

        /// <summary>
        /// Stops sampling whenever the connection drops or times out.
        /// </summary>
        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                switch (Connection.ConnectionStatus)
                {
                    case DeviceConnectionStatus.Disconnected:
                        // A drop that follows a NoResponse timeout has already been reported as an
                        // error, so the disconnect warning is shown only for other transitions.
                        if (Connection.PreviousConnectionStatus != DeviceConnectionStatus.NoResponse)
                        {
                            User.Tell("GPS disconnected.", Infrastructure.Events.Errors.MessageTypes.Warning);
                        }
                        IsSampling = false;
                        return;
                    case DeviceConnectionStatus.NoResponse:
                        User.Tell("Timed out waiting for response from GPS.", Infrastructure.Events.Errors.MessageTypes.Error);
                        IsSampling = false;
                        break;
                }
            }
        }

        protected IGeoCalculator GeoCalculator { get; set; }

        private ReadingTimeValidator _readingTimeValidator;
        /// <summary>
        /// Resolved from the container on first use and cached for later calls.
        /// </summary>
        protected ReadingTimeValidator ReadingTimeValidator
        {
            get
            {
                if (_readingTimeValidator == null)
                {
                    _readingTimeValidator = this.Container.Resolve<ReadingTimeValidator>();
                }
                return _readingTimeValidator;
            }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Write-only convenience that copies both coordinates of a point into Latitude and
        /// Longitude.
        /// </summary>
        public GeoPoint GeoPoint
        {
            set
            {
                Latitude = value.Latitude;
                Longitude = value.Longitude;
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        public ISyncMaster SyncMaster { get; set; }

        public List<GuideLineVO> GuideLines
        {
            get { return GuideLine.GuideLines; }
        }

        /// <summary>
        /// LastValidPosition is a GeoPlotPoint which is a latitude and longitude which the latitude and
        /// longitude keep getting updated.  Also, the ReadingTime and WhenLocationWasLastUpdated are
        /// stored
        /// </summary>
        public GeoPlotPoint LastValidPosition
        {
            get { return _lastValidPosition; }
            set
            {
                _lastValidPosition = value;
                _lastValidPosition?.IsValid();
                OnPropertyChanged("LastValidPosition");
            }
        }

        public int ReadingID { get; set; }

        public TimeSpan GPSTimeOffset
        {
            get { return (TimeSpan)GetValue(GPSTimeOffsetProperty); }
            set { SetValue(GPSTimeOffsetProperty, value); }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsLogging
        {
            get { return _isLogging; }
            set
            {
                if (_isLogging != value)
                {
                    _isLogging = value;
                    OnPropertyChanged("IsLogging");
                }
            }
        }

        /// <summary>
        /// Unlike IsLogging, raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsSampling
        {
            get { return _isSampling; }
            set
            {
                _isSampling = value;
                OnPropertyChanged("IsSampling");
            }
        }

        /// <summary>
        /// Shifts the offset by the system clock change and marks it invalid, so the next
        /// UpdateTime call accepts a fresh offset whatever its size.
        /// </summary>
        public void AdjustTimeOffset(TimeSpan clockChange)
        {
            GPSTimeOffset -= clockChange;
            TimeOffsetIsValid = false;
        }

        public DateTime TimeReadingReceived
        {
            get { return (DateTime)GetValue(TimeReadingReceivedProperty); }
            set { SetValue(TimeReadingReceivedProperty, value); }
        }

        public DateTime ReadingTime
        {
            get { return (DateTime)GetValue(ReadingTimeProperty); }
            set { SetValue(ReadingTimeProperty, value); }
        }

        public double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        public double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        /// <summary>
        /// Valid means any nonzero fix quality; UpdateProperties sets 0 for a GGA fix of 0 or an
        /// RMC status of "V".
        /// </summary>
        public bool IsReadingValid
        {
            get { return FixQuality != 0; }
        }

        public int SatelliteCount
        {
            get { return (int)GetValue(SatelliteCountProperty); }
            set { SetValue(SatelliteCountProperty, value); }
        }

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        /// <summary>
        /// Static bridge from the dependency property system to the instance; it reads the new
        /// value from the property itself.
        /// </summary>
        private static void OnTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gpsBase = d as GPSBase;
            var oldTrack = (double)e.OldValue;
            var track = gpsBase.Track;
            gpsBase.OnTrackChanged(oldTrack, track);
        }

        /// <summary>
        /// Empty hook; override to react to boat track changes with the old and new bearing.
        /// </summary>
        protected virtual void OnTrackChanged(double oldTrack, double newTrack)
        {
        }

        public double Track
        {
            get { return (double)GetValue(TrackProperty); }
            set { SetValue(TrackProperty, value); }
        }

        /// <summary>
        /// Same bridge as for Track, for the track computed from fish positions.
        /// </summary>
        private static void OnFishTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gpsBase = d as GPSBase;
            var oldTrack = (double)e.OldValue;
            var track = gpsBase.FishTrack;
            gpsBase.OnFishTrackChanged(oldTrack, track);
        }

        protected virtual void OnFishTrackChanged(double oldFishTrack, double newFishTrack)
        {
        }

        public double FishTrack
        {
            get { return (double)GetValue(FishTrackProperty); }
            set { SetValue(FishTrackProperty, value); }
        }

        public IDeviceConnection Connection { get; set; }

        public IDataAccumulatorGPSReading GPSReadings { get; set; }

        ///<summary>
        /// Snapshot
        ///</summary>
        public GeoPoint GetGeoPoint()
        {
            return new GeoPoint(Latitude, Longitude);
        }

        public virtual bool IsMainGps { get { return true; } }

        /// <summary>
        /// Duration makes the difference absolute, so a receive time up to 12 hours either side of
        /// now counts as fresh, provided a valid last position exists.
        /// </summary>
        public bool HasFreshData
        {
            get
            {
                var sinceLastFix = TimeReadingReceived.Subtract(DateTime.UtcNow).Duration();
                return (LastValidPosition?.IsValid() ?? false) && sinceLastFix < TimeSpan.FromHours(12);
            }
        }

        /// <summary>
        /// Load function to reset readings and their dependencies when a new survey is loaded
        ///</summary>
        public void Load()
        {
            GPSReadings ??= Container.Resolve<IDataAccumulatorGPSReading>();
            GPSReadings.Readings = GpsStorage.ReadGPSReadings();
            GetFirstUtmZone(out _utmZone);
            ReadingID = GpsStorage.FetchLastId(IsMainGps);
            // Runs UpdateProperties, which also recomputes speed, track and LastValidPosition from
            // the loaded history.
            UpdateProperties(GPSReadings.Count == 0 ? GPSGGAReadingVO.Null : GPSReadings.LastReading);

            // Overrides whatever UpdateProperties set with the last valid reading in storage, or
            // the current coordinates when there is none.
            LastValidPosition = GetLastValidPosition();

            // A null reading with the Delete action tells subscribers to drop the GPS data they
            // hold for the previous survey.
            RaiseGPSDataEvent(null, DataAction.Delete);
        }

        /// <summary>
        /// Falls back to a point stamped with the current UTC time at the current Latitude and
        /// Longitude when storage has no valid reading.
        /// </summary>
        private GeoPlotPoint GetLastValidPosition()
        {
            return GpsStorage.GetLastValidReading()?.ToGeoPlotPoint() ??
                   new GeoPlotPoint(DateTime.UtcNow, Latitude, Longitude, Latitude, Longitude);
        }

        /// <summary>
        /// Marks the connection as connected and resumes sampling.
        /// </summary>
        public void UpdateStatus()
        {
            Connection.ConnectionStatus = DeviceConnectionStatus.Connected;
            IsSampling = true;
        }

        /// <summary>
        /// Locate the cross track distance from the GPS current position to a line defined by start and end points.
        /// </summary>
        /// <param name="start">Start of line</param>
        /// <param name="end">End of line</param>
        /// <returns>The distance in meters from the current location to the line.</returns>
        public double CrossTrackDistance(GeoPoint start, GeoPoint end)
        {
            // Uses the last valid position instead of the raw Latitude and Longitude, so an
            // invalid current reading does not change the result.
            var position = LastValidPosition;
            return GeoCalculator.XTE(start, end, position, Track);
        }

        /// <summary>
        /// ChangeLoggedReading - Called from the ReadingEditor to write the gps reading to the Database.
        /// </summary>
        /// <param name="gpsReading">The GPS reading.</param>
        /// <param name="readingIndex">Index of the reading.</param>
        public virtual void ChangeLoggedReading(GPSReadingVO gpsReading, int readingIndex)
        {
            // Writes back only when logging, the fix is valid and the edited reading has the same
            // time as the latest reading; other edits are ignored.
            if (gpsReading == null) return;
            if (!IsLogging) return;
            if (gpsReading.FixQuality == 0) return;
            if (GPSReadings.LastReading.ReadingTime == gpsReading.ReadingTime)
            {
                GPSReadings[readingIndex] = gpsReading;
                GpsStorage.UpdateReading(ref gpsReading, ReadingFlags.Ok, true);

            }
        }

        /// <summary>
        /// With the magnetometer dependency on, both its logging and sampling flags must be true.
        /// </summary>
        private void SetLoggingState()
        {
            IsLogging = LogOnlyWhenMagIsLogging ? Mag.IsLogging && Mag.IsSampling : true;
        }

        protected void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two magnetometer properties affect the GPS logging state.
            if (e.PropertyName == "IsLogging" || e.PropertyName == "IsSampling")
            {
                SetLoggingState();
            }
        }

        #region Event Handlers Children Can Override

        private static void OnGPSTimeOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GPSBase)?.OnGPSTimeOffsetChanged(e);
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change of the offset.
        /// </summary>
        protected virtual void OnGPSTimeOffsetChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((TimeSpan)e.NewValue != (TimeSpan)e.OldValue)
                OnPropertyChanged("GPSTimeOffset");
        }

        private static void OnSelectedPortTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GPSBase)?.OnSelectedPortTypeChanged(e);
        }

        protected virtual void OnSelectedPortTypeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion Event Handlers Children Can Override

        #region Event Handlers

        private static void OnTimeReadingReceivedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GPSBase)?.OnTimeReadingReceivedChanged(e);
        }

        /// <summary>
        /// Same change check as for GPSTimeOffset, for the receive time.
        /// </summary>
        protected virtual void OnTimeReadingReceivedChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((DateTime)e.NewValue != (DateTime)e.OldValue)
                OnPropertyChanged("TimeReadingReceived");
        }

        private static void OnReadingTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GPSBase)?.OnReadingTimeChanged(e);
        }

        /// <summary>
        /// Empty hook for subclasses that react to a new GPS reading time.
        /// </summary>
        protected virtual void OnReadingTimeChanged(DependencyPropertyChangedEventArgs e)
        { }

        #endregion Event Handlers

        protected void OnPropertyChanged(string propname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Set to true by UpdateLastValidPosition; nothing shown resets it.
        /// </summary>
        public bool HasValidPosition { get; set; }

        /// <summary>
        /// UpdateLastValidPosition will update the LastValidPosition with the most recent GPS information
        /// as long as it is a valid value.  The LastValidPosition gets displayed on the Boat and
        /// Fish on the Map and also Northing/Easting gets calculated off of it for the various views.
        /// </summary>
        protected virtual void UpdateLastValidPosition()
        {
            // Both the fix quality and the position itself must be valid before the last valid
            // position moves.
            if (!IsReadingValid) return;
            var newPosition = ToGeoPlotPoint();
            if (!newPosition.IsValid()) return;
            LastValidPosition = newPosition;
            HasValidPosition = true; // Indicates that the values are not null or 0 lat/long

        }

        /// <summary>
        /// The same coordinates fill both the boat and the fish pairs of the point.
        /// </summary>
        public virtual GeoPlotPoint ToGeoPlotPoint()
        {
            return new GeoPlotPoint(ReadingTime, Latitude, Longitude, Latitude, Longitude);
        }

        public bool TimeOffsetIsValid { get; set; }

        /// <summary>
        /// Keeps the smallest absolute offset between GPS time and receive time seen so far.
        /// Example: offsets of 2 s and then 0.5 s leave 0.5 s; a later 1 s is ignored unless
        /// AdjustTimeOffset has marked the offset invalid.
        /// </summary>
        public void UpdateTime(DateTime gpsTime, DateTime timeReceived)
        {
            var newGPSTimeOffset = gpsTime.Subtract(timeReceived);
            if (newGPSTimeOffset.Duration() < GPSTimeOffset.Duration() || !TimeOffsetIsValid)
            {
                GPSTimeOffset = newGPSTimeOffset;
                TimeOffsetIsValid = true;
            }
        }

        /// <summary>
        /// Invalid fixes leave the reading time, receive time and offset untouched.
        /// </summary>
        protected void UpdateTime(GPSReadingVO gpsFix)
        {
            if (gpsFix.IsValid)
            {
                ReadingTime = gpsFix.ReadingTime;
                TimeReadingReceived = gpsFix.SystemTime;
                UpdateTime(ReadingTime, TimeReadingReceived);
            }
        }

        /// <summary>
        /// The storage write is not awaited, and the UTM zone is then taken from this reading's
        /// coordinates.
        /// </summary>
        protected void LogReading(GPSReadingVO gpsReading)
        {
            if (!IsLogging)
                return;

            if (!gpsReading.IsValid)
                return;

            GpsStorage.CreateGpsReadingAsync(gpsReading, ReadingFlags.Ok, true);
            UtmZone = UtmConvert.StandardZone(gpsReading.Latitude, gpsReading.Longitude);

        }

        /// <summary>
        /// Publishes the GPS data event for the reading, with this GPS as the source.
        /// </summary>
        /// <param name="gpsReading">The GPS reading.</param>
        /// <param name="action">The data action.</param>
        protected void RaiseGPSDataEvent(GPSReadingVO gpsReading, ELREVEX.Infrastructure.Events.DataAction action)
        {
            var args = new GPSDataEventArgs(gpsReading, this, action)
            {
                TimeReadingReceived = TimeReadingReceived
            };
            EventAggregator.GetEvent<GPSDataReceivedEvent>().Publish(args);
        }

        /// <summary>
        /// Properties are filled before the derived values because IsReadingValid, CalculateSpeed
        /// and CalculateTrack read them; UpdateLastValidPosition runs last so it sees the final
        /// FixQuality.
        /// </summary>
        protected virtual void UpdateProperties(GPSReadingVO gpsReading)
        {
            ReadingTime = gpsReading.ReadingTime;
            Latitude = gpsReading.Latitude;
            Longitude = gpsReading.Longitude;
            // A GGA reading sets satellites and fix quality, and computes speed and track from the
            // stored history.
            var ggaReading = gpsReading as GPSGGAReadingVO;
            if (ggaReading != null)
            {
                SatelliteCount = ggaReading.SatelliteCount;
                FixQuality = ggaReading.FixQuality;
                Speed = CalculateSpeed();
                Track = CalculateTrack(false);
            }

            // Don't overwrite the calculated speed and track unless we have RMC data
            var rmcReading = gpsReading as GPSRMCReadingVO;
            if (rmcReading != null)
            {
                // An RMC status of "V" forces an invalid fix; any other status lifts a zero fix
                // quality to 1 and leaves a nonzero one as it is.
                if (rmcReading.Status == "V")
                {
                    FixQuality = 0;
                }
                else if (FixQuality == 0)
                {
                    FixQuality = 1;
                }

                // Speed and track reported in RMC replace the values computed above.
                Speed = rmcReading.Speed;
                Track = rmcReading.Track;
            }

            // Fish track is always computed from history, for both reading types.
            FishTrack = CalculateTrack(isFishTrack: true);
            UpdateLastValidPosition();
        }

        /// <summary>
        /// Needs at least three readings; otherwise the current Speed is returned. Uses the last
        /// two readings: 100 m covered in 20 s gives 5 m/s, which is then converted to knots. A
        /// zero or negative time step keeps the current speed.
        /// </summary>
        protected double CalculateSpeed()
        {
            var speed = Speed;
            if (GPSReadings.Count > 1)
            {
                var newPosition = GPSReadings.LastReading.ToGeoPoint();
                var newReadingTime = GPSReadings.LastReading.ReadingTime;
                if (GPSReadings.Count <= 2)
                    return speed;
                var oldPosition = GPSReadings[GPSReadings.Count - 2].ToGeoPoint();
                var oldReadingTime = GPSReadings[GPSReadings.Count - 2].ReadingTime;

                var dTime = newReadingTime.Subtract(oldReadingTime);
                if (dTime > TimeSpan.Zero)
                {
                    var distance = GeoCalculator.Distance(oldPosition, newPosition);
                    speed = GeoCalculator.MetersPerSecondToKnots(distance / dTime.TotalSeconds);
                }
            }
            return speed;
        }

        /// <summary>
        /// Bearing from an earlier reading to the latest, using fish positions when isFishTrack is
        /// set.
        /// </summary>
        protected double CalculateTrack(bool isFishTrack = false)
        {
            double track;
            // With fewer than two readings there is nothing to measure, so the current Track is
            // kept.
            if (GPSReadings.Count < 2)
            {
                track = Track;
            }
            else
            {
                var newPosition = isFishTrack
                    ? GPSReadings.LastReading.ToFishGeoPoint()
                    : GPSReadings.LastReading.ToGeoPoint();
                // The index never goes below 1. With two readings, Count-2 is 0 and index 1 is
                // used, which is the latest reading itself.
                int previousIndex = Math.Max(GPSReadings.Count - 2, 1);
                var oldPosition = isFishTrack
                    ? GPSReadings[previousIndex].ToFishGeoPoint()
                    : GPSReadings[previousIndex].ToGeoPoint();
                track = GeoCalculator.Bearing(oldPosition, newPosition);

                // A NaN bearing, for example between identical positions, keeps the current Track.
                if (double.IsNaN(track))
                {
                    track = Track;
                }
            }
            return track;
        }

        /// <summary>
        /// Handles situation where GPSReading time is earlier than the time of the last reading
        /// received.
        /// </summary>
        /// <param name="sender">The specific GPSBase that this error happens on.</param>
        /// <param name="gpsReading">The gps reading.</param>
        protected virtual void HandleOutOfSequenceReading(GPSBase sender, GPSReadingVO gpsReading, TimeErrorFlag flag)
        {
            if (!gpsReading.IsValid)       // We will not log readings that are invalid
                return;
            TimeSpan duration;

            // Without history, the lag is computed from the reading time alone; otherwise it is
            // computed against the latest reading's GPS and system times.
            if (GPSReadings.Count == 0)
            {
                duration = this.ReadingTimeValidator.CalculateLag(gpsReading.ReadingTime);
            }
            else
            {
                duration = this.ReadingTimeValidator.CalculateLag(
                    readingTime: gpsReading.ReadingTime,
                    lastReadingTime: GPSReadings.LastReading.ReadingTime,
                    lastSystemTime: GPSReadings.LastReading.SystemTime);
            }

            // Publishes the time error even when the reading is not stored.
            EventAggregator.GetEvent<ReadingTimeErrorEvent>().Publish(new ReadingTimeErrorEventArgs(gpsReading.ReadingTime, DeviceType.Gps, flag, duration));

            if (IsLogging && gpsReading.IsValid)
            {
                // Missing fish coordinates are filled from the boat coordinates so the stored row
                // has a position in both pairs.
                if (double.IsNaN(gpsReading.FishLatitude))
                {
                    gpsReading.FishLatitude = gpsReading.Latitude;
                }

                if (double.IsNaN(gpsReading.FishLongitude))
                {
                    gpsReading.FishLongitude = gpsReading.Longitude;
                }

                // Stored synchronously with the Error flag, so these readings stay separate from
                // normal readings written with the Ok flag.
                GpsStorage.CreateGPSReading(ref gpsReading, ReadingFlags.Error, IsMainGps);
            }
        }

        /// <summary>
        /// GetPathLength calculates the accumulated path length for a range of time.
        /// </summary>
        public double GetPathLength(DateRange range)
        {
            // Readings are searched by time, so the list must be sorted by ReadingTime. A negative
            // result is the bitwise complement of the insertion point; stepping back one makes the
            // first segment start at or before range.Start.
            var startSegIndex = GPSReadings.Readings.BinarySearch(new GPSReadingVO(range.Start), new GPSReadingTimeComparer());
            if (startSegIndex < 0)
                startSegIndex = ~startSegIndex;
            if (startSegIndex > 0)
                startSegIndex--;
            startSegIndex = startSegIndex.ConstrainTo(0, GPSReadings.Readings.Count - 1);

            // The end index is the first reading at or after range.End, clamped to the last
            // reading.
            var endSegIndex = GPSReadings.Readings.BinarySearch(new GPSReadingVO(range.End), new GPSReadingTimeComparer());
            if (endSegIndex < 0)
                endSegIndex = ~endSegIndex;
            endSegIndex = endSegIndex.ConstrainTo(0, GPSReadings.Readings.Count - 1);

            // No readings, or both ends on the same reading, gives 0 and a message to the user.
            if (GPSReadings.Readings.Count == 0 || startSegIndex == endSegIndex)
            {
                User.Tell("There are no GPS readings to analyze for this date range", Infrastructure.Events.Errors.MessageTypes.Error);
                return 0;
            }

            var firstReading = GPSReadings.Readings[startSegIndex];
            int p = startSegIndex + 1;

            double totalLength = 0;
            // Adds the fish-position distance of each segment. The last segment is scaled by the
            // share of its time that falls before range.End: a 10 s segment ending 6 s after
            // range.End counts 40% of its length. The first segment is not trimmed.
            for (; p <= endSegIndex; p++)
            {
                var gpsReading = GPSReadings.Readings[p];
                var lenPartial = GeoCalculator.Distance(firstReading.ToFishGeoPoint(), gpsReading.ToFishGeoPoint());
                if (p == endSegIndex)
                {
                    var elapsedTime = gpsReading.ReadingTime - firstReading.ReadingTime;
                    var dTime = range.End - firstReading.ReadingTime;
                    var percRemaining = (dTime.TotalMilliseconds) / (elapsedTime.TotalMilliseconds);
                    lenPartial *= percRemaining;
                }

                // A NaN segment is skipped and firstReading does not move, so the next segment is
                // measured from the last reading that was added.
                if (!double.IsNaN(lenPartial))
                {
                    totalLength += lenPartial;
                    firstReading = gpsReading;
                }
            }

            return totalLength;
        }

        /// <summary>
        /// Takes the zone of the fish position of the first stored reading; returns false and a
        /// null zone when storage is empty.
        /// </summary>
        public bool GetFirstUtmZone(out int? firstZone)
        {
            var firstReadingVO = GpsStorage.FetchFirstNReadings(n: 1);
            if (firstReadingVO.Count > 0)
            {
                var gp = firstReadingVO[0].ToFishGeoPoint();
                firstZone = gp.Zone;
                return true;
            }
            firstZone = default;
            return false;
        }

        public int? UtmZone
        {
            get
            {
                // Asks storage again on each get while the zone is still null.
                if (!_utmZone.HasValue) GetFirstUtmZone(out _utmZone);
                return _utmZone;
            }
            set { _utmZone = value; }
        }

        public GeoBounds GetSurveyBounds()
        {
            // These calls use GPSStorage directly rather than the GpsStorage instance field.
            var bounds = GPSStorage.GetGeoBounds();
            bool boundsAreValid = bounds.IsValid();
            if (boundsAreValid)
            {
                bounds.UtmZone = GPSStorage.GetZoneOfFirstValidReading();
            }
            else
            {
                // Without valid bounds, a fixed small box with zone 30 is returned so callers
                // always get bounds.
                bounds = new GeoBounds(0.001, -0.001, -0.001, 0.001, 30);
            }

            return bounds;
        }

        #region FixQuality

        private static void OnFixQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GPSBase)?.OnFixQualityChanged(e);
        }

        /// <summary>
        /// Empty hook for subclasses that react to fix quality changes.
        /// </summary>
        protected virtual void OnFixQualityChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public int FixQuality
        {
            get { return (int)GetValue(FixQualityProperty); }
            set { SetValue(FixQualityProperty, value); }
        }

        #endregion FixQuality

        /// <summary>
        /// Estimates distance covered between two times from the average speed of the readings
        /// around them. Fewer than three readings give NaN.
        /// </summary>
        protected double FindDistanceBetweenReadings(DateTime t1, DateTime t2)
        {
            if (GPSReadings.Count < 3)
                return double.NaN;
            int index1;
            int index2;
            // A time after the last valid position maps to the newest reading; a time
            // FindIndexAtTime cannot place maps to the first reading.
            if (t1 > LastValidPosition?.ReadingTime)
                index1 = GPSReadings.Count - 1;
            else
            {
                index1 = GPSReadings.FindIndexAtTime(t1);
                if (index1 == -1) index1 = 0;
            }
            if (t2 > LastValidPosition?.ReadingTime)
                index2 = GPSReadings.Count - 1;
            else
            {
                index2 = GPSReadings.FindIndexAtTime(t2);
                if (index2 == -1) index2 = 0;
            }
            // Both times on one reading leave no time step to divide by, so the pair is widened by
            // one reading, backward if possible.
            if (index1 == index2)
            {
                if (index1 > 0)
                    index1--;
                else
                    index2++;
            }

            var pt1 = GPSReadings[index1].ToGeoPlotPoint();
            var pt2 = GPSReadings[index2].ToGeoPlotPoint();
            var distance = GeoCalculator.Distance(pt1.FishGeoPoint, pt2.FishGeoPoint);
            var dt = pt2.ReadingTime - pt1.ReadingTime;
            // Fish distance divided by the readings' time step, times the requested interval: 50 m
            // over 10 s with t2 - t1 of 4 s gives 20 m.
            return distance / dt.TotalSeconds * (t2 - t1).TotalSeconds;
        }
    }
}
