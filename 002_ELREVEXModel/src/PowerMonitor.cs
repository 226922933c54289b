/*
 * Keeps the latest battery reading and the connection status of a power monitor so that bindings
 * and other listeners can use them. Update copies a reading into the state properties and then
 * publishes it on the event aggregator. GetBatteryReadingVO rebuilds a reading from that stored
 * state. Setting ConnectionStatus updates IsConnected, raises change notifications for both, and
 * on a disconnect or timeout warns the user and clears IsSampling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Unity;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

public class PowerMonitor : IPowerMonitor, IDeviceConnection, INotifyPropertyChanged
{
    protected IUnityContainer Container;
    protected IEventAggregator EventAggregator;

    public PowerMonitor(IUnityContainer container, IEventAggregator eventAggregator)
    {
        EventAggregator = eventAggregator;
        Container = container;
    }

    public Guid ProxyId { get; set; }

    /// <summary>
    /// Updates state with current power reading.
    /// </summary>
    /// <param name="reading"></param>
    public void Update(BatteryReadingVO reading)
    {
        // These values are stored before the event is published, so a handler that reads this
        // object sees the new reading.
        LastReadingTime = reading.ReadingTime;
        LastReadingReceivedTime = reading.SystemTime;
        TimeRemaining = reading.TimeRemaining;
        BatteryLevel = reading.BatteryLevel;

        // Broadcast event
        EventAggregator.GetEvent<BatteryReadingReceivedEvent>().Publish(new BatteryReadingReceivedEventArgs(reading));
    }

    #region IPowerMonitor Members
    public TimeSpan TimeRemaining { get; set; }
    public double BatteryLevel { get; set; }
    public IDeviceDescriptor DeviceDescriptor { get; set; }
    public SerialPortType SimulatedPort { get; set; }
    public List<SerialPortType> AvailableSerialPortTypes { get; set; }
    public DeviceConnectionStatus PreviousConnectionStatus { get; set; }
    public SerialPortType SelectedPortType { get; set; }

    public int SlotId { get; set; }
    public string ConnectionName { get; set; }

    DeviceConnectionStatus _connectionStatus;

    public DeviceConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            // Setting the same status again does nothing, so warnings and notifications fire only
            // on a real change.
            if (_connectionStatus != value)
            {
                // Read through the getter before the field is overwritten, so it holds the old
                // status.
                var prevValue = ConnectionStatus;
                _connectionStatus = value;
                IsConnected = _connectionStatus == DeviceConnectionStatus.Connected;
                OnPropertyChanged(nameof(ConnectionStatus));
                OnPropertyChanged(nameof(IsConnected));

                switch (value)
                {
                    case DeviceConnectionStatus.Disconnected:
                        // The user was already warned on the timeout, so NoResponse followed by
                        // Disconnected shows only one warning.
                        if (prevValue != DeviceConnectionStatus.NoResponse)
                        {
                            User.Tell("Power monitor disconnected.", messageType: MessageTypes.Warning);
                        }

                        // Both failure states stop sampling, while any other status leaves
                        // IsSampling as it was.
                        IsSampling = false;
                        break;
                    case DeviceConnectionStatus.NoResponse:
                        User.Tell("Timed out waiting for response from power monitor.", messageType: MessageTypes.Warning);
                        IsSampling = false;
                        break;
                }
            }
        }
    }

    public bool IsConnected { get; set; }

    public bool IsSampling { get; private set; }

    public DateTime LastReadingTime { get; private set; }

    public DateTime LastReadingReceivedTime { get; private set; }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling member's name, but the ConnectionStatus setter passes
    /// names explicitly because it raises two notifications.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Builds a new value object from the last stored values, the reverse of Update.
    /// </summary>
    public BatteryReadingVO GetBatteryReadingVO()
    {
        return new BatteryReadingVO
        {
            ReadingTime = this.LastReadingTime,
            SystemTime = this.LastReadingReceivedTime,
            BatteryLevel = this.BatteryLevel,
            TimeRemaining = this.TimeRemaining,
        };
    }
}
