/*
 * Ad provider contract with async initialization and a mute setting, covering interstitial,
 * rewarded and banner ads, each with a load call and its own status-change event.
 */
using System;
using System.Threading.Tasks;

namespace MatchWords.ViewModel
{
    interface IAdProvider
    {
        Task<bool> InitializeAsync();
        
        void LoadInterstitialAd();
        bool CanShowInterstitialAd { get; }
        Task<bool> ShowInterstitialAdAsync();
        event EventHandler<AdEventArgs> InterstitialAdStatusChanged;

        void LoadRewardedAd();
        bool CanShowRewardedAd { get; }
        Task<bool> ShowRewardedAdAsync();
        event EventHandler<AdEventArgs> RewardedAdStatusChanged;

        /// <summary>
        /// Banners have an unload call but no show call or readiness flag.
        /// </summary>
        void LoadBannerAd();
        void UnloadBannerAd();
        event EventHandler<AdEventArgs> BannerAdStatusChanged;

        bool IsMuted { get; set; }
    }
}
