/*
 * Fakes a serial device in memory. Text given to SendToPort is passed one character at a time to
 * RespondToCommand, and the replies collect in ReceivedDataQueue until ReadFromPort returns them
 * and empties it. Subclasses override RespondToCommand to supply replies and cycleTimer_Tick to
 * produce data each SamplePeriod. Opening the port starts polling but nothing here starts
 * CycleTimer; closing stops it.
 */
using System;
using System.Timers;

namespace ELREVEX.SerialCom
{
    public class MockSerialPort : ThreadedPortBase, ISerialPort
    {
        protected Random Random;

        /// <summary>
        /// Starts as null. Appending with += to a null string still works, and ReadFromPort returns
        /// null until something has been queued.
        /// </summary>
        protected string ReceivedDataQueue;

        protected System.Timers.Timer CycleTimer;

        /// <summary>
        /// Upper bound of each random draw in MockMagPort.createRandomFieldStrength.
        /// </summary>
        protected int AvgDelta = 23;

        public MockSerialPort()
        {
            Random = new Random();
            initTimer();
            IsOpen = false;
        }

        public bool HasRandomTimeErrors { get; set; }

        private int _samplePeriod = 250;
        public int SamplePeriod
        {
            get { return _samplePeriod; }
            set
            {
                // Restarting a running timer makes the new interval take effect; a stopped timer
                // just keeps the interval for its next Start.
                _samplePeriod = value;
                if (CycleTimer.Enabled)
                {
                    CycleTimer.Stop();
                    CycleTimer.Interval = _samplePeriod;
                    CycleTimer.Start();
                }
                else
                    CycleTimer.Interval = _samplePeriod;
            }
        }

        public bool IsOpen { get; set; }

        public override bool OpenPort()
        {
            base.OpenPort();
            IsOpen = true;
            StartPolling();

            return true;
        }

        public override bool ClosePort()
        {
            base.ClosePort();
            IsOpen = false;
            // CycleTimer is stopped here so no further generated data is produced after the close.
            CycleTimer.Stop();
            OnPortClosed(new EventArgs());

            return true;
        }

        protected override bool IsPortOpen()
        {
            return IsOpen;
        }

        protected void initTimer()
        {
            // SamplePeriod here is the 250 ms default, because field initializers run before the
            // constructor body.
            CycleTimer = new System.Timers.Timer { Interval = SamplePeriod };
            CycleTimer.Elapsed += new ElapsedEventHandler(cycleTimer_Tick);
        }

        protected virtual void cycleTimer_Tick(object sender, EventArgs e)
        {
        }

        protected override bool SendToPort(string msg)
        {
            foreach (char c in msg)
            {
                // Each character gets its own reply, so a multi-character message queues one
                // response per character, in order.
                ReceivedDataQueue += RespondToCommand(c.ToString());
            }

            return true;
        }

        protected override string ReadFromPort()
        {
            string result = ReceivedDataQueue;
            ReceivedDataQueue = string.Empty;

            return result;
        }

        protected DateTime ApplyRandomTimeError(DateTime time)
        {
            if (!HasRandomTimeErrors) return time;

            // Next(50) yields 0 to 49. A +10 s jump and a -5 s jump therefore each happen on about
            // 1 in 50 calls.
            int r = Random.Next(50);

            if (r == 1)
                return time + TimeSpan.FromSeconds(10);
            else if (r == 2)
                return time - TimeSpan.FromSeconds(5);

            return time;
        }

        protected virtual string RespondToCommand(string command)
        {
            return "";
        }
    }
}
