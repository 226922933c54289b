/*
 * Event payload that describes a port error by message and time, and for serial line errors also
 * by the SerialError kind.
 */
using System;
using System.IO.Ports;

namespace ELREVEX.SerialCom
{
    public class ErrorEventArgs :EventArgs
    {
        /// <summary>
        /// Message Property.
        /// </summary>
        public string Message;
        public SerialError SerialError;
        public DateTime Time;
        #region Constructors

        /// <summary>
        /// Generic constructor.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="time"></param>
        public ErrorEventArgs(string msg, DateTime time, SerialError serialError = default(SerialError))
        {
            Message = msg;
            Time = time;
            // Without a serialError argument the field holds zero, which matches none of the named
            // SerialError values.
            SerialError = serialError;
        }
        #endregion
    }
}
