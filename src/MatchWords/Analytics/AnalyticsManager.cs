/*
 * Routes game analytics calls to Firebase and, for level start and end only, to an optional second
 * provider. Initialize must run first: it stores and initializes both providers, and until then
 * the null-conditional calls turn every logging method into a no-op rather than a crash. Each
 * public method builds one named FirebaseAnalyticsEvent, fills its parameters by chaining
 * SetParameter, and hands it to the Firebase provider. Level events turn an AnalyticsLevel into a
 * name through GetLevelName, so Firebase gets a derived string while the alternate provider
 * receives the level object itself.
 */
using System;
using System.Runtime.CompilerServices;

namespace MatchWords.Analytics
{
    /// <summary>
    /// Immutable pair identifying a level for analytics; GetLevelName reads both values for Default
    /// levels but only the category for Daily ones.
    /// </summary>
    internal sealed class AnalyticsLevel
    {
        public AnalyticsLevel(LevelCategory category, int number)
        {
            LevelCategory = category;
            LevelNumber = number;
        }

        public LevelCategory LevelCategory { get; }

        public int LevelNumber { get; }
    }

    internal sealed class AnalyticsManager
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps callers from creating others, so
        /// all provider state lives here.
        /// </summary>
        public static readonly AnalyticsManager Instance = new AnalyticsManager();

        private FirebaseAnalyticsProvider _firebaseProvider;
        private IAnalyticsProvider _alternateAnalyticsProvider;

        private AnalyticsManager()
        {
        }

        /// <summary>
        /// Firebase is required and is initialized before the alternate provider; a null alternate
        /// is allowed and leaves level events Firebase-only. Calling this again replaces both
        /// providers.
        /// </summary>
        public void Initialize(FirebaseAnalyticsProvider firebaseProvider, IAnalyticsProvider alternateAnalyticsProvider = null)
        {
            if (firebaseProvider == null)
                throw new ArgumentNullException("firebaseProvider");

            _firebaseProvider = firebaseProvider;
            firebaseProvider.Initialize();

            _alternateAnalyticsProvider = alternateAnalyticsProvider;
            if (alternateAnalyticsProvider != null)
                alternateAnalyticsProvider.Initialize();
        }

        public void SetUserId(string userId)
        {
            // Only Firebase receives the user id; before Initialize this does nothing.
            _firebaseProvider?.SetUserId(userId);
        }

        public void NavigateTo(string screenName)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Event#SCREEN_VIEW
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("screen_view")
                .SetParameter("screen_class", screenName)
                .SetParameter("screen_name", screenName));
        }

        public void StartLevel(AnalyticsLevel level)
        {
            if (!ShouldLogEvent)
                return;

            // The level name is computed before either provider is called, so an unsupported
            // category throws NotSupportedException and neither provider logs the start.
            _firebaseProvider?.LogEvent(new FirebaseAnalyticsEvent("level_start").SetParameter("level_name", GetLevelName(level)));

            _alternateAnalyticsProvider?.StartLevel(level);
        }

        public void EndLevel(AnalyticsLevel level, bool success)
        {
            if (!ShouldLogEvent)
                return;

            // The int 1 or 0 picks the long overload of SetParameter, so success is stored as a
            // number, not a string.
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("level_end")
                .SetParameter("level_name", GetLevelName(level))
                .SetParameter("success", success ? 1 : 0));

            _alternateAnalyticsProvider?.EndLevel(level, success);
        }

        public void LevelUp(long level)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Event#LEVEL_UP
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("level_up")
                .SetParameter("level", level));
        }

        public void PostScore(long score)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Event#POST_SCORE
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("post_score")
                .SetParameter("score", score));
        }

        /// <summary>
        /// The two parameter objects convert implicitly to their string names and land in the
        /// string overload; a null one becomes null there, and SetParameter throws
        /// ArgumentNullException. A null sourceName throws the same way.
        /// </summary>
        public void EarnVirtualCurrency(VirtualCurrencyName virtualCurrencyName, int amount, SourceCategory sourceCategory, string sourceName)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Param#VIRTUAL_CURRENCY_NAME
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("earn_virtual_currency")
                .SetParameter("virtual_currency_name", virtualCurrencyName)
                .SetParameter("value", amount)
                .SetParameter("source_category", sourceCategory)
                .SetParameter("source_name", sourceName));
        }

        public void SpendVirtualCurrency(VirtualCurrencyName virtualCurrencyName, int amount)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Event#SPEND_VIRTUAL_CURRENCY
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("spend_virtual_currency")
                .SetParameter("virtual_currency_name", virtualCurrencyName)
                .SetParameter("value", amount));
        }

        /// <summary>
        /// Logs under a custom event name rather than a standard Firebase one; the configuration
        /// number goes in the value parameter.
        /// </summary>
        public void TriggerOnboarding(int onboardingConfiguration)
        {
            if (!ShouldLogEvent)
                return;

            // see https://developer.android.com/reference/com/google/firebase/analytics/FirebaseAnalytics.Event#TUTORIAL_BEGIN
            _firebaseProvider?.LogEvent(
                new FirebaseAnalyticsEvent("trigger_onboarding")
                .SetParameter("value", onboardingConfiguration));
        }

        /// <summary>
        /// Example: Default with LevelNumber 7 gives "level7", and any Daily level gives "daily"
        /// regardless of its number. Formatting through the invariant culture keeps the digits the
        /// same on every device locale. Any other category throws.
        /// </summary>
        private string GetLevelName(AnalyticsLevel level)
        {
            string name;

            if (level.LevelCategory == LevelCategory.Default)
            {
                FormattableString levelNameFormat = $"level{level.LevelNumber}";
                name = FormattableString.Invariant(levelNameFormat);
            }
            else if (level.LevelCategory == LevelCategory.Daily)
            {
                name = "daily";
            }
            else
            {
                throw new NotSupportedException("level");
            }

            return name;
        }

        /// <summary>
        /// Returns true, so the early returns at the top of the logging methods never skip an
        /// event.
        /// </summary>
        private bool ShouldLogEvent
        {
            get
            {
                return true;
            }
        }
    }
}
