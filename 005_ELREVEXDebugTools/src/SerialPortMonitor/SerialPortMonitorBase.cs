/*
 * Abstract base for serial port loggers. It derives from DependencyObject so WPF views can bind
 * its device type, selected device, device list and two-way flags. Each property's static change
 * callback casts the owner and forwards the old and new values to a protected virtual hook that
 * derived loggers override. Subclasses supply LogRecdData and LogSentData and use the event
 * aggregator and the two subscription tokens for the sent and received data events. The prefix
 * constants are shared with LogListItemTemplateSelector, which matches log lines on them.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    public abstract class SerialPortMonitorBase : DependencyObject
    {
        public IEventAggregator EventAggregator;
        /// <summary>
        /// Only derived classes can assign the id.
        /// </summary>
        public string LoggerId { get; protected set; }

        /// <summary>
        /// Both data directions are logged unless switched off.
        /// </summary>
        public bool IsLoggingSentData { get; set; } = true;        
        public bool IsLoggingReceivedData { get; set; } = true;

        protected SerialPortMonitorBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;

            // Gives each monitor its own list. The metadata default for LoggedDeviceOptions is a
            // single instance shared by every object that never sets the property.
            LoggedDeviceOptions = new ObservableCollection<LoggedDeviceOptionVM>();
        }

        /// <summary>
        /// Prism subscription tokens are what Unsubscribe takes, so keeping them lets a
        /// subscription be ended later.
        /// </summary>
        protected SubscriptionToken SerialPortReceivedDataEventSubscriptionToken;
        protected SubscriptionToken SerialPortSentDataEventSubscriptionToken;

        #region Dependency Properties

        public DeviceType DeviceType
        {
            get { return (DeviceType)GetValue(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DeviceType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceTypeProperty =
            DependencyProperty.Register("DeviceType", typeof(DeviceType), typeof(SerialPortMonitorBase), new FrameworkPropertyMetadata(DeviceType.None, new PropertyChangedCallback(OnDeviceTypeChanged)));

        /// <summary>
        /// The new value is read back from the property, which by then holds the coerced value
        /// rather than the raw assignment.
        /// </summary>
        private static void OnDeviceTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SerialPortMonitorBase target = (SerialPortMonitorBase)d;
            DeviceType oldDeviceType = (DeviceType)e.OldValue;
            DeviceType newDeviceType = target.DeviceType;
            target.OnDeviceTypeChanged(oldDeviceType, newDeviceType);
        }
        /// <summary>
        /// Empty hook, for derived loggers to react to a device type change.
        /// </summary>
        protected virtual void OnDeviceTypeChanged(DeviceType oldDeviceType, DeviceType newDeviceType)
        {
        }

        
        
        /// <summary>
        /// LoggedDevice is never null. Its default is a NullOption, and CoerceLoggedDevice swaps
        /// any null for a new NullOption. The default instance is created once, when the property
        /// is registered, and is shared by every monitor that has not set the property.
        /// </summary>
        public LoggedDeviceOptionVM LoggedDevice
        {
            get { return (LoggedDeviceOptionVM)GetValue(LoggedDeviceProperty); }
            set { SetValue(LoggedDeviceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LoggedDevice.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LoggedDeviceProperty =
            DependencyProperty.Register("LoggedDevice", typeof(LoggedDeviceOptionVM), typeof(SerialPortMonitorBase), new FrameworkPropertyMetadata(LoggedDeviceOptionVM.NullOption(), new PropertyChangedCallback(OnLoggedDeviceChanged), new CoerceValueCallback(CoerceLoggedDevice)));

        private static void OnLoggedDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SerialPortMonitorBase target = (SerialPortMonitorBase)d;
            LoggedDeviceOptionVM oldLoggedDevice = (LoggedDeviceOptionVM)e.OldValue;
            LoggedDeviceOptionVM newLoggedDevice = target.LoggedDevice;
            target.OnLoggedDeviceChanged(oldLoggedDevice, newLoggedDevice);
        }

        /// <summary>
        /// Empty hook called after a coerced LoggedDevice change; derived loggers can override it
        /// to re-target their logging.
        /// </summary>
        protected virtual void OnLoggedDeviceChanged(LoggedDeviceOptionVM oldLoggedDevice, LoggedDeviceOptionVM newLoggedDevice)
        {
        }

        /// <summary>
        /// For example, setting LoggedDevice = null stores a fresh option whose DisplayName is
        /// "None", and the change callback then sees that option.
        /// </summary>
        private static object CoerceLoggedDevice(DependencyObject d, object basevalue)
        {
            if (basevalue == null)
            {
                return LoggedDeviceOptionVM.NullOption();
            }

            return basevalue;
        }

        /// <summary>
        /// Devices offered for selection. Each instance gets its own collection from the
        /// constructor.
        /// </summary>
        public ObservableCollection<LoggedDeviceOptionVM> LoggedDeviceOptions
        {
            get { return (ObservableCollection<LoggedDeviceOptionVM>)GetValue(LoggedDeviceOptionsProperty); }
            set { SetValue(LoggedDeviceOptionsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LoggedDeviceOptions.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LoggedDeviceOptionsProperty =
            DependencyProperty.Register("LoggedDeviceOptions", typeof(ObservableCollection<LoggedDeviceOptionVM>), typeof(SerialPortMonitorBase), new PropertyMetadata(new ObservableCollection<LoggedDeviceOptionVM>()));





        /// <summary>
        /// Defaults to false and is forced to true whenever IsTwoWay becomes true.
        /// </summary>
        public bool AllowTwoWay
        {
            get { return (bool)GetValue(AllowTwoWayProperty); }
            set { SetValue(AllowTwoWayProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AllowTwoWay.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AllowTwoWayProperty =
            DependencyProperty.Register("AllowTwoWay", typeof(bool), typeof(SerialPortMonitorBase), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAllowTwoWayChanged)));

        private static void OnAllowTwoWayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SerialPortMonitorBase target = (SerialPortMonitorBase)d;
            Boolean oldAllowTwoWay = (bool)e.OldValue;
            Boolean newAllowTwoWay = target.AllowTwoWay;
            target.OnAllowTwoWayChanged(oldAllowTwoWay, newAllowTwoWay);
        }

        protected virtual void OnAllowTwoWayChanged(bool oldAllowTwoWay, bool newAllowTwoWay)
        {
        }

        public bool IsTwoWay
        {
            get { return (bool)GetValue(IsTwoWayProperty); }
            set { SetValue(IsTwoWayProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsTwoWay.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsTwoWayProperty =
            DependencyProperty.Register("IsTwoWay", typeof(bool), typeof(SerialPortMonitorBase), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsTwoWayChanged)));

        private static void OnIsTwoWayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SerialPortMonitorBase target = (SerialPortMonitorBase)d;
            Boolean oldIsTwoWay = (bool)e.OldValue;
            Boolean newIsTwoWay = target.IsTwoWay;
            target.OnIsTwoWayChanged(oldIsTwoWay, newIsTwoWay);
        }

        /// <summary>
        /// Keeps the rule that IsTwoWay implies AllowTwoWay. Setting IsTwoWay to false leaves
        /// AllowTwoWay as it was, so turning two-way off does not withdraw permission.
        /// </summary>
        protected virtual void OnIsTwoWayChanged(bool oldIsTwoWay, bool newIsTwoWay)
        {
            if (IsTwoWay)
            {
                AllowTwoWay = true;
            }
        }


        #endregion

        /// <summary>
        /// Markers at the start of logged lines. FromPortPrefix is not among the prefixes the
        /// template selector tests, so lines carrying only it fall through to its fallback.
        /// </summary>
        public const string FromPrefix = "-->|";
        public const string ToPrefix = "<--|";
        public const string ToLogPrefix = "Log<--|";
        public const string FromPortPrefix = "Port->|";

        /// <summary>
        /// Plain CLR property, so unlike the dependency properties above it raises no change
        /// notification for bindings.
        /// </summary>
        public bool IsRaw { get; set; }

        /// <summary>
        /// Each derived logger writes received and sent data in its own format here.
        /// </summary>
        protected abstract void LogRecdData(SerialPortDataEventArgs args);
        protected abstract void LogSentData(SerialPortDataEventArgs args);
    }
}
