using ELREVEX.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ELREVEX.Model
{
    /// <summary>
    /// State of one device link. PreviousConnectionStatus lets handlers react to how the status
    /// changed.
    /// </summary>
    public interface IDeviceConnection : INotifyPropertyChanged
    {
        // GUID assigned at time of connection
        Guid ProxyId { get; }

        /*for ease user*/
        string ConnectionName { get; set; }

        // Indicates if connection is active.
        bool IsConnected { get; }
        DeviceConnectionStatus ConnectionStatus { get; set; }


        IDeviceDescriptor DeviceDescriptor { get; set; }


        /*To Create Input virtual port for simulation*/
        SerialPortType SelectedPortType { get; set; }

        /*To connect physical port for 9Dof*/
        [Obsolete]
        SerialPortType SimulatedPort { get; set; }

        /*To show Serial ports Information*/
        List<SerialPortType> AvailableSerialPortTypes { get; set; }


        DeviceConnectionStatus PreviousConnectionStatus { get; set; }
    }
}
