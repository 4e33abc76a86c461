// The phone's main (UI) thread, on the console: a SynchronizationContext whose posts are queued
// and run by Pump on the thread that calls it, together with Device.StartTimer timers and the
// animation ticker. Pump returns once the app is idle: nothing queued, no timer due soon, no
// animation left to run, no async void method of the app still running (counted through
// OperationStarted / OperationCompleted, which the compiler's async void builder calls), and no
// post arriving within a short grace time (for awaits that no async void method waits on, such
// as a fire-and-forget Task). Operations that a pump gave up waiting for (an await that never
// ends) do not hold up the pumps after it. It waits for posts from other threads (HttpClient, file I/O,
// Task.Run) while operations are pending, within bounds, so it never hangs. An exception thrown
// by a posted callback (such as one escaping an async void handler) is printed as "ERROR: ..."
// and the loop goes on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace dalvetra.Host
{
    internal sealed class MainLoop : SynchronizationContext
    {
        private sealed class TimerEntry
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        private const long TickMilliseconds = 100;
        private const int MaxTicksPerPump = 600;          // 60 s of animation time
        private static readonly TimeSpan TimerHorizon = TimeSpan.FromSeconds(1);

        private readonly object gate = new object();
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly List<TimerEntry> timers = new List<TimerEntry>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly TextWriter output;
        private int operations;
        private int stuckOperations;     // operations that a pump gave up waiting for
        private int threadId = -1;

        public MainLoop(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>How long a pump may wait for the app in all.</summary>
        public TimeSpan MaxPump { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>How long a pump waits with operations pending but no post arriving.</summary>
        public TimeSpan MaxQuiet { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>How long an idle-looking loop waits for a stray post before it is idle.</summary>
        public TimeSpan Grace { get; set; } = TimeSpan.FromMilliseconds(30);

        public bool IsLoopThread => Environment.CurrentManagedThreadId == threadId;

        public int PendingOperations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
            signal.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait(MaxPump);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new TimerEntry { Due = clock.Elapsed + interval, Interval = interval, Callback = callback });
            }
            signal.Set();
        }

        /// <summary>
        /// Runs action on the calling thread, which becomes the loop's thread, with this context
        /// current, then pumps. An exception from action is printed, or thrown when not caught.
        /// </summary>
        public void Run(Action action, bool catchErrors = true)
        {
            Enter(() =>
            {
                if (catchErrors)
                {
                    Invoke(_ => action(), null);
                }
                else
                {
                    action();
                }
                PumpCore();
            });
        }

        /// <summary>Runs the app's queued work until it is idle (see the top of this file).</summary>
        public void Pump() => Enter(PumpCore);

        /// <summary>Runs func on the loop's thread with this context current, without pumping.</summary>
        public T Call<T>(Func<T> func)
        {
            var result = default(T);
            Enter(() => Invoke(_ => result = func(), null));
            return result;
        }

        private void Enter(Action body)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            threadId = Environment.CurrentManagedThreadId;
            try
            {
                body();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        private void PumpCore()
        {
            var started = clock.Elapsed;
            var lastProgress = started;
            var firedTimers = new HashSet<TimerEntry>();
            var ticks = 0;
            var idleWaits = 0;
            while (true)
            {
                var worked = RunQueue() | RunTimers(firedTimers);
                if (!worked && ConsolePlatform.Ticker.IsRunning && ticks < MaxTicksPerPump)
                {
                    // Nothing else to do: let the animations advance (they finish within a few ticks).
                    ticks++;
                    Invoke(_ => ConsolePlatform.Ticker.Tick(TickMilliseconds), null);
                    worked = true;
                }
                var now = clock.Elapsed;
                if (now - started > MaxPump)
                {
                    output.WriteLine($"(the app is still busy after {MaxPump.TotalSeconds:0} s; showing the screen anyway)");
                    stuckOperations = PendingOperations;
                    return;
                }
                if (worked)
                {
                    lastProgress = now;
                    continue;
                }

                // An endless animation (ticks used up) does not keep the loop busy.
                var animationsStalled = ConsolePlatform.Ticker.IsRunning;
                var nextTimer = NextTimerWait(firedTimers);
                stuckOperations = Math.Min(stuckOperations, PendingOperations);
                var busy = (PendingOperations > stuckOperations && !animationsStalled) || nextTimer.HasValue;
                if (busy)
                {
                    if (!nextTimer.HasValue && now - lastProgress > MaxQuiet && ThreadPool.PendingWorkItemCount == 0)
                    {
                        output.WriteLine($"(the app has {PendingOperations - stuckOperations} operation(s) still pending; showing the screen anyway)");
                        stuckOperations = PendingOperations;
                        return;
                    }
                    var wait = nextTimer ?? TimeSpan.FromMilliseconds(50);
                    if (signal.WaitOne(wait < TimeSpan.Zero ? TimeSpan.Zero : wait))
                    {
                        lastProgress = clock.Elapsed;
                    }
                    continue;
                }

                // Idle-looking: a short wait for a stray post, a few more while the thread pool has
                // work queued (which may post here when it is done).
                if (!signal.WaitOne(Grace) && QueueIsEmpty() && (ThreadPool.PendingWorkItemCount == 0 || ++idleWaits >= 10))
                {
                    return;
                }
            }
        }

        private bool QueueIsEmpty()
        {
            lock (gate)
            {
                return queue.Count == 0;
            }
        }

        private bool RunQueue()
        {
            var worked = false;
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (gate)
                {
                    if (queue.Count == 0)
                    {
                        return worked;
                    }
                    item = queue.Dequeue();
                }
                worked = true;
                Invoke(item.Key, item.Value);
            }
        }

        private bool RunTimers(HashSet<TimerEntry> firedTimers)
        {
            List<TimerEntry> due;
            lock (gate)
            {
                var now = clock.Elapsed;
                due = timers.Where(t => t.Due <= now).ToList();
            }
            foreach (var timer in due)
            {
                firedTimers.Add(timer);
                var again = false;
                Invoke(_ => again = timer.Callback(), null);
                lock (gate)
                {
                    if (again)
                    {
                        timer.Due = clock.Elapsed + timer.Interval;
                    }
                    else
                    {
                        timers.Remove(timer);
                    }
                }
            }
            return due.Count > 0;
        }

        /// <summary>The wait until the next timer due soon that has not fired in this pump.</summary>
        private TimeSpan? NextTimerWait(HashSet<TimerEntry> firedTimers)
        {
            lock (gate)
            {
                var now = clock.Elapsed;
                var soon = timers.Where(t => !firedTimers.Contains(t) && t.Due - now <= TimerHorizon).ToList();
                if (soon.Count == 0)
                {
                    return null;
                }
                return soon.Min(t => t.Due) - now;
            }
        }

        private void Invoke(SendOrPostCallback callback, object state)
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                output.WriteLine("ERROR: " + Describe(e));
                if (Environment.GetEnvironmentVariable("HOST_TRACE") == "1")
                {
                    output.WriteLine(e);
                }
            }
        }

        internal static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e.GetType().Name + ": " + e.Message;
        }
    }
}
