/*
 * Tracks how far the GPS clock, the mag's clock and a chosen survey reference sit from the
 * computer's UTC clock, and uses those offsets to convert times and to set the mag's clock. Each
 * time estimate is the current system UTC time plus one offset: GPSTimeOffset comes from the Gps
 * object, MagTimeOffset from the Mag object, and SurveyTimeOffset is picked from those (or zero)
 * by SyncDevice in UpdateSurveyTimeOffset. Property-change events from the Gps, its connection and
 * the Mag drive automatic device selection, automatic synchronization through
 * MagCommands.SynchronizeMag, and recomputation of the synchronization flags exposed as dependency
 * properties. A Windows clock change is relayed through the event aggregator to
 * OnWindowsTimeChanged, which shifts the stored offsets by the measured jump. Gps and Mag must be
 * assigned before Synchronize or the Gps and Mag handlers run, since those dereference both
 * directly.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Extensions;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Model
{
    /// <summary>
    /// Derives from DependencyObject so that the sync state can be bound, with each dependency
    /// property routing its change callback to a protected virtual hook.
    /// </summary>
    public class SyncMaster : DependencyObject, ISyncMaster
    {
        protected IEventAggregator EventAggregator;
        /// <summary>
        /// Starts true, so the first valid GPS time offset after construction can trigger a
        /// one-shot sync in Gps_PropertyChanged; it is set again whenever the GPS connection comes
        /// up under AutoSynchronize.
        /// </summary>
        private bool _syncAfterConnectGPS = true;
        private IGPS _gps;
        private IMag _mag;
        private TimeSpan setTimeCommandDelay;
        private TimeSpan syncLatency;
        private ITransceiver _transceiver;
        /// <summary>
        /// Set when Synchronize stops sampling, and read by OnMagTimeResponseReceived to decide
        /// whether to restart it.
        /// </summary>
        public bool WasSamplingBeforeSync { get; set; } = false;
        public Stopwatch SessionTimer { get; private set; }
        public Stopwatch SystemClockTimer { get; private set; }
        public ITransceiver Transceiver
        {
            get => _transceiver;
            // HasGps is a nullable bool, so only an explicit true turns AutoSynchronize off; null
            // (unknown) and false leave it unchanged.
            set
            {
                _transceiver = value;
                if (Transceiver.HasGps == true)
                {
                    AutoSynchronize = false;
                }
            }
        }

        public SyncMaster(IEventAggregator ea, ITransceiver transceiver)
        {
            this.EventAggregator = ea;
            // Going through the property setter applies the HasGps check before Initialize loads
            // AutoSynchronize from the settings.
            Transceiver = transceiver;
            // Registers this instance back on the transceiver so it can reach the sync state.
            Transceiver.SyncMaster = this;
            Initialize();
        }

        ~SyncMaster()
        {
            // Detaches from the static SystemEvents.TimeChanged event that SubscribeToEvents
            // attached to.
            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
        }

        public void Initialize()
        {
            // Every Execute of MagCommands.SynchronizeMag elsewhere in this class reaches
            // Synchronize through this registration.
            MagCommands.SynchronizeMag.RegisterCommand(new DelegateCommand<object>(Synchronize));
            // GPS and Computer stay in this list for the life of the instance; only IntegratedGPS
            // is later added or removed by UpdateAvailableSyncDevices.
            AvailableSyncDevices = new ObservableCollection<SyncDevices>() { SyncDevices.GPS, SyncDevices.Computer, SyncDevices.IntegratedGPS};
            // Settings are read as strings; with the defaults this gives a 2500 ms set-time delay
            // and a 750 ms tolerance, and a non-numeric setting makes Convert.ToInt32 throw.
            setTimeCommandDelay = TimeSpan.FromMilliseconds(Convert.ToInt32(Utils.SafeGetAppSetting("SetTimeCommandDelay", "2500")));
            SyncTolerance = TimeSpan.FromMilliseconds(Convert.ToInt32(Utils.SafeGetAppSetting("Sync.Tolerance", "750")));
            // AutoSynchronize is loaded before SyncDevice, so its change handler sees the
            // SyncDevice current at this point (the registered default Computer on a new instance)
            // and does not raise the integrated-GPS prompt here.
            AutoSynchronize = Convert.ToBoolean(Utils.SafeGetAppSetting("AutoSynchronizeMag", "False"));
            var tmpDevice = Utils.SafeGetAppSetting("Sync.Device", "Nothing");
            // Enum.Parse throws if the saved name does not match a SyncDevices member;
            // OnSyncDeviceChanged returns early here because Mag is not yet assigned.
            SyncDevice = (SyncDevices)Enum.Parse(typeof(SyncDevices), tmpDevice);
            SubscribeToEvents();
            SessionStart = DateTime.UtcNow;
            SessionTimer = new Stopwatch();
            SessionTimer.Start();
            // SystemClockUpdateTime and SystemClockTimer together give the system time the clock
            // is expected to show, which OnWindowsTimeChanged compares against to measure a clock
            // jump.
            SystemClockUpdateTime = DateTime.UtcNow;
            SystemClockTimer = new Stopwatch();
            SystemClockTimer.Start();
        }

        private void SubscribeToEvents()
        {
            EventAggregator?.GetEvent<ReloadSurveyEvent>().Subscribe((evArgs) => OnSurveyLoaded(evArgs));
            // Windows clock changes arrive here indirectly: SystemEvents_TimeChanged publishes
            // SystemTimeChangedEvent, and this subscription turns it into a call to
            // OnWindowsTimeChanged.
            EventAggregator?.GetEvent<SystemTimeChangedEvent>().Subscribe((args) => OnWindowsTimeChanged(args));
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
        }

        public bool CanGpsSync(MagReadingVO lastReading)
        { 
            // True only when the GPS has fresh data and the current GPS time estimate is already
            // later than the reading's timestamp.
            return this.Gps.HasFreshData && GPSTimeEstimate > lastReading.ReadingTime; 
        }

        private void OnSurveyLoaded(ReloadSurveyEventArgs evArgs)
        {
            // A loaded survey never keeps Nothing as its device; it falls back to the external
            // GPS.
            if (SyncDevice == SyncDevices.Nothing)
            {
                SyncDevice = SyncDevices.GPS;
            }
            if (evArgs.IsBeforeLoad)
            {
                // Before a survey loads, the transceiver's GPS presence is reset to null, meaning
                // not yet known.
                Transceiver.HasGps = null;
            }
        }

        public DateTime SessionStart
        {
            get;
            set;
        }

        public DateTime SystemClockUpdateTime
        {
            get;
            set;
        }

        public IGPS Gps
        {
            get
            {
                return _gps;
            }
            // Moves the PropertyChanged handler from the old GPS to the new one; a null value
            // cannot be stored, because the handler is attached to the new object without a check.
            set
            {
                if (_gps != value)
                {
                    if (_gps != null)
                    {
                        _gps.PropertyChanged -= Gps_PropertyChanged;
                    }
                    _gps = value;
                    _gps.PropertyChanged += Gps_PropertyChanged;
                    // The new GPS may carry a different Connection object, so the connection
                    // handler is rebound too.
                    SubscribeToGpsConnectionEvents();
                }
            }
        }

        public void SubscribeToGpsConnectionEvents()
        {
            if (Gps.Connection != null)
            {
                // Removing before adding keeps exactly one handler attached however often this is
                // called, for example on every "Connection" property change.
                Gps.Connection.PropertyChanged -= GPSConnection_PropertyChanged;
                Gps.Connection.PropertyChanged += GPSConnection_PropertyChanged;
            }
        }

        public IMag Mag
        {
            get
            {
                return _mag;
            }
            // Same handler swap as the Gps setter: a null value cannot be stored, because the
            // handler is attached without a check.
            set
            {
                if (_mag != value)
                {
                    if (_mag != null)
                    {
                        _mag.PropertyChanged -= Mag_PropertyChanged;
                    }
                    _mag = value;
                    _mag.PropertyChanged += Mag_PropertyChanged;
                }
            }
        }

        public ObservableCollection<SyncDevices> AvailableSyncDevices
        {
            get;
            set;
        }

        public TimeSpan SetTimeCommandDelay
        {
            get { return setTimeCommandDelay; }
            set
            {
                setTimeCommandDelay = value;
                // Persisted in milliseconds with invariant culture, the same key and unit that
                // Initialize reads back.
                Utils.SaveAppSetting("SetTimeCommandDelay", setTimeCommandDelay.TotalMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public TimeSpan SyncLatency
        {
            get { return syncLatency; }
            set
            {
                syncLatency = value;
                // Persisted in milliseconds with invariant culture under "Sync.Latency".
                Utils.SaveAppSetting("Sync.Latency", syncLatency.TotalMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public bool IsMagSynchronized
        {
            get
            {
                // Both estimates add an offset to their own read of DateTime.UtcNow, so the
                // difference is in effect MagTimeOffset minus SurveyTimeOffset; for 1.2 s and 0.3
                // s that is 0.9 s, which fails the default 750 ms tolerance.
                var refTime = MagTimeEstimate;
                var offset = (refTime - SurveyTime).Duration();
                // Strict comparison: an offset exactly equal to SyncTolerance counts as not
                // synchronized.
                return offset < SyncTolerance;
            }
        }

        public bool IsGpsSynchronized
        {
            get
            {
                // In effect compares GPSTimeOffset with SurveyTimeOffset, so it is always true
                // while SyncDevice is GPS and UpdateSurveyTimeOffset has copied the GPS offset.
                var refTime = GPSTimeEstimate;
                var offset = (refTime - SurveyTime).Duration();
                return offset < SyncTolerance;
            }
        }

        public DateTime GPSTimeEstimate
        {
            get
            {
                return ConvertToGpsTime(DateTime.UtcNow);
            }
        }

        public DateTime MagTimeEstimate
        {
            get { return ConvertToMagTime(DateTime.UtcNow); }
        }

        public DateTime SurveyTime
        {
            get { return ConvertToSurveyTime(DateTime.UtcNow); }
        }

        /// <summary>
        /// Default zero, meaning survey time equals system time until UpdateSurveyTimeOffset sets
        /// it from SyncDevice.
        /// </summary>
        public static readonly DependencyProperty SurveyTimeOffsetProperty = DependencyProperty.Register("SurveyTimeOffset", typeof(TimeSpan), typeof(SyncMaster), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnSurveyTimeOffsetChanged));
        public TimeSpan SurveyTimeOffset
        {
            get { return (TimeSpan)GetValue(SurveyTimeOffsetProperty); }
            set { SetValue(SurveyTimeOffsetProperty, value); }
        }
        private static void OnSurveyTimeOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (SyncMaster)d;
            TimeSpan oldSurveyTimeOffset = (TimeSpan)e.OldValue;
            var newSurveyTimeOffset = obj.SurveyTimeOffset;
            obj.OnSurveyTimeOffsetChanged(oldSurveyTimeOffset, newSurveyTimeOffset);
        }
        protected virtual void OnSurveyTimeOffsetChanged(TimeSpan oldSurveyTimeOffset, TimeSpan newSurveyTimeOffset)
        {
        }

        public TimeSpan MagTimeOffset
        {
            get
            {
                // Falls back to zero while no Mag is assigned, so mag time then equals system
                // time.
                return Mag?.MagTimeOffset ?? TimeSpan.Zero;
            }
        }

        public TimeSpan GPSTimeOffset
        {
            get
            {
                // default(TimeSpan) is zero, so without a GPS the GPS time estimate equals system
                // time.
                return Gps?.GPSTimeOffset ?? default(TimeSpan);
            }
        }

        /// <summary>
        /// Offsets are added to system time to reach device time and subtracted to go back, so each
        /// conversion below is a sum of offsets.
        /// </summary>
        public DateTime ConvertToGpsTime(DateTime systemTime)
        {
            return systemTime + GPSTimeOffset;
        }

        public DateTime ConvertToMagTime(DateTime systemTime)
        {
            return systemTime + MagTimeOffset;
        }

        public DateTime ConvertFromMagToSystemTime(DateTime magTime)
        {
            return magTime - MagTimeOffset;
        }

        public DateTime ConvertFromMagToGpsTime(DateTime magTime)
        {
            return ConvertToGpsTime(ConvertFromMagToSystemTime(magTime));
        }

        /// <summary>
        /// Removes the mag offset and adds the survey offset; a mag time of 12:00:05 with
        /// MagTimeOffset +5 s and SurveyTimeOffset +2 s gives 12:00:02.
        /// </summary>
        public DateTime ConvertFromMagToSurveyTime(DateTime magTime)
        {
            return ConvertToSurveyTime(ConvertFromMagToSystemTime(magTime));
        }

        public DateTime ConvertToSurveyTime(DateTime systemTime)
        {
            return systemTime + SurveyTimeOffset;
        }

        /// <summary>
        /// Accepts any object because it is registered as a DelegateCommand&lt;object&gt;; only a
        /// SyncMagArgs changes the device, and other arguments keep the current SyncDevice.
        /// </summary>
        public void Synchronize(object syncMagArgs)
        {
            if (syncMagArgs is SyncMagArgs syncArgs)
            {
                SyncDevice = syncArgs.SyncDevice;
            }

            // Runs after the argument is applied, so with AutoSelectSyncDevice on, or a Nothing
            // device, the device passed in can still be replaced.
            MaybeAutoselectSyncDevice();

            if (SyncDevice == SyncDevices.IntegratedGPS)
            {
                // With integrated GPS the mag syncs itself via SyncToInternalGps and no time is
                // sent from here; when the sensor is missing only an error is shown, yet
                // TimeSynchronized below is still updated.
                if (Mag.Structure.Has(SensorType.GPS))
                {
                    MagCommands.SyncToInternalGps.Execute(null);
                    User.Tell("Syncing mag with integrated GPS...", MessageTypes.Information);
                }
                else
                {
                    User.Tell("No Integrated GPS.", MessageTypes.Error);
                }
            }
            else
            {
                var showSyncMessage = true;
                if (!Gps.Connection.IsConnected && SyncDevice == SyncDevices.GPS)
                {
                    // Duration() makes this direction-free: the prompt appears only when the last
                    // GPS time reading is more than 10 seconds away from now, so a GPS that just
                    // dropped out is still used silently.
                    if ((Gps.TimeReadingReceived.Subtract(DateTime.UtcNow)).Duration() > TimeSpan.FromSeconds(10))
                    {
                        showSyncMessage = false;
                        switch (MessageBox.Show("GPS is disconnected. Do you want to sync with Computer instead? ", "Synchronizing to GPS", MessageBoxButton.YesNoCancel, MessageBoxImage.Error))
                        {
                            case MessageBoxResult.Yes:
                                // Changing SyncDevice runs OnSyncDeviceChanged, which resets
                                // SurveyTimeOffset to zero, so the SurveyTime sent below becomes
                                // plain system time.
                                SyncDevice = SyncDevices.Computer;
                                break;
                            case MessageBoxResult.No:
                                User.Tell("Synchronizing to estimate of GPS time because its disconnected");
                                break;
                            case MessageBoxResult.Cancel:
                                // Cancel leaves without stopping sampling, sending a time, or
                                // updating TimeSynchronized and LastSyncDevice.
                                return;
                        }
                    }
                }
                if (showSyncMessage)
                {
                    User.Tell("Syncing mag with " + SyncDevice.ToString() + "...", MessageTypes.Information);
                }


                if (Mag.IsSampling)
                {
                    // Remembered so OnMagTimeResponseReceived can restart sampling once the mag
                    // answers.
                    WasSamplingBeforeSync = Mag.IsSampling;
                    User.Tell("Sampling stopped to sync with " + SyncDevice.ToString(), MessageTypes.Warning);
                    MagCommands.StopSampling.Execute(null);
                }


                // With the TxcvrNull protocol the time goes straight to the mag; otherwise it goes
                // through the transceiver. Either way the value sent is the survey time at this
                // moment.
                if (Transceiver.Protocol == Protocols.TxcvrNull)
                {
                    MagCommands.SetTime.Execute(SurveyTime);
                }
                else
                {
                    TxcvrCommands.SetTime.Execute(SurveyTime);
                }
            }

            TimeSynchronized = DateTime.UtcNow;
            Mag.LastSyncDevice = SyncDevice;
        }
        void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Publishes with null arguments; the subscription in SubscribeToEvents forwards this
            // to OnWindowsTimeChanged.
            EventAggregator.GetEvent<SystemTimeChangedEvent>().Publish(null);
        }


        #region AreMagAndGpsSynchronized
        /// <summary>
        /// Recomputes GpsLag and both synchronization flags from the current offsets; called
        /// whenever a GPS or mag offset, the sync device or the auto-correct device changes.
        /// </summary>
        private void UpdateAreMagAndGpsSynchronized()
        {
            // A missing transceiver or sync time counts as DateTime.MinValue, which is never
            // within the one-hour window below.
            DateTime lastGpsSyncTime = Transceiver?.LastGpsSyncTime ?? DateTime.MinValue;
            if (Mag.Structure.HasInternalGPS || (Transceiver?.HasGps == true && (DateTime.UtcNow - lastGpsSyncTime).TotalSeconds < 3600))
            {
                // There is an integrated GPS or a recently synced transceiver GPS; disable the GPS synchronization warning.
                AreMagAndGpsSynchronized = true;
            }
            else
            {
                if (Mag.UseTopsideTimestamp)
                {
                    // With topside timestamps the reference is survey time, so this uses the
                    // GPS-versus-survey comparison.
                    AreMagAndGpsSynchronized = IsGpsSynchronized;
                }
                else
                {
                    var timeDiff = (MagTimeEstimate - GPSTimeEstimate).Duration();
                    // Requires both a mag-to-GPS clock difference under SyncTolerance and a last
                    // GPS position that is a valid GeoPoint; no position makes the flag false.
                    AreMagAndGpsSynchronized = (timeDiff < SyncTolerance) && Gps.LastValidPosition is GeoPoint point && point.IsValid();
                }
            }
            // With topside timestamps the lag is measured from the survey offset, otherwise from
            // the mag offset; a MagTimeOffset of 2 s and GPSTimeOffset of 0.5 s give a GpsLag of
            // 1.5 s.
            GpsLag = Mag.UseTopsideTimestamp ? SurveyTimeOffset - GPSTimeOffset : MagTimeOffset - GPSTimeOffset;
            // Integrated GPS always counts as synchronized; GPS additionally needs fresh data; any
            // other device only needs the mag within tolerance of survey time.
            if (SyncDevice == SyncDevices.IntegratedGPS || (SyncDevice == SyncDevices.GPS && Gps.HasFreshData && IsMagSynchronized) || (SyncDevice != SyncDevices.GPS && IsMagSynchronized))
            {
                AreMagAndSyncDeviceSynchronized = true;
            }
            else
            {
                AreMagAndSyncDeviceSynchronized = false;
            }
        }

        public static readonly DependencyProperty AreMagAndSyncDeviceSynchronizedProperty = DependencyProperty.Register("AreMagAndSyncDeviceSynchronized", typeof(bool), typeof(SyncMaster), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAreMagAndSyncDeviceSynchronizedChanged));
        public bool AreMagAndSyncDeviceSynchronized
        {
            get { return (bool)GetValue(AreMagAndSyncDeviceSynchronizedProperty); }
            set { SetValue(AreMagAndSyncDeviceSynchronizedProperty, value); }
        }
        private static void OnAreMagAndSyncDeviceSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnAreMagAndSyncDeviceSynchronizedChanged(e);
        }
        protected virtual void OnAreMagAndSyncDeviceSynchronizedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true, so no GPS warning shows before the first update.
        /// </summary>
        public static readonly DependencyProperty AreMagAndGpsSynchronizedProperty = DependencyProperty.Register("AreMagAndGpsSynchronized", typeof(bool), typeof(SyncMaster), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnAreMagAndGPSSynchronizedChanged));
        public bool AreMagAndGpsSynchronized
        {
            get { return (bool)GetValue(AreMagAndGpsSynchronizedProperty); }
            set { SetValue(AreMagAndGpsSynchronizedProperty, value); }
        }
        private static void OnAreMagAndGPSSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnAreMagAndGPSSynchronizedChanged(e);
        }
        protected virtual void OnAreMagAndGPSSynchronizedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region GpsLag
        public static readonly DependencyProperty GpsLagProperty = DependencyProperty.Register("GpsLag", typeof(TimeSpan), typeof(SyncMaster), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.None, OnGpsLagChanged));
        /// <summary>
        /// Based on MagTimeOffset if UseTopsideTimestamp is false, else on SurveyTimeOffset
        /// </summary>
        public TimeSpan GpsLag
        {
            get { return (TimeSpan)GetValue(GpsLagProperty); }
            set { SetValue(GpsLagProperty, value); }
        }
        private static void OnGpsLagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnGpsLagChanged(e);
        }
        protected virtual void OnGpsLagChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region AvailableSyncDevices

        /// <summary>
        /// Keeps the list used for device choice in step with the hardware; adding and removing go
        /// through the collection extension methods AddDistinct and RemoveAll.
        /// </summary>
        void SetSyncDeviceAvailability(SyncDevices sd, bool isAvailable)
        {
            if (isAvailable)
            {
                AvailableSyncDevices.AddDistinct(sd);
            }
            else
            {
                AvailableSyncDevices.RemoveAll(sd);
            }
        }

        public void UpdateAvailableSyncDevices()
        {
            // Only the integrated GPS entry depends on the mag's structure.
            SetSyncDeviceAvailability(SyncDevices.IntegratedGPS, Mag.Structure.HasInternalGPS);
        }

        #endregion
        #region Device we sync to

        private void MaybeAutoselectSyncDevice()
        {
            // Runs only when auto-selection is on or no device is set.
            if (AutoSelectSyncDevice || SyncDevice == SyncDevices.Nothing)
            {//If IGPS is available, use it. Next use GPS if it is connected with fresh data. Otherwise use PC
                // Integrated GPS wins unless AutoSynchronize is on, since OnAutoSynchronizeChanged
                // does not allow auto-sync with integrated GPS.
                if (Mag.Structure.Has(SensorType.GPS) && !AutoSynchronize)
                {
                    SyncDevice = SyncDevices.IntegratedGPS;
                }
                else if (SyncDevice != SyncDevices.Computer && Gps.HasFreshData && Gps.Connection.IsConnected)
                {
                    SyncDevice = SyncDevices.GPS;
                }
                else
                {
                    SyncDevice = SyncDevices.Computer;
                }
            }
        }

        private void GPSConnection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The external GPS connection is irrelevant while the mag syncs to its own GPS.
            if (SyncDevice == SyncDevices.IntegratedGPS)
            {
                return;
            }
            if (e.PropertyName == "IsConnected" && AutoSynchronize)
            {
                if (Gps.Connection.IsConnected)
                {
                    // A connecting GPS does not sync at once; the flag makes the next valid
                    // GPSTimeOffset update in Gps_PropertyChanged trigger the sync.
                    _syncAfterConnectGPS = true;
                }
                else
                {
                    // A lost GPS connection under AutoSynchronize falls back to syncing against
                    // the computer clock.
                    MagCommands.SynchronizeMag.Execute(new SyncMagArgs(SyncDevices.Computer, true));
                }
            }
        }

        /// <summary>
        /// Handle Property changes, primarily from Gps and GpsConnection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Gps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // All GPS property changes are ignored with integrated GPS, including the
            // survey-offset and flag updates.
            if (SyncDevice == SyncDevices.IntegratedGPS)
            {
                return;
            }
            if (e.PropertyName == "Connection")
            {
                SubscribeToGpsConnectionEvents();
            }
            if (e.PropertyName == nameof(Gps.GPSTimeOffset))
            {
                // One-shot sync after a GPS connect: needs a valid reading, no GPS sensor on the
                // mag, automatic commands allowed, and a connected mag. The flag is cleared even
                // when the mag is already within tolerance.
                if (_syncAfterConnectGPS && Gps.IsReadingValid && !Mag.Structure.Has(SensorType.GPS) && Mag.Structure.AllowAutomaticCommands && Mag.Connection.IsConnected)
                {
                    if (!IsMagSynchronized)
                    {
                        MagCommands.SynchronizeMag.Execute(new SyncMagArgs(SyncDevices.GPS, true));
                    }
                    _syncAfterConnectGPS = false;
                }
                // Runs on every GPS offset change so survey time follows the GPS when SyncDevice
                // is GPS.
                UpdateSurveyTimeOffset();
                UpdateAreMagAndGpsSynchronized();
            }

            // Under auto-selection, a valid GPS time while another device is selected moves the
            // sync to the GPS; the string literal matches nameof(Gps.GPSTimeOffset) above.
            if (AutoSynchronize && e.PropertyName == "GPSTimeOffset" && Gps.IsReadingValid && SyncDevice != SyncDevices.GPS && AutoSelectSyncDevice && !Mag.Structure.Has(SensorType.GPS))
            {
                MagCommands.SynchronizeMag.Execute(new SyncMagArgs(SyncDevices.GPS, true));
            }
        }

        /// <summary>
        /// Handle Property changes, primarily from Mag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Structure")
            {
                UpdateAvailableSyncDevices();
                // A mag with internal GPS forces the integrated GPS device, replacing whatever the
                // user selected.
                if (SyncDevice != SyncDevices.IntegratedGPS && Mag.Structure.HasInternalGPS) //if fixed GPS, override user selection
                    SyncDevice = SyncDevices.IntegratedGPS;

                if (Mag.Structure.HasInternalGPS)
                {
                    // With an internal GPS the mag's own timestamps are used rather than topside
                    // ones.
                    Mag.UseTopsideTimestamp = false;
                }
            }
            else if (e.PropertyName == nameof(Mag.MagTimeOffset))
            {
                // A drifted mag clock is resynced automatically to the current device, except with
                // integrated GPS, which is never auto-synchronized from here.
                if (!IsMagSynchronized && AutoSynchronize && SyncDevice != SyncDevices.IntegratedGPS)
                {
                    MagCommands.SynchronizeMag.Execute(new SyncMagArgs(SyncDevice, true));
                }

                UpdateSurveyTimeOffset();
                UpdateAreMagAndGpsSynchronized();
            }
            else if (e.PropertyName == nameof(Mag.MagTime))
            {
            }
            else if (e.PropertyName == nameof(Mag.IsSampling)) 
            {
                if (Mag.IsSampling)
                {
                    // Once sampling runs again, the pending restart is cancelled, so
                    // OnMagTimeResponseReceived will not start it a second time.
                    WasSamplingBeforeSync = false;
                }
            }
        } //end property changed

        public void OnWindowsTimeChanged(EventArgs args)
        {
            DateTime now = DateTime.UtcNow;
            // The stopwatch is not affected by clock changes, so this is the time the clock would
            // show had it not been changed; 10 minutes after the last update, a clock set forward
            // by 60 s gives a delta of +60 s.
            var expectedTime = SystemClockUpdateTime + SystemClockTimer.Elapsed;
            // The reference is reset before adjusting, so the next change is measured from here.
            SystemClockUpdateTime = DateTime.UtcNow;
            SystemClockTimer.Restart();
            var delta = now - expectedTime;
            // Both offsets are shifted by the same jump, keeping device time estimates stable
            // across the system clock change.
            Gps.AdjustTimeOffset(delta);
            Mag.AdjustTimeOffset(delta);
            if (Mag.Connection.IsConnected)
            {
                User.Tell("System clock was changed. Getting mag time...");
                // When the mag is connected its time is requested again to refresh the offset.
                MagCommands.GetTime.Execute(null);
            }
            else
            {
                User.Tell("System clock was changed.");
            }
        }

        public void OnMagTimeResponseReceived()
        {
            // Restarts only if sampling was stopped for a sync and has not already resumed; the
            // flag is cleared either way so later time responses do nothing.
            if (!Mag.IsSampling && WasSamplingBeforeSync)
            {
                MagCommands.StartSampling.Execute(null);
            }
            WasSamplingBeforeSync = false;
        }

        #endregion //Device we sync to

        #region AutoCorrectDevice
        public static readonly DependencyProperty AutoCorrectDeviceProperty = DependencyProperty.Register("AutoCorrectDevice", typeof(SyncDevices), typeof(SyncMaster), new FrameworkPropertyMetadata(SyncDevices.Computer, FrameworkPropertyMetadataOptions.None, OnAutoCorrectDeviceChanged));
        public SyncDevices AutoCorrectDevice
        {
            get { return (SyncDevices)GetValue(AutoCorrectDeviceProperty); }
            set { SetValue(AutoCorrectDeviceProperty, value); }
        }
        private static void OnAutoCorrectDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnAutoCorrectDeviceChanged(e);
        }
        protected virtual void OnAutoCorrectDeviceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Returns early until Mag is assigned, because both updates below read Mag.
            if (this.Mag == null)
            {
                return;
            }
            UpdateSurveyTimeOffset();
            UpdateAreMagAndGpsSynchronized();
        }
        #endregion

        #region SyncDevice
        public static readonly DependencyProperty SyncDeviceProperty = DependencyProperty.Register("SyncDevice", typeof(SyncDevices), typeof(SyncMaster), new FrameworkPropertyMetadata(SyncDevices.Computer, FrameworkPropertyMetadataOptions.None, OnSyncDeviceChanged));
        /// <summary>
        /// Primary time to which we are synchronizing
        /// </summary>
        public SyncDevices SyncDevice
        {
            get { return (SyncDevices)GetValue(SyncDeviceProperty); }
            set { SetValue(SyncDeviceProperty, value); }
        }
        private static void OnSyncDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnSyncDeviceChanged(e);
        }
        protected virtual void OnSyncDeviceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Also guards the SyncDevice assignment made in Initialize, which runs before any Mag
            // is assigned; in that case no SyncDeviceChangedEvent is published either.
            if (this.Mag == null)
            {
                return;
            }
            UpdateSurveyTimeOffset();
            UpdateAreMagAndGpsSynchronized();
            // Published after the offset and flags are updated, so subscribers see the new survey
            // time.
            EventAggregator.GetEvent<SyncDeviceChangedEvent>().Publish(new SyncDeviceChangedEventArgs(SyncDevice));
        }

        private void UpdateSurveyTimeOffset()
        {
            // Computer gives zero, so survey time is system time; GPS copies the GPS offset;
            // Nothing and IntegratedGPS copy the mag offset, so survey time then equals the mag
            // time estimate.
            switch (SyncDevice)
            {
                case SyncDevices.GPS:
                    SurveyTimeOffset = GPSTimeOffset;
                    break;
                case SyncDevices.Computer:
                    SurveyTimeOffset = TimeSpan.Zero;
                    break;
                case SyncDevices.Nothing:
                    SurveyTimeOffset = MagTimeOffset;
                    break;
                case SyncDevices.IntegratedGPS:
                    SurveyTimeOffset = MagTimeOffset;
                    break;
                default:
                    SurveyTimeOffset = TimeSpan.Zero;
                    break;
            }
        }

        #endregion //SyncDevice

        #region AutoSynchronize
        public static readonly DependencyProperty AutoSynchronizeProperty = DependencyProperty.Register("AutoSynchronize", typeof(bool), typeof(SyncMaster), new FrameworkPropertyMetadata(false, OnAutoSynchronizeChanged));
        /// <summary>
        /// Automatically synchronize the mag to the "SyncDevice" as soon as we're connected
        /// </summary>
        public bool AutoSynchronize
        {
            get { return (bool)GetValue(AutoSynchronizeProperty); }
            set { SetValue(AutoSynchronizeProperty, value); }
        }
        private static void OnAutoSynchronizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnAutoSynchronizeChanged(e);
        }
        protected virtual void OnAutoSynchronizeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Acts only when auto-sync is switched on.
            if (!AutoSynchronize) return;
            if (SyncDevice == SyncDevices.IntegratedGPS || SyncDevice == SyncDevices.Nothing)
            {
                // OK switches to the external GPS with auto-selection on; Cancel turns auto-sync
                // back off, which re-enters this handler and returns at the first check.
                if (MessageBoxResult.OK == MessageBox.Show("Integrated GPS cannot be auto-synchronized.\n Auto-sync to another device?", "Auto-sync Integrated GPS", MessageBoxButton.OKCancel))
                {
                    SyncDevice = SyncDevices.GPS;
                    AutoSelectSyncDevice = true;
                }
                else
                {
                    AutoSynchronize = false;
                }
            }
        }
        #endregion //AutoSynchronize

        #region TimeSynchronized
        public static readonly DependencyProperty TimeSynchronizedProperty = DependencyProperty.Register("TimeSynchronized", typeof(DateTime), typeof(SyncMaster), new FrameworkPropertyMetadata(DateTime.MinValue, OnTimeSynchronizedChanged));
        /// <summary>
        /// UTC time that we synchronized the mag to SyncDevice
        /// </summary>
        public DateTime TimeSynchronized
        {
            get { return (DateTime)GetValue(TimeSynchronizedProperty); }
            set { SetValue(TimeSynchronizedProperty, value); }
        }
        private static void OnTimeSynchronizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnTimeSynchronizedChanged(e);
        }
        protected virtual void OnTimeSynchronizedChanged(DependencyPropertyChangedEventArgs e)
        {
            // Pushes the sync time to the Mag, which must be assigned at this point.
            Mag.TimeSynchronized = TimeSynchronized;
        }
        #endregion //TimeSynchronized

        #region AutoSelectSyncDevice
        public static readonly DependencyProperty AutoSelectSyncDeviceProperty = DependencyProperty.Register("AutoSelectSyncDevice", typeof(bool), typeof(SyncMaster), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnAutoSelectSyncDeviceChanged));
        public bool AutoSelectSyncDevice
        {
            get { return (bool)GetValue(AutoSelectSyncDeviceProperty); }
            set { SetValue(AutoSelectSyncDeviceProperty, value); }
        }
        private static void OnAutoSelectSyncDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnAutoSelectSyncDeviceChanged(e);
        }
        protected virtual void OnAutoSelectSyncDeviceChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion //AutoSelectSyncDevice

        #region SyncThreshold
        /// <summary>
        /// The registered 750 ms default is replaced in Initialize by the "Sync.Tolerance" setting.
        /// </summary>
        public static readonly DependencyProperty SyncToleranceProperty = DependencyProperty.Register("SyncTolerance", typeof(TimeSpan), typeof(SyncMaster), new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(750), FrameworkPropertyMetadataOptions.None, OnSyncThresholdChanged));
        public TimeSpan SyncTolerance
        {
            get { return (TimeSpan)GetValue(SyncToleranceProperty); }
            set { SetValue(SyncToleranceProperty, value); }
        }
        private static void OnSyncThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SyncMaster)d).OnSyncThresholdChanged(e);
        }
        protected virtual void OnSyncThresholdChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion //SyncThreshold

        #region datetime math
        /// <summary>
        /// Attaches the survey date to a time of day and corrects for midnight rollover within one
        /// hour on either side.
        /// </summary>
        public DateTime AddDateToReadingTime(DateTime time)
        {
            DateTime temp = SurveyTime.Date + time.TimeOfDay;

            // Survey time 23:59:58 on day D with a reading at 00:00:01 gives D 00:00:01, then day
            // D+1; survey time 00:00:02 with a reading at 23:59:59 moves the reading back to day
            // D-1.
            if (SurveyTime.Hour >= 23 && temp.Hour < 1)
                return temp.AddDays(1);
            else if (SurveyTime.Hour < 1 && temp.Hour >= 23)
                return temp.AddDays(-1);
            else
                return temp;
        }
        #endregion
    }
}
