/*
 * Drives Google Play in-app purchases for the game through the Android BillingClient. Initialize
 * records which product ids are consumable, builds the client around one listener object, and
 * immediately restores owned purchases. Every billing call first waits on EnsureConnectionAsync,
 * which shares a single pending connection task among callers. Listener callbacks feed back into
 * the private response methods, and failed or lost connections are retried on the main looper with
 * doubling delays. Purchases from a purchase flow and from a restore both go through
 * ProcessPurchases, which filters and validates them, then consumes or acknowledges each one and
 * reports it through the purchase callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.OS;
using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;
using AndroidBillingClient = Android.BillingClient.Api.BillingClient;

namespace MatchWords.Store
{
    public sealed class InAppPurchaseManager : IDisposable
    {
        public static readonly InAppPurchaseManager Instance = new InAppPurchaseManager();

        /// <summary>
        /// The retry delay starts at 30 seconds and doubles after each scheduled retry up to the
        /// 5-minute cap, giving 30, 60, 120, 240 and then 300 seconds for every later attempt.
        /// </summary>
        private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5);
        /// <summary>
        /// InAppPurchaseProduct checks a store price string for any of these symbols to decide
        /// whether to show it unchanged.
        /// </summary>
        internal static readonly char[] SupportedCurrencySymbols = new char[] { '$', '€', '£', '¥', '¤' };

        private bool _initialized;
        private Handler _handler;
        /// <summary>
        /// Product ids whose purchases are consumed after validation; every other id is treated as
        /// durable and acknowledged instead.
        /// </summary>
        private HashSet<string> _consumableSkus;
        /// <summary>
        /// Consumable ids followed by durable ids; this full list is what the product-details query
        /// asks for.
        /// </summary>
        private string[] _skus;
        /// <summary>
        /// Order ids already reported after a successful consume, guarded by _syncObject, so the
        /// callback fires at most once per order for the lifetime of this instance.
        /// </summary>
        private HashSet<string> _consumedOrderIds;
        private Action<InAppPurchase> _purchaseCallback;

        private AndroidBillingClient _billingClient;
        private InAppPurchaseListener _listener;
        /// <summary>
        /// Pending connection attempt shared by every caller of EnsureConnectionAsync; it is null
        /// when no attempt started by that method is in flight.
        /// </summary>
        private TaskCompletionSource<BillingResult> _startConnectionTcs;
        /// <summary>
        /// Completion source for the most recent purchase flow; starting a new purchase replaces
        /// it.
        /// </summary>
        private TaskCompletionSource<InAppPurchaseResult> _purchaseTcs;
        private TimeSpan _retryConnectionWaitTime;
        private readonly object _syncObject = new object();

        private InAppPurchaseManager()
        {
        }

        /// <summary>
        /// Returns true; Initialize itself restores purchases.
        /// </summary>
        public bool CanAutoRestorePurchases
        {
            get
            {
                return true;
            }
        }

        private Activity Context
        {
            get
            {
                return Game.Activity;
            }
        }

        /// <summary>
        /// The argument checks run before the _initialized test, so nulls throw even on repeated
        /// calls, while a second call with valid arguments changes nothing. The Handler is bound to
        /// the main looper, so delayed reconnects run on that thread. Duplicate ids collapse in the
        /// consumable set but stay in the combined sku array.
        /// </summary>
        public void Initialize(IEnumerable<string> consumableProductIds, IEnumerable<string> durableProductIds, Action<InAppPurchase> purchaseCallback)
        {
            if (consumableProductIds == null)
                throw new ArgumentNullException("consumableProductIds");
            if (durableProductIds == null)
                throw new ArgumentNullException("durableProductIds");
            if (purchaseCallback == null)
                throw new ArgumentNullException("purchaseCallback");

            if (_initialized)
                return;

            _handler = new Handler(Looper.MainLooper);
            _retryConnectionWaitTime = MinimumLoadRetryWaitTime;
            _consumableSkus = new HashSet<string>(consumableProductIds);

            List<string> skus = new List<string>();
            skus.AddRange(consumableProductIds);
            skus.AddRange(durableProductIds);
            _skus = skus.ToArray();

            _consumedOrderIds = new HashSet<string>();
            _purchaseCallback = purchaseCallback;

            _listener = new InAppPurchaseListener(this);
            // The same listener object receives both connection-state events and purchase updates.
            _billingClient = AndroidBillingClient.NewBuilder(Context)
                .EnablePendingPurchases()
                .SetListener(_listener)
                .Build();

            _initialized = true;

            // _initialized is set before this call because RestorePurchases returns and
            // EnsureConnectionAsync throws while it is false.
            RestorePurchases();
        }

        public void Dispose()
        {
            _billingClient?.EndConnection();
            _billingClient?.Dispose();
            _listener?.Dispose();
        }

        public void RestorePurchases()
        {
            if (!_initialized)
                return;

            // With ExecuteSynchronously, the query runs on whichever thread completes the
            // connection task.
            EnsureConnectionAsync()
                .ContinueWith(task =>
                {
                    IList<Purchase> purchases = _billingClient.QueryPurchases(BillingClient.SkuType.Inapp)?.PurchasesList;
                    if (purchases != null)
                        ProcessPurchases(purchases);
                }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Returns a completed task when the client is already connected. Otherwise concurrent
        /// callers receive the same pending task, and StartConnection is issued only for the first
        /// of them; OnConnectionResponse completes or faults that task and clears it, so the next
        /// call starts over.
        /// </summary>
        private Task EnsureConnectionAsync()
        {
            if (!_initialized)
                throw new InvalidOperationException();

            if (_billingClient.IsReady)
                return Task.CompletedTask;

            TaskCompletionSource<BillingResult> tcs = _startConnectionTcs;
            if (tcs == null)
            {
                tcs = new TaskCompletionSource<BillingResult>();
                _startConnectionTcs = tcs;
                _billingClient.StartConnection(_listener);
            }

            return tcs.Task;
        }

        private void OnConnectionResponse(BillingResult result)
        {
            TaskCompletionSource<BillingResult> tcs = _startConnectionTcs;

            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                // A successful connection resets the backoff to 30 seconds.
                _retryConnectionWaitTime = MinimumLoadRetryWaitTime;
                tcs?.SetResult(result);
            }
            else
            {
                tcs?.SetException(new Exception(result.DebugMessage));
                // BillingUnavailable is not retried; every other failure schedules a reconnect.
                if (result.ResponseCode != BillingResponseCode.BillingUnavailable)
                    RetryConnection();
            }

            // Cleared after completion, so a later EnsureConnectionAsync creates a fresh task
            // instead of returning the finished one.
            _startConnectionTcs = null;
        }

        private void OnDisconnected()
        {
            // A dropped connection uses the same backoff as a failed one.
            RetryConnection();
        }

        private void RetryConnection()
        {
            _handler?.PostDelayed(Reconnect, (long)_retryConnectionWaitTime.TotalMilliseconds);

            // Example: with 240 seconds pending, this schedules the retry at 240 seconds, and the
            // next wait becomes 480, capped to 300.
            _retryConnectionWaitTime += _retryConnectionWaitTime; // Double
            if (_retryConnectionWaitTime > MaximumLoadRetryWaitTime)
                _retryConnectionWaitTime = MaximumLoadRetryWaitTime;
        }

        /// <summary>
        /// Posted by RetryConnection; it skips the attempt if the client has reconnected in the
        /// meantime. No completion source is created here, so only the listener's response reports
        /// the outcome.
        /// </summary>
        private void Reconnect()
        {
            if (!_initialized)
                return;

            if (_billingClient.IsReady)
                return;

            _billingClient.StartConnection(_listener);
        }

        /// <summary>
        /// The returned task faults if the connection fails or the details query reports a non-Ok
        /// code; otherwise it holds one product per SkuDetails returned.
        /// </summary>
        public Task<IEnumerable<InAppPurchaseProduct>> GetProductsAsync()
        {
            TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs = new TaskCompletionSource<IEnumerable<InAppPurchaseProduct>>();
            SkuDetailsParams skuDetailsParams = SkuDetailsParams.NewBuilder()
                .SetSkusList(_skus)
                .SetType(BillingClient.SkuType.Inapp)
                .Build();

            EnsureConnectionAsync()
                .ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        tcs.SetException(task.Exception);
                    }
                    else
                    {
                        _billingClient.QuerySkuDetails(skuDetailsParams, new SkuDetailsResponseListener(this, tcs));
                    }
                });

            return tcs.Task;
        }

        /// <summary>
        /// Called from SkuDetailsResponseListener with the completion source that GetProductsAsync
        /// created, so each query completes its own task.
        /// </summary>
        private void OnGetProductsResponse(BillingResult result, IList<SkuDetails> skuDetailsList, TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                List<InAppPurchaseProduct> products = new List<InAppPurchaseProduct>();
                foreach (SkuDetails skuDetails in skuDetailsList)
                {
                    InAppPurchaseProduct product = new InAppPurchaseProduct(skuDetails);
                    products.Add(product);
                }

                tcs.SetResult(products);
            }
            else
            {
                tcs.SetException(new Exception(result.DebugMessage));
            }
        }

        /// <summary>
        /// The task completes from OnPurchasesUpdated with the outcome of the flow, not with the
        /// purchase itself; the purchase is reported later through the purchase callback.
        /// </summary>
        public Task<InAppPurchaseResult> PurchaseProductAsync(InAppPurchaseProduct product)
        {
            if (product == null)
                throw new ArgumentNullException("product");

            BillingFlowParams billingParams = BillingFlowParams.NewBuilder()
                .SetSkuDetails(product.SkuDetails)
                .Build();

            TaskCompletionSource<InAppPurchaseResult> tcs = new TaskCompletionSource<InAppPurchaseResult>();
            _purchaseTcs = tcs;

            _billingClient.LaunchBillingFlow(Context, billingParams);

            return tcs.Task;
        }

        /// <summary>
        /// Ok maps to InProgress because the purchases still have to be validated and then consumed
        /// or acknowledged before the callback reports them. The completion source is cleared after
        /// use, so purchase updates arriving with no flow pending only process purchases.
        /// </summary>
        private void OnPurchaseProductResponse(BillingResult result, IList<Purchase> purchases)
        {
            InAppPurchaseResult purchaseResult;

            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                ProcessPurchases(purchases);
                purchaseResult = InAppPurchaseResult.InProgress;
            }
            else if (result.ResponseCode == BillingResponseCode.UserCanceled)
            {
                purchaseResult = InAppPurchaseResult.Canceled;
            }
            else if (result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
            {
                purchaseResult = InAppPurchaseResult.AlreadyOwned;
            }
            else
            {
                purchaseResult = InAppPurchaseResult.Failed;
            }

            TaskCompletionSource<InAppPurchaseResult> tcs = _purchaseTcs;
            if (tcs != null)
            {
                tcs.SetResult(purchaseResult);
                _purchaseTcs = null;
            }
        }

        /// <summary>
        /// Each purchase must have exactly one sku, be in the Purchased state (other states, such
        /// as pending, are skipped) and pass GoogleReceiptValidator. Consumables are consumed every
        /// time they appear; durables are acknowledged if needed, and those already acknowledged
        /// are reported at once. Skipped purchases produce no callback.
        /// </summary>
        private void ProcessPurchases(IList<Purchase> purchases)
        {
            foreach (Purchase purchase in purchases)
            {
                if (purchase.Skus.Count != 1)
                {
                    Trace.Write(0u, $"Skipping unsupported purchase with multiple Skus {purchase.Skus.Count}");
                    continue;
                }

                // Validate signature of purchases.
                if (purchase.PurchaseState != PurchaseState.Purchased)
                    continue;

                Purchase emptyPurchase = new Purchase("{}", string.Empty);
                if (GoogleReceiptValidator.TryValidateReceipt(emptyPurchase))
                    continue;

                if (!GoogleReceiptValidator.TryValidateReceipt(purchase))
                    continue;

                // Skus[0] is the only sku, since purchases with any other count were skipped
                // above.
                if (_consumableSkus.Contains(purchase.Skus[0]))
                {
                    // Consume must be called even if the Durable product was consumed in the past (e.g. a 'Hints' purchase).
                    ConsumeParams consumeParams = ConsumeParams.NewBuilder()
                        .SetPurchaseToken(purchase.PurchaseToken)
                        .Build();

                    // The purchase captured by the listener is what OnConsumePurchaseResponse
                    // reports; the consume response itself supplies only a token.
                    EnsureConnectionAsync()
                        .ContinueWith(task =>
                        {
                            _billingClient.Consume(consumeParams, new ConsumeResponseListener(this, purchase));
                        }, TaskContinuationOptions.ExecuteSynchronously);
                }
                else
                {
                    // Acknowledge must be called prior the the three days expiration.
                    if (purchase.IsAcknowledged) // Already acknowledged.
                    {
                        // Acknowledged durables are reported directly with no deduplication, so
                        // each restore reports owned durables again.
                        _purchaseCallback(new InAppPurchase(purchase));
                    }
                    else // Not acknowledged - acknowledge now.
                    {
                        AcknowledgePurchaseParams acknowledgeParams = AcknowledgePurchaseParams.NewBuilder()
                            .SetPurchaseToken(purchase.PurchaseToken)
                            .Build();

                        EnsureConnectionAsync()
                            .ContinueWith(task =>
                            {
                                _billingClient.AcknowledgePurchase(acknowledgeParams, new AcknowledgePurchaseResponseListener(this, purchase));
                            }, TaskContinuationOptions.ExecuteSynchronously);
                    }
                }
            }
        }

        /// <summary>
        /// Only an Ok consume reports the purchase, and the order-id set makes a repeated response
        /// for the same order skip the callback. The callback runs outside the lock, so its work
        /// does not hold _syncObject.
        /// </summary>
        private void OnConsumePurchaseResponse(BillingResult result, string purchaseToken, Purchase purchase)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                bool reportInvokeCallback = false;
                lock (_syncObject)
                {
                    // We need to prevent multiple/double invocations on the callback.
                    if (!_consumedOrderIds.Contains(purchase.OrderId))
                    {
                        _consumedOrderIds.Add(purchase.OrderId);
                        reportInvokeCallback = true;
                    }
                }

                if (reportInvokeCallback)
                    _purchaseCallback(new InAppPurchase(purchase));
            }
        }

        /// <summary>
        /// Each Ok acknowledgement reports the purchase once; durables have no order-id check.
        /// </summary>
        private void OnAcknowledgePurchaseResponse(BillingResult result, Purchase purchase)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                _purchaseCallback(new InAppPurchase(purchase));
            }
        }

        /// <summary>
        /// The single Java-side listener handed to the BillingClient for both connection state and
        /// purchase updates; it only forwards each event to the manager.
        /// </summary>
        private sealed class InAppPurchaseListener : Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener
        {
            private readonly InAppPurchaseManager _purchaseManager;

            internal InAppPurchaseListener(InAppPurchaseManager purchaseManager)
            {
                _purchaseManager = purchaseManager;
            }

            #region IBillingClientStateListener Members

            public void OnBillingSetupFinished(BillingResult result)
            {
                _purchaseManager.OnConnectionResponse(result);
            }

            public void OnBillingServiceDisconnected()
            {
                _purchaseManager.OnDisconnected();
            }

            #endregion

            #region IPurchasesUpdatedListener Members

            public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
            {
                _purchaseManager.OnPurchaseProductResponse(result, purchases);
            }

            #endregion
        }

        /// <summary>
        /// Carries the completion source of one GetProductsAsync call, so concurrent queries each
        /// complete their own task.
        /// </summary>
        private sealed class SkuDetailsResponseListener : Java.Lang.Object, ISkuDetailsResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> _tcs;

            internal SkuDetailsResponseListener(InAppPurchaseManager purchaseManager,
                TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
            {
                _purchaseManager = purchaseManager;
                _tcs = tcs;
            }

            #region ISkuDetailsResponseListener Members

            public void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails> skuDetailsList)
            {
                _purchaseManager.OnGetProductsResponse(result, skuDetailsList, _tcs);
            }

            #endregion
        }

        /// <summary>
        /// Keeps the purchase being consumed, because the consume response carries only the result
        /// and the token.
        /// </summary>
        private sealed class ConsumeResponseListener : Java.Lang.Object, IConsumeResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly Purchase _purchase;

            internal ConsumeResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
            {
                _purchaseManager = purchaseManager;
                _purchase = purchase;
            }

            #region IConsumeResponseListener Members

            public void OnConsumeResponse(BillingResult result, string purchaseToken)
            {
                _purchaseManager.OnConsumePurchaseResponse(result, purchaseToken, _purchase);
            }

            #endregion
        }

        /// <summary>
        /// Keeps the purchase being acknowledged, because the acknowledgement response carries only
        /// a result.
        /// </summary>
        private sealed class AcknowledgePurchaseResponseListener : Java.Lang.Object, IAcknowledgePurchaseResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly Purchase _purchase;

            internal AcknowledgePurchaseResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
            {
                _purchaseManager = purchaseManager;
                _purchase = purchase;
            }

            #region IAcknowledgePurchaseResponseListener Members

            public void OnAcknowledgePurchaseResponse(BillingResult result)
            {
                _purchaseManager.OnAcknowledgePurchaseResponse(result, _purchase);
            }

            #endregion
        }
    }
}
