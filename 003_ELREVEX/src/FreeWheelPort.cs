/*
 * Connects to a FreeWheel host over TCP and runs that connection through the polling setup of
 * ThreadedPortBase. The settings supply the host address, the TCP and UDP port numbers and the
 * poll interval. OpenPort builds a new TcpClient, starts an asynchronous connect and waits up to
 * two seconds for it. The connect callback stores the NetworkStream that SendToPort and
 * ReadFromPort use. Once connected, the port takes its name from the remote endpoint and starts
 * polling.
 */
using System;
using System.Net.Sockets;
using System.Net;


using System.Text;
using System.Windows;


using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using System.Threading;

namespace ELREVEX.SerialCom
{
    /// <summary>
    /// Communication channel between the software and the FreeWheel host over a TCP connection.
    /// </summary>

    
	public class FreeWheelPort : ThreadedPortBase, ISerialPort
    {
        public FreeWheelPort()
        {
        }

        public IFreeWheelSettings Settings
        {
            get
            {
                return _Settings;
            }

            set
            {
                _Settings = value;
                ApplySettings();
            }
        }

        IFreeWheelSettings _Settings;


        /// <summary>
        /// Assigned by OnSocketConnected once the connect succeeds, and used by SendToPort and
        /// ReadFromPort only after IsOpen reports a connection.
        /// </summary>
        private NetworkStream FreeWheelStream;
        /// <summary>
        /// Filled from Settings by ApplySettings, while the connect itself uses HostInfo.IPAddress,
        /// which OpenPort also takes from Settings.
        /// </summary>
        public IPAddress FreeWheelIpAddress;
        /// <summary>
        /// Remote TCP port that AsyncConnectSocket connects to.
        /// </summary>
        public int FreeWheelTCPPortNumber;
        public int FreeWheelUDPPortNumber;
        public FreeWheelHostInfo HostInfo;
        private FreeWheelHostIPListener Listener;
        private TcpClient TcpSocket;


        public override bool OpenPort()
        {
            try
            {
                // A live connection is kept; otherwise a new TcpClient replaces the old one,
                // because a closed TcpClient cannot be reconnected.
                if (IsOpen)
                {
                    return true;
                }

                TcpSocket = new TcpClient();
                // HostInfo is built from the settings rather than discovered, with a fixed host
                // name and the configured address.
                HostInfo = new FreeWheelHostInfo()
                {
                    HostName = "BoreGrad",
                    IPAddress = this.Settings.IpAddress
                };

                if (HostInfo != FreeWheelHostInfo.Null)
                {
                    User.Tell("Waiting for connection...", false);
                    // Blocks the caller for up to about two seconds in 100 ms steps, and success
                    // is then judged by IsOpen below, because a connect that is refused also ends
                    // the wait.
                    WaitForConnection(System.TimeSpan.FromSeconds(2));
                }

                if (IsOpen)
                {
                    // The port name shows the remote endpoint and replaces the PortName copied
                    // from Settings in ApplySettings.
                    PortName = string.Format("Mag Server({0})", TcpSocket.Client.RemoteEndPoint.ToString());
                    base.OpenPort();
                    StartPolling();
                    NotifyPortOpened(new EventArgs());
                    return true;
                }
                return false;
            }

            catch (Exception ex)
            {
                // Any exception here, including one rethrown by AsyncConnectSocket, is logged,
                // shown in a message box and turned into false.
                Logger.WriteLine("Error opening Wi-Fi connection" + ex.Message, LogCategory.Error);
                MessageBox.Show("Error opening Wi-Fi connection.\n" + ex.Message);
                return false;
            }
        }

