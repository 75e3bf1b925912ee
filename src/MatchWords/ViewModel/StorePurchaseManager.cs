/*
 * Registers the catalogue's product ids with InAppPurchaseManager and grants each purchase
 * reported back. Hint packs pass their hint count to PlayerStatistics.AddValue, and the remove-ads
 * product turns ads off. Unrecognised purchases are logged and ignored.
 */
using NorreTo.Diagnostics;
using MatchWords.Analytics;
using MatchWords.Model;
using MatchWords.Store;

namespace MatchWords.ViewModel
{
    internal sealed class StorePurchaseManager
    {
        internal static readonly StorePurchaseManager Instance = new StorePurchaseManager();

        readonly object _syncObject = new object();

        StorePurchaseManager()
        {
        }

        internal void Initialize()
        {
            InAppPurchaseManager.Instance.Initialize(StoreProductInfo.GetConsumableProductIds(), StoreProductInfo.GetDurableProductIds(), OnProductPurchased);
        }

        private void OnProductPurchased(InAppPurchase purchase)
        {
            if (purchase == null || !StoreProductInfo.TryGetStoreItem(purchase.ProductId, out var item))
            {
                Trace.Write("Unknown SKU");
                return;
            }

            // The lock makes checking and setting IsRemoveAdsPurchased one step, so concurrent
            // callbacks unload the banner only once.
            lock (_syncObject)
            {
                if (item.HintCount > 0)
                {
                    PlayerStatistics.AddValue(PlayerStatistics.Device, item.HintCount, null);
                }

                if (item.DoRemoveAds)
                {
                    if (!Settings.Instance.IsRemoveAdsPurchased)
                    {
                        Settings.Instance.IsRemoveAdsPurchased = true;
                        AdManager.Instance.UnloadBannerAd();
                    }
                }
            }

            // Runs for every recognised purchase, outside the lock.
            PlayerStatistics.AddValue(PlayerStatistics.Device, null, 1);

            if (item.HintCount > 0)
            {
                // Only hint products are reported to analytics.
                AnalyticsManager.Instance.EarnVirtualCurrency(VirtualCurrencyName.Hints, item.HintCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }
        }
    }
}
