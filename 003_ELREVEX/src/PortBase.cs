/*
 * Paces outgoing text one character at a time and polls for incoming text, leaving the actual I/O
 * to SendToPort and ReadFromPort in subclasses. Send queues a string in DelayedDataQueue. The
 * one-shot DelayedSendTimer then sends the head character through SendNow every SendInterval,
 * raising DataSent for each character. SendAt works the same way but holds back the last character
 * for SyncTimer to send at a deadline. StartPolling runs a DispatcherTimer that calls Read every
 * PollInterval. Queue access is locked on DelayedDataQueue because both System.Timers timers fire
 * on thread-pool threads.
 */
using ELREVEX.Infrastructure;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace ELREVEX.SerialCom
{
    public abstract class PortBase
    {
        private System.Collections.Generic.List<string> DelayedDataQueue = new System.Collections.Generic.List<string>();
        /// <summary>
        /// True while DelayTimer_Elapsed is sending; while it is set, DelayedSend leaves restarting
        /// the timer to that handler.
        /// </summary>
        private bool DelayTimerIsSending;
        private System.Timers.Timer DelayedSendTimer;
        protected System.Windows.Threading.DispatcherTimer PollTimer;
        private System.Timers.Timer SyncTimer;
        private string SyncedChar;
        private System.TimeSpan _pollInterval;
        private System.TimeSpan _sendInterval;

        protected abstract bool SendToPort(string msg);

        protected abstract string ReadFromPort();

        public PortBase()
        {
            // PollTimer does not exist yet, so only the interval is stored here; StartPolling
            // applies it.
            PollInterval = TimeSpan.FromMilliseconds(80);
            SendInterval = TimeSpan.FromMilliseconds(60); //60 ms delay between chars in send is default

            DelayedSendTimer = new System.Timers.Timer();
            DelayedSendTimer.Interval = SendInterval.TotalMilliseconds;
            DelayedSendTimer.Stop();
            // With AutoReset false, each timer fires once per Start. DelayTimer_Elapsed restarts
            // DelayedSendTimer while data remains, and SendAt starts SyncTimer on each use.
            DelayedSendTimer.AutoReset = false;
            DelayedSendTimer.Elapsed += new ElapsedEventHandler(DelayTimer_Elapsed);

            SyncTimer = new System.Timers.Timer();
            // SendAt replaces this interval before SyncTimer is ever started.
            SyncTimer.Interval = SendInterval.TotalMilliseconds;
            SyncTimer.Stop();
            SyncTimer.AutoReset = false;
            SyncTimer.Elapsed += new ElapsedEventHandler(SyncTimer_Elapsed);
        }

#region Public Properties

        public TimeSpan PollInterval
        {
            get { return _pollInterval; }
            set
            {
                if (_pollInterval != value)
                {
                    _pollInterval = value;

                    if (PollTimer != null)
                    {
                        PollTimer.Interval = _pollInterval;
                    }
                }
            }
        }

        public TimeSpan SendInterval
        {
            get { return _sendInterval; }
            set
            {
                if (SendInterval != value)
                {
                    _sendInterval = value;

                    // Only DelayedSendTimer follows a new SendInterval. The null check covers the
                    // constructor, where this setter runs before the timer is created.
                    if (DelayedSendTimer != null)
                    {
                        DelayedSendTimer.Interval = _sendInterval.TotalMilliseconds;
                    }

                }
            }
        }

        public string PortName { get; set; }

#endregion

#region Public Events

        public event EventHandler DataSent;
        public event EventHandler DataReceived;
        public event EventHandler PortOpened;
        public event EventHandler PortClosed;
#endregion

        ~PortBase()
        {
            if (PollTimer != null)
            {
                PollTimer.Stop();
                PollTimer.Tick -= PollTimer_Tick;
            }

            if (DelayedSendTimer != null)
            {
                DelayedSendTimer.Stop();
                DelayedSendTimer.Elapsed -= DelayTimer_Elapsed;                
            }

            if (SyncTimer != null)
            {
                SyncTimer.Stop();
                SyncTimer.Elapsed -= SyncTimer_Elapsed;
            }
        }

        public void SendAt(DateTime deadline, string msg)
        {
            TimeSpan dif = deadline - DateTime.UtcNow;
            // Message time allows one SendInterval per character plus one more; with 60 ms and
            // "ABC" it is 240 ms.
            TimeSpan totalMsgTime = TimeSpan.FromMilliseconds(SendInterval.TotalMilliseconds*(msg.Length+1));
            DateTime msgTimeDeadline = DateTime.UtcNow + totalMsgTime;

            // does msg fit in the deadline window?
            if (deadline <= msgTimeDeadline)
            {
                // The deadline is too close to hold anything back, so the whole message goes out
                // at the normal pace.
                Send(msg);
            }
            else
            {
                // Everything but the last character is queued now, and SyncTimer sends the last
                // one when the deadline arrives. With a deadline 1 s away and "ABC", "A" and "B"
                // go out 60 ms apart and "C" at about 1 s. msg needs at least one character on
                // this path because Substring is given Length - 1.
                Send(msg.Substring(0,msg.Length - 1)); // everything except the last char

                // SyncedChar holds a single character, so a second SendAt before SyncTimer fires
                // replaces it and sets a new interval.
                SyncedChar = msg.Substring(msg.Length - 1, 1);
                SyncTimer.Interval = dif.TotalMilliseconds;
                SyncTimer.Start();
            }
        }

        public virtual bool Send(string msg)
        {
            DelayedSend(msg);

            return true;
        }

        protected void DelayedSend(string data)
        {
            lock (DelayedDataQueue)
            {
                DelayedDataQueue.Add(data);

                // A mid-send handler restarts the timer itself when it finishes, so the start is
                // skipped here.
                if (!DelayTimerIsSending)
                    DelayedSendTimer.Start();
            }
        }

        private void SyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "Port SyncTimer - " + this.PortName;

            bool queued = false;
            lock (DelayedDataQueue)
            {
                // If characters are still queued or being sent, the synced character joins the
                // queue behind them so it cannot overtake them; otherwise it is sent at once.
                // DelayedSend takes the lock again, which Monitor allows on the same thread.
                if (DelayedDataQueue.Count > 0 || DelayTimerIsSending)
                {
                    DelayedSend(SyncedChar);
                    queued = true;
                }
            }
            if (!queued)
                SendNow(SyncedChar);
        }


        private void DelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string msg = null;
            lock (DelayedDataQueue)
            {
                DelayTimerIsSending = true;
                // Only the first character of the first queued string is taken. The rest stays at
                // the front, and an empty or one-character entry is removed. For example, a queue
                // of "AB" then "C" sends A, B and C on three ticks, one SendInterval apart.
                DelayedSendTimer.Stop();

                if (DelayedDataQueue.Count > 0)
                {
                    msg = DelayedDataQueue[0];

                    if (msg.Length > 1)
                        DelayedDataQueue[0] = msg.Substring(1);

                    if (msg.Length <= 1)
                        DelayedDataQueue.RemoveAt(0);
                }
            }

            // Sending happens outside the lock so a slow SendToPort does not block DelayedSend
            // callers. Meanwhile, DelayTimerIsSending stops them from restarting the timer.
            if (msg != null && msg.Length > 0)
                SendNow(msg.Substring(0, 1));

            lock (DelayedDataQueue)
            {
                DelayTimerIsSending = false;
                // The one-shot timer is rearmed only while data remains, so it stays idle once the
                // queue is empty.
                if (DelayedDataQueue.Count > 0)
                    DelayedSendTimer.Start();
            }
        }

        protected virtual bool SendNow(string msg)
        {
            bool success = false;
            try
            {
                // If SendToPort throws, the error is shown in a MessageBox and counted as a
                // failure. DataSent fires only on success, carrying the sent text and the UTC send
                // time in TimeReceived.
                success = SendToPort(msg);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error Sending {0} to {1} : {2}", msg, PortName, ex.Message), "Send Error", MessageBoxButton.OK, MessageBoxImage.Error);
                success = false;
            }

            if (success)
            {
                DataEventArgs e = new DataEventArgs();
                e.Data = msg;
                e.TimeReceived = DateTime.UtcNow;
                OnDataSent(e);
            }

            return success;
        }

        protected void StopPolling()
        {
            if (PollTimer != null)
            {
                PollTimer.Stop();
                PollTimer.Tick -= PollTimer_Tick;
                // Setting the timer to null makes the next StartPolling build a new one.
                PollTimer = null;
            }
        }
        protected void StartPolling()
        {
            if (PollTimer == null)
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that created it, so Read
                // and DataReceived run on that thread.
                PollTimer = new DispatcherTimer();
                PollTimer.Tick += new EventHandler(PollTimer_Tick);
            }
                
            PollTimer.Stop();
            PollTimer.Interval = PollInterval;
            PollTimer.Start();
        }

        private void PollTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopping the timer during Read makes the next poll come a full PollInterval after
            // this read finishes.
            PollTimer.Stop();
            Read();
            PollTimer.Start();
        }

        protected bool Read()
        {
            // Null or empty data raises nothing and returns false.
            string data = ReadFromPort();

            if (!string.IsNullOrEmpty(data))
            {
                DataEventArgs eventArgs = new DataEventArgs();
                eventArgs.Data = data;
                eventArgs.TimeReceived = DateTime.UtcNow;
                OnDataReceived(eventArgs);

                return true;
            }

            return false;
        }

        protected void OnDataSent(DataEventArgs e)
        {
            if (DataSent != null)
                DataSent(this, e);
        }

        protected void NotifyPortOpened(EventArgs e)
        {
            if (PortOpened != null)
                PortOpened(this, e);
        }

        protected void OnPortClosed(EventArgs e)
        {
            if (PortClosed != null)
                PortClosed(this, e);
        }

        protected void OnDataReceived(DataEventArgs e)
        {
            if (DataReceived != null)
            {
                DataReceived(this, e);
            }
        }
    }
}
