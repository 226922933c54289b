/*
 * Switches between plug glyphs and a timeout mark to reflect a device connection status. Each
 * change of ConnectionStatus calls UpdateVisualState, which sets the tooltip to the status name
 * and toggles three elements from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for ConnectionIndicator.xaml
    /// </summary>
    public partial class ConnectionIndicator : UserControl
    {
        #region Public Properties

        #region Dependency Properties

        /// <summary>
        /// The default Disconnected raises no change callback, so until ConnectionStatus is set to
        /// another value the elements keep the visibility given in the markup.
        /// </summary>
        public static readonly DependencyProperty ConnectionStatusProperty = DependencyProperty.Register(
            nameof(ConnectionStatus),
            typeof(DeviceConnectionStatus),
            typeof(ConnectionIndicator),
            new FrameworkPropertyMetadata( DeviceConnectionStatus.Disconnected, new PropertyChangedCallback( OnConnectionStatusChanged ) ) );

        #endregion

        #region Dependency Passthrough

        public DeviceConnectionStatus ConnectionStatus
        {
            get { return (DeviceConnectionStatus)GetValue( ConnectionStatusProperty ); }
            set { SetValue( ConnectionStatusProperty, value ); }
        }

        private static void OnConnectionStatusChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (ConnectionIndicator)d ).OnConnectionStatusChanged( e );
        }

        protected virtual void OnConnectionStatusChanged( DependencyPropertyChangedEventArgs e )
        {
            UpdateVisualState();
        }
        #endregion

        #endregion

        #region Constructors
        public ConnectionIndicator()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Public so a caller can force a redraw, for example to apply the default status, which
        /// never triggers the callback.
        /// </summary>
        public void UpdateVisualState()
        {
            // Uses the enum member name as text; an undefined numeric value shows as its number.
            this.ToolTip = ConnectionStatus.ToString();

            switch( ConnectionStatus )
            {
                case DeviceConnectionStatus.Connected:
                    RedPlug.Visibility = Visibility.Collapsed;
                    GreenPlug.Visibility = Visibility.Visible;
                    TimeoutIndicator.Visibility = Visibility.Collapsed;
                    break;
                case DeviceConnectionStatus.Disconnected:
                    TimeoutIndicator.Visibility = Visibility.Collapsed;
                    RedPlug.Visibility = Visibility.Visible;
                    GreenPlug.Visibility = Visibility.Collapsed;
                    break;
                // NoResponse shares the red plug with Disconnected and adds the timeout mark, so
                // it reads as disconnected plus timed out.
                case DeviceConnectionStatus.NoResponse:
                    RedPlug.Visibility = Visibility.Visible;
                    GreenPlug.Visibility = Visibility.Collapsed;
                    TimeoutIndicator.Visibility = Visibility.Visible;
                    break;
                // Disconnecting and any unknown value leave all three elements as they were, so the
                // previous state stays on screen; only the tooltip changes.
                case DeviceConnectionStatus.Disconnecting:
                default:
                    break;
            }
        }
        #endregion
    }
}
