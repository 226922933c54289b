/// <summary>
/// Interface to the Silicon Labs USB Express driver DLL
/// </summary>
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ELREVEX
{
    namespace SerialCom
    {
        /// <summary>
        /// Raw P/Invoke declarations for the driver DLL, each mapped to the native export of the
        /// same name and returning its int status. The runtime loads the DLL lazily on the first
        /// call and raises DllNotFoundException at that call if it cannot be found.
        /// </summary>
        public class USBExpress64
        {


#region "Constants"
            /// <summary>
            /// The path is relative and includes a subfolder, so the DLL must sit in an x64 folder
            /// that the native loader's search reaches.
            /// </summary>
            private const string USBXpDLL = @"x64\SiUSBXp.dll";
#endregion

            [DllImport(USBXpDLL, 
               EntryPoint = "SI_GetNumDevices")]
            public static extern int SI_GetNumDevices(out int lpwdNumDevices);

            /// <summary>
            /// The out byte receives the address of the caller's first buffer element, so the
            /// native string write fills the caller's array beyond that single byte.
            /// </summary>
            [DllImport(USBXpDLL,
               EntryPoint = "SI_GetProductString")]
            public static extern int SI_GetProductString(int dwDeviceNum, out byte lpvDeviceString,
                                                  int dwFlags);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_Open")]
            public static extern int SI_Open(uint dwDevice, out uint cyHandle);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_Close")]
            public static extern int SI_Close(uint cyHandle);

            /// <summary>
            /// For Read and Write, the ref byte buffer is pinned during the call so the driver can
            /// read or write that many bytes starting at that element. lpOverlapped is passed as a
            /// plain int, and callers pass 0.
            /// </summary>
            [DllImport(USBXpDLL,
                EntryPoint = "SI_Read")]
            public static extern int SI_Read(uint cyHandle, ref byte lpBuffer,
                                      int dwBytesToRead, ref int lpdwBytesReturned,
                                      int lpOverlapped);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_Write")]
            public static extern int SI_Write(uint cyHandle, ref byte lpBuffer,
                                       int dwBytesToWrite, ref int lpdwBytesWritten,
                                       int lpOverlapped);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_SetTimeouts")]
            public static extern int SI_SetTimeouts(int dwReadTimeout,
                                             int dwWriteTimeout);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_GetTimeouts")]
            public static extern int SI_GetTimeouts(out int lpdwReadTimeout,
                                             out int lpdwWriteTimeout);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_CheckRXQueue")]
            public static extern int SI_CheckRXQueue(uint cyHandle, out uint lpdwNumBytesInQueue,
                                              out uint lpdwQueueStatus);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_SetBaudRate")]
            public static extern int SI_SetBaudRate(uint cyHandle, int dwBaudRate);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_FlushBuffers")]
            public static extern int SI_FlushBuffers(uint cyHandle, byte FlushTransmit,
                                              byte FlushReceive);

            [DllImport(USBXpDLL,
                EntryPoint = "SI_SetLineControl")]
            public static extern int SI_SetLineControl(uint cyHandle, long wLineControl);
        }
    }
}
