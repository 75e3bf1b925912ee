/*
 * Wraps one IAdProvider in a singleton that the game asks whether interstitial, rewarded and
 * banner ads may be loaded or shown. InitializeAsync stores the provider, subscribes to its three
 * status events and initializes it. Until then, load calls do nothing and both show checks report
 * false. Each provider status event becomes a stored status string and is reported through
 * StatusChanged. Settings and player statistics decide which ad kinds are enabled, and
 * interstitials are also paced by a time that is set after each successful show.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using MatchWords.View;

namespace MatchWords.ViewModel
{
    internal sealed class AdManager
    {
        public static readonly AdManager Instance = new AdManager();

        IAdProvider _provider;
        bool _initialized;
        /// <summary>
        /// Earliest UTC time an interstitial may be shown again. Initialization sets it to now, and
        /// a successful show moves it forward by the pacing interval.
        /// </summary>
        DateTime _nextInterstitialShowTime;
        private bool _isMuted;

        private AdManager()
        {
            InterstitialAdStatus = AdState.Uninitialized.ToString();
            RewardedAdStatus = AdState.Uninitialized.ToString();
            BannerAdStatus = AdState.Uninitialized.ToString();
        }

        public event EventHandler StatusChanged;

        public bool IsInitialized => _initialized;

        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                _isMuted = value;
                if (_provider != null)
                {
                    _provider.IsMuted = value;
                }
            }
        }

        public async Task InitializeAsync(IAdProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            _provider = provider;
            // The handlers are attached before the provider initializes, so status changes raised
            // during initialization are also captured.
            provider.InterstitialAdStatusChanged += Provider_InterstitialAdStatusChanged;
            provider.RewardedAdStatusChanged += Provider_RewardedAdStatusChanged;
            provider.BannerAdStatusChanged += Provider_BannerAdStatusChanged;

            await EnsureInitializeAsync();

            // Applied after initialization so that a mute value chosen before any provider existed
            // reaches the provider.
            provider.IsMuted = _isMuted;

            if (IsBannerAdEnabled)
            {
                LoadBannerAd();
            }
        }

        private async Task<bool> EnsureInitializeAsync()
        {
            // If provider initialization returns false, _initialized stays false and the next load
            // call tries again. Each attempt also raises StatusChanged.
            if (!_initialized)
            {
                _initialized = await _provider.InitializeAsync();
                _nextInterstitialShowTime = DateTime.UtcNow;
                OnStatusChanged();
            }
            return _initialized;
        }

        private void OnStatusChanged()
        {
            // Fire-and-forget: the event is raised in a continuation of ContinueOnGameThreadAsync
            // that runs whether or not that task succeeded. ExecuteSynchronously runs it on the
            // thread that completed the task.
            _ = GameMain.Instance.ContinueOnGameThreadAsync()
                .ContinueWith(result => StatusChanged?.Invoke(this, EventArgs.Empty), TaskContinuationOptions.ExecuteSynchronously);
        }

        public void LoadInterstitialAd()
        {
            if (_provider == null)
            {
                return;
            }
            _ = EnsureInitializeAsync().ContinueWith(result =>
            {
                // IsCompletedSuccessfully excludes only a faulted or cancelled initialization, so
                // a provider whose initialization returned false still receives the load request.
                if (result.IsCompletedSuccessfully)
                {
                    _provider.LoadInterstitialAd();
                }
            });
        }

        /// <summary>
        /// Example: with a pacing interval of 90 seconds, a show at time t suppresses interstitials
        /// until t plus 90 seconds.
        /// </summary>
        bool IsInterstitialAdSuppressed => DateTime.UtcNow < _nextInterstitialShowTime;

        public void ClearInterstitialAdSuppression()
        {
            _nextInterstitialShowTime = DateTime.UtcNow;
        }

        public bool CanShowInterstitialAd
        {
            get
            {
                // IsInitialized is checked first and can only be true once a provider is stored,
                // so _provider is never dereferenced before a provider exists.
                if (!IsInitialized || !IsInterstitialAdEnabled || IsInterstitialAdSuppressed)
                {
                    return false;
                }
                return _provider.CanShowInterstitialAd;
            }
        }

        public async Task<bool> ShowInterstitialAdAsync()
        {
            if (!CanShowInterstitialAd)
            {
                return false;
            }
            var result = await _provider.ShowInterstitialAdAsync();
            // Pacing starts only after a successful show, so a failed show leaves interstitials
            // available at once.
            if (result)
            {
                _nextInterstitialShowTime = DateTime.UtcNow + Settings.Instance.InterstitialPacingInterval;
            }
            await GameMain.Instance.ContinueOnGameThreadAsync();
            return result;
        }

        public string InterstitialAdStatus { get; private set; }
        private void Provider_InterstitialAdStatusChanged(object sender, AdEventArgs e)
        {
            InterstitialAdStatus = e.ToString();
            OnStatusChanged();
        }

        public void LoadRewardedAd()
        {
            if (_provider == null)
            {
                return;
            }
            _ = EnsureInitializeAsync().ContinueWith(result =>
            {
                if (result.IsCompletedSuccessfully)
                {
                    _provider.LoadRewardedAd();
                }
            });
        }

        public bool CanShowRewardedAd
        {
            get
            {
                if (!IsInitialized || !IsRewardedAdEnabled)
                {
                    return false;
                }
                return _provider.CanShowRewardedAd;
            }
        }

        public async Task<bool> ShowRewardedAdAsync()
        {
            if (!CanShowRewardedAd)
            {
                return false;
            }
            var result = await _provider.ShowRewardedAdAsync();
            await GameMain.Instance.ContinueOnGameThreadAsync();
            return result;
        }

        public string RewardedAdStatus { get; private set; }
        private void Provider_RewardedAdStatusChanged(object sender, AdEventArgs e)
        {
            RewardedAdStatus = e.ToString();
            OnStatusChanged();
        }

        public void LoadBannerAd()
        {
            _provider?.LoadBannerAd();
        }

        public void UnloadBannerAd()
        {
            _provider?.UnloadBannerAd();
        }

        public string BannerAdStatus { get; private set; }
        private void Provider_BannerAdStatusChanged(object sender, AdEventArgs e)
        {
            BannerAdStatus = e.ToString();
            OnStatusChanged();
        }

        public bool IsInterstitialAdEnabled
        {
            get
            {
                // A set override decides on its own. An override of false enables ads even after
                // Remove Ads was purchased.
                if (Settings.Instance.IsRemoveAdsPurchasedOverride.HasValue)
                {
                    return !Settings.Instance.IsRemoveAdsPurchasedOverride.Value;
                }
                // Example: with FirstAdLevel 5, a player on level 7 with 2 star quota days gets
                // banners but no interstitials until StarQuotaDays reaches 3.
                return !Settings.Instance.IsRemoveAdsPurchased && PlayerStatistics.Shared.LevelNumber >= Settings.Instance.FirstAdLevel && PlayerStatistics.Shared.StarQuotaDays >= 3;
            }
        }

        public bool IsRewardedAdEnabled
        {
            get
            {
                // Rewarded ads stay enabled regardless of the Remove Ads purchase or any override.
                return true;
            }
        }

        public bool IsBannerAdEnabled
        {
            get
            {
                if (Settings.Instance.IsRemoveAdsPurchasedOverride.HasValue)
                {
                    return !Settings.Instance.IsRemoveAdsPurchasedOverride.Value;
                }
                return !Settings.Instance.IsRemoveAdsPurchased && PlayerStatistics.Shared.LevelNumber >= Settings.Instance.FirstAdLevel;
            }
        }

        public readonly bool IsBannerOnTop = false;
    }
}
