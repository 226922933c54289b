using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Model.Annotations;

namespace ELREVEX.Model
{
    /// <summary>
    /// A class that attempts to detect whether a mag is taking readings. But since
    /// we can't rely on getting readings with every poll, we may not really know if the mag is
    /// taking readings or not. There's so much data coming in from the mag that it's
    /// awkward to use the "PropertyChanged" events to signal changes in the sampling status.
    /// This signaling system is therefore purposely low-tech.
    /// This signaling system gives a certain amount of leeway to respond to samples/ finish samples.
    /// Something that I'm not particularly thrilled by, but I'm not sure how to fix, as the
    /// MagProcessor can sit delayed for a while when processing samples.
    /// </summary>
    public class MagSamplingDetector: ISamplingDetector, INotifyPropertyChanged
    {
        protected int ReadingCountWhenNotSampling;
        protected int ReadingCountWhenSampling;
        protected DateTime TimeLastReadingReceived;
        protected DateTime TimeStartRequested;
        protected DateTime TimeStopRequested;
        private IDeviceConnection _connection;

        private DispatcherTimer CheckTimer;
        private bool _isSampling;
        protected int MaxExtraReadings = 4;
        protected double MaxAcceptableSecondsDelay = 4;
        private IMag _mag;
        private SamplingState _samplingState;

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public MagSamplingDetector()
        {      
            // This overrides the initializer value of 4. A setting that is not an integer makes
            // int.Parse throw, and the constructor fails.
            MaxExtraReadings = int.Parse(Utils.SafeGetAppSetting("Mag.MaxExtraReadings", "3"));

            // The CheckTimer will check the sampling status periodically. This is important, since the only way to tell
            // if sampling has stopped is to check that the readings have stopped.
            CheckTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(3)};
            CheckTimer.Tick += CheckTimer_Tick;
            // DispatcherTimer ticks on the dispatcher thread, so CheckSamplingState runs on that
            // thread. Stop detection relies on these ticks while no readings arrive.
            CheckTimer.Start();
        }

        private void CheckTimer_Tick(object sender, EventArgs e)
        {
            var mag = Mag;

            // The timer calls the mag's own check rather than this detector's.
            mag?.CheckSamplingState();
        }

