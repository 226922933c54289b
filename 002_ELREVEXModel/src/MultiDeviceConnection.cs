/*
 * Presents a list of device connections as one connection: status and naming properties are
 * computed from the children, setters pass values on to them, and their property changes are
 * raised again from the list. The hiding Add and Remove methods keep a PropertyChanged
 * subscription in step with membership. A change to a child's ConnectionStatus is also published
 * as a DeviceConnectionChangedEvent. An empty list reports defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.DeviceConnection;
using Prism.Events;
using Unity;

namespace ELREVEX.Model;

public class MultiDeviceConnection : List<IDeviceConnection>, IMultiDeviceConnection
{
    private readonly IEventAggregator _eventAggregator;
    private SerialPortType _simulatedPort;
    private List<SerialPortType> _availableSerialPortTypes;

    public IUnityContainer Container { get; }

    public MultiDeviceConnection(IUnityContainer container, IEventAggregator eventAggregator)
    {
        Container = container;
        _eventAggregator = eventAggregator;
    }

    #region List<IDeviceConnection> Overridden Methods

    /// <summary>
    /// These hide rather than override the List methods, so a call through a
    /// List&lt;IDeviceConnection&gt; reference skips the subscription handling.
    /// </summary>
    public new void Clear()
    {
        foreach (var deviceConnection in this)
        {
            deviceConnection.PropertyChanged -= ConnectionOnPropertyChanged;
        }
        base.Clear();
    }

    public new void Add(IDeviceConnection? connection)
    {
        if (connection == null) return;
        connection.PropertyChanged += ConnectionOnPropertyChanged;
        base.Add(connection);
    }

    public new void Remove(IDeviceConnection connection)
    {
        connection.PropertyChanged -= ConnectionOnPropertyChanged;
        base.Remove(connection);
    }

    public new void RemoveAt(int index)
    {
        // Out-of-range indices are ignored instead of throwing.
        if (index < 0 || index >= Count) return;

        this[index].PropertyChanged -= ConnectionOnPropertyChanged;
        base.RemoveAt(index);
    }

    #endregion

    #region Event Handlers

    private void ConnectionOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Each child change is raised again with this list as sender; only status changes from a
        // concrete DeviceConnection also go to the aggregator, with old and new status.
        OnPropertyChanged(e.PropertyName);

        if (e.PropertyName != nameof(ConnectionStatus)) return;
        if (sender is not DeviceConnection deviceConnection) return;

        _eventAggregator.GetEvent<DeviceConnectionChangedEvent>().Publish(new DeviceConnectionChangedEventArgs
        {
            DeviceDescriptor = deviceConnection.DeviceDescriptor,
            IsConnected = deviceConnection.IsConnected,
            NewConnectionStatus = deviceConnection.ConnectionStatus,
            OldConnectionStatus = deviceConnection.PreviousConnectionStatus
        });
    }

    #endregion

    public int SlotId { get; set; }

    public string ConnectionName
    {
        get
        {
            // For example, three children give "3 ports"; the setter ignores assigned values.
            return Count switch
            {
                0 => "none",
                1 => this[0].ConnectionName,
                _ => $"{Count} ports"
            };
        }
        set { }
    }

    public bool IsConnected
    {
        get
        {
            if (Count == 0) return false;
            return this.Any(cd => cd.IsConnected);
        }
    }

    public DeviceConnectionStatus ConnectionStatus
    {
        get
        {
            // The empty case returns 0 because Max throws on an empty sequence; otherwise the
            // highest enum value wins, e.g. children at 1 and 3 report 3.
            if (Count == 0) return 0;
            return this.Max(dc => dc.ConnectionStatus);
        }
        set { }
    }

    public DeviceConnectionStatus PreviousConnectionStatus
    {
        get
        {
            if (Count == 0) return 0;
            return this.Max(dc => dc.PreviousConnectionStatus);
        }
        set { }
    }

    public Guid ProxyId
    {
        get => DeviceDescriptor.ProxyId;
    }

    public IDeviceDescriptor DeviceDescriptor
    {
        // With no children a descriptor is resolved from the container on each read; the setter
        // assigns one descriptor to every child.
        get => this.FirstOrDefault()?.DeviceDescriptor ?? Container.Resolve<IDeviceDescriptor>();
        set
        {
            foreach (IDeviceConnection? deviceConnection in this)
            {
                deviceConnection.DeviceDescriptor = value;
            }
        }
    }

    public SerialPortType SelectedPortType
    {
        // Reports the first child whose port type is not None, else None; the setter copies the
        // list before assigning to each child.
        get => Count > 0 ? this.FirstOrDefault(con => con.SelectedPortType != SerialPortType.None)?.SelectedPortType ?? SerialPortType.None : SerialPortType.None;
        set => this.ToList().ForEach(con => con.SelectedPortType = value);
    }

    public SerialPortType SimulatedPort { get => _simulatedPort; set => _simulatedPort = value; }
    public List<SerialPortType> AvailableSerialPortTypes { get => _availableSerialPortTypes; set => _availableSerialPortTypes = value; }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    #endregion
}
