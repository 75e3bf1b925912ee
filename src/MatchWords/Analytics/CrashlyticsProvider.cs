using System;
using Firebase.Crashlytics;

namespace MatchWords.Analytics
{
    /// <summary>
    /// Starts crash reporting at launch. An exception that nothing catches is logged to it before
    /// the process ends.
    /// </summary>
    internal static class CrashlyticsProvider
    {
        public static void Initialize()
        {
            FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(true);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => FirebaseCrashlytics.Instance.Log(e.ExceptionObject.ToString());
        }
    }
}
