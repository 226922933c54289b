/*
 * Displays a connection's port text and exposes brush, status and style dependency properties.
 * Only SelectedPortType and ConnectionName drive code here: a change to either calls
 * UpdatePortLabel, which shows the connection name for USB ports and the port type's name
 * otherwise. The remaining properties' change callbacks route to empty virtual hooks that
 * subclasses can override.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for ConnectionLabel.xaml
    /// </summary>
    public partial class ConnectionLabel : UserControl
    {
        #region Public Properties

        #region Dependency Properties

        /// <summary>
        /// Default is the shared Brushes.Transparent instance; the callback hands old and new
        /// brushes to an empty hook.
        /// </summary>
        public static readonly DependencyProperty BorderBackgroundProperty = DependencyProperty.Register(
            nameof(BorderBackground),
            typeof(Brush),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( Brushes.Transparent, new PropertyChangedCallback( OnBorderBackgroundChanged ) ) );

        public static readonly DependencyProperty ConnectionStatusProperty = DependencyProperty.Register(
            nameof(ConnectionStatus),
            typeof(DeviceConnectionStatus),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( DeviceConnectionStatus.Disconnected, new PropertyChangedCallback( OnConnectionStatusChanged ) ) );

        /// <summary>
        /// Its callback is named OnLabelStyleChanged, not after the property.
        /// </summary>
        public static readonly DependencyProperty StatusLabelStyleProperty = DependencyProperty.Register(
            nameof(StatusLabelStyle),
            typeof(Style),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnLabelStyleChanged ) ) );

        public static readonly DependencyProperty PortLabelStyleProperty = DependencyProperty.Register(
            nameof(PortLabelStyle),
            typeof(Style),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnPortLabelStyleChanged ) ) );

        /// <summary>
        /// The defaults None here and the empty ConnectionName raise no callback, so ThePortLabel
        /// keeps its markup text until one of the two properties is set to a different value.
        /// </summary>
        public static readonly DependencyProperty SelectedPortTypeProperty = DependencyProperty.Register(
            nameof(SelectedPortType),
            typeof(SerialPortType),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( SerialPortType.None, new PropertyChangedCallback( OnSelectedPortTypeChanged ) ) );

        public static readonly DependencyProperty ConnectionNameProperty = DependencyProperty.Register(
            nameof(ConnectionName),
            typeof(string),
            typeof(ConnectionLabel),
            new FrameworkPropertyMetadata( string.Empty, new PropertyChangedCallback( OnConnectionNameChanged ) ) );
        #endregion

        #region Dependency Passthrough

        public Brush BorderBackground
        {
            get { return (Brush)GetValue( BorderBackgroundProperty ); }
            set { SetValue( BorderBackgroundProperty, value ); }
        }

        /// <summary>
        /// Takes the old value from the event args and the new one from the property, which already
        /// holds it when the callback runs, then forwards both to the typed virtual hook.
        /// </summary>
        private static void OnBorderBackgroundChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ConnectionLabel connectionLabel = (ConnectionLabel)d;

            Brush oldBorderBackground = (Brush)e.OldValue;
            Brush newBorderBackground = connectionLabel.BorderBackground;

            connectionLabel.OnBorderBackgroundChanged( oldBorderBackground, newBorderBackground );
        }

        protected virtual void OnBorderBackgroundChanged( Brush oldBorderBackground, Brush newBorderBackground ) { }

        public DeviceConnectionStatus ConnectionStatus
        {
            get { return (DeviceConnectionStatus)GetValue( ConnectionStatusProperty ); }
            set { SetValue( ConnectionStatusProperty, value ); }
        }

        private static void OnConnectionStatusChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionLabel)d ).OnConnectionStatusChanged( e );
        }

        /// <summary>
        /// Empty hook; unlike ConnectionIndicator, this control changes no visuals in code when the
        /// status changes.
        /// </summary>
        protected virtual void OnConnectionStatusChanged( DependencyPropertyChangedEventArgs e ) { }

        public Style StatusLabelStyle
        {
            get { return (Style)GetValue( StatusLabelStyleProperty ); }
            set { SetValue( StatusLabelStyleProperty, value ); }
        }

        private static void OnLabelStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionLabel)d ).OnLabelStyleChanged( e );
        }

        protected virtual void OnLabelStyleChanged( DependencyPropertyChangedEventArgs e ) { }

        public Style PortLabelStyle
        {
            get { return (Style)GetValue( PortLabelStyleProperty ); }
            set { SetValue( PortLabelStyleProperty, value ); }
        }

        private static void OnPortLabelStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionLabel)d ).OnPortLabelStyleChanged( e );
        }

        protected virtual void OnPortLabelStyleChanged( DependencyPropertyChangedEventArgs e ) { }

        public SerialPortType SelectedPortType
        {
            get { return (SerialPortType)GetValue( SelectedPortTypeProperty ); }
            set { SetValue( SelectedPortTypeProperty, value ); }
        }

        private static void OnSelectedPortTypeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionLabel)d ).OnSelectedPortTypeChanged( e );
        }

        /// <summary>
        /// Port type and name feed the same label, so a change to either reruns the full choice in
        /// UpdatePortLabel instead of patching text.
        /// </summary>
        protected virtual void OnSelectedPortTypeChanged( DependencyPropertyChangedEventArgs e )
        {
            UpdatePortLabel();
        }

        public string ConnectionName
        {
            get { return (string)GetValue( ConnectionNameProperty ); }
            set { SetValue( ConnectionNameProperty, value ); }
        }

        private static void OnConnectionNameChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionLabel)d ).OnConnectionNameChanged( e );
        }

        /// <summary>
        /// For non-USB types the name is not shown, so renaming rewrites the same enum text.
        /// </summary>
        protected virtual void OnConnectionNameChanged( DependencyPropertyChangedEventArgs e )
        {
            UpdatePortLabel();
        }

        #endregion

        #endregion

        #region Constructors
        public ConnectionLabel()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        private void UpdatePortLabel()
        {
            // USB shows ConnectionName, which may be the empty default or null if set so.
            if( SelectedPortType == SerialPortType.USB )
            {
                ThePortLabel.Text = ConnectionName;
            }
            else
            {
                // Any other type, including None, shows the enum member name, e.g. None becomes
                // "None".
                ThePortLabel.Text = SelectedPortType.ToString();
            }
        }
        #endregion
    }
}
