/*
 * A developer menu whose buttons call AdManager's load, show and unload methods and cycle a
 * remove-ads override in Settings. Captions report state: UpdateView writes the override state and
 * AdManager's status strings, and runs on navigation and on every StatusChanged event. The
 * subscription is made in Load and removed in Unload, so the singleton manager does not keep
 * calling into an unloaded scene.
 */
using System;
using NorreTo.Game;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents a test menu screen for developers.
    /// </summary>
    public sealed class DeveloperAdTestScene : MenuScene<bool>
    {
        private TextButton? _overrideAdsButton;
        private TextButton? _loadRewardedAdButton;
        private TextButton? _showRewardedAdButton;
        private TextButton? _loadInterstitialAdButton;
        private TextButton? _loadBannerAdButton;
        private TextButton? _showInterstitialAdButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperAdTestScene"/> class.
        /// </summary>
        public DeveloperAdTestScene(GameBase game) : base(game) { }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            // Buttons given string.Empty are the ones whose Caption is later rewritten; the
            // buttons given null never get a caption.
            _overrideAdsButton = AddButton("OVERRIDE ADS", string.Empty, null, ToggleAdsOverride);
            AddButton("REQUEST TRACKING", null, null, RequestAdTracking);
            _loadRewardedAdButton = AddButton("LOAD REWARDED", string.Empty, null, LoadRewardedAd);
            _showRewardedAdButton = AddButton("SHOW REWARDED", string.Empty, null, ShowRewardedAd);
            _loadInterstitialAdButton = AddButton("LOAD INTERSTITIAL", string.Empty, null, LoadInterstitialAd);
            _showInterstitialAdButton = AddButton("SHOW INTERSTITIAL", string.Empty, null, ShowInterstitialAd);
            _loadBannerAdButton = AddButton("LOAD BANNER", string.Empty, null, LoadBannerAd);
            AddButton("UNLOAD BANNER", null, null, UnloadBannerAd);

            AdManager.Instance.StatusChanged += AdManager_StatusChanged;
        }

        /// <inheritdoc/>
        public override void Unload()
        {
            base.Unload();
            AdManager.Instance.StatusChanged -= AdManager_StatusChanged;
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UpdateView();
        }

        private void AdManager_StatusChanged(object? sender, EventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Three states: no override shows DEFAULT, true shows DISABLED and false shows
            // ENABLED.
            if (Settings.Instance.IsRemoveAdsPurchasedOverride.HasValue)
            {
                if (Settings.Instance.IsRemoveAdsPurchasedOverride.Value)
                {
                    _overrideAdsButton!.Caption = "DISABLED";
                }
                else
                {
                    _overrideAdsButton!.Caption = "ENABLED";
                }
            }
            else
            {
                _overrideAdsButton!.Caption = "DEFAULT";
            }
            // AdManager's status strings are shown as they are on the matching load buttons; the
            // show buttons get their captions from their own handlers.
            _loadRewardedAdButton!.Caption = AdManager.Instance.RewardedAdStatus;
            _loadInterstitialAdButton!.Caption = AdManager.Instance.InterstitialAdStatus;
            _loadBannerAdButton!.Caption = AdManager.Instance.BannerAdStatus;
        }

        private void LoadRewardedAd()
        {
            AdManager.Instance.LoadRewardedAd();
        }

        private async void ShowRewardedAd()
        {
            // The caption records whether the awaited rewarded ad reported a reward.
            if (await AdManager.Instance.ShowRewardedAdAsync())
                _showRewardedAdButton!.Caption = "REWARDED";
            else
                _showRewardedAdButton!.Caption = "NOT REWARDED";
        }

        private void LoadInterstitialAd()
        {
            AdManager.Instance.LoadInterstitialAd();
        }

        private async void ShowInterstitialAd()
        {
            // When interstitials are not enabled, the ad is not shown and the caption just reads
            // Disabled.
            if (AdManager.Instance.IsInterstitialAdEnabled)
            {
                _showInterstitialAdButton!.Caption = "Showing...";
                UpdateView();
                // Suppression is cleared right before each test show.
                AdManager.Instance.ClearInterstitialAdSuppression();
                await AdManager.Instance.ShowInterstitialAdAsync();
                // The caption is blanked only after the awaited show completes.
                _showInterstitialAdButton!.Caption = string.Empty;
                UpdateView();
            }
            else
            {
                _showInterstitialAdButton!.Caption = "Disabled";
                UpdateView();
            }
        }

        private void LoadBannerAd()
        {
            AdManager.Instance.LoadBannerAd();
        }

        private void UnloadBannerAd()
        {
            AdManager.Instance.UnloadBannerAd();
        }

        private void RequestAdTracking()
        {
        }

        private void ToggleAdsOverride()
        {
            // Each press moves the override one step through null, true, false and back to null,
            // so the caption goes DEFAULT, DISABLED, ENABLED, DEFAULT.
            if (Settings.Instance.IsRemoveAdsPurchasedOverride.HasValue)
            {
                if (Settings.Instance.IsRemoveAdsPurchasedOverride.Value)
                {
                    Settings.Instance.IsRemoveAdsPurchasedOverride = false;
                }
                else
                {
                    Settings.Instance.IsRemoveAdsPurchasedOverride = null;
                }
            }
            else
            {
                Settings.Instance.IsRemoveAdsPurchasedOverride = true;
            }
            UpdateView();
        }
    }
}
