/*
 * Shows GPS link state as an icon with a connection adorner, a no-fix indicator, a simulator
 * warning and a port display name. Callers set SelectedPortType, ConnectionName, ConnectionStatus
 * and FixQuality. The change callbacks for those properties recompute only the indicators that
 * depend on them, and ConnectionStatus is reduced to the IsConnected flag. The three update
 * methods read the current property values each time, so they can run in any order and as often as
 * needed. The Loaded handler runs all of them once, because WPF raises no change callback for a
 * property left at its default.
 */
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Shared
{
    public partial class GPSLiveIcon : UserControl
    {
        public GPSLiveIcon()
        {
            InitializeComponent();

            // Applied here because the change callback does not run while the property still holds
            // its default of true. Later changes arrive through
            // OnShowConnectionStatusAdornerChanged.
            GpsConnectedCB.Visibility = ShowConnectionStatusAdorner.ToVisibility();

            // Deferring to Loaded means the indicators are computed from the values that bindings
            // and the parent have assigned by then, not only from defaults.
            this.Loaded += GPSLiveIcon_Loaded; 
        }
        #region Event Handlers
        /// <summary>
        /// Recomputes every indicator from the current values. Without this, a control left at
        /// SelectedPortType None would never show its no-fix indicator or the None display name,
        /// since no callback fires for a default. Loaded can be raised more than once, and
        /// repeating these updates gives the same result.
        /// </summary>
        void GPSLiveIcon_Loaded(object sender, RoutedEventArgs e)
        {
            IndicateFixQuality();

            UpdateSimulatorWarningIndication();

            UpdateGPSPortDisplayName();
        }
        #endregion

        #region SelectedPortType DependencyProperty
        /// <summary>
        /// None is the default, so until a port type is set the no-fix indicator shows and
        /// the display name reads "None".
        /// </summary>
        public static readonly DependencyProperty SelectedPortTypeProperty =
            DependencyProperty.Register("SelectedPortType",
            typeof(SerialPortType), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata(
                SerialPortType.None,
                OnSelectedPortTypeChanged
            )
        );

        public SerialPortType SelectedPortType
        {
            get { return (SerialPortType)GetValue(SelectedPortTypeProperty); }
            set { SetValue(SelectedPortTypeProperty, value); }
        }

        private static void OnSelectedPortTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnSelectedPortTypeChanged(e);

        /// <summary>
        /// The port type feeds all three derived states: the display name, the simulator warning
        /// (MockGPSPort) and the no-fix indicator (None).
        /// </summary>
        protected virtual void OnSelectedPortTypeChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateGPSPortDisplayName();
            UpdateSimulatorWarningIndication();
            IndicateFixQuality();
        }
        #endregion

        #region ConnectionName DependencyProperty
        public static readonly DependencyProperty ConnectionNameProperty =
            DependencyProperty.Register("ConnectionName",
            typeof(string), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata("",
                OnConnectionNameChanged
            )
        );

        public string ConnectionName
        {
            get { return (string)GetValue(ConnectionNameProperty); }
            set { SetValue(ConnectionNameProperty, value); }
        }

        private static void OnConnectionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnConnectionNameChanged(e);

        /// <summary>
        /// The name only appears when the port type is COM. For other types
        /// UpdateGPSPortDisplayName replaces it with the enum name, so a new name there changes
        /// nothing visible.
        /// </summary>
        protected virtual void OnConnectionNameChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateGPSPortDisplayName();
        }
        #endregion

        #region ConnectionStatus DependencyProperty
        public static readonly DependencyProperty ConnectionStatusProperty =
            DependencyProperty.Register("ConnectionStatus",
            typeof(DeviceConnectionStatus), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata(DeviceConnectionStatus.Disconnected,
                OnConnectionStatusChanged
            )
        );

        public DeviceConnectionStatus ConnectionStatus
        {
            get { return (DeviceConnectionStatus)GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }

        private static void OnConnectionStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnConnectionStatusChanged(e);

        /// <summary>
        /// Only Connected counts as connected; every other status, including Disconnected, clears the
        /// checkbox.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(DependencyPropertyChangedEventArgs e)
        {
            IsConnected = ConnectionStatus == DeviceConnectionStatus.Connected;
        }
        #endregion

        #region IsConnected DependencyProperty
        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected",
            typeof(bool?), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata(false,
                OnIsConnectedChanged
           ) 
        );

        /// <summary>
        /// Within this class it is only written by OnConnectionStatusChanged, which gives true or
        /// false and never null.
        /// </summary>
        public bool? IsConnected
        {
            get { return (bool?)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        private static void OnIsConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnIsConnectedChanged(e);

        /// <summary>
        /// Overridable hook with no behaviour of its own.
        /// </summary>
        protected virtual void OnIsConnectedChanged(DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        #region FixQuality DependencyProperty
        /// <summary>
        /// Stored as a plain int, so comparisons cast GpsFixQuality members to int. A number
        /// outside the enum is accepted and matches neither Faulted nor Simulator. The default is
        /// Normal.
        /// </summary>
        public static readonly DependencyProperty FixQualityProperty = 
            DependencyProperty.Register("FixQuality",
            typeof(int), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata((int)GpsFixQuality.Normal,
                OnFixQualityChanged
           )
        );

        public int FixQuality
        {
            get { return (int)GetValue(FixQualityProperty); }
            set { SetValue(FixQualityProperty, value); }
        }

        private static void OnFixQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)=>
            ((GPSLiveIcon)d).OnFixQualityChanged(e);

        /// <summary>
        /// A change of fix quality can switch both the Faulted-driven no-fix indicator and the
        /// Simulator-driven warning.
        /// </summary>
        protected virtual void OnFixQualityChanged(DependencyPropertyChangedEventArgs e)
        {
            IndicateFixQuality();

            UpdateSimulatorWarningIndication();
        }

        private void UpdateSimulatorWarningIndication()
        {
            // Either condition alone is enough. A COM port reporting Simulator quality shows the
            // warning, and so does a MockGPSPort reporting Normal.
            if (FixQuality == (int)GpsFixQuality.Simulator ||
                 SelectedPortType == SerialPortType.MockGPSPort)
            {
                SimulatorIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                SimulatorIndicator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Public, so it can also be called from outside to refresh the indicator from the current
        /// values.
        /// </summary>
        public void IndicateFixQuality()
        {
            // For example, FixQuality Faulted on a COM port shows the indicator, and port type
            // None shows it whatever the fix quality is.
            bool showNoFixIndicator = FixQuality == (int)GpsFixQuality.Faulted ||
                                     SelectedPortType == SerialPortType.None;
         
            NoFixIndicator.Visibility = showNoFixIndicator.ToVisibility();

        }
        #endregion

        #region GPSPortDisplayName DependencyProperty

        public static readonly DependencyProperty GPSPortDisplayNameProperty =
            DependencyProperty.Register("GPSPortDisplayName",
            typeof(string), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata("",
                OnGPSPortDisplayNameChanged
            )
        );

        public string GPSPortDisplayName
        {
            get { return (string)GetValue(GPSPortDisplayNameProperty); }
            set { SetValue(GPSPortDisplayNameProperty, value); }
        }

        private static void OnGPSPortDisplayNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnGPSPortDisplayNameChanged(e);

        /// <summary>
        /// Overridable hook with no behaviour of its own.
        /// </summary>
        protected virtual void OnGPSPortDisplayNameChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs from the Loaded handler and from the port type and connection name callbacks. It
        /// only reads those two properties, so the order of those calls does not matter.
        /// </summary>
        private void UpdateGPSPortDisplayName()
        {
            if (SelectedPortType == SerialPortType.COM) // Show COM port number if applicable
            {
                // For example, a COM port with ConnectionName COM3 displays COM3, and an empty
                // ConnectionName gives an empty display name.
                GPSPortDisplayName = ConnectionName;
            }
            else
            {
                // Non-COM ports show the enum name, e.g. MockGPSPort.
                GPSPortDisplayName = SelectedPortType.ToString();
            }
        }
        #endregion
     
        #region ShowConnectionStatusAdorner DependencyProperty
        public static readonly DependencyProperty ShowConnectionStatusAdornerProperty =
            DependencyProperty.Register("ShowConnectionStatusAdorner",
            typeof(bool), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata(true,
                OnShowConnectionStatusAdornerChanged
            )
        );

        public bool ShowConnectionStatusAdorner
        {
            get { return (bool)GetValue(ShowConnectionStatusAdornerProperty); }
            set { SetValue(ShowConnectionStatusAdornerProperty, value); }
        }

        private static void OnShowConnectionStatusAdornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnShowConnectionStatusAdornerChanged(e);

        protected virtual void OnShowConnectionStatusAdornerChanged(DependencyPropertyChangedEventArgs e)
        {
            // Keeps the adorner's visibility in step with the flag after construction.
            GpsConnectedCB.Visibility = ShowConnectionStatusAdorner.ToVisibility();
        }
        #endregion

        #region ShowConnectionName DependencyProperty
        public static readonly DependencyProperty ShowConnectionNameProperty =
            DependencyProperty.Register("ShowConnectionName",
            typeof(bool), typeof(GPSLiveIcon),
            new FrameworkPropertyMetadata(true,
                OnShowConnectionNameChanged
            )
        );

        public bool ShowConnectionName
        {
            get { return (bool)GetValue(ShowConnectionNameProperty); }
            set { SetValue(ShowConnectionNameProperty, value); }
        }

        private static void OnShowConnectionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((GPSLiveIcon)d).OnShowConnectionNameChanged(e);

        /// <summary>
        /// Overridable hook with no behaviour here. Nothing in this code-behind reads
        /// ShowConnectionName.
        /// </summary>
        protected virtual void OnShowConnectionNameChanged(DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion
    }
}
