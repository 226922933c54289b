/*
 * Replays recorded vector magnetometer data instead of random values. Two ASCII log files, one
 * holding data lines and one holding status lines, are read in step, one line from each per
 * reading. Each line is wrapped as a timed sentence with a checksum, and GetReading returns either
 * the data sentence or the status sentence at random. File paths come from app settings with
 * defaults, and both files are opened in the constructor.
 */
using Prism.Events;
using System;
using System.IO;
using System.Text;
using Unity;

namespace ELREVEX.SerialCom
{
    public class MockVectorMagFilePort : MockVectorMagPort
    {
        StreamReader vecMagLog;
        StreamReader vecMagStatusLog; 
        internal protected string StatusLine;
        internal protected string MagLine;
        internal protected string VectorMagSampleFilePath;
        internal protected string VectorMagStatusSampleFilePath;

        public MockVectorMagFilePort(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            VectorMagSampleFilePath = Infrastructure.Utils.SafeGetAppSetting("VectorMagSampleFilePath", "vmB64.sample.log");
            VectorMagStatusSampleFilePath = Infrastructure.Utils.SafeGetAppSetting("VectorMagStatusSampleFilePath", "vmStatusB64.sample.log");

            OpenLogs();
        }

        void OpenLogs()
        {
            vecMagLog = new StreamReader(VectorMagSampleFilePath, new ASCIIEncoding());
            vecMagStatusLog = new StreamReader(VectorMagStatusSampleFilePath, new ASCIIEncoding());
        }

        ~MockVectorMagFilePort()
        {
            vecMagStatusLog?.Close();
            vecMagLog?.Close();
        }

        public bool GetNext()
        {
            // When either file ends, both are reopened. They restart from the top together and
            // stay paired line for line.
            if (vecMagLog.EndOfStream || vecMagStatusLog.EndOfStream)
            {
                vecMagStatusLog.Close();
                vecMagLog.Close();
                OpenLogs();
            }

            StatusLine = vecMagStatusLog.ReadLine();
            MagLine = vecMagLog.ReadLine(); ;
            return true;
        }

        protected override string GetReading()
        {
            GetNext();

            string timeStr = GetTimeString();
            string statusReading = $"&{timeStr} {StatusLine}*";
            string statusChkSum = CalcChecksum(statusReading);
            statusReading += statusChkSum + EOL;

            string reading = $"!{timeStr} {MagLine}*";
            string chkSum = CalcChecksum(reading);
            reading += chkSum + EOL;

            // Next(20) above 15 means 16 to 19, so about 4 in 20 readings are status sentences.
            // Both logs advance on every call either way.
            if (Random.Next(20) > 15)
                return statusReading;
            else
                return reading;
        }
    }
}
