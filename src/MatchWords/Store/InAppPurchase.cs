using Android.BillingClient.Api;

namespace MatchWords.Store
{
    /// <summary>
    /// A validated purchase handed to the purchase callback. Only single-product purchases get
    /// here, so the product id is the purchase's only SKU.
    /// </summary>
    public sealed class InAppPurchase
    {
        internal InAppPurchase(Purchase purchase)
        {
            ProductId = purchase.Skus[0];
        }

        public string ProductId { get; }
    }
}
