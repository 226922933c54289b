/*
 * Stands in for a serial port with no device behind it. Opening and closing only flip IsOpen and
 * raise PortOpened or PortClosed. The send methods transmit nothing: some raise DataSent with
 * empty EventArgs and return true, and the parameter and queue methods do nothing at all.
 * DataReceived and Error are never raised by this class.
 */
using System;

namespace ELREVEX.SerialCom
{
    public class NullPort : ISerialPort
    {
        public NullPort()
        {

        }

        public string PortName { get; set; } = "Null Port";

        public bool IsOpen { get; set; }
        public TimeSpan SendInterval { get; set; }

        public event EventHandler DataReceived;
        public event EventHandler DataSent;
        public event EventHandler PortOpened;
        public event EventHandler PortClosed;
        public event EventHandler Error;

        public bool OpenPort()
        {
            IsOpen = true;
            PortOpened?.Invoke(this, new EventArgs());
            return true;
        }

        public bool ClosePort()
        {
            IsOpen = false;
            PortClosed?.Invoke(this, new EventArgs());
            return true;
        }

        public bool Send(string command)
        {
            DataSent?.Invoke(this, new EventArgs());
            return true;
        }

        public bool SendChars(string msg)
        {
            DataSent?.Invoke(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// The deadline and delay are ignored, and DataSent fires at once.
        /// </summary>
        public bool Send(string msg, DateTime deadline, double msDelay)
        {
            DataSent?.Invoke(this, new EventArgs());
            return true;
        }

        public void SendParameterBy(DateTime deadline, string msg)
        {
        }

        public void SendParameter(string param)
        {
        }

        public bool SendNow(string msg)
        {
            DataSent?.Invoke(this, new EventArgs());
            return true;
        }

        public void ClearQueue()
        {
        }
    }
}
