// Stand-in for Firebase Remote Config: no console is reachable, so the values it fetches are the ones a test puts in with PutTestValue; otherwise it answers the app's defaults.
using System.Collections.Generic;
using System.Globalization;
using Android.Gms.Tasks;
using Android.OS;
using NorreTo.Diagnostics;

namespace Firebase.RemoteConfig
{
    public sealed class FirebaseRemoteConfig : Java.Lang.Object
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _remote = new Dictionary<string, string>();
        private Dictionary<string, string> _active = new Dictionary<string, string>();

        private FirebaseRemoteConfig()
        {
        }

        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();

        /// <summary>
        /// Test hook: the value the next fetch brings for the key, as if set in the console; null
        /// takes it away again.
        /// </summary>
        public void PutTestValue(string key, string value)
        {
            lock (_sync)
            {
                if (value == null)
                    _remote.Remove(key);
                else
                    _remote[key] = value;
            }
        }

        public Task SetDefaultsAsync(IDictionary<string, Java.Lang.Object> defaults)
        {
            lock (_sync)
            {
                foreach (var pair in defaults)
                    _defaults[pair.Key] = pair.Value.ToString();
            }

            var task = new Task();
            task.Complete(true);
            return task;
        }

        /// <summary>
        /// Fetches the values on the main looper and makes them the active ones.
        /// </summary>
        public Task FetchAndActivate()
        {
            var task = new Task();
            new Handler(Looper.MainLooper).Post(() =>
            {
                lock (_sync)
                {
                    _active = new Dictionary<string, string>(_remote);
                }

                Trace.Write($"FirebaseRemoteConfig fetched and activated {_active.Count} values");
                task.Complete(true);
            });
            return task;
        }

        /// <summary>
        /// The active value, else the default, as a number; 0 when neither is one.
        /// </summary>
        public long GetLong(string key)
        {
            lock (_sync)
            {
                if ((_active.TryGetValue(key, out var value) || _defaults.TryGetValue(key, out value))
                    && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                    return number;
                return 0;
            }
        }
    }
}
