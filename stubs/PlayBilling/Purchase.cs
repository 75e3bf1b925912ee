// Stand-in for Google Play Billing's Purchase: read from its original JSON, kept with its signature.
using System.Collections.Generic;
using System.Text.Json;

namespace Android.BillingClient.Api
{
    public enum PurchaseState
    {
        UnspecifiedState = 0,
        Purchased = 1,
        Pending = 2
    }

    public sealed class Purchase
    {
        /// <summary>
        /// Reads "productIds" (or "productId"), "purchaseToken", "orderId", "purchaseState" (0 is
        /// purchased, 4 pending) and "acknowledged" from the JSON.
        /// </summary>
        public Purchase(string originalJson, string signature)
        {
            OriginalJson = originalJson;
            Signature = signature;

            List<string> skus = new List<string>();
            using (JsonDocument document = JsonDocument.Parse(originalJson))
            {
                JsonElement root = document.RootElement;
                if (root.TryGetProperty("productIds", out JsonElement productIds))
                {
                    foreach (JsonElement productId in productIds.EnumerateArray())
                        skus.Add(productId.GetString());
                }
                else if (root.TryGetProperty("productId", out JsonElement productId))
                {
                    skus.Add(productId.GetString());
                }

                PurchaseToken = root.TryGetProperty("purchaseToken", out JsonElement token) ? token.GetString() : null;
                OrderId = root.TryGetProperty("orderId", out JsonElement orderId) ? orderId.GetString() : null;
                int state = root.TryGetProperty("purchaseState", out JsonElement stateElement) ? stateElement.GetInt32() : -1;
                PurchaseState = state == 0 ? PurchaseState.Purchased : state == 4 ? PurchaseState.Pending : PurchaseState.UnspecifiedState;
                IsAcknowledged = root.TryGetProperty("acknowledged", out JsonElement acknowledged) && acknowledged.GetBoolean();
            }

            Skus = skus;
        }

        public string OriginalJson { get; }

        public string Signature { get; }

        public IList<string> Skus { get; }

        public PurchaseState PurchaseState { get; }

        public string PurchaseToken { get; }

        public string OrderId { get; }

        /// <summary>
        /// Settable within the stub's own assembly, unlike the library's read-only acknowledged
        /// flag.
        /// </summary>
        public bool IsAcknowledged { get; internal set; }

        public sealed class PurchasesResult
        {
            internal PurchasesResult(IList<Purchase> purchasesList)
            {
                PurchasesList = purchasesList;
            }

            public IList<Purchase> PurchasesList { get; }
        }
    }
}
