using System;
using Android.BillingClient.Api;

namespace MatchWords.Store
{
    /// <summary>
    /// Product with display price. The SKU details are kept only when built from the store, because
    /// a purchase flow needs them.
    /// </summary>
    public sealed class InAppPurchaseProduct
    {
        internal InAppPurchaseProduct(SkuDetails skuDetails)
        {
            if (skuDetails == null)
                throw new ArgumentNullException("skuDetails");

            SkuDetails = skuDetails;
            ProductId = skuDetails.Sku;
            Price = GetLocalizedPrice(skuDetails);
        }

        /// <summary>
        /// This constructor leaves SkuDetails null, so the product cannot be passed to
        /// PurchaseProductAsync.
        /// </summary>
        internal InAppPurchaseProduct(string productId, string price)
        {
            ProductId = productId;
            Price = price;
        }

        internal SkuDetails SkuDetails { get; }

        public string ProductId { get; }

        public string Price { get; }

        private static string GetLocalizedPrice(SkuDetails skuDetails)
        {
            // The Android BillingClient lets you get localized prices for products via
            // SkuDetails.Price. However, it seems that the value returned sometimes
            // contains just the currency code without the currency symbol. So I'm
            // getting the value myself from PriceCurrencyCode + PriceAmountMicros.
            // (see https://github.com/xamarin/AndroidComponents/issues/240)
            // They may be fixed at some point, but it doesn't hurt to be safe.
            string price;
            if (skuDetails.Price.IndexOfAny(InAppPurchaseManager.SupportedCurrencySymbols) >= 0)
            {
                price = skuDetails.Price;
            }
            else
            {
                // Example: code "EUR" and 1990000 micros give "EUR 1.99". N2 applies the current
                // culture's group and decimal separators.
                price = $"{skuDetails.PriceCurrencyCode} {skuDetails.PriceAmountMicros / 1000000.0:N2}";
            }

            return price;
        }
    }
}
