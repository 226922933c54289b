/*
 * Relays lines of Mag serial data onward through the repeater send command. Each Mag packet
 * arriving on the event aggregator is appended to a buffer and split into lines. An unterminated
 * tail is kept for the next packet. Lines whose first character matches the delimiter list are
 * sent, with the last GPS position appended when IsPositionWanted is set. App-setting events keep
 * the two option flags current, and connection-status changes raise PropertyChanged and gate all
 * forwarding.
 */
using System.Collections.Generic;
using System.ComponentModel;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using Prism.Events;
using Unity;

namespace ELREVEX.Model;

public class Repeater : IDeviceConnection, INotifyPropertyChanged
{
    #region Dependency Injection

    protected IGPS Gps;
    protected IMag Mag;

    #endregion Dependency Injection

    /// <summary>
    /// Setting RepeatReadingsOnly also rewrites delimiterList, so the two change together.
    /// </summary>
    private bool _repeatReadingsOnly;
    private string delimiterList = "~*";
    private string partialLine;
    /// <summary>
    /// Appended to outgoing messages because the split below strips every CR and LF from incoming
    /// lines.
    /// </summary>
    private const string EOL = "\r\n";

    public Repeater(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IGPS gps)
    {
        Mag = mag;
        Gps = gps;

        DeviceDescriptor = container.Resolve<IDeviceDescriptor>();
        DeviceDescriptor.DeviceType = DeviceType.Repeater;

        AvailableSerialPortTypes = new List<SerialPortType>
        {
            SerialPortType.COM,
            SerialPortType.USB
        };

        IsPositionWanted = AppSettings.IsPositionWantedOnRepeater;
        RepeatReadingsOnly = AppSettings.RepeatReadingsOnly;

        // Data is handled only while ConnectionStatus is Connected and only when the packet is
        // tagged as coming from a Mag.
        eventAggregator.GetEvent<SerialPortReceivedDataEvent>().Subscribe(OnMagDataReceived);
        eventAggregator.GetEvent<AppSettingChangedEvent>().Subscribe(OnAppSettingsChanged);
    }

    private void OnAppSettingsChanged(System.ComponentModel.PropertyChangedEventArgs propChangedArgs)
    {
        if (propChangedArgs.PropertyName == "IsPositionWantedOnRepeater")
            IsPositionWanted = AppSettings.IsPositionWantedOnRepeater;

        if (propChangedArgs.PropertyName == "RepeatReadingsOnly")
            RepeatReadingsOnly = AppSettings.RepeatReadingsOnly;
    }

    public bool IsPositionWanted { get; set; }

    public bool RepeatReadingsOnly
    {
        get => _repeatReadingsOnly;
        set
        {
            _repeatReadingsOnly = value;
            // Only lines starting with '~' or '*' are repeated when true; '#' lines are forwarded
            // as well when false.
            delimiterList = value ? "~*" : "~*#";
        }
    }

    public Guid ProxyId { get; set; }
    public DeviceConnectionStatus PreviousConnectionStatus { get; set; }


    public event PropertyChangedEventHandler PropertyChanged;

    private void OnMagDataReceived(SerialPortDataEventArgs args)
    {
        if (!IsConnected)
            return;

        if (args.DeviceType != DeviceType.Mag)
            return;

        var packetRead = args.StringData;
        partialLine += packetRead;
        // RemoveEmptyEntries drops blank lines, so every line has at least one character for the
        // Substring(0, 1) check below.
        var lines = partialLine.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        partialLine = "";
        for (var i = 0; i < lines.Length; ++i)
        {
            var line = lines[i];
            // The test looks at the new packet, not the buffer. For example, buffer "~AB" plus
            // packet "C\r\n*D" gives lines "~ABC" and "*D". "~ABC" is sent and "*D" is kept,
            // because the packet did not end in CR or LF.
            if (i == lines.Length - 1 && !packetRead.EndsWith("\r") && !packetRead.EndsWith("\n"))
            {
                // Last line may need more data, so save partial line for next time
                partialLine = line;
                break;
            }
            else if (line.Substring(0, 1).IsIn(delimiterList))
            {
                if (IsPositionWanted)
                {
                    SendLineWithPosition(line);
                }
                else
                {
                    RepeaterCommands.SendCommand.Execute(line + EOL);
                }
            }
        }
    }

    private void SendLineWithPosition(string line)
    {
        var pos = Gps.LastValidPosition;
        // With no valid position, asterisks fill each field so the message keeps the same layout.
        // Easting and northing use one decimal place, and longitude and latitude use six.
        string positionDisplay = pos == null ? " X:* Y:* Z:* x:* y:*" : $" X:{pos.Easting:F1} Y:{pos.Northing:F1} Z:{pos.ZoneString} x:{pos.Longitude:F6} y:{pos.Latitude:F6}";
        var msg = line + positionDisplay;
        // Lines from the split never end in EOL, so in practice it is always added here.
        if (!msg.EndsWith(EOL))
            msg += EOL;

        RepeaterCommands.SendCommand.Execute(msg);
    }

    private void OnPropertyChanged(string propName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

    #region Connection Properties

    public int SlotId { get; set; }

    private string _connectionName;

    public string ConnectionName
    {
        get => _connectionName;
        set
        {
            if (_connectionName != value)
            {
                _connectionName = value;
                OnPropertyChanged(nameof(ConnectionName));
            }
        }
    }

    public IDeviceDescriptor DeviceDescriptor { get; set; }

    public SerialPortType SimulatedPort { get; set; }

    public List<SerialPortType> AvailableSerialPortTypes { get; set; }

    public Prism.Commands.CompositeCommand DisconnectCommand { get; set; }

    public Prism.Commands.CompositeCommand ConnectCommand { get; set; }

    public Prism.Commands.CompositeCommand SetSerialPortCommand { get; set; }

    private SerialPortType _selectedPortType;

    public SerialPortType SelectedPortType
    {
        get => _selectedPortType;

        set
        {
            if (_selectedPortType != value)
            {
                _selectedPortType = value;
                OnPropertyChanged(nameof(SelectedPortType));
            }
        }
    }

    private DeviceConnectionStatus _connectionStatus;

    public DeviceConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            if (_connectionStatus != value)
            {
                var previousConnectionStatus = _connectionStatus;
                _connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
                // IsConnected is derived from ConnectionStatus, so bindings to it are notified as
                // well.
                OnPropertyChanged(nameof(IsConnected));
                // The notifications have already fired. Only the user warning is skipped when
                // NoResponse falls to Disconnected.
                if (previousConnectionStatus == DeviceConnectionStatus.NoResponse && _connectionStatus == DeviceConnectionStatus.Disconnected) return;
                if (value == DeviceConnectionStatus.Disconnected)
                    User.Tell($"Repeater disconnected.", MessageTypes.Warning);
            }
        }
    }

    public bool IsConnected => ConnectionStatus == DeviceConnectionStatus.Connected;

    #endregion Connection Properties
}
