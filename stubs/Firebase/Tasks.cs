// Stand-in for the tasks of Google Play services (Android.Gms.Tasks): an operation that completes later, with listeners called on the main thread.
using System.Collections.Generic;
using Android.OS;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>
    /// An operation that completes once, successful or not.
    /// </summary>
    public sealed class Task : Java.Lang.Object
    {
        private readonly List<IOnCompleteListener> _listeners = new List<IOnCompleteListener>();

        internal Task()
        {
        }

        public bool IsComplete { get; private set; }

        public bool IsSuccessful { get; private set; }

        public Java.Lang.Object Result { get; private set; }

        /// <summary>
        /// The listener hears of the completion on the main thread, at once if the task is complete.
        /// </summary>
        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            lock (_listeners)
            {
                if (!IsComplete)
                {
                    _listeners.Add(listener);
                    return this;
                }
            }

            new Handler(Looper.MainLooper).Post(() => listener.OnComplete(this));
            return this;
        }

        internal void Complete(bool successful, Java.Lang.Object result = null)
        {
            IOnCompleteListener[] listeners;
            lock (_listeners)
            {
                IsComplete = true;
                IsSuccessful = successful;
                Result = result;
                listeners = _listeners.ToArray();
                _listeners.Clear();
            }

            foreach (var listener in listeners)
            {
                new Handler(Looper.MainLooper).Post(() => listener.OnComplete(this));
            }
        }
    }
}
