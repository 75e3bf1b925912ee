// Stand-in for Firebase Analytics: records each call to NorreTo's trace, nothing more.
using Android.Content;
using Android.OS;
using NorreTo.Diagnostics;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics
    {
        private static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();

        private FirebaseAnalytics()
        {
        }

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return _instance;
        }

        public void SetUserId(string userId)
        {
            Trace.Write($"FirebaseAnalytics user id {userId}");
        }

        public void LogEvent(string name, Bundle parameters)
        {
            // Any event name is taken here; Firebase drops names that break its rules.
            Trace.Write($"FirebaseAnalytics event {name} {parameters}");
        }
    }
}
