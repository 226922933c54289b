/*
 * Backs a serial port selection dialog. It holds the device connection being configured, mirrors
 * that connection's state into WPF dependency properties, and forwards user actions to the proxy
 * as commands. Assigning View links the view back to this model. Assigning DeviceConnection then
 * loads the stored port name and baud rate for the device and refreshes the view, so View must be
 * set first. Connect runs the OnConnect callback, sends the chosen port type, then issues the
 * connect command. Changes on the connection and serial data events from the event aggregator
 * reach the view through its update methods.
 */
namespace ELREVEX.Views.Dialogs.SerialPortSelect;
using Infrastructure;
using Infrastructure.Commands;
using Infrastructure.Commands.Connection;
using Infrastructure.Logging;
using Model;
using SerialCom;
using Prism.Events;
using System.Collections.Generic;
using System.Windows;
using Unity;
using System;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Infrastructure.Events;
using System.ComponentModel;

public class SerialPortSelectorPresentationModel : DependencyObject, ISerialPortSelectorPresentationModel
{

    public static readonly DependencyProperty FreeWheelHostAvailableProperty =
        DependencyProperty.Register("FreeWheelHostAvailable",
                                    typeof(bool),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty FreeWheelHostNameProperty =
        DependencyProperty.Register("FreeWheelHostName",
                                    typeof(string),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata("not available"));

    public static readonly DependencyProperty HeadingProperty =
        DependencyProperty.Register("Heading",
                                    typeof(string),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata("Serial Port"));

    public static readonly DependencyProperty HasUsbOptionProperty =
        DependencyProperty.Register("HasUsbOption",
                                    typeof(bool),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(false, OnHasUsbOptionChanged));

    /// <summary>
    /// Defaults to 9600. The change callback disconnects the device, so any assignment of a
    /// different rate drops the connection, including loading a stored rate in the DeviceDescriptor
    /// setter.
    /// </summary>
    public static readonly DependencyProperty ComPortBaudRateProperty =
        DependencyProperty.Register("ComPortBaudRate",
                                    typeof(int),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(9600, OnComPortBaudRateChanged));

    /// <summary>
    /// Defaults to null; the constructor assigns an empty collection, which RefreshComPortList then
    /// refills in place.
    /// </summary>
    public static readonly DependencyProperty ComPortNamesProperty =
        DependencyProperty.Register("ComPortNames",
                                    typeof(ObservableCollection<string>),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(null, OnComPortNamesChanged));

    public static readonly DependencyProperty UsbPortNamesProperty =
        DependencyProperty.Register("UsbPortNames",
                                    typeof(List<string>),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(new List<string>(), OnUsbPortNamesChanged));    


    public static readonly DependencyProperty SelectedPortTypeProperty =
        DependencyProperty.Register("SelectedPortType",
                                    typeof(SerialPortType),
                                    typeof(SerialPortSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(SerialPortType.None, OnSelectedPortTypeChanged));
   

    public static readonly DependencyProperty ConnectionStatusProperty =
        DependencyProperty.Register("ConnectionStatus",
            typeof(DeviceConnectionStatus),
            typeof(SerialPortSelectorPresentationModel),
            new FrameworkPropertyMetadata(DeviceConnectionStatus.Disconnected,
                OnConnectionStatusChanged));

    public static readonly DependencyProperty IsConnectedProperty =
        DependencyProperty.Register("IsConnected",
            typeof(bool),
            typeof(SerialPortSelectorPresentationModel),
            new FrameworkPropertyMetadata(false, 
                OnIsConnectedChanged));

    /// <summary>
    /// Closed after the first host info result arrives; a failure to close is only logged as a
    /// warning.
    /// </summary>
    private FreeWheelHostIPListener listener;
    private IDeviceConnection deviceConnection;
    private IDeviceDescriptor _deviceDescriptor;


    public bool FreeWheelHostAvailable 
    { 
        get { return (bool)GetValue(FreeWheelHostAvailableProperty); } 
        set { SetValue(FreeWheelHostAvailableProperty, value); } 
    }

    public string FreeWheelHostName 
    { 
        get { return (string)GetValue(FreeWheelHostNameProperty); } 
        set { SetValue(FreeWheelHostNameProperty, value); } 
    }

    public string Heading
    { 
        get { return (string)GetValue(HeadingProperty); } 
        set { SetValue(HeadingProperty, value); } 
    }

    public bool HasUsbOption
    { 
        get { return (bool)GetValue(HasUsbOptionProperty); }  
        set { SetValue(HasUsbOptionProperty, value); } 
    }
    private static void OnHasUsbOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SerialPortSelectorPresentationModel)d).OnHasUsbOptionChanged(e);
    }
    protected virtual void OnHasUsbOptionChanged(DependencyPropertyChangedEventArgs e) { }

    /// <summary>
    /// Rates offered for selection. The view's validation only checks that the typed rate is an
    /// integer, so a value outside this list can still be saved.
    /// </summary>
    public ObservableCollection<int> BaudRateList { get; set; } = 
        new ObservableCollection<int>() { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

    private ISerialPortSelector view; 
    public ISerialPortSelector View
    {
        get => view;
        set
            {
            view = value;
            // The back-reference makes the view bind to this model. The wide view's Model setter
            // then refreshes its label and port list at once, reading ConnectionStatus,
            // ComPortNames and ComPortName from here. A null value throws.
            view.Model = this;
        }
    }

    /// <summary>
    /// Defaults to a no-op so that Connect can invoke it without a null check.
    /// </summary>
    public Action OnConnect { get; set; } = () => { };
    
    public SerialPortSelectorPresentationModel(IUnityContainer container, IEventAggregator eventAggregator)
    {
        Container       = container;
        EventAggregator = eventAggregator;
        FreeWheelHostAvailable = false;
        ComPortNames = new ObservableCollection<string>();

        // UIThread delivers DataPulse on the dispatcher thread, where it touches the view. Passing
        // true makes the aggregator keep a strong reference to this model while subscribed.
        EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Subscribe(DataPulse, ThreadOption.UIThread, true);
    }

    ~SerialPortSelectorPresentationModel()
    {
        EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Unsubscribe(DataPulse);
    }

    private IUnityContainer Container            { get; set; }
    public  IEventAggregator EventAggregator     { get; }

    public IDeviceConnection DeviceConnection
    {
        get => deviceConnection;
        set
        {
            if(value is IMultiDeviceConnection multi)
            {
                // For a multi-device connection only its first member is configured by this
                // dialog.
                deviceConnection = multi[0];
            }
            else
            {
                deviceConnection = value;
            }
            
            // The field is assigned before this, because the DeviceDescriptor setter reads
            // deviceConnection and may call Disconnect through the baud rate callback.
            DeviceDescriptor = deviceConnection.DeviceDescriptor;
            // Relays IsConnected and ConnectionStatus changes into this model's own dependency
            // properties.
            DeviceConnection.PropertyChanged += Device_PropertyChanged;
        }
    }

    public IDeviceDescriptor DeviceDescriptor
    {
        get => _deviceDescriptor;
        private set 
        {
            _deviceDescriptor = value;

            if(deviceConnection.DeviceDescriptor != _deviceDescriptor)
            {
                Logger.WriteLine("Device type doesn't match device.", LogCategory.Error);
            }

            // Settings are resolved from the container by a name derived from the descriptor, so
            // each registration name has its own port name and baud rate.
            ICOMPortSettings portSettings = Container.Resolve<ICOMPortSettings>(DeviceDescriptor.GetRegistrationName());
            SelectedPortType = deviceConnection.SelectedPortType;
            // If the stored rate differs from the current one, the change callback issues a
            // disconnect for this device. For example, a stored 19200 against the default 9600
            // triggers it.
            ComPortBaudRate = portSettings.BaudRate;
            ComPortName = portSettings.PortName;
            // View is dereferenced without a check, so DeviceConnection must not be assigned
            // before View.
            View.UpdateSelectedPortType();
        }
    }

    public string ComPortName
    {
        get => _comPortName;
        set
        {
            _comPortName = value;
            // The null check lets the name be set before a view is attached.
            if (View != null)
            {
                View.UpdateComPortSelection(_comPortName);
            }
        }
    }

    [Obsolete]
    public string UsbPortName
    {
        get => _usbPortName;
        set
        {
            _usbPortName = value;
            if (View != null)
            {
                View.UpdateUsbPortSelection(_usbPortName);
            }
        }
    }

    private string _comPortName;
    private string _usbPortName;

    public void Show()
    {
        View.Show();
    }

    [Obsolete]
    public void RefreshUsbPortList()
    {
        UsbPortNames = USBPort.GetUSBDeviceDescriptions();
    }

    public void RefreshComPortList()
    {
        var comNames = COMPortList.GetCOMPortList();
        // The existing collection is refilled rather than replaced, so OnComPortNamesChanged does
        // not fire and bindings keep the same instance.
        ComPortNames.Clear();
        ComPortNames.AddRange(comNames);
    }

    public void SaveComPortSettings(string portName)
    {
        // Resolves the same named settings object as the DeviceDescriptor setter. The baud rate
        // comes from the ComPortBaudRate property rather than from a parameter.
        ICOMPortSettings portSettings = Container.Resolve<ICOMPortSettings>(DeviceDescriptor.GetRegistrationName());
        portSettings.PortName = portName;
        portSettings.BaudRate = ComPortBaudRate;
        portSettings.SaveToConfig();
    }

    public void Disconnect()
    {
        ProxyCommands.Disconnect.Execute(deviceConnection.DeviceDescriptor);
    }
    
    public void SetSerialPort()
    {
        // The proxy receives whatever SelectedPortType currently holds. The view's port type radio
        // handlers call this right after disconnecting.
        ProxyCommands.SetSerialPort.Execute(new SetSerialPortArgs
                                         {
                                            DeviceDescriptor = DeviceConnection.DeviceDescriptor,
                                            SelectedPortType = SelectedPortType
                                         });
    }

    public void Connect()
    {
        // The callback runs first, then the port type is sent, so the connect command goes out
        // with the port type already set.
        OnConnect();
        SetSerialPort();
        ProxyCommands.Connect.Execute(deviceConnection.DeviceDescriptor);
    }

    public void GetFreeWheelHostName()
    {
        FreeWheelHostName = "BoreGrad";
        FreeWheelHostAvailable = true;
    }
    
    public int ComPortBaudRate
    {
        get
        {
            return (int)GetValue(ComPortBaudRateProperty);
        }
        set { SetValue(ComPortBaudRateProperty, value); }
    }
    private static void OnComPortBaudRateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SerialPortSelectorPresentationModel)d).OnComPortBaudRateChanged(e);
    }
    /// <summary>
    /// Any rate change issues a disconnect. The rate is written to the settings only by
    /// SaveComPortSettings.
    /// </summary>
    protected virtual void OnComPortBaudRateChanged(DependencyPropertyChangedEventArgs e)
    {
        Disconnect();
    }

    public ObservableCollection<string> ComPortNames
    {
        get { return (ObservableCollection<string>)GetValue(ComPortNamesProperty);  }
        set { SetValue(ComPortNamesProperty, value); }
    }
    private static void OnComPortNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SerialPortSelectorPresentationModel)d).OnComPortNamesChanged(e);
    }
    protected virtual void OnComPortNamesChanged(DependencyPropertyChangedEventArgs e)
    {
        // When the whole collection is replaced, the current port name is reapplied to the view's
        // selection.
        if (View != null)
        {
            View.UpdateComPortSelection(ComPortName);
        }
    }

    public List<string> UsbPortNames
    {
        
        get { return (List<string>)GetValue(UsbPortNamesProperty); }  
        set { SetValue(UsbPortNamesProperty, value); }  
    }
    private static void OnUsbPortNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SerialPortSelectorPresentationModel)d).OnUsbPortNamesChanged(e);
    }
    protected virtual void OnUsbPortNamesChanged(DependencyPropertyChangedEventArgs e)
    {
        if (View != null)
        {
            View.UpdateUsbPortSelection(UsbPortName);
        }
    }


    public SerialPortType SelectedPortType
    {
        get { return (SerialPortType)GetValue(SelectedPortTypeProperty); }
        set { SetValue(SelectedPortTypeProperty, value); }
    }
    private static void OnSelectedPortTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SerialPortSelectorPresentationModel)d).OnSelectedPortTypeChanged(e);
    }
    protected virtual void OnSelectedPortTypeChanged(DependencyPropertyChangedEventArgs e)
    { }

    private void DataPulse(SerialPortDataEventArgs args)
    {
        // Events can arrive before a connection is assigned, and DeviceDescriptor would still be
        // null below.
        if (deviceConnection == null)
            return;

        // A repeater pulse also counts for a mag device (a mag linked through the repeater), even
        // when the proxy ids differ.
        if (args.ProxyId == DeviceDescriptor.ProxyId || 
           (args.DeviceType == DeviceType.Repeater && DeviceDescriptor.DeviceType == DeviceType.Mag))
        {
            View.DataPulse();
        }
    }

    private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Both values are copied together whenever either changes. Their change callbacks then
        // update the view's indicators only when a value actually differs.
        if (e.PropertyName == "IsConnected" || e.PropertyName == "ConnectionStatus")
        {
            IsConnected = DeviceConnection.IsConnected;
            ConnectionStatus = DeviceConnection.ConnectionStatus;
        }
    }
    private void AsyncGetFreeWheelHostInfo_Received(FreeWheelHostInfo hostInfo)
    {
        // Dependency properties may only be set on the dispatcher thread that owns this object, so
        // the update is marshalled there.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // The Null sentinel means no host was found, so the properties return to their
            // registered defaults.
            if (hostInfo == FreeWheelHostInfo.Null)
            {
                FreeWheelHostAvailable = false;
                FreeWheelHostName = "not available";
            }
            else
            {
                FreeWheelHostAvailable = true;
                FreeWheelHostName = hostInfo.HostName;
            }

            try
            {
                listener.Close();
            }
            catch (Exception e)
            {
                Logger.WriteLine("Could not close Wi-Fi Listener" + "\n" + e.Message, LogCategory.Warning);
            }
        }));
    }
    
    public DeviceConnectionStatus ConnectionStatus
    {
        get => (DeviceConnectionStatus)GetValue(ConnectionStatusProperty);
        set => SetValue(ConnectionStatusProperty, value);
    }
    private static void OnConnectionStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    { ((SerialPortSelectorPresentationModel)d).OnConnectionStatusChanged(e); }
    protected virtual void OnConnectionStatusChanged(DependencyPropertyChangedEventArgs e)
    {
        // View is dereferenced without a check, so a status change before View is assigned throws.
        View.UpdateConnectionIndicators();
    }

    public bool IsConnected
    {
        get => (bool)GetValue(IsConnectedProperty);
        set => SetValue(IsConnectedProperty, value);
    }
    private static void OnIsConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    { ((SerialPortSelectorPresentationModel)d).OnIsConnectedChanged(e); }
    protected virtual void OnIsConnectedChanged(DependencyPropertyChangedEventArgs e)
    {
        View.UpdateConnectionIndicators();
    }
}
