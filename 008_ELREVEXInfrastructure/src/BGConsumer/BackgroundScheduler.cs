using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace ELREVEX.Infrastructure.BGConsumer
{
    public class ScheduledItem
    {
        public object Argument = null;
        /// <summary>
        /// The Deadline is compared with DateTime.UtcNow, so it must be given in UTC; a Deadline in
        /// the past only waits for Delay.
        /// </summary>
        public DateTime Deadline = DateTime.MinValue;
        public TimeSpan BlockTimeout = TimeSpan.Zero;
    }

    /**
     * BackgroundScheduler continues until it receives a stop request or finishes on its own accord.
     */
    public class BackgroundScheduler : BackgroundWorker
    {
        protected ConcurrentQueue<ScheduledItem> ItemQueue;
        /// <summary>
        /// The dequeued item is kept here so that it is not lost if a shutdown happens while
        /// waiting for its deadline.
        /// </summary>
        private ScheduledItem _currentItem; // Item waiting for processing
        protected object Locker = new object();

        public BackgroundScheduler()
        {
            ItemQueue = new ConcurrentQueue<ScheduledItem>();
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            RunState = RunState.Init;
            StopRequestCheckInterval = TimeSpan.FromMilliseconds(200);
            Delay = TimeSpan.Zero;
        }

        public RunState RunState { get; set; }
        public TimeSpan Delay { get; set; }
        public TimeSpan StopRequestCheckInterval { get; set; }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            lock (Locker)
            {
                if (RunState != RunState.Stopping)
                {
                    RunState = RunState.Running;
                }
            }
            while (!IsDone()) // shutdown request
            {
                // An empty queue loops straight back without sleeping, which keeps the thread
                // spinning until items come in or a stop arrives.
                if (ItemQueue.IsEmpty)
                {
                    continue; // Try again later when something new in queue
                }

                // Get the next item waiting from scheduler
                if (_currentItem == null && ItemQueue.TryDequeue(out var nextItem))
                {
                    _currentItem = nextItem;
                }

                // The queue may have been emptied by another thread since the check above, so
                // _currentItem can still be null at this point.
                var current = _currentItem;
                if (current == null)
                {
                    continue;
                }
                var scheduledAt = current.Deadline;

                // wait until time to continue
                if (WaitForDoneTill(scheduledAt))
                {
                    break; // shutdown request from parent
                }

                // Process scheduled item and reset _currentItem
                var scheduled = _currentItem;
                // Clearing the item before running it makes sure it is handed out only once, even
                // if the handler throws.
                _currentItem = null; // process only once
                base.OnDoWork(new DoWorkEventArgs(scheduled));
            }
            lock (Locker)
            {
                RunState = RunState.Stopped;
                Monitor.PulseAll(Locker);
            }
        }

        private bool WaitForDoneTill(DateTime deadline)
        {
            // A deadline already in the past still waits Delay, which spaces out items that are
            // due at once.
            var timeToWait = deadline < DateTime.UtcNow ? Delay : deadline.Subtract(DateTime.UtcNow);
            var slotTime = DateTime.UtcNow + timeToWait;

            while (timeToWait > TimeSpan.Zero && !IsDone())
            {
                // Sleeps in steps no longer than StopRequestCheckInterval, so a stop or cancel is
                // noticed within about 200 ms.
                Thread.Sleep(timeToWait > StopRequestCheckInterval ? StopRequestCheckInterval : timeToWait);
                timeToWait = slotTime.Subtract(DateTime.UtcNow);
            }

            return IsDone();
        }

        public void Enqueue(ScheduledItem item)
        {
            ItemQueue.Enqueue(item);
        }

        /**
         * Clear a queue of items to be processed.
         */
        public void Clear()
        {
            // The TryDequeue loop empties the queue without locking, so items enqueued at the same
            // time may stay.
            while (!ItemQueue.IsEmpty && ItemQueue.TryDequeue(out _))
            {
            }
        }

        /**
         * Asynchronously start processing queued items in the background. True if started if not started before.
         */
        public bool Start()
        {
            var returnVal = true;
            lock (Locker)
            {
                if (RunState == RunState.Stopping)
                {
                    returnVal = false;
                }
                else if (IsBusy)
                {
                    returnVal = false;
                }
                else
                {
                    try
                    {
                        RunWorkerAsync();
                    }
                    catch (InvalidOperationException e)
                    {
                        User.Tell("Exception occurred starting serial port.\n" + e.Message, false);
                        returnVal = false;
                    }
                }
            }

            return returnVal;
        }

        /**
         * Request to stop after finishing currently active work items.
         */
        public void Stop()
        {
            lock (Locker)
            {
                if (IsBusy && RunState != RunState.Stopping)
                {
                    RunState = RunState.Stopping;
                }
                Monitor.PulseAll(Locker);
            }
        }

        /**
         * Cancel immediately after finishing currently active work item.
         */
        public void Cancel()
        {
            lock (Locker)
            {
                // Cancel has no effect while idle or Stopping, so a queue that is not running
                // keeps its items.
                if (IsBusy && RunState != RunState.Stopping)
                {
                    CancelAsync();
                    Clear();
                    _currentItem = null;
                    RunState = RunState.Stopped;
                }
            }
        }

        protected bool IsDone()
        {
            var done = false;
            lock (Locker) //lock again to check stuff
            {
                if (CancellationPending || RunState == RunState.Stopping || RunState == RunState.Stopped)
                {
                    done = true;
                }
            }
            return done;
        }
    }
}
