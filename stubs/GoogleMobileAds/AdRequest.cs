// Stand-in for Google Mobile Ads' AdRequest, AdSize, AdError and the callback base classes.
using Android.Content;
using Android.Gms.Ads.Rewarded;

namespace Android.Gms.Ads
{
    public sealed class AdRequest
    {
        private AdRequest()
        {
        }

        public sealed class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public sealed class AdSize
    {
        private AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width and height in density-independent pixels.</summary>
        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The standard banner height of 50 dp across the width asked for.
        /// </summary>
        public static AdSize GetPortraitAnchoredAdaptiveBannerAdSize(Context context, int width)
        {
            // Google Mobile Ads works the height out from the device's screen, so it can exceed 50
            // dp; this stub always gives 50.
            return new AdSize(width, 50);
        }
    }

    public class AdError
    {
        public AdError(int code, string message, string domain)
        {
            Code = code;
            Message = message;
            Domain = domain;
        }

        public int Code { get; }

        public string Message { get; }

        public string Domain { get; }

        public override string ToString()
        {
            // Google Mobile Ads writes an error as JSON; this stub writes domain, code and message
            // on one line.
            return $"{Domain} {Code}: {Message}";
        }
    }

    public class LoadAdError : AdError
    {
        public LoadAdError(int code, string message, string domain) : base(code, message, domain)
        {
        }
    }

    public abstract class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError error)
        {
        }
    }

    public abstract class FullScreenContentCallback
    {
        public virtual void OnAdShowedFullScreenContent()
        {
        }

        public virtual void OnAdImpression()
        {
        }

        public virtual void OnAdDismissedFullScreenContent()
        {
        }

        public virtual void OnAdFailedToShowFullScreenContent(AdError error)
        {
        }
    }

    public interface IOnUserEarnedRewardListener
    {
        void OnUserEarnedReward(IRewardItem rewardItem);
    }
}

namespace Android.Gms.Ads.Rewarded
{
    public interface IRewardItem
    {
        int Amount { get; }

        string Type { get; }
    }
}

namespace Android.Gms.Ads.Hack
{
    public abstract class InterstitialAdLoadCallback
    {
        public virtual void OnAdLoaded(Android.Gms.Ads.Interstitial.InterstitialAd interstitialAd)
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError loadAdError)
        {
        }
    }

    public abstract class RewardedAdLoadCallback
    {
        public virtual void OnAdLoaded(Android.Gms.Ads.Rewarded.RewardedAd rewardedAd)
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError loadAdError)
        {
        }
    }
}
