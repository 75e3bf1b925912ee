// Stand-in for Google Play Billing's listener interfaces.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
    /// <summary>
    /// Callbacks the billing client uses to report setup, purchases, product details, consumes and
    /// acknowledgements.
    /// </summary>
    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);

        void OnBillingServiceDisconnected();
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails> skuDetailsList);
    }

    public interface IConsumeResponseListener
    {
        void OnConsumeResponse(BillingResult result, string purchaseToken);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult result);
    }
}
