/*
 * Warning args for a serial port fault, adding the device descriptor, port name and SerialError to
 * the base message and type.
 */
using System.IO.Ports;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class SerialPortWarningEventArgs : WarningEventArgs
    {
        public IDeviceDescriptor _deviceDescriptor;

        public SerialError SerialError;

        public string SerialPortName;

        public SerialPortWarningEventArgs(string msg, MessageTypes type, IDeviceDescriptor deviceDescriptor, string serialPortName,
                                          SerialError serialError = new SerialError())
            : base(msg, type)
        {
            _deviceDescriptor = deviceDescriptor;
            SerialPortName = serialPortName;
            SerialError = serialError;
        }
    }
}
