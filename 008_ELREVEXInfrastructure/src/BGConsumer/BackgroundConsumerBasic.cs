using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace ELREVEX.Infrastructure.BGConsumer
{
    /* BackgroundConsumerBasic is more basic then BackgroundConsumer.
     * Once the work has started, it cannot be stopped via a request but only until the done state arrives.
     * If you must stop the work while being active, use BackgroundConsumer instead.
     */
    public class BackgroundConsumerBasic : BackgroundWorker
    {
        /// <summary>
        /// ArgQueue, ArgsDone and RunState are guarded by Locker, which is also used to wake the
        /// worker.
        /// </summary>
        protected Queue<object> ArgQueue = new Queue<object>();
        protected object Locker = new object();

        public BackgroundConsumerBasic()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            RunState = RunState.Init;
            ArgsDone = 0;
        }

        public int ArgsDone { get; protected set; }

        public RunState RunState { get; set; }

        public int Count
        {
            get
            {
                var count = 0;
                lock (Locker)
                {
                    if (ArgQueue != null)
                    {
                        count = ArgQueue.Count;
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
                ArgsDone = 0;
                ArgQueue.Clear();
                Monitor.PulseAll(Locker);
            }
        }

        /**
         * Asynchronously start processing queued items in the background.
         * True if started if not started before.
         */
        public bool Start()
        {
            var returnVal = true;
            lock (Locker)
            {
                // Starting is refused while a stop request is still being handled by a running
                // worker.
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
                // Pulsing wakes an idle worker so that it notices the Stopping state and leaves
                // its loop.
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
                // CancelAsync only sets a flag; a handler that is running finishes before the loop
                // ends.
                CancelAsync();
                ArgQueue.Clear();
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
                // Unlike BackgroundConsumer there is no pause between items; the next item is
                // taken as soon as the previous one finishes.
                if (Count == 0)
                {
                    lock (Locker)
                    {
                        // The wait is untimed and relies on Enqueue, Clear, Stop or Cancel to
                        // pulse Locker.
                        if (ArgQueue.Count == 0 && !IsDone())
                        {
                            Monitor.Wait(Locker);
                        }
                    }
                }
                else
                {
                    object theArgument;
                    lock (Locker)
                    {
                        // Clear or Cancel may have emptied the queue since the count above.
                        if (!ArgQueue.TryDequeue(out theArgument))
                        {
                            continue;
                        }
                    }
                    // Each argument from the queue is passed to the DoWork handlers as its own
                    // DoWorkEventArgs.
                    base.OnDoWork(new DoWorkEventArgs(theArgument));
                    lock (Locker)
                    {
                        ArgsDone++;
                    }
                }
            }
            lock (Locker)
            {
                if (CancellationPending)
                {
                    e.Cancel = true;
                }
                RunState = RunState.Stopped;
                // Anyone waiting on Locker for the Stopped state is woken here.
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
                ArgQueue.Enqueue(item);
                Monitor.PulseAll(Locker);
            }
        }
    }
}
