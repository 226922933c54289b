/// <summary>
/// Interface to the Silicon Labs USB Express driver DLL
/// </summary>
using System;
using System.Runtime.CompilerServices;
using System.Text;


namespace ELREVEX
{
    namespace SerialCom
    {
        /// <summary>
        /// Static facade over USBExpress64's native imports. Each wrapper forwards its arguments
        /// unchanged and returns the driver's int status, which callers compare with SUCCESS.
        /// GetProductString(int, int) and Open(string) add buffer decoding and number parsing on
        /// top.
        /// </summary>
        public class USBExpress
        {

            public static string DEVICECLOSED = "Closed";
            public static string DEVICEOPEN = "Open";

            /// <summary>
            /// Status codes returned by the wrappers. USBPort treats any value other than SUCCESS
            /// as failure and responds to RX_OVERRUN from CheckRxQueue by flushing.
            /// </summary>
            public static int DEVICE_NOT_FOUND = 0xFF;

            public static int SUCCESS = 0x00;
            public static int RX_OVERRUN = 0x01;

            /// <summary>
            /// Size of the byte buffer the driver fills with a NUL-terminated product string.
            /// </summary>
            public static int MAX_DEVICE_STRLEN = 256;

            /// <summary>
            /// Selector values for the flags argument of the native product-string call.
            /// </summary>
            public static int RETURN_SERIAL_NUMBER = 0x00;
            public static int RETURN_DESCRIPTION = 0x01;
            public static int RETURN_LINK_NAME = 0x02;

            static public string GetProductString(int devnum, int flags)
            {

                // Passing out strbuffer[0] hands the driver the address of the pinned array, so
                // the array must hold the longest string plus its terminator.
                byte[] strbuffer = new byte[MAX_DEVICE_STRLEN];

                // On any non-success status the caller gets an empty string rather than an
                // exception.
                if (GetProductString(devnum, out strbuffer[0], RETURN_DESCRIPTION) != SUCCESS)
                {
                    // error - leave it blank
                    return "";
                }


                // Bytes are decoded as ASCII and cut at the first NUL, so unused buffer space is
                // dropped; for example, bytes 'C','P',0,... yield "CP".
                string s = System.Text.Encoding.ASCII.GetString(strbuffer);
                return s.Substring(0, s.IndexOf("\x00"));
            }


            /// <summary>
            /// Convert.ToUInt32 throws FormatException on non-numeric text and OverflowException on
            /// negative values, and maps null to 0, so a null device number opens device 0.
            /// </summary>
            static public int Open(string deviceNum, out uint deviceHandle)
            {
                return USBExpress.Open(Convert.ToUInt32(deviceNum), out deviceHandle);
            }

            static public int GetNumDevices(out int lpwdNumDevices)
            {

                return USBExpress64.SI_GetNumDevices(out lpwdNumDevices);
                
            }

            static public int GetProductString(int dwDeviceNum, out byte lpvDeviceString, int dwFlags)
            {

                return USBExpress64.SI_GetProductString(dwDeviceNum, out lpvDeviceString, dwFlags);
                
            }

            static public int Open(uint dwDevice, out uint cyHandle)
            {

                return USBExpress64.SI_Open(dwDevice, out cyHandle);
                
            }

            static public int Close(uint cyHandle)
            {

                return USBExpress64.SI_Close(cyHandle);
                
            }

            /// <summary>
            /// lpBuffer is the first element of the caller's array, so dwBytesToRead must not
            /// exceed that array's length; the count actually read comes back in lpdwBytesReturned.
            /// </summary>
            static public int Read(uint cyHandle, ref byte lpBuffer,
                                   int dwBytesToRead, ref int lpdwBytesReturned,
                                   int lpOverlapped)
            {

                return USBExpress64.SI_Read(cyHandle, ref lpBuffer, dwBytesToRead,
                                       ref lpdwBytesReturned, lpOverlapped);
                
            }

            /// <summary>
            /// As with Read, the caller compares lpdwBytesWritten against dwBytesToWrite to detect
            /// a short write.
            /// </summary>
            static public int Write(uint cyHandle, ref byte lpBuffer,
                             int dwBytesToWrite, ref int lpdwBytesWritten,
                             int lpOverlapped)
            {

                return USBExpress64.SI_Write(cyHandle, ref lpBuffer, dwBytesToWrite,
                                        ref lpdwBytesWritten, lpOverlapped);
                
            }

            static public int SetTimeouts(int dwReadTimeout, int dwWriteTimeout)
            {
                return USBExpress64.SI_SetTimeouts(dwReadTimeout, dwWriteTimeout);
                
            }

            static public int GetTimeouts(out int lpdwReadTimeout, out int lpdwWriteTimeout)
            {
                return USBExpress64.SI_GetTimeouts(out lpdwReadTimeout, out lpdwWriteTimeout);
                
            }

            static public int CheckRxQueue(uint cyHandle, out uint lpdwNumBytesInQueue,
                                           out uint lpdwQueueStatus)
            {

                return USBExpress64.SI_CheckRXQueue(cyHandle, out lpdwNumBytesInQueue,
                                               out lpdwQueueStatus);
                
            }

            static public int SetBaudRate(uint cyHandle, int dwBaudRate)
            {

                return USBExpress64.SI_SetBaudRate(cyHandle, dwBaudRate);
                
            }

            /// <summary>
            /// The byte arguments address the transmit and receive buffers in that order; USBPort
            /// passes different pairs for its full, transmit-only and receive-only flushes.
            /// </summary>
            static public int FlushBuffers(uint cyHandle, byte FlushTransmit,
                                           byte FlushReceive)
            {


                return USBExpress64.SI_FlushBuffers(cyHandle, FlushTransmit,
                                               FlushReceive);
                
            }

            /// <summary>
            /// Passed on as a long to SI_SetLineControl, whose native parameter width must
            /// match this declaration.
            /// </summary>
            static public int SetLineControl(uint cyHandle, long wLineControl)
            {

                return USBExpress64.SI_SetLineControl(cyHandle, wLineControl);
                
            }


        }
    }
}
