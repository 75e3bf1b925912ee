using System;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Supplies the settings a remote configuration may change: the first ad level, the pacing of
    /// interstitials and the onboarding option. No remote source is reachable, so it applies the
    /// game's defaults.
    /// </summary>
    internal sealed class RemoteConfigProvider
    {
        public static readonly RemoteConfigProvider Instance = new RemoteConfigProvider();

        RemoteConfigProvider()
        {
        }

        public bool TryUpdateSettings()
        {
            var settings = Settings.Instance;
            settings.FirstAdLevel = Settings.FirstAdLevelDefaultValue;
            settings.InterstitialPacingInterval = Settings.InterstitialPacingIntervalDefaultValue;
            settings.OnboardingOption = OnboardingOption.Default;
            settings.HasFetchedRemoteConfig = true;
            return true;
        }
    }
}
