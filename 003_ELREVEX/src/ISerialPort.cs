using System;
using System.Linq;

namespace ELREVEX
{
    namespace SerialCom
    {
        /// <summary>
        /// Contract shared by real and mock ports; sending is either plain Send or the deadline
        /// methods, never both on one port.
        /// </summary>
        public interface ISerialPort
        {
            string PortName { get; set; }

            bool IsOpen { get; }

            TimeSpan SendInterval { get; set; }

            event EventHandler DataReceived;

            event EventHandler DataSent;

            event EventHandler PortOpened;

            event EventHandler PortClosed;

            event EventHandler Error;

            bool OpenPort();

            bool ClosePort();

            bool Send(string command);

            //QoS and deadlined methods
            //*************************
            //!IMPORTANT limitations!
            //*************************
            //1. these methods are mutually exclusive to the regular Send()
            //2. if used, these methods must be used exclusively, for a single port/thread
            //3. mock versions are not supported
            bool Send(string msg, DateTime deadline, double msToBlockAfterSend = 0);
            /// <summary>
            /// Deadline-based; subject to the same exclusivity rules as the deadline Send above.
            /// </summary>
            void SendParameterBy(DateTime deadline, string msg);

            void SendParameter(string param);
            /// <summary>
            /// To be used only in critical situations where msg is deterministic - that is, we need to send it ASAP (cannot wait in queue)
            /// !IMPORTANT!
            /// 1. Not to be used in mocked ports, as is will bypass recording the command and the test will fail
            /// 2. Use SendNow only from a regular Send command (no Send/SendParameterBy were ever called for the port), otherwise undefined behavior on the port
            /// </summary>
            /// <param name="msg"></param>
            bool SendNow(string msg);

            //queue removal method. assume that is for cases where the queue needs to get flushed, and a new deadlined command is sent.
            //*************************
            void ClearQueue();
        }

    }
}
