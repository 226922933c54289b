/*
 * Receives one UDP datagram on a listening port and parses it into a FreeWheelHostInfo that holds
 * a host name and an IP address. Open binds a UdpClient, GetHostInfo starts one asynchronous
 * receive, and ReceiveCompleted parses the packet. It then raises Completed with the result, or
 * with the shared Null placeholder when parsing fails. Close sets IsClosing before disposing the
 * client, so the callback triggered by the close returns without parsing. Two static parsers read
 * the '$' and '+' packet formats.
 */
using System;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Net;


using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;


namespace ELREVEX.SerialCom
{
    public class FreeWheelHostInfo
    {
        private static FreeWheelHostInfo _Null;

        public static FreeWheelHostInfo Null
        {
            get
            {
                if (_Null == null)
                {
                    _Null = new FreeWheelHostInfo();
                    _Null.IPAddress = IPAddress.Parse("0.0.0.0");
                    _Null.HostName = "Not found.";
                }
                return _Null;
            }
        }
        public string HostName;
        public IPAddress IPAddress;
    }

    class UdpState
    {
        /// <summary>
        /// UdpState travels as the AsyncState of the receive, so the callback can reach the client
        /// and get the sender's endpoint by ref.
        /// </summary>
        public UdpState(UdpClient client, IPEndPoint ep)
        {
            Client = client;
            Endpoint = ep;
        }

        public UdpClient Client;
        public IPEndPoint Endpoint;
    }

    public class FreeWheelHostIPListener
    {
        /// <summary>
        /// Port number to listen for freewheel udp broadcast.
        /// </summary>
        public FreeWheelHostIPListener()
        {
            // The port comes from the FreeWheel.UDPPortNumber app setting with "50045" as the
            // fallback text, and Convert.ToInt32 throws on a value that is not numeric.
            ListenPort = Convert.ToInt32(Utils.SafeGetAppSetting("FreeWheel.UDPPortNumber", "50045"));
        }

        public FreeWheelHostIPListener(int udpPort) 
        {
            ListenPort = udpPort;
        }

        private UdpClient Client;
        private bool IsClosing;
        private int ListenPort;

        /// <summary>
        /// True if a host info packet has been received.
        /// </summary>
        public bool MessageReceived;

        /// <summary>
        /// Async Read result property.
        /// </summary>
        public IAsyncResult ReadAsyncResult;
        private IPEndPoint RemoteIpEndPoint;


        public void Open()
        {
            // Open does nothing while a client exists, and after Close it binds a new client on
            // the same port.
            if (Client == null)
            {
                try
                {
                    Client = new UdpClient(ListenPort);
                }
                catch (Exception ex)
                {
                    // Binding errors, for example when the port is already in use, are rethrown
                    // wrapped with the listener's context.
                    throw new Exception("Could not listen for Host Address: " + ex.Message, ex);
                }
                
                Client.EnableBroadcast = true;
                IsClosing = false;
            }
        }

        public void Close()
        {
            if (Client == null)
            {
                return;
            }

            // IsClosing is set before Close, so the pending receive, which completes when the
            // client is closed, exits in ReceiveCompleted without being parsed or reported.
            IsClosing = true;
            Client.Close();
            // Clearing Client lets a later Open bind again.
            Client = null;
        }

		
		/// <summary>
		/// Listens for the FreeWheel host UDP packet.  
		/// </summary>
		/// <returns>The async result of the receive operation.</returns>
        public IAsyncResult GetHostInfo()
        {
			// the host's address comes from the same setting as FreeWheelSettings.IpAddress
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Parse(Utils.SafeGetAppSetting("FreeWheel.IpAddress", "127.0.0.1")), ListenPort);

            //start listen loop on an async callback
            ReadAsyncResult = Client.BeginReceive(ReceiveCompleted, new UdpState(Client, RemoteIpEndPoint));

            // The returned result lets callers poll IsCompleted and is also kept in
            // ReadAsyncResult; Open must come first because Client is used above, and
            // ReceiveCompleted starts no further receive, so each call yields at most one packet.
            return ReadAsyncResult;
        }

