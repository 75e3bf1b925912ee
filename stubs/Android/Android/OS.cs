// Stand-in for Android.OS: bundles, build information, the process, and the main looper with its handlers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A map of string keys to values.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public void PutLong(string key, long value) => _values[key] = value;

        public void PutDouble(string key, double value) => _values[key] = value;

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}]";
        }
    }

    /// <summary>
    /// Platform levels, as numbers.
    /// </summary>
    public enum BuildVersionCodes
    {
        R = 30,
    }

    /// <summary>
    /// Describes the device the program runs on.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "Desktop";

        public static string Model => Environment.OSVersion.Platform.ToString();

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;

            public static string Release => "11";
        }
    }

    /// <summary>
    /// The running process.
    /// </summary>
    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Environment.Exit(0);
            }
        }
    }

    /// <summary>
    /// A token that identifies a window.
    /// </summary>
    public interface IBinder : Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>
    /// Runs the messages of one thread in order of their due time.
    /// </summary>
    public sealed class Looper
    {
        private static Looper _mainLooper;

        [ThreadStatic]
        private static Looper _threadLooper;

        private readonly object _sync = new object();
        private readonly List<(long Due, long Sequence, Action Action)> _queue = new List<(long, long, Action)>();
        private long _sequence;
        private bool _quitting;

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        /// <summary>
        /// Gets the looper of the main thread. If no thread was prepared as the main one, the
        /// first thread that asks becomes it.
        /// </summary>
        public static Looper MainLooper
        {
            get
            {
                lock (typeof(Looper))
                {
                    if (_mainLooper == null)
                    {
                        _mainLooper = _threadLooper ?? (_threadLooper = new Looper(Thread.CurrentThread));
                    }

                    return _mainLooper;
                }
            }
        }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public static Looper MyLooper() => _threadLooper;

        public static void Prepare()
        {
            if (_threadLooper != null) throw new InvalidOperationException("Only one Looper may be created per thread");
            _threadLooper = new Looper(Thread.CurrentThread);
        }

        /// <summary>
        /// Makes the current thread the main thread. As on Android, work posted to its
        /// synchronization context then runs on its looper.
        /// </summary>
        public static void PrepareMainLooper()
        {
            lock (typeof(Looper))
            {
                if (_mainLooper != null) throw new InvalidOperationException("The main Looper has already been prepared.");
                if (_threadLooper == null) Prepare();
                _mainLooper = _threadLooper;
            }

            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(_mainLooper));
        }

        /// <summary>
        /// Runs the messages of the current thread's looper until <see cref="Quit"/> is called.
        /// </summary>
        public static void Loop()
        {
            var looper = MyLooper() ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            while (looper.RunNext(wait: true))
            {
            }
        }

        public void Quit()
        {
            lock (_sync)
            {
                _quitting = true;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>
        /// Runs every message that is due now; the game loop calls it once a frame on the main
        /// thread, while its own frame runs as one message of the loop.
        /// </summary>
        internal void RunPending()
        {
            while (RunNext(wait: false))
            {
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (_sync)
            {
                var due = Environment.TickCount64 + Math.Max(0, delayMillis);
                var index = _queue.FindIndex(m => m.Due > due);
                _queue.Insert(index < 0 ? _queue.Count : index, (due, _sequence++, action));
                Monitor.PulseAll(_sync);
            }
        }

        internal void Remove(Action action)
        {
            lock (_sync)
            {
                _queue.RemoveAll(m => m.Action == action);
            }
        }

        private bool RunNext(bool wait)
        {
            Action action;
            lock (_sync)
            {
                while (true)
                {
                    if (_quitting) return false;
                    if (_queue.Count > 0)
                    {
                        var delay = _queue[0].Due - Environment.TickCount64;
                        if (delay <= 0) break;
                        if (!wait) return false;
                        Monitor.Wait(_sync, (int)Math.Min(delay, int.MaxValue));
                    }
                    else
                    {
                        if (!wait) return false;
                        Monitor.Wait(_sync);
                    }
                }

                action = _queue[0].Action;
                _queue.RemoveAt(0);
            }

            action();
            return true;
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Posts actions to a looper's thread.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler()
            : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.Prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _looper.Enqueue(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action) => _looper.Remove(action);
    }
}