        protected virtual void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Structure" || e.PropertyName == "Connection")
                SetConnection();
        }

        public bool IsSampling
        {
            get { return _isSampling;}
            set
            {
                if (_isSampling != value)
                {
                    _isSampling = value;
                    // Mag must already be set here, since it is dereferenced without a null check.
                    Mag.NotifyIsSamplingChanged();
                    // Turning on clears the not-sampling count, and turning off clears the
                    // sampling count. This stops stale readings from triggering the next
                    // transition.
                    ResetReadingCounters(_isSampling);
                    OnPropertyChanged();
                }
            }
        }

        protected virtual void SetConnection()
        {
            Connection = Mag?.Connection;
        }

        public IDeviceConnection Connection
        {
            get { return _connection; }
            set
            {
                // Reassigning the same connection returns early, so the handler is never attached
                // twice.
                if (_connection == value) return;

                if (_connection != null)
                {
                    _connection.PropertyChanged -= Connection_PropertyChanged;
                }

                _connection = value;

                if (_connection != null)
                {
                    _connection.PropertyChanged += Connection_PropertyChanged;
                }
                OnPropertyChanged();
            }
        }

        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Disconnected and Connecting both force Off immediately, whatever the current state.
            if (e.PropertyName == "ConnectionStatus" &&
                (Connection?.ConnectionStatus == DeviceConnectionStatus.Disconnected ||
                 Connection?.ConnectionStatus == DeviceConnectionStatus.NoResponse))
            {
                SetSamplingState(SamplingState.Off);
            }
        }


        public IMag Mag
        {
            get { return _mag; }
            set
            {
                if (_mag != null)
                    _mag.PropertyChanged -= Mag_PropertyChanged;

                _mag = value;

                // Assigning null throws here, after the old handler has already been detached.
                _mag.PropertyChanged += Mag_PropertyChanged;

                SetConnection();
            }
        }

        public virtual bool OnReadingReceived(double sampleRate, DateTime timeReceived)
        {
            // The counter is bumped before CheckSamplingState so that this reading counts toward
            // the transitions there. Which counter it lands in depends on IsSampling before any
            // change.
            UpdateReadingCounters();
            TimeLastReadingReceived = timeReceived;
            CheckSamplingState();
            return IsSampling;
        }

        public SamplingState SamplingState
        {
            get { return _samplingState; }
            set
            {
                if (_samplingState == value)
                    return;

                _samplingState = value;
                OnPropertyChanged();
            }
        }

        public bool CheckSamplingState()
        {
            switch (SamplingState)
            {
                case SamplingState.Off:
                    break;
                case SamplingState.Starting:
                    if (IsFirstReadingOverdue(Mag.SampleRate))
                    {
                        if (ReadingCountWhenNotSampling > 0)
                            SetSamplingState(SamplingState.On);
                        else
                        {
                            User.Tell("Sampling did not start on time.", MessageTypes.Error);
                            SetSamplingState(SamplingState.Off);
                        }
                    }
                    // This runs whether or not the deadline above has passed, so two readings
                    // counted while not sampling switch Starting to On before the deadline.
                    if (ReadingCountWhenNotSampling > 1)
                        SetSamplingState(SamplingState.On);
                    return IsSampling;
                case SamplingState.On:
                    if (IsReadingOverdue(Mag.SampleRate))
                    {
                        User.Tell("Detected that sampling is off. Timed out waiting for readings.", MessageTypes.Error);
                        SetSamplingState(SamplingState.Off);
                        return IsSampling;
                    }
                    break;
                case SamplingState.Stopping:
                    // Stopping ends after MaxAcceptableSecondsDelay seconds (4) even if readings
                    // keep coming, or at once when the link drops or is reconnecting. Connection
                    // is read without a null check here.
                    if (((DateTime.UtcNow - TimeStopRequested).TotalSeconds) > MaxAcceptableSecondsDelay ||
                        Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected ||
                            Connection.ConnectionStatus == DeviceConnectionStatus.NoResponse)
                    {
                        SetSamplingState(SamplingState.Off);
                        return IsSampling;
                    }
                    break;
            }
            // Sometimes the on message isn't received, by the mag is powering up anyway
            if (!IsSampling && ReadingCountWhenNotSampling > MaxExtraReadings)
                SetSamplingState(SamplingState.On);

            return IsSampling;
        }

        protected virtual bool IsFirstReadingOverdue(double sampleRate)
        {
            var elapsedSeconds = (DateTime.UtcNow - TimeStartRequested).TotalSeconds;

            // Allows two sample periods plus 4 seconds after the start request. At 1 Hz that is 6
            // seconds, and at 10 Hz it is 4.2 seconds.
            var maxTotalExpectedTimeSpan = ((1.0 / sampleRate) * 2.0) + 4.0;
            if (elapsedSeconds < maxTotalExpectedTimeSpan)
                return false;

            return true;
        }
        protected virtual bool IsReadingOverdue(double sampleRate)
        {
            // We don't need to wait for the first readings to be overdue
            // we detect failed starts before this point
            if (!IsFirstReadingOverdue(sampleRate)) return false;

            // If we're still restarting; there's a 1st reading; it should be here any time soon
            // so we jump out fast after it should have arrived
            // with a little wiggle room

            var elapsedSeconds = (DateTime.UtcNow - TimeLastReadingReceived).TotalSeconds;
            // Allows three sample periods plus 3 seconds since the last reading. At 1 Hz, On drops
            // to Off after more than 6 seconds with no reading.
            var maxTotalExpectedTimeSpan = ((1.0 / sampleRate) * 3.0) + 3.0;
            // With fewer than two readings counted while sampling, this early return gives the
            // same answer as the final comparison.
            if (ReadingCountWhenSampling < 2 && elapsedSeconds < maxTotalExpectedTimeSpan)
                return false;       // False = don't bail out

            return elapsedSeconds > maxTotalExpectedTimeSpan;
        }
        public void SetSamplingState(SamplingState state)
        {
            switch (state)
            {
                case SamplingState.On:
                    IsSampling = true;
                    break;
                case SamplingState.Off:
                    IsSampling = false;
                    break;
                case SamplingState.Starting:
                    // A repeated Starting request keeps the first start time, so the first-reading
                    // deadline is not pushed back.
                    if (SamplingState != SamplingState.Starting)
                    {
                        TimeStartRequested = DateTime.UtcNow;
                        // Clears both counters before IsSampling is set false. If IsSampling was
                        // already false, the setter does not reset anything.
                        ResetReadingCounters();
                        IsSampling = false;
                    }
                    break;
                case SamplingState.Stopping:
                    if (SamplingState != SamplingState.Stopping)
                    {
                        TimeStopRequested = DateTime.UtcNow;
                    }
                    // Counters reset on every Stopping call, even repeated ones, while the stop
                    // time is only set on the first call.
                    ResetReadingCounters();
                    // Stopping keeps IsSampling true, because readings can still arrive until the
                    // mag has actually stopped.
                    IsSampling = true;
                    break;
            }

            SamplingState = state;
        }

        public void UpdateIsSampling(bool? isMagOn)
        {
            // A null value means the mag's state is unknown, so the current state is kept.
            if (isMagOn == null) return;
            SetSamplingState(isMagOn.Value ? SamplingState.On : SamplingState.Off);
        }

        protected void UpdateReadingCounters()
        {
            if (IsSampling)
                ReadingCountWhenSampling++;
            else
                ReadingCountWhenNotSampling++;
        }

        public void ResetReadingCounters(bool? isSampling = null)
        {
            // A null argument clears both counters.
            if (isSampling == null || isSampling == true)
                ReadingCountWhenNotSampling = 0;

            if(isSampling == null || isSampling == false)
                ReadingCountWhenSampling = 0;
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
