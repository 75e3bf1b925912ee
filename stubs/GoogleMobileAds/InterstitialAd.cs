// Stand-in for Google Mobile Ads' InterstitialAd: loads at once; shows no picture and closes.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads.Interstitial
{
    public sealed class InterstitialAd
    {
        private InterstitialAd()
        {
        }

        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        public static void Load(Context context, string adUnitId, AdRequest adRequest, Android.Gms.Ads.Hack.InterstitialAdLoadCallback callback)
        {
            callback.OnAdLoaded(new InterstitialAd());
        }

        public void SetImmersiveMode(bool immersiveMode)
        {
        }

        /// <summary>
        /// The ad is shown and closed on the main thread after the caller's current work, as a
        /// person closing it at once would.
        /// </summary>
        public void Show(Activity activity)
        {
            FullScreenContentCallback callback = FullScreenContentCallback;
            new Handler(Looper.MainLooper).Post(() =>
            {
                callback?.OnAdShowedFullScreenContent();
                callback?.OnAdImpression();
                callback?.OnAdDismissedFullScreenContent();
            });
        }
    }
}
