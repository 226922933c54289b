/*
 * Drives a USB Express device through the ThreadedPortBase send and read hooks. OpenPort parses
 * the device number from Settings, opens a driver handle and looks up a name. It then applies the
 * baud rate and flushes both buffers before starting polling and raising the opened event.
 * SendToPort and ReadFromPort share the stored handle and the Windows-1252 encoding, one byte per
 * character. ClosePort stops the poll timer before releasing the handle, and a short or failed
 * write closes the port and throws.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace ELREVEX
{
    namespace SerialCom
    {
        public class USBPort : ThreadedPortBase, ISerialPort
        {

            #region  Members.

            /// <summary>
            /// Single-byte code page shared by SendToPort and ReadFromPort; characters it cannot
            /// represent are replaced when encoding.
            /// </summary>
            System.Text.Encoding DefaultEncoding;
            /// <summary>
            /// Handle from USBExpress.Open, stored only after a successful open and used by the
            /// flush, baud-rate, read, write and close calls.
            /// </summary>
            uint DeviceHandle;
            /// <summary>
            /// Last driver status, overwritten by each wrapper call.
            /// </summary>
            int Status;
            bool _isOpen;
            bool CanShowWarningMessages = true;
            #endregion
            #region Ctr.
            public USBPort()
            {
                DefaultEncoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252); // latin 1
            }
            #endregion
            #region Properties.

            /// <summary>
            /// Must be assigned before DeviceNum, BaudRate or OpenPort are used, since those read
            /// through it.
            /// </summary>
            public USBPortSettings Settings { get; set; }

            public string DeviceNum { 
                get { return this.Settings.DeviceNum; }
                set { this.Settings.DeviceNum = value; }
            }

            public int BaudRate { 
                get { return this.Settings.BaudRate; }
                set {this.Settings.BaudRate = value; }
            }

            public bool IsOpen
            {
                get { return _isOpen; }
            }

            #endregion  
            #region Methods

            public override bool OpenPort()
            {
                
                // This local shadows the field, so a failed open never overwrites the stored
                // handle.
                uint DeviceHandle;
                if (IsOpen)
                    return true; // in case we are already open we don't need to do this again.

                // open the port
                try
                {
                    // Exceptions here, such as a non-numeric DeviceNum or a missing driver DLL,
                    // are turned into DEVICE_NOT_FOUND so they take the same false-return path as
                    // a driver error.
                    Status = USBExpress.Open(DeviceNum, out DeviceHandle);
                }
                catch
                {
                    Status = USBExpress.DEVICE_NOT_FOUND;
                    MessageBox.Show("Error opening USB Port. Try connecting to another port.", "USB Error");
                    DeviceHandle = 0;
                }
                if (Status != USBExpress.SUCCESS)
                {
                    _isOpen = false;
                    return false;
                }

                // A failed name lookup is reported but does not fail the open; the port name falls
                // back to "USB".
                try
                {
                    PortName = USBExpress.GetProductString(System.Convert.ToInt32(DeviceNum), USBExpress.RETURN_LINK_NAME);
                }
                catch (System.Exception ex)
                {
                    User.Tell("Error getting product string from USB device. " + ex.Message, false);
                    PortName = "USB";
                }
                _isOpen = true;

                // The field must hold the new handle before SetBaudRate and FlushBuffers run,
                // because both read it.
                this.DeviceHandle = DeviceHandle;

                SetBaudRate(BaudRate);
                FlushBuffers();
                base.OpenPort();

                StartPolling();
                // fire open event
                NotifyPortOpened(new System.EventArgs());

                return true;

            }

            public override bool ClosePort()
            {

                if(!IsOpen)
                    return false;

                // Polling is stopped first so no read runs against the handle being closed.
                PollTimer.Stop();

                Status = USBExpress.Close(DeviceHandle);

                if (Status == USBExpress.SUCCESS)
                {
                    _isOpen = false;
                    base.ClosePort();
                    // fire closed event
                   OnPortClosed(new System.EventArgs());
                    return true;
                }
                else
                {
                    // On a failed close the handle and open flag are kept, so the caller may retry
                    // ClosePort.
                    _isOpen = true;
                    // port did not close properly, we are still open
                    return false;
                }

            }

            protected override bool IsPortOpen()
            {
                return IsOpen;
            }

            private void FlushBuffers()
            {
                USBExpress.FlushBuffers(DeviceHandle, 2, 3);
            }

            private void FlushTransmitBuffer()
            {
                // only flushing the transmit buffer
                USBExpress.FlushBuffers(DeviceHandle, 1, 0x00);
            }

            private void FlushReceiveBuffer()
            {
                // only flushing the receiver buffer
                USBExpress.FlushBuffers(DeviceHandle, 0x00, 1);
            }

            protected override bool SendToPort(string msg)
            {

                if (IsOpen)
                {
                    // Encoding gives one byte per character; for example, "R1\r" becomes 3 bytes
                    // and iBytesToWrite is 3.
                    byte[] BytesToWrite = DefaultEncoding.GetBytes(msg);
                    // Number of Bytes to Write
                    int iBytesToWrite = BytesToWrite.Length;
                    // Number of Bytes Written
                    int iBytesWritten = 0;

                    // first clear the driver buffer
                    FlushTransmitBuffer();

                    // write the data to the port
                    Status = USBExpress.Write(DeviceHandle, ref BytesToWrite[0], iBytesToWrite,
                                              ref iBytesWritten, 0);
                                      

                    // A short count or a bad status closes the port before the exception is
                    // thrown; for example, 2 of 3 bytes written takes this branch even when Status
                    // is SUCCESS.
                    if (iBytesWritten != iBytesToWrite || Status != USBExpress.SUCCESS)
                    {
                        ClosePort();
                        throw new System.Exception("USBPort.Send() Failed to send data. " + iBytesWritten.ToString() + "of " + iBytesToWrite.ToString() + "Bytes written");
                      
                    }
                    else
                    {
                        // good send
                        return true;
                    }

                }
                // When the port is not open, nothing is written.
                return false;
            }

            private string ConvertByteToString(byte[] DeviceString)
            {
                string device_name = string.Empty;
                for (int index = 0; index < USBExpress.MAX_DEVICE_STRLEN; index++)
                {

                    if (DeviceString[index] != 0)
                        device_name += (char)DeviceString[index];
                    else
                        break;

                }
                return device_name;
            }

            /// <summary>
            /// Returns false instead of throwing when the driver rejects the rate, and works only
            /// once a handle is stored.
            /// </summary>
            public bool SetBaudRate(int baudRate)
            {
                Status = USBExpress.SetBaudRate(DeviceHandle, baudRate);

                if ( Status != USBExpress.SUCCESS)
                {
                    return false;
                }
                return true;
                
            }

            private bool SetTimeOut()
            {

                Status = USBExpress.SetTimeouts(60000, 10000);
                if ( Status != USBExpress.SUCCESS)
                {
                    return false;
                }
                return true;
                
            }

            /// <summary>
            /// Needs no handle. Devices are numbered 0 to count-1, an unsuccessful count query
            /// yields an empty list, and a device whose description cannot be read adds an empty
            /// string.
            /// </summary>
            static public List<string> GetUSBDeviceDescriptions()
            {
                int ConnectedDevices = 0;
                byte[] DeviceString = new byte[USBExpress.MAX_DEVICE_STRLEN];

                int Status;

                List<string> Descriptions = new List<string>();

                Status = USBExpress.GetNumDevices(out ConnectedDevices);
                // check status
                if (Status == USBExpress.SUCCESS)
                {
                    for (int i = 0; i < ConnectedDevices; i++)
                    {

                        Descriptions.Add(USBExpress.GetProductString(i, USBExpress.RETURN_DESCRIPTION));
                    }
                }


                return Descriptions;
            }

            protected override  string ReadFromPort()
            {

                string ReceiveBuffer = string.Empty;
                int BytesToRead = 0;
                int Bytes_Read = 0;

                string out_string = string.Empty;

                Status = USBExpress.CheckRxQueue(DeviceHandle, out uint NumBytesInQueue, out uint RxStatus);
                // check for buffer overrun
                if (Status == USBExpress.RX_OVERRUN)
                {
                    // After an overrun both driver buffers are flushed and Status is not SUCCESS,
                    // so this poll returns an empty string.
                    ShowWarning("USB Buffer Overrun: some data may have been lost.");
                    FlushBuffers();
                }
                // only read when there is data to get
                if (Status == USBExpress.SUCCESS && NumBytesInQueue > 0)
                {
                    // Reads exactly the queued byte count; for example, 5 queued bytes give a
                    // 5-byte buffer and a 5-character string.
                    byte[] Buffer = new byte[NumBytesInQueue];
                    BytesToRead = System.Convert.ToInt32(NumBytesInQueue);
                    Status = USBExpress.Read(DeviceHandle, ref Buffer[0],
                        BytesToRead, ref Bytes_Read, 0);

                    if (Status == USBExpress.SUCCESS)
                    {
                        // convert byte array to string
                        ReceiveBuffer = DefaultEncoding.GetString(Buffer);
                    }
                }

                // Empty when nothing is queued, on overrun, or when the read fails.
                return ReceiveBuffer;
            }

            private void ShowWarning(string warning)
            {
                if(CanShowWarningMessages)
                User.Tell(warning, MessageTypes.Error, false);
               
            }

           
        }
            #endregion
        
    }
}