        public override bool ClosePort()
        {
            try
            {
                // The base shutdown runs before the socket closes, and exceptions from either are
                // logged and returned as false.
                base.ClosePort();
                if (TcpSocket != null)
                {
                    // TcpSocket stays assigned after closing, and OpenPort replaces it with a new
                    // client.
                    TcpSocket.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Error occurred closing Wi-Fi port.\n" + ex.Message, LogCategory.Warning);
                return false;
            }
        }

        protected override bool IsPortOpen()
        {
            return IsOpen;
        }

        public bool IsOpen
        {
            get
            {
                try
                {
                    // With no client yet the port counts as closed, and any exception while
                    // checking is logged and also treated as closed.
                    if (TcpSocket == null)
                    {
                        return false;
                    }
                    // Connected reflects the state at the last socket operation, so a peer that
                    // dropped silently can still read as open until a read or write fails.
                    return TcpSocket.Connected;
                }
                catch (Exception ex)
                {
                    Logger.WriteLine("Error occurred checking if tcpsocket is connected.\n" + ex.Message, LogCategory.Warning);
                    return false;
                }
            }
        }

        //close port on destruct
        ~FreeWheelPort()
        {
            // The finaliser closes the socket without notifying listeners, and ignores errors,
            // including a null socket when the port was never opened.
            try
            {
                TcpSocket.Close();
            }
            catch (Exception)
            {
            }
        }

        protected override bool SendToPort(string msg)
        {
            try
            {
                if (IsOpen)
                {
                    // The message goes out as the bytes from the ToAsciiByteArray extension in a
                    // single Write call, and no line ending is added here.
                    byte[] bytes = msg.ToAsciiByteArray();

                    FreeWheelStream.Write(bytes, 0, bytes.Length);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("An error occurred sending to freewheel connection.\n" + ex.Message, LogCategory.Warning);
                return false;
            }            
        }

        protected override string ReadFromPort()
        {
            try
            {
                if (!IsOpen)
                {
                    return "";
                }

                const int bufferSize = 1024;
                byte[] bytes = new byte[bufferSize];
                string dataString = "";

                // Drains everything already buffered without waiting for more, because
                // DataAvailable is checked before each Read; for example, 2500 waiting bytes are
                // read as 1024, 1024 and 452.
                while (FreeWheelStream.DataAvailable)
                {
                    int bytesRead = FreeWheelStream.Read(bytes, 0, bufferSize);
                    if (bytesRead == 0)
                    {
                        // A zero-length read means the remote side has closed the stream, and the
                        // text gathered so far is still returned.
                        break;
                    }

                    // Encoding.ASCII turns bytes above 0x7F into '?', and the chunks are joined in
                    // the order they were read.
                    dataString += Encoding.ASCII.GetString(bytes, 0, bytesRead);
                }

                //if nothing was read, we'll return an empty string and the polling routine will handle.
                return dataString;
            }
            catch (Exception ex)
            {
                Logger.WriteLine("An error occurred reading from wi-fi connection.\n" + ex.Message, LogCategory.Warning);
                return "";
            }
        }

        private void ApplySettings()
        {
            FreeWheelIpAddress = Settings.IpAddress;
            FreeWheelTCPPortNumber = Settings.TCPPortNumber;
            FreeWheelUDPPortNumber = Settings.UDPPortNumber;
            // PollInterval and PortName are inherited members, so assigning Settings also changes
            // the polling rate and the displayed name.
            PollInterval = Settings.PollInterval;
            PortName = Settings.PortName;
        }

        private void RequestWriteRights()
        {
            if (IsOpen)
            {
                byte[] writeRequest = new byte[] { 0x1B };

                FreeWheelStream.Write(writeRequest, 0, writeRequest.Length);
                FreeWheelStream.Flush();
            }
        }

        private bool WaitForConnection(TimeSpan timeToWait)
        {
            // The connect runs asynchronously, and OnSocketConnected completes it and opens the
            // stream on a callback thread.
            IAsyncResult ar = AsyncConnectSocket(HostInfo.IPAddress);
            DateTime timeToGiveUp = DateTime.UtcNow + timeToWait;
            // Loops until the connect finishes or the deadline passes, sleeping 100 ms each round,
            // so the actual wait can run past the deadline by up to one sleep.
            while (!ar.IsCompleted && DateTime.UtcNow < timeToGiveUp)
            {
                System.Threading.Thread.Sleep(100);
                NotifySocketConnectionProgress();
            }

            // Only an unfinished connect counts as a timeout; a connect that completed with an
            // error still returns true, and OpenPort then finds the failure through IsOpen.
            if (!TcpSocket.Connected && !ar.IsCompleted)
            {
                //timeout
                try
                {
                    // Closing the socket abandons the unfinished connect without waiting for it.
                    TcpSocket.Close();
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private FreeWheelHostInfo WaitForHostInfo(int portNumber, TimeSpan timeToWait)
        {
            DateTime timeToGiveUp = DateTime.UtcNow + timeToWait;
            FreeWheelHostIPListener listener = new FreeWheelHostIPListener(portNumber);

            listener.Open();

            IAsyncResult ar = listener.GetHostInfo();

            while (!ar.IsCompleted && DateTime.UtcNow < timeToGiveUp)
            {
                System.Threading.Thread.Sleep(100);
            }

            if (!ar.IsCompleted)
            {
                HostInfo = FreeWheelHostInfo.Null;                
            }

            listener.Close();
            return HostInfo;
        }

        private void OnReceiveFromListener(FreeWheelHostInfo hostInfo)
        {
            HostInfo = hostInfo;
        }

        private void WaitForHostIP(TimeSpan TimeToWait)
        {
            //Asynchronously:
            IAsyncResult ar1 = AsyncGetFreeWheelHostIP();
            DateTime TimeToGiveUp = DateTime.UtcNow + TimeToWait;
            while (!ar1.IsCompleted)
            {
                if (DateTime.UtcNow >= TimeToGiveUp)
                {
                    CancelGetFreeWheelHostIP();
                    break;
                }
                System.Threading.Thread.Sleep(100);
                NotifyFindHostProgress();
            }
        }

        private void CancelGetFreeWheelHostIP()
        {
            Listener.Close();
            HostInfo = FreeWheelHostInfo.Null;            
        }

        private IAsyncResult AsyncGetFreeWheelHostIP()
        {
            Listener = new FreeWheelHostIPListener(FreeWheelUDPPortNumber);
            Listener.Completed += new Action<FreeWheelHostInfo>(AsyncGetFreeWheelHostIP_Received);
            Listener.Open();
            return Listener.GetHostInfo();
        }

        private void AsyncGetFreeWheelHostIP_Received(FreeWheelHostInfo hostInfo)
        {
            HostInfo = hostInfo;
            Listener.Close();
        }

        private IAsyncResult AsyncConnectSocket(IPAddress HostIP)
        {
            try
            {

                // BeginConnect can throw at once, for example on an invalid port number, and that
                // error is wrapped with a readable message and rethrown to OpenPort.
                return TcpSocket.BeginConnect(HostIP, FreeWheelTCPPortNumber, OnSocketConnected, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not connect to Wi-Fi Host.\n" + ex.Message, ex);
            }
        }

        private void OnSocketConnected(IAsyncResult ar)
        {
            try
            {
                // EndConnect errors, such as a refused connection, are swallowed here, and whether
                // the connect worked is read from IsOpen next.
                TcpSocket.EndConnect(ar);
            }
            catch (Exception)
            {
            }

            if (IsOpen)
            {
                try
                {
                    // The stream is fetched only after a successful connect, so after a failure
                    // FreeWheelStream stays as it was.
                    FreeWheelStream = TcpSocket.GetStream();
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not open stream on wi-fi tcp socket.\n" + ex.Message, ex);
                }
            }
        }

        private void NotifySocketConnectionProgress()
        {
        }

        private void NotifyFindHostProgress()
        {
        }
    }
}
