using System;
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using Prism.Events;
using Unity;

namespace ELREVEX.Views
{
    /// <summary>
    /// Owns the MagStatusView.
    /// </summary>
    public class MagStatusPresentationModel : DependencyObject, IMagStatusPresentationModel
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the MagProtocolVersion dependency property
        /// </summary>
        public static readonly DependencyProperty MagProtocolVersionProperty = DependencyProperty.Register("MagProtocolVersion",
            typeof(string), typeof(MagStatusPresentationModel), new PropertyMetadata(""));

        /// <summary>
        /// Identifies the HasTxcvr dependency property.
        /// </summary>
        public static readonly DependencyProperty HasTxcvrProperty = DependencyProperty.Register(
            "HasTxcvr", typeof (bool), typeof (MagStatusPresentationModel), new PropertyMetadata(true));


        /// <summary>
        /// Is this an array configuration (allows different text to be displayed by the client)?
        /// </summary>
        public static readonly DependencyProperty IsMagArrayProperty = DependencyProperty.Register(
            nameof(IsMagArray), typeof (bool), typeof (MagStatusPresentationModel), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the ConnectionStatus dependency property
        /// </summary>
        public static readonly DependencyProperty ConnectionStatusProperty = DependencyProperty.Register(
            "ConnectionStatus", typeof(DeviceConnectionStatus), typeof(MagStatusPresentationModel), new FrameworkPropertyMetadata(DeviceConnectionStatus.Disconnected, OnConnectionStatusChanged));

        /// <summary>
        /// The new value is read back through the property rather than taken from e.NewValue; both
        /// are equal when the callback runs.
        /// </summary>
        static void OnConnectionStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MagStatusPresentationModel obj = (MagStatusPresentationModel)d;
            DeviceConnectionStatus oldConnectionStatus = (DeviceConnectionStatus)e.OldValue;
            DeviceConnectionStatus newConnectionStatus = obj.ConnectionStatus;

            obj.OnConnectionStatusChanged(oldConnectionStatus, newConnectionStatus);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ConnectionStatus property.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(DeviceConnectionStatus oldConnectionStatus, DeviceConnectionStatus newConnectionStatus)
        {
        }

        /// <summary>
        /// Identifies the IsTestSampling dependency prroperty
        /// </summary>
        public static readonly DependencyProperty IsTestSamplingProperty = DependencyProperty.Register(
            "IsTestSampling", typeof(bool), typeof(MagStatusPresentationModel), new FrameworkPropertyMetadata(false, OnIsTestSamplingChanged));

        static void OnIsTestSamplingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MagStatusPresentationModel obj = (MagStatusPresentationModel)d;
            bool oldIsTestSampling = (bool)e.OldValue;
            bool newIsTestSampling = obj.IsTestSampling;

            obj.OnIsTestSamplingChanged(oldIsTestSampling, newIsTestSampling);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsTestSampling property.
        /// </summary>
        protected virtual void OnIsTestSamplingChanged(bool oldIsTestSampling, bool newIsTestSampling)
        {

        }

        /// <summary>
        /// Identifies the SelectedPortType dependency prroperty
        /// </summary>
        public static readonly DependencyProperty SelectedPortTypeProperty = DependencyProperty.Register(
            nameof(SelectedPortType), typeof(SerialPortType), typeof(MagStatusPresentationModel), new FrameworkPropertyMetadata(SerialPortType.Internal, OnSelectedPortTypeChanged));

        /// <summary>
        /// SelectedPortType starts at Internal, so this fires only when a caller sets it to
        /// something else.
        /// </summary>
        static void OnSelectedPortTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MagStatusPresentationModel obj = (MagStatusPresentationModel)d;
            SerialPortType oldSelectedPortType = (SerialPortType)e.OldValue;
            SerialPortType newSelectedPortType = obj.SelectedPortType;

            obj.OnSelectedPortTypeChanged(oldSelectedPortType, newSelectedPortType);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the SelectedPortType property.
        /// </summary>
        protected virtual void OnSelectedPortTypeChanged(SerialPortType oldSelectedPortType, SerialPortType newSelectedPortType)
        {
            // This keeps IsSimulatedMag in step with this model's own SelectedPortType. The
            // constructor and Mag_PropertyChanged set IsSimulatedMag from the connection instead.
            this.IsSimulatedMag = newSelectedPortType == SerialPortType.MockMagPort;
        }

        /// <summary>
        /// Identifies the IsSimulatedMag dependency property
        /// </summary>
        public static readonly DependencyProperty IsSimulatedMagProperty = DependencyProperty.Register(
            "IsSimulatedMag", typeof (bool), typeof (MagStatusPresentationModel), new FrameworkPropertyMetadata(false, OnIsSimulatedMagChanged));

        static void OnIsSimulatedMagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MagStatusPresentationModel obj = (MagStatusPresentationModel)d;
            bool oldIsSimulatedMag = (bool)e.OldValue;
            bool newIsSimulatedMag = obj.IsSimulatedMag;

            obj.OnIsSimulatedMagChanged(oldIsSimulatedMag, newIsSimulatedMag);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsSimulatedMag property.
        /// </summary>
        protected virtual void OnIsSimulatedMagChanged(bool oldIsSimulatedMag, bool newIsSimulatedMag)
        {

        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">The Unity IOC container</param>
        /// <param name="eventAggregator">The Prism EventAggregator.</param>
        /// <param name="view">This PresentationModel's View.</param>
        /// <param name="mag">The Mag supplied by the MagPresenter.</param>
        /// <param name="txcvr">Attached Tx.</param>
        public MagStatusPresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IMagStatusView view, IMag mag, ITransceiver txcvr)
        {
            // The order matters: Mag and Txcvr must be assigned before the subscriptions and
            // descriptors below use them.
            this.Container = container;
            this.EventAggregator = eventAggregator;
            this.View = view;

            this.Mag = mag;
            this.Txcvr = txcvr;
            // The view gets its model before any event can arrive, so ShowTuningState calls always
            // find a wired view.
            this.View.Model = this;
            
            // Listen for Mag events
            Mag.PropertyChanged += this.Mag_PropertyChanged;
            // Mag.Connection must be non-null here; it is read again below and on every later
            // status change.
            Mag.Connection.PropertyChanged += this.Connection_PropertyChanged;

            // Initialize local state.
            this.ConnectionStatus = Mag.Connection.ConnectionStatus;
            this.IsSimulatedMag = Mag.Connection.SelectedPortType == SerialPortType.MockMagPort;

            // The subscription uses Prism's default strong reference, so the aggregator keeps this
            // model alive.
            this.EventAggregator.GetEvent<MagProtocolChangedEvent>().Subscribe(this.OnMagProtocolChanged);

            DependencyPropertyDescriptor dpdTxcvrFirmwareVersion = DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.Transceiver.FirmwareVersionProperty, typeof(ELREVEX.Model.Transceiver));
            DependencyPropertyDescriptor dpdTxcvrProtocolVersion = DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.Transceiver.ProtocolVersionProperty, typeof(ELREVEX.Model.Transceiver));
            DependencyPropertyDescriptor dpdMagFirmwareVersion = DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.Mag.FirmwareVersionProperty, typeof(ELREVEX.Model.Mag));

            // AddValueChanged holds a reference to the handler, so this model stays reachable from
            // Txcvr and Mag for their lifetime.
            dpdTxcvrProtocolVersion?.AddValueChanged(this.Txcvr, this.OnTxcvrProtocolChanged);
            dpdTxcvrFirmwareVersion?.AddValueChanged(this.Txcvr, this.OnTxcvrFirmwareVersionChanged);
            dpdMagFirmwareVersion?.AddValueChanged(this.Mag, this.OnFirmwareVersionChanged);

            // Transceiver presence is decided by firmware version here. The protocol handler may
            // later overwrite HasTxcvr using a different test, so the last change wins.
            this.HasTxcvr = Txcvr.FirmwareVersion > FirmwareVersions.NoTxcvr;
        }

        private void OnMagProtocolChanged(MagProtocolChangedEventArgs arg)
        {
            // The version text follows the event's protocol, and then a status request is issued
            // right after the change.
            MagProtocolVersion = arg.Protocol.Version.ToString();

            // The status request is sent with a null parameter on every protocol change.
            MagCommands.GetStatus.Execute(null);
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            // This reads the protocol through Mag.Structure, so Structure must be set before the
            // firmware version changes.
            MagProtocolVersion = Mag.Structure.Protocol.Version.ToString();
        }

        /// <summary>
        /// Mag's protocol version.
        /// </summary>
        public string MagProtocolVersion
        {
            get => (string) GetValue(MagProtocolVersionProperty);
            set => SetValue(MagProtocolVersionProperty, value);
        }

        /// <summary>
        /// Listens for changes to the Tx's firmware version.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTxcvrFirmwareVersionChanged(object sender, EventArgs e)
        {
            this.HasTxcvr = (this.Txcvr.FirmwareVersion > FirmwareVersions.NoTxcvr);
        }

        private void OnTxcvrProtocolChanged(object sender, EventArgs e)
        {
            // This uses the protocol, not the firmware version, so the two handlers can disagree
            // about whether a transceiver is attached.
            this.HasTxcvr = (this.Txcvr.Protocol != Protocols.TxcvrNull);
        }

        /// <summary>
        /// Does the Mag have a transceiver attached?
        /// </summary>
        public bool HasTxcvr
        {
            get => (bool)GetValue(HasTxcvrProperty);
            set => SetValue(HasTxcvrProperty, value);
        }

        /// <summary>
        /// Listens for changes to the Mag's connection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is matched by string, so renaming ConnectionStatus on the
            // connection silently stops these updates.
            if (e.PropertyName == "ConnectionStatus")
            {
                // Assigning the same status again raises no change callback.
                this.ConnectionStatus = Mag.Connection.ConnectionStatus;
            }
        }

        /// <summary>
        /// Does this Mag configuration represent an Mag array?
        /// </summary>
        public bool IsMagArray
        {
            get => (bool)GetValue(IsMagArrayProperty);
            set => SetValue(IsMagArrayProperty, value);
        }

        /// <summary>
        /// The Unity IoC container being used by this instance.
        /// </summary>
        private IUnityContainer Container { get; set; }
        /// <summary>
        /// The Prism EventAggregator being used by this instance.  
        /// </summary>
        public IEventAggregator EventAggregator { get; }
        /// <summary>
        /// The Mag
        /// </summary>
        public IMag Mag { get; set; }

        public ITransceiver Txcvr { get; }
        /// <summary>
        /// This instance's IMagStatusView
        /// </summary>
        public IMagStatusView View { get; set; }

        /// <summary>
        /// Listen for change in read only properties to update publics.
        /// </summary>
        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are independent ifs, so each matching name updates only its own property.
            if (e.PropertyName == "Structure")
            {
                this.IsMagArray = Mag.Structure.MagType == MagType.PodArray;
            }
            if (e.PropertyName == "AutoTuning")
            {
                this.View.ShowTuningState(Mag.AutoTuning);
            }
            // Either logging or sampling changing recomputes the combined test-sampling state.
            if (e.PropertyName == "IsLogging" || e.PropertyName == "IsSampling")
            {
                this.IsTestSampling = Mag.IsTestSampling();
            }
            if (e.PropertyName == "SelectedPortType")
            {
                // This keys on a "SelectedPortType" notification raised by Mag, but reads the
                // value from Mag.Connection.
                this.IsSimulatedMag = Mag.Connection.SelectedPortType == SerialPortType.MockMagPort;
            }
        }

        /// <summary>
        /// The current DeviceConnectionStatus of the Mag
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus
        {
            get => (DeviceConnectionStatus)GetValue(ConnectionStatusProperty);
            set => SetValue(ConnectionStatusProperty, value);
        }

        /// <summary>
        /// Is the Mag actively gathering data?
        /// </summary>
        public bool IsTestSampling
        {
            get => (bool) GetValue(IsTestSamplingProperty);
            set => SetValue(IsTestSamplingProperty, value);
        }

        /// <summary>
        /// The SerialPortType.
        /// </summary>
        public SerialPortType SelectedPortType
        {
            get => (SerialPortType)GetValue(SelectedPortTypeProperty);
            set => SetValue(SelectedPortTypeProperty, value);
        }

        /// <summary>
        /// Is the Mag a simulation?
        /// </summary>
        public bool IsSimulatedMag
        {
            get => (bool) GetValue(IsSimulatedMagProperty);
            set => SetValue(IsSimulatedMagProperty, value);
        }
    }
}
