/*
 * Model behind the serial port selector, paired with its view through View. It holds a device
 * connection and descriptor, the chosen port type, COM and USB port names, baud rate, the COM port
 * list and the connection status, plus a host name with an availability flag. Its methods refresh
 * the port lists, set and save the port, and connect or disconnect. OnConnect holds an action that
 * callers can set.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using System;
using System.Collections.ObjectModel;

namespace ELREVEX.Views.Dialogs.SerialPortSelect
{
    public interface ISerialPortSelectorPresentationModel
    {
        ISerialPortSelector View { get; set; }
        IDeviceConnection DeviceConnection { get; set; }
        IDeviceDescriptor DeviceDescriptor { get; }

        string Heading { get; set; }
        string FreeWheelHostName { get; set; }
        bool FreeWheelHostAvailable { get; set; }

        SerialPortType SelectedPortType { get; set; }
        string ComPortName { get; set; }
        string UsbPortName { get; set; }
        bool IsConnected { get; set; }
        DeviceConnectionStatus ConnectionStatus { get; set; }
        int ComPortBaudRate { get; set; }
        ObservableCollection<string> ComPortNames { get; set; }

        void Show();
        void GetFreeWheelHostName();
        void RefreshUsbPortList();
        void RefreshComPortList();
        void SetSerialPort();
        void SaveComPortSettings(string portName);
        void Disconnect();
        void Connect();

        Action OnConnect { get; set; }
    }
}
