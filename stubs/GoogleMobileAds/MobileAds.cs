// Stand-in for Google Mobile Ads' MobileAds: initialization completes at once, with no adapters.
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads.Initialization;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static bool IsAppMuted { get; private set; }

        public static void SetAppMuted(bool muted)
        {
            IsAppMuted = muted;
        }

        public static void Initialize(Context context, IOnInitializationCompleteListener listener)
        {
            // The context is ignored here, while the SDK uses it to start.
            listener.OnInitializationComplete(new InitializationStatus());
        }

        private sealed class InitializationStatus : IInitializationStatus
        {
            public IDictionary<string, IAdapterStatus> AdapterStatusMap { get; } = new Dictionary<string, IAdapterStatus>();
        }
    }
}
