// Stand-in for Google Play Billing's BillingClient: connects at once and answers unpaid.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    /// <summary>
    /// Connects at once and answers unpaid: product queries give plain details for the ids asked,
    /// purchase queries give only what a test put in with <see cref="PutTestPurchase"/>, and a
    /// purchase flow ends with the user canceling it.
    /// </summary>
    public sealed class BillingClient : Java.Lang.Object
    {
        private static readonly List<Purchase> _purchases = new List<Purchase>();

        private readonly IPurchasesUpdatedListener _purchasesUpdatedListener;

        private BillingClient(IPurchasesUpdatedListener purchasesUpdatedListener)
        {
            _purchasesUpdatedListener = purchasesUpdatedListener;
        }

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context)
        {
            return new Builder();
        }

        /// <summary>
        /// Test hook: the only way a purchase gets into the stand-in. It is then owned until it is
        /// consumed.
        /// </summary>
        public static void PutTestPurchase(Purchase purchase)
        {
            lock (_purchases)
            {
                _purchases.Add(purchase);
            }
        }

        public void StartConnection(IBillingClientStateListener listener)
        {
            IsReady = true;
            listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
        }

        public void EndConnection()
        {
            IsReady = false;
        }

        public Purchase.PurchasesResult QueryPurchases(string skuType)
        {
            lock (_purchases)
            {
                return new Purchase.PurchasesResult(new List<Purchase>(_purchases));
            }
        }

        public void QuerySkuDetails(SkuDetailsParams skuDetailsParams, ISkuDetailsResponseListener listener)
        {
            List<SkuDetails> skuDetailsList = new List<SkuDetails>();
            foreach (string sku in skuDetailsParams.Skus)
            {
                skuDetailsList.Add(new SkuDetails(sku));
            }

            listener.OnSkuDetailsResponse(new BillingResult(BillingResponseCode.Ok), skuDetailsList);
        }

        /// <summary>
        /// No payment sheet exists here: the flow starts and ends as if the user closed it.
        /// </summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
        {
            _purchasesUpdatedListener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCanceled, "No payment here"), null);
            return new BillingResult(BillingResponseCode.Ok);
        }

        public void Consume(ConsumeParams consumeParams, IConsumeResponseListener listener)
        {
            Purchase purchase = Find(consumeParams.PurchaseToken);
            lock (_purchases)
            {
                _purchases.Remove(purchase);
            }

            listener.OnConsumeResponse(GetOwnedResult(purchase), consumeParams.PurchaseToken);
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener)
        {
            Purchase purchase = Find(acknowledgeParams.PurchaseToken);
            if (purchase != null)
                purchase.IsAcknowledged = true;

            listener.OnAcknowledgePurchaseResponse(GetOwnedResult(purchase));
        }

        private static Purchase Find(string purchaseToken)
        {
            lock (_purchases)
            {
                return _purchases.Find(purchase => purchase.PurchaseToken == purchaseToken);
            }
        }

        private static BillingResult GetOwnedResult(Purchase purchase)
        {
            return purchase != null ? new BillingResult(BillingResponseCode.Ok) : new BillingResult(BillingResponseCode.ItemNotOwned, "Not owned");
        }

        public sealed class Builder
        {
            private IPurchasesUpdatedListener _listener;

            internal Builder()
            {
            }

            public Builder EnablePendingPurchases()
            {
                return this;
            }

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _listener = listener;
                return this;
            }

            public BillingClient Build()
            {
                return new BillingClient(_listener);
            }
        }

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }
    }
}
