// The phone's main (UI) thread: a queue of work run on one thread, which is also the
// SynchronizationContext that awaits on it return to.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MobileInventory.Device
{
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public Thread Thread { get; private set; }

        public bool QuitRequested { get; set; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Makes the calling thread the main thread.</summary>
        public void Attach()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        /// <summary>Runs queued work until <paramref name="done"/> holds or the time is up.</summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed > timeout)
                    return false;
                if (queue.TryTake(out var item, 10))
                    item.Callback(item.State);
            }
            return true;
        }

        /// <summary>Runs queued work until nothing has come for <paramref name="quiet"/> .</summary>
        public void Settle(TimeSpan quiet, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            var idle = Stopwatch.StartNew();
            while (idle.Elapsed < quiet && clock.Elapsed < timeout && !QuitRequested)
            {
                if (queue.TryTake(out var item, 5))
                {
                    item.Callback(item.State);
                    idle.Restart();
                }
            }
        }

        /// <summary>Runs <paramref name="body"/> on this thread and pumps until it ends; its exception is rethrown.</summary>
        public void Run(Func<Task> body, TimeSpan timeout)
        {
            Task task = null;
            Post(_ => task = body(), null);
            if (!RunUntil(() => task != null && task.IsCompleted, timeout))
                throw new TimeoutException("the run did not end in time");
            task.GetAwaiter().GetResult();
        }
    }
}
