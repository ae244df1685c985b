// Stands in for Android's main thread (Looper and Handler): a single-threaded loop on the thread that
// starts the app, with its own SynchronizationContext and timers; plus what the text screen watches
// to know when the app is quiet (HTTP requests in flight) and the reader of its input lines.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    sealed class MainLoop : SynchronizationContext
    {
        sealed class LoopTimer
        {
            public long Due;
            public int Interval;
            public Func<bool> Callback;
            public bool Ticked, System;
        }

        readonly object gate = new object();
        readonly Queue<Action> work = new Queue<Action>();
        readonly List<LoopTimer> timers = new List<LoopTimer>();
        bool signaled;
        int asyncOperations;

        public readonly Thread Thread = Thread.CurrentThread;
        public bool Stopped { get; private set; }
        /// <summary>When the last piece of the app's own work ended (ms, as Now).</summary>
        public long LastActivity = Now;
        public static long Now => Environment.TickCount64;
        /// <summary>async void methods started on this loop and not yet ended.</summary>
        public int AsyncOperations => Volatile.Read(ref asyncOperations);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            ExceptionDispatchInfo error = null;
            Enqueue(() => { try { d(state); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
            while (!done.Wait(100))
                if (Stopped) return;
            error?.Throw();
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref asyncOperations);
        public override void OperationCompleted() => Interlocked.Decrement(ref asyncOperations);

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                if (Stopped) return;
                work.Enqueue(action);
                signaled = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Device.StartTimer: the callback runs on the loop every interval while it returns true.
        /// A system timer (the animation ticker) is not the app's work: the loop does not wait for it.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback, bool system = false)
        {
            int ms = (int)Math.Max(0, Math.Min(int.MaxValue, interval.TotalMilliseconds));
            lock (gate)
            {
                if (Stopped) return;
                timers.Add(new LoopTimer { Due = Now + ms, Interval = ms, Callback = callback, System = system });
                signaled = true;
                Monitor.PulseAll(gate);
            }
        }

        public void Wake()
        {
            lock (gate) { signaled = true; Monitor.PulseAll(gate); }
        }

        public void Stop()
        {
            lock (gate) { Stopped = true; work.Clear(); timers.Clear(); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the next posted action, else the next due timer; false if there was none.</summary>
        public bool RunOne()
        {
            Action action = null;
            LoopTimer timer = null;
            lock (gate)
            {
                if (Stopped) return false;
                if (work.Count > 0) action = work.Dequeue();
                else
                {
                    long now = Now;
                    timer = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                    timers.Remove(timer);
                }
            }
            if (action != null)
            {
                action();
                LastActivity = Now;
                return true;
            }
            if (timer == null) return false;
            bool again = timer.Callback();
            if (!timer.System && !timer.Ticked) LastActivity = Now;
            if (again)
                lock (gate)
                    if (!Stopped) { timer.Ticked = true; timer.Due = Now + timer.Interval; timers.Add(timer); }
            return true;
        }

        public bool HasWork { get { lock (gate) return work.Count > 0; } }

        /// <summary>An app timer that has not ticked yet and is due within the window (a delayed action
        /// the app waits for); timers that already repeat are background clocks and don't count.</summary>
        public bool FirstTickDueWithin(long windowMs)
        {
            lock (gate) return timers.Any(t => !t.System && !t.Ticked && t.Due - Now <= windowMs);
        }

        /// <summary>Sleeps until something is posted, an input line comes, or at most maxMs.</summary>
        public void Wait(long maxMs)
        {
            lock (gate)
            {
                if (timers.Count > 0) maxMs = Math.Min(maxMs, Math.Max(1, timers.Min(t => t.Due) - Now));
                if (!signaled && work.Count == 0 && !Stopped && maxMs > 0) Monitor.Wait(gate, (int)maxMs);
                signaled = false;
            }
        }
    }

    /// <summary>Watches System.Net.Http requests through the HttpHandlerDiagnosticListener, so the text
    /// screen waits while the app talks to its server (SignalR's own connection traffic is left out).</summary>
    static class HttpWatch
    {
        const string RequestEvent = "System.Net.Http.Request", ResponseEvent = "System.Net.Http.Response";
        static readonly ConcurrentDictionary<object, long> inFlight = new ConcurrentDictionary<object, long>();
        static int subscribed;
        public static long LastChange;
        public static MainLoop Listener;

        public static void Start()
        {
            inFlight.Clear();
            if (Interlocked.Exchange(ref subscribed, 1) == 0)
                DiagnosticListener.AllListeners.Subscribe(new Listeners());
        }

        /// <summary>True while a request younger than maxAgeMs is in flight.</summary>
        public static bool Busy(long maxAgeMs) => inFlight.Values.Any(start => MainLoop.Now - start < maxAgeMs);

        static object Property(object o, string name) => o?.GetType().GetProperty(name)?.GetValue(o);

        static bool IsSignalR(HttpRequestMessage request) =>
            request != null && request.Headers.Any(h => (h.Key == "User-Agent" || h.Key == "X-SignalR-User-Agent")
                && h.Value.Any(v => v.Contains("SignalR")));

        sealed class Listeners : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Events(), name => name == RequestEvent || name == ResponseEvent);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class Events : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> e)
            {
                var id = Property(e.Value, "LoggingRequestId");
                if (id == null) return;
                if (e.Key == RequestEvent)
                {
                    if (!IsSignalR(Property(e.Value, "Request") as HttpRequestMessage)) inFlight[id] = MainLoop.Now;
                }
                else if (!inFlight.TryRemove(id, out _)) return;
                LastChange = MainLoop.Now;
                Listener?.Wake();
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    /// <summary>Reads the input lines on a background thread. One pump per reader, so a reader used
    /// again by a later launch (the console) keeps its unread lines and is never read twice at once.</summary>
    sealed class InputPump
    {
        static InputPump current;
        readonly Queue<string> lines = new Queue<string>();
        bool ended;
        public readonly TextReader Reader;
        public volatile MainLoop Listener;

        public static InputPump For(TextReader reader)
        {
            lock (typeof(InputPump))
            {
                if (current == null || current.Reader != reader) current = new InputPump(reader);
                return current;
            }
        }

        InputPump(TextReader reader)
        {
            Reader = reader;
            new Thread(Read) { IsBackground = true, Name = "text screen input" }.Start();
        }

        void Read()
        {
            try
            {
                string line;
                while ((line = Reader.ReadLine()) != null)
                {
                    lock (lines) lines.Enqueue(line);
                    Listener?.Wake();
                }
            }
            catch (Exception) { }
            lock (lines) ended = true;
            Listener?.Wake();
        }

        /// <summary>The next line if one was read; atEnd tells that none will ever come.</summary>
        public bool TryTake(out string line, out bool atEnd)
        {
            lock (lines)
            {
                atEnd = false;
                if (lines.Count > 0) { line = lines.Dequeue(); return true; }
                line = null;
                atEnd = ended;
                return false;
            }
        }
    }
}
