/*
 * Drives a serial port through System.IO.Ports.SerialPort within the polling setup of
 * ThreadedPortBase. An ICOMPortSettings object holds the line parameters. They reach the
 * SerialPort only in ApplySettings, which runs when Settings is assigned and at the start of every
 * OpenPort. OpenPort closes any earlier session, applies the settings, opens the port and then
 * starts base polling, which reads through ReadFromPort and writes through SendToPort. While the
 * port is open, serial line errors become ErrorEventArgs raised through OnError.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;


namespace ELREVEX.SerialCom
{
    public class COMPort : ThreadedPortBase, ISerialPort
    {
        protected int ByteSize;
        protected string Parity;
        protected string StopBits;
        /// <summary>
        /// IsOpen, ClosePort and ApplySettings tolerate a null port here, while SendToPort and
        /// SetBaudRate use it directly.
        /// </summary>
        private SerialPort _thePort;

        public COMPort()
        {
            _thePort = CreateNewSerialPort();            
        }


        /// <summary>
        /// Returns/sets the baud rate
        /// </summary>
        public int BaudRate
        {
            // Reads and writes Settings only, so a new rate reaches an open port at the next
            // ApplySettings, such as the next OpenPort; with no Settings assigned this throws.
            get { return Settings.BaudRate; }
            set { Settings.BaudRate = value; }
        }

        ICOMPortSettings _settings;

        public ICOMPortSettings Settings
        {
            get
            {
                return _settings;
            }

            set
            {
                _settings = value;
                // Assigning settings pushes them straight onto the SerialPort, and SerialPort
                // throws if the port name is changed this way while the port is open.
                ApplySettings();
            }
        }


        /// <summary>
        /// Uses the same storage as BaudRate, since both read and write Settings.BaudRate.
        /// </summary>
        public int DeviceBaudRate
        {
            get { return Settings.BaudRate; }
            set { Settings.BaudRate = value; }
        }

        public bool IsOpen
        {
            get
            {
                // Before any SerialPort exists, the port counts as closed.
                if (_thePort == null)
                {
                    return false;
                }

                return _thePort.IsOpen;
            }
        }

        public override bool ClosePort()
        {
            // The base shutdown runs before the SerialPort is touched, and OnPortClosed is raised
            // in the finally block even when closing the SerialPort fails.
            base.ClosePort();
            if (_thePort == null)
            {
                return true;
            }

            try
            {
                if (_thePort.IsOpen)
                {
                    // Pending input and unsent output are dropped rather than flushed, so unsent
                    // output is never transmitted.
                    _thePort.DiscardInBuffer();
                    _thePort.DiscardOutBuffer();
                    _thePort.Close();
                }
            }
            catch
            {
                User.Tell("Error occurred on closing serial port.", MessageTypes.Warning, false);
            }
            finally
            {
                // Handlers are removed on every close, whether or not the port was open, so each
                // later RegisterSerialPortEvents leaves exactly one subscription.
                UnregisterSerialPortEvents();
                OnPortClosed(new EventArgs());
            }

            // Success means the port is no longer open, so a close that threw but left the port
            // closed still returns true.
            return !_thePort.IsOpen;
        }

        protected override bool IsPortOpen()
        {
            return IsOpen;
        }

        public override bool OpenPort()
        {
            if (_thePort == null)
            {
                _thePort = CreateNewSerialPort();
            }

            // Here _thePort is non-null, so ClosePort raises OnPortClosed and listeners see a
            // close event at the start of every open attempt.
            ClosePort(); //just in case
            // Settings are written while the port is closed, because SerialPort refuses some
            // changes, such as the port name, on an open port.
            ApplySettings();

            try
            {
                _thePort.Open();
            }
            catch (System.Exception e)
            {
                // An open failure, such as a missing or busy port, is reported to the user and
                // ends the attempt before polling starts.
                User.Tell($"Error opening serial port: {e.Message}", MessageTypes.Error, false);
                return false;
            }

            if (_thePort.IsOpen)
            {
                // PortName is copied from the SerialPort and the error handler is attached before
                // polling starts and listeners are told the port is open.
                PortName = _thePort.PortName;
                RegisterSerialPortEvents();
                base.OpenPort();
                StartPolling();
                NotifyPortOpened(new EventArgs());
                return true;
            }
            return false;
        }

        private SerialPort CreateNewSerialPort()
        {
            // Code page 1252 is a single-byte encoding, so each byte maps to one char in the
            // strings ReadExisting returns and in those Write sends; the 65536-byte read buffer
            // lets data collect between polls.
            return new()
            {
                Encoding = CodePagesEncodingProvider.Instance.GetEncoding(1252),
                ReadBufferSize = 65536
            };
        }

        //close port on destruct
        ~COMPort()
        {
            // The finaliser closes a port that is still open, but it neither raises OnPortClosed
            // nor detaches handlers.
            try
            {
                if (_thePort.IsOpen)
                {
                    _thePort.Close();
                }
            }
            catch
            {
                User.Tell("Error closing serial port.", MessageTypes.Warning, false);
            }
        }

        private void ApplySettings()
        {
            if (_thePort != null)
            {
                // All five line parameters are copied onto the SerialPort object, and nothing is
                // sent to the device.
                _thePort.PortName = this.Settings.PortName;
                _thePort.BaudRate = this.Settings.BaudRate;
                _thePort.DataBits = this.Settings.ByteSize;
                _thePort.Parity = this.Settings.Parity;
                _thePort.StopBits = this.Settings.StopBits;
            }
        }

        /// <summary>
        /// Registers the available events on the serial port.
        /// </summary>
        private void RegisterSerialPortEvents()
        {
            _thePort.ErrorReceived += OnSerialPortErrorReceived;
        }

        /// <summary>
        /// Unregisters the used events on the serial port.
        /// </summary>
        private void UnregisterSerialPortEvents()
        {
            if (_thePort != null)
            {
                _thePort.ErrorReceived -= OnSerialPortErrorReceived;
            }
        }

        private void OnSerialPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // The SerialError value is kept both as text in the message and as the SerialError
            // field of the event; for example, a framing error gives "Frame".
            string errorMessage = "";

            errorMessage = e.EventType.ToString();

            SerialPort port = (sender as SerialPort);
            // Errors from a sender that is not a SerialPort are dropped without raising OnError.
            if (port != null)
            {
                var msg = $"Serial port error received.[{errorMessage} on {port.PortName}]\n Check serial port connection and configuration.";
                OnError(new ErrorEventArgs(msg, DateTime.Now, e.EventType));
            }
        }

        protected override bool SendToPort(string msg)
        {
            // Writing to a closed port first tries to reopen it with the current settings, and
            // false means that reopen failed.
            if (!_thePort.IsOpen)
            {
                OpenPort();
            }

            if (_thePort.IsOpen)
            {
                // Write encodes with the 1252 encoding set in CreateNewSerialPort and adds no line
                // ending.
                _thePort.Write(msg);
                return true;
            }

            return false;
        }

        public bool SetBaudRate(int baudRate)
        {
            try
            {
                // Changes only the live SerialPort, not Settings, so the next OpenPort or Settings
                // assignment restores Settings.BaudRate; false means SerialPort rejected the
                // value, for instance zero or a negative rate.
                _thePort.BaudRate = baudRate;
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override string ReadFromPort()
        {
            try
            {
                if (_thePort.IsOpen)
                {
                    // ReadExisting returns whatever is buffered without waiting, possibly an empty
                    // string, and a closed port or any read exception also yields an empty string.
                    return _thePort.ReadExisting();
                }
                return "";   
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