        private void ReceiveCompleted(IAsyncResult ar)
        {
            // Runs on the callback thread of the receive, which is named here.
            Thread.CurrentThread.Name = "Freewheel UDP Host Info Thread";

            if (IsClosing)
            {
                return;
            }

            FreeWheelHostInfo hostInfo = FreeWheelHostInfo.Null;
            try
            {
                UdpState result = (UdpState)ar.AsyncState;
                UdpClient client = result.Client;

                // EndReceive overwrites the endpoint in UdpState with the actual sender, so the
                // address preset in GetHostInfo does not filter packets.
                byte[] receiveBytes = client.EndReceive(ar, ref result.Endpoint);
                try
                {
                    // Packet bytes are decoded as ASCII, and a packet that fails to parse is
                    // logged and reported as the Null host rather than dropped.
                    hostInfo = ParseHostInfoFromUDPPacket(Encoding.ASCII.GetString(receiveBytes));
                }
                catch (Exception ex)
                {
                    Logger.WriteLine("Execption in ParseAddressFromUDPPacket: " + ex.Message, LogCategory.Error);
                    hostInfo = FreeWheelHostInfo.Null;
                }
                if (ar.IsCompleted)
                {
                    NotifyCompleted(hostInfo);
                }
            }
            catch (Exception ex)
            {
                // Receive failures are only logged, and Completed is not raised in this case.
                Logger.WriteLine("Execption in FreeWheelHostIPListener: " + ex.Message, LogCategory.Error);
                hostInfo = FreeWheelHostInfo.Null;
            }
        }


        private void NotifyCompleted(FreeWheelHostInfo hostInfo)
        {
            // MessageReceived is false only for the Null instance itself, because == compares
            // references.
            MessageReceived = !(hostInfo == FreeWheelHostInfo.Null);
            if (Completed != null)
            {
                // Handlers run on the receive callback thread, not on the thread that called
                // GetHostInfo.
                Completed(hostInfo);
            }
        }

        public event Action<FreeWheelHostInfo> Completed;


        /// <summary>
        /// Parses the host info from packets with the form $IP_ADDRESS*PORTNUMBER@the_name!\0
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public static FreeWheelHostInfo ParseHostInfoFromUDPPacket(string packet)
        {
            FreeWheelHostInfo info = new FreeWheelHostInfo();
            try
            {
                // The first character picks the format: '$' reads the address between '$' and '*',
                // and '+' reads it between '*' and '@'; an empty packet makes Substring throw,
                // which ends in the wrapped exception below.
                bool oldFormat = (packet.Substring(0, 1) == "$");
                bool newFormat = (packet.Substring(0,1)=="+");

                // The name is the text between the first '@' and the first '!', and with no '!'
                // the length turns negative and Substring throws.
                int i_name = packet.IndexOf("@") + 1;
                int nameLength = packet.IndexOf("!") - i_name;
                string beginChar="$";
                string endChar="*";
                if (oldFormat)
                {
                    beginChar = "$";
                    endChar = "*";
                }
                else if (newFormat)
                {
                    beginChar = "*";
                    endChar = "@";
                }
                else
                {
                    throw new Exception("ParseUDPPacket could not parse packet:" + packet + ".");
                }

                // Example with '$' at index 0, '*' at 9, '@' at 14 and '!' at 18: the address is
                // characters 1 to 8 (9 - 1 = 8) and the name is characters 15 to 17 (18 - 15 = 3).
                int i_ip = packet.IndexOf(beginChar) + 1;
                int ipLength = packet.IndexOf(endChar) - i_ip;

                // IPAddress.Parse rejects text that is not an address, and every failure in this
                // block is rethrown wrapped with the raw packet text.
                info.IPAddress = IPAddress.Parse(packet.Substring(i_ip, ipLength));
                info.HostName = packet.Substring(i_name, nameLength);
                return info;
            }
            catch (Exception ex)
            {
                throw new Exception("ParseUDPPacket could not parse packet:" + packet + ".\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Parses the ip address from packets with the form $IP_ADDRESS* or 
        /// +IP_ADDRESS@ (boregrad will send this new form so it can include a unique code that will kick off the acquisition on the surveyor.)
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public static IPAddress ParseAddressFromUDPPacket(string packet)
        {            
            if (packet.Length < 5)
            {
                return IPAddress.Parse("0.0.0.0");
            }

            bool oldFormat = (packet.Substring(0, 1) == "$");
            bool newFormat = (packet.Substring(0, 1) == "+");
            int newFormatEndIndex = packet.IndexOf("@");
            // A '+' packet without '@' is rejected before any slicing.
            if (newFormat && newFormatEndIndex < 0)
            {
                throw new Exception("ParseUDPPacket received incomplete packet.");
            }

            if (oldFormat)
            {
                int startIndex = 1;
                // In the old format the address runs from index 1 up to the first '*', and with no
                // '*' the length is -2, so Substring throws.
                int length = packet.IndexOf("*") - 1;
                return IPAddress.Parse(packet.Substring(startIndex, length));
            }
            if (newFormat)
            {
                // In the new format the address runs from after the first '*' to the first '@',
                // and with no '*' the start is 0, so the leading '+' is part of the parsed text.
                int startIndex = packet.IndexOf("*") + 1;
                int length = newFormatEndIndex - startIndex;
                return IPAddress.Parse(packet.Substring(startIndex, length));
            }
            //Neither old nor new format:
            throw new Exception("ParseUDPPacket could not parse packet:" + packet + ".");
        }
    }
}
