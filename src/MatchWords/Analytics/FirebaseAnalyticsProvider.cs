/*
 * Thin wrapper over the Firebase Analytics SDK, bound to the game's current Activity. Initialize
 * must be called before SetUserId or LogEvent, because both use the instance it fetches and would
 * throw a NullReferenceException while it is null.
 */
using Android.App;
using Microsoft.Xna.Framework;

namespace MatchWords.Analytics
{
    internal sealed class FirebaseAnalyticsProvider
    {
        private Firebase.Analytics.FirebaseAnalytics _instance;

        internal FirebaseAnalyticsProvider()
        {
        }

        private Activity Context
        {
            get
            {
                return Game.Activity;
            }
        }

        public void Initialize()
        {
            _instance = Firebase.Analytics.FirebaseAnalytics.GetInstance(Context);
        }

        public void SetUserId(string userId)
        {
            _instance.SetUserId(userId);
        }

        public void LogEvent(FirebaseAnalyticsEvent e)
        {
            _instance.LogEvent(e.Name, e.Bundle);
        }
    }
}
