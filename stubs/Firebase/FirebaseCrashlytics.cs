// Stand-in for Firebase Crashlytics: records each call to NorreTo's trace, nothing more.
using NorreTo.Diagnostics;

namespace Firebase.Crashlytics
{
    public sealed class FirebaseCrashlytics
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        private FirebaseCrashlytics()
        {
        }

        public void SetCrashlyticsCollectionEnabled(bool enabled)
        {
            Trace.Write($"FirebaseCrashlytics collection enabled {enabled}");
        }

        public void Log(string message)
        {
            Trace.Write($"FirebaseCrashlytics log {message}");
        }
    }
}
