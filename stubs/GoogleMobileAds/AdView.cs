// Stand-in for Google Mobile Ads' AdView: a banner view that loads with no picture.
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads
{
    public sealed class AdView : Android.Views.View
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdListener AdListener { get; set; }

        public string AdUnitId { get; set; }

        public AdSize AdSize { get; set; }

        /// <summary>
        /// Reports the banner loaded on the main thread after the caller's current work.
        /// </summary>
        public void LoadAd(AdRequest adRequest)
        {
            AdListener listener = AdListener;
            new Handler(Looper.MainLooper).Post(() => listener?.OnAdLoaded());
        }

        public void Pause()
        {
        }

        public void Destroy()
        {
        }
    }
}
