using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace ELREVEX.Infrastructure.BGConsumer
{
    /**
     * BackgroundConsumer continues until it receives a stop request or finishes on its own accord.
     */
    public class BackgroundConsumer : BackgroundWorker
    {
        /// <summary>
        /// Every access to ItemQueue, ItemsDone and RunState goes through Locker, which also works
        /// as the monitor for waking the worker.
        /// </summary>
        protected Queue<object> ItemQueue = new Queue<object>();
        protected object Locker = new object();

        public BackgroundConsumer()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            RunState = RunState.Init;
            ItemsDone = 0;
            Delay = TimeSpan.Zero;
            // ResponseTime caps each sleep within Delay, so Stop or Cancel takes effect within
            // about 200 ms.
            ResponseTime = TimeSpan.FromMilliseconds(200);
        }

        public int ItemsDone { get; protected set; }
        public TimeSpan Delay { get; set; }
        public TimeSpan ResponseTime { get; set; }
        public RunState RunState { get; set; }

        public int Count
        {
            get
            {
                var count = 0;
                lock (Locker)
                {
                    if (ItemQueue != null)
                    {
                        count = ItemQueue.Count;
                    }
                }
                return count;
            }
        }

        /**
         * Clear a queue of items to be processed.
         */
        public void Clear()
        {
            lock (Locker)
            {
                ItemsDone = 0;
                ItemQueue.Clear();
                // Pulsing wakes a worker blocked in Monitor.Wait so it can check the state again.
                Monitor.PulseAll(Locker);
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
                // Starting is refused while a stop is still in progress, because the worker thread
                // is still finishing.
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
                        MessageBox.Show("Start while busy exception.\n" + e.Message);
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
                // CancelAsync only sets CancellationPending; the item currently running is
                // finished before the loop sees it.
                CancelAsync();
                ItemQueue.Clear();
                RunState = RunState.Stopped;
                Monitor.PulseAll(Locker); //notify waiters if any
            }
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            lock (Locker)
            {
                if (RunState != RunState.Stopping)
                {
                    RunState = RunState.Running;
                }
            }
            while (!IsDone())
            {
                // Count takes the lock on its own, so the queue can change before Wait; the count
                // and IsDone are checked again under the lock, so a pulse in between is not missed.
                if (Count == 0)
                {
                    lock (Locker)
                    {
                        // Wait has no timeout, so only a pulse from Enqueue, Clear, Stop or Cancel
                        // wakes the worker.
                        if (ItemQueue.Count == 0 && !IsDone())
                        {
                            Monitor.Wait(Locker);
                        }
                    }
                }
                else
                {
                    object theWork;
                    lock (Locker)
                    {
                        // Clear or Cancel may have emptied the queue since the count above.
                        if (!ItemQueue.TryDequeue(out theWork))
                        {
                            continue;
                        }
                    }
                    // Calling base.OnDoWork runs the DoWork handlers once per item, with that item
                    // as the Argument.
                    base.OnDoWork(new DoWorkEventArgs(theWork));
                    lock (Locker)
                    {
                        ItemsDone++;
                    }
                    // Delay puts a pause between items, and the pause is cut short when a stop or
                    // cancel arrives.
                    WaitFor(Delay);
                }
            }
            lock (Locker)
            {
                if (CancellationPending)
                {
                    e.Cancel = true;
                }
                RunState = RunState.Stopped;
                // Waiters for the Stopped state are woken here once the loop has left.
                Monitor.PulseAll(Locker); //pull those who wait for stopped state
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

        /**
         * Add an item to the processing queue.
         */
        public void Enqueue(object item)
        {
            lock (Locker)
            {
                ItemQueue.Enqueue(item);
                Monitor.PulseAll(Locker);
            }
        }

        /**
         * Sleep function that checks regularly if we are told to stop or cancel.
         */
        private void WaitFor(TimeSpan delay)
        {
            DateTime targetTime = DateTime.UtcNow + delay;
            // With a 1 s Delay and a 200 ms ResponseTime it sleeps about five times of 200 ms and
            // checks IsDone between them.
            TimeSpan sleeptime = delay > ResponseTime ? ResponseTime : delay;
            TimeSpan remained = targetTime.Subtract(DateTime.UtcNow);
            while (remained > TimeSpan.Zero && !IsDone())
            {
                Thread.Sleep(sleeptime);
                remained = targetTime.Subtract(DateTime.UtcNow);
                // The last sleep is shortened to what remains, so the total wait does not go past
                // the target time.
                sleeptime = remained > sleeptime ? sleeptime : remained;
            }
        }

    }
}
