// Stand-in for Google Mobile Ads' RewardedAd: loads at once; shows no picture, grants its reward, then closes.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads.Rewarded
{
    public sealed class RewardedAd
    {
        private RewardedAd()
        {
        }

        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        public static void Load(Context context, string adUnitId, AdRequest adRequest, Android.Gms.Ads.Hack.RewardedAdLoadCallback callback)
        {
            callback.OnAdLoaded(new RewardedAd());
        }

        public void SetImmersiveMode(bool immersiveMode)
        {
        }

        /// <summary>
        /// As if watched to the end: the reward comes before the ad closes, on the main thread after
        /// the caller's current work.
        /// </summary>
        public void Show(Activity activity, IOnUserEarnedRewardListener listener)
        {
            FullScreenContentCallback callback = FullScreenContentCallback;
            new Handler(Looper.MainLooper).Post(() =>
            {
                callback?.OnAdShowedFullScreenContent();
                callback?.OnAdImpression();
                listener.OnUserEarnedReward(new RewardItem());
                callback?.OnAdDismissedFullScreenContent();
            });
        }

        private sealed class RewardItem : IRewardItem
        {
            public int Amount => 1;

            public string Type => "reward";
        }
    }
}
