/*
 * Holds the user-facing state of one device link and raises PropertyChanged whenever that state
 * actually changes. Setters compare against the stored value first, so assigning the same value is
 * silent. ConnectionStatus is the driver: setting it records the old status as the previous one,
 * recomputes IsConnected and then notifies. The port type, the name and the descriptor are set
 * from outside, while IsConnected can only change through ConnectionStatus.
 */
using ELREVEX.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ELREVEX.Model
{
    public class DeviceConnection : IDeviceConnection
    {
        public event PropertyChangedEventHandler PropertyChanged;        
        public IDeviceDescriptor DeviceDescriptor { get; set; }
        /// <summary>
        /// Falls back to Guid.Empty when no descriptor has been assigned, so callers always get a
        /// value rather than null.
        /// </summary>
        public Guid ProxyId => DeviceDescriptor?.ProxyId ?? Guid.Empty;
        private SerialPortType _selectedPortType = SerialPortType.None;
        public SerialPortType SelectedPortType
        {
            get => _selectedPortType;
            set
            {
                // The equality guard keeps bound views from being refreshed by redundant
                // assignments.
                if (_selectedPortType == value) { return; }
                _selectedPortType = value;
                OnPropertyChanged(nameof(SelectedPortType));
            }
        }        
        private bool _isConnected = false;
        public bool IsConnected
        {
            get => _isConnected;
            // The private setter means IsConnected is derived only from ConnectionStatus and
            // cannot be set directly.
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                }
            }
        }
        private DeviceConnectionStatus _previousConnectionStatus;
        public DeviceConnectionStatus PreviousConnectionStatus
        {
            get => _previousConnectionStatus;
            set
            {
                if (_previousConnectionStatus != value)
                {
                    _previousConnectionStatus = value;
                    OnPropertyChanged(nameof(PreviousConnectionStatus));
                }
            }
        }

        private DeviceConnectionStatus _connectionStatus;
        public DeviceConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if(_connectionStatus == value) { return; }
                // Writing the backing field directly skips the PreviousConnectionStatus
                // notification, so listeners see the old status only alongside the
                // ConnectionStatus change.
                _previousConnectionStatus = _connectionStatus;
                _connectionStatus = value;
                // IsConnected is recomputed and notified before ConnectionStatus itself, so an
                // IsConnected handler already reads the new status.
                IsConnected = ConnectionStatus == DeviceConnectionStatus.Connected 
                    || ConnectionStatus == DeviceConnectionStatus.Connected;
                
                OnPropertyChanged(nameof(ConnectionStatus));                
            }
        }

        private string _connectionName;
        public string ConnectionName
        {
            get => _connectionName;
            set
            {
                if(_connectionName != value)
                {
                    _connectionName = value;
                    OnPropertyChanged(nameof(ConnectionName));
                }
            }
        }

        [Obsolete]
        public SerialPortType SimulatedPort { get; set; }        
        public List<SerialPortType> AvailableSerialPortTypes { get; set; }
        
        private void OnPropertyChanged(string propName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }
}
