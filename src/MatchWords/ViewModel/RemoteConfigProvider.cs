using System;
using System.Collections.Generic;
using Android.Gms.Tasks;
using Firebase.RemoteConfig;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Supplies the settings a remote configuration may change: the first ad level, the pacing of
    /// interstitials and the onboarding option. They are fetched from Firebase Remote Config,
    /// which answers the game's defaults for the values it does not set.
    /// </summary>
    internal sealed class RemoteConfigProvider
    {
        public static readonly RemoteConfigProvider Instance = new RemoteConfigProvider();

        const string FirstAdLevelKey = "first_ad_level";
        const string InterstitialPacingIntervalKey = "interstitial_pacing_interval_seconds";
        const string OnboardingOptionKey = "onboarding_option";

        readonly FirebaseRemoteConfig _remoteConfig = FirebaseRemoteConfig.Instance;

        RemoteConfigProvider()
        {
            _remoteConfig.SetDefaultsAsync(new Dictionary<string, Java.Lang.Object>
            {
                { FirstAdLevelKey, Settings.FirstAdLevelDefaultValue },
                { InterstitialPacingIntervalKey, (long)Settings.InterstitialPacingIntervalDefaultValue.TotalSeconds },
                { OnboardingOptionKey, OnboardingOption.Default },
            });
        }

        /// <summary>
        /// Starts a fetch; the settings take its values when it completes. Returns whether they
        /// hold the values of a completed fetch.
        /// </summary>
        public bool TryUpdateSettings()
        {
            _remoteConfig.FetchAndActivate().AddOnCompleteListener(new FetchCompleteListener(this));
            return Settings.Instance.HasFetchedRemoteConfig;
        }

        void ApplySettings()
        {
            var settings = Settings.Instance;
            settings.FirstAdLevel = (int)_remoteConfig.GetLong(FirstAdLevelKey);
            settings.InterstitialPacingInterval = TimeSpan.FromSeconds(_remoteConfig.GetLong(InterstitialPacingIntervalKey));
            settings.OnboardingOption = (int)_remoteConfig.GetLong(OnboardingOptionKey);
            settings.HasFetchedRemoteConfig = true;
        }

        private sealed class FetchCompleteListener : Java.Lang.Object, IOnCompleteListener
        {
            private readonly RemoteConfigProvider _provider;

            internal FetchCompleteListener(RemoteConfigProvider provider)
            {
                _provider = provider;
            }

            public void OnComplete(Task task)
            {
                if (task.IsSuccessful)
                {
                    _provider.ApplySettings();
                }
            }
        }
    }
}
