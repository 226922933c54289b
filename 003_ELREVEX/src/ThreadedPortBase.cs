using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.BGConsumer;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Commands;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ELREVEX.SerialCom
{
    /// <summary>
    /// Port interface for threaded output: all commands are send to a threaded queue that blocks if needed
    /// and sends them to the port as specified with SendInterval
    /// </summary>
    public abstract class ThreadedPortBase
    {
        public event EventHandler DataSent;
        public event EventHandler DataReceived;
        public event EventHandler PortOpened;
        public event EventHandler PortClosed;
        public event EventHandler Error;

        protected const string EOL = "\r\n";
        protected Timer PollTimer;
        private TimeSpan _pollInterval;
        private TimeSpan _sendInterval;
        protected Task SendTask;

        protected ConcurrentQueue<ScheduledItem> SendQueue = new ConcurrentQueue<ScheduledItem>();
        protected CancellationTokenSource MainCts = new CancellationTokenSource();

        /// <summary>
        /// Serialises writes from the send task and from direct SendNow callers.
        /// </summary>
        object _sendLock = new();

        protected abstract bool IsPortOpen();

        protected abstract bool SendToPort(string msg);

        protected abstract string ReadFromPort();

        protected ThreadedPortBase()
        {
            _sendInterval = TimeSpan.FromMilliseconds((double)
                int.Parse(Utils.SafeGetAppSetting("SendInterval", "60")));

            PollInterval = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("PollInterval", "50")));

            MagCommands.SetSendInterval.RegisterCommand(new DelegateCommand<int?>(SetSendTimeInterval));
        }

        /// <summary>
        /// Override destructor
        /// </summary>
        ~ThreadedPortBase()
        {
            PollTimer?.Dispose();
            MainCts?.Cancel();
            MainCts.Dispose();
        }

        /// <summary>
        /// Change the interval between messages getting put to the port
        /// Hooked up through MagCommands.
        /// </summary>
        /// <param name="timeInterval"></param>
        private void SetSendTimeInterval(int? timeInterval)
        {
            var tmpMsInterval = timeInterval ?? 1;
            var newTimeInterval = TimeSpan.FromMilliseconds(tmpMsInterval);
            if (newTimeInterval != _sendInterval)
            {
                SendInterval = TimeSpan.FromMilliseconds(tmpMsInterval);
                User.Tell($"Send-interval set to {tmpMsInterval}ms", MessageTypes.Confirmation, false);
            }
        }

        /// <summary>
        /// The TimeSpan send-interval for how often we forward TX bytes we got from a GUI to the serial port
        /// </summary>
        public TimeSpan SendInterval
        {
            get
            {
                return _sendInterval;
            }

            set
            {
                _sendInterval = value;
                Utils.SaveAppSetting("SendInterval",
                    _sendInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// the name of the port (COMx, UART)
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// The time between polls to the port.
        /// </summary>
        public TimeSpan PollInterval
        {
            get
            {
                return _pollInterval;
            }
            set
            {
                if (_pollInterval != value)
                {
                    _pollInterval = value;
                    if (PollTimer != null)
                    {
                        var enabled = PollTimer.Enabled;
                        if (enabled)
                        {
                            PollTimer.Stop();
                        }

                        PollTimer.Interval = _pollInterval.TotalMilliseconds;
                        if (enabled)
                        {
                            PollTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// opening the port sets off the send-thread
        /// </summary>
        public void Start()
        {
            // Start is idempotent while the send task is still running.
            if (SendTask?.IsCompleted == false && !MainCts.IsCancellationRequested)
            {
                //already running
                return;
            }

            // A fresh token source is made each time, since one cancelled by ClosePort cannot be
            // reused.
            MainCts = new CancellationTokenSource();
            var token = MainCts.Token;
            SendTask = Task.Run(() =>
           {
               Thread.CurrentThread.Name = $"Port Send Thread {PortName}";
               DateTime deferredUntil = DateTime.MinValue;
               while (!token.IsCancellationRequested)
               {
                   // An item is sent only when its deadline has passed and any block time set by
                   // the previous item has elapsed; otherwise it stays at the head and everything
                   // behind it waits.
                   if (SendQueue.TryPeek(out ScheduledItem si)
                       && si.Deadline <= DateTime.UtcNow
                        && deferredUntil <= DateTime.UtcNow
                        && SendQueue.TryDequeue(out ScheduledItem si2))
                   {
                       SendNow((string)si2.Argument);
                       // BlockTimeout holds off the next item; e.g. 200 ms blocking with a 60 ms
                       // interval delays the next send by about four loop passes.
                       deferredUntil = DateTime.UtcNow + si2.BlockTimeout;
                   }
                   // The task sleeps SendInterval on every pass, including passes where nothing
                   // was sent, so at most one item goes out per interval.
                   Thread.Sleep(SendInterval);
               }
           });
        }

        public virtual bool OpenPort()
        {
            Start();
            return true;
        }

        private void Cancel()
        {
            MainCts?.Cancel();
        }

        public virtual bool ClosePort()
        {
            CancelSendParameter("port closed.");
            StopPolling();
            Cancel();
            OnPortClosed(new EventArgs());
            return true;
        }

        public void SendParameter(string param)
        {
            ClearQueue();
            // With zero interval the whole parameter is written at once instead of character by
            // character.
            if (SendInterval == TimeSpan.Zero)
            {
                SendNow(param);
            }
            else
            {
                foreach (var c in param)
                {
                    var s = c.ToString();
                    SendQueue.Enqueue(new ScheduledItem() { Argument = s });
                }
            }
        }

        public void SendParameterBy(DateTime deadline, string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            ClearQueue();

            for (int i = 0; i < msg.Length - 1; i++)
            {
                EnqueueMessage(msg[i].ToString(), DateTime.MinValue);
            }
            // Deadline here means the earliest send time: the last character is held at the head
            // until the deadline, so it goes out at or after it.
            EnqueueMessage(msg[^1].ToString(), deadline); // only the last one has a deadline
        }

        protected void CancelSendParameter(string reason)
        {
            // Nothing is reported when the queue is already empty.
            if (SendQueue.IsEmpty)
            {
                return;
            }

            User.Tell("Cancelled sending parameter because " + reason, false);
            ClearQueue();
        }

        public void ClearQueue()
        {
            while (!SendQueue.IsEmpty)
            {
                SendQueue.TryDequeue(out _);
            }
        }

        /// <summary>
        /// Send character string
        /// </summary>
        public bool Send(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return true;
            }

            return Send(msg, DateTime.MinValue, 0);
        }

        /// <summary>
        /// Send character string, changing timout and blocking time
        /// </summary>
        public bool Send(string msg, DateTime deadline, double msToBlockAfterSend = 0)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return true;
            }
            EnqueueMessage(msg, deadline, msToBlockAfterSend);
            return true;
        }

        public void EnqueueMessage(string msg, DateTime deadline, double msToBlockAfterSend = 0)
        {
            // Messages are silently dropped while the port is closed; Send still returns true.
            if (!IsPortOpen())
            {
                return;
            }
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            var item = new ScheduledItem() { Argument = msg, Deadline = deadline, BlockTimeout = TimeSpan.FromMilliseconds(msToBlockAfterSend) };
            SendQueue.Enqueue(item);
        }

        /// <summary>
        /// Send string now to the port and not through the sendThread
        /// </summary>
        public bool SendNow(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return true;
            }
            var res = false;
            try
            {
                lock (_sendLock)
                {
                    res = SendToPort(msg);
                }
            }
            catch (Exception ex)
            {
                User.Tell($"Error Sending {msg} to {PortName} : {ex.Message}", false);
                res = false;
            }
            if (res)
            {
                OnDataSent(msg);
            }

            return res;
        }

        /// <summary>
        /// Stops polling for new data.
        /// </summary>
        protected void StopPolling()
        {
            if (PollTimer == null)
            {
                return;
            }
            PollTimer.Stop();
            PollTimer.Elapsed -= OnPollTimerTick;
            PollTimer = null;
        }

        /// <summary>
        /// Starts polling for new data.
        /// </summary>
        protected void StartPolling()
        {
            if (PollTimer == null)
            {
                PollTimer = new Timer();
                PollTimer.AutoReset = false;
                PollTimer.Elapsed += OnPollTimerTick;
            }
            PollTimer.Stop();
            PollTimer.Interval = PollInterval.TotalMilliseconds;
            PollTimer.Start();
        }

        /// <summary>
        /// Gets called each time the <see cref="PollTimer"/> ticks. If data are available, attempts to read data from the port.
        /// </summary>
        private void OnPollTimerTick(object sender, EventArgs e)
        {
            if (PollTimer == null)
            {
                // disabling polling may cause the PollTimer to tick one more time. It should simply be ignored and no more logic should be performed.
                return;
            }
            PollTimer?.Stop();
            try
            {
                Read();
            }
            finally
            {
                PollTimer?.Start();
            }
        }

        /// <summary>
        /// Non-blocking read on serial port into a bigger buffer, parse out one char at a time when needede 
        /// </summary>
        protected void Read()
        {
            // returns null if there's nothing to read. 
            // Note that there may not have been a full message received yet.
            // all we can do is get whatevers been received since we looked last
            var receiveBuffer = ReadFromPort();
            if (string.IsNullOrEmpty(receiveBuffer))
            {
                return;
            }

            var dataReceived = ConsumeLines(receiveBuffer);

            NotifyDataReceived(dataReceived);
        }

        private string ConsumeLines(string receiveBuffer)
        {
            if (receiveBuffer.Contains(EOL))
            {
                //handles cases where one EOL comes at the end.
                var lines = receiveBuffer.Split(new[] { EOL }, StringSplitOptions.None);
                // The last piece after the final EOL is returned and announced on its own by Read
                // rather than held for the next read; e.g. "A\r\nB" announces "A\r\n" then "B".
                for (var i = 0; i < lines.Count() - 1; i++)
                {
                    var line = lines[i] + EOL;
                    NotifyDataReceived(line);
                }

                receiveBuffer = lines.LastOrDefault(string.Empty);
            }
            return receiveBuffer;
        }

        private void NotifyDataReceived(string dataReceived)
        {
            if (!string.IsNullOrEmpty(dataReceived))
            {
                OnDataReceived(dataReceived);
            }
        }

        protected void OnDataSent(string msg)
        {
            DataEventArgs args = new DataEventArgs() { Data = msg, TimeReceived = DateTime.UtcNow };
            DataSent?.Invoke(this, args);
        }

        protected void NotifyPortOpened(EventArgs args)
        {
            PortOpened?.Invoke(this, args);
        }

        protected void OnPortClosed(EventArgs args)
        {
            PortClosed?.Invoke(this, args);
        }

        protected void OnDataReceived(string msg)
        {
            DataEventArgs args = new DataEventArgs() { Data = msg, TimeReceived = DateTime.UtcNow };
            DataReceived?.Invoke(this, args);
        }

        protected void OnError(ErrorEventArgs args)
        {
            Error?.Invoke(this, args);
        }
    }
}
