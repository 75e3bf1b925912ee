// Stand-in for Google Play Billing's BillingResult and its response codes.
namespace Android.BillingClient.Api
{
    /// <summary>
    /// Holds a subset of Play Billing's response codes, with the same numbers.
    /// </summary>
    public enum BillingResponseCode
    {
        Ok = 0,
        UserCanceled = 1,
        BillingUnavailable = 3,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8
    }

    public sealed class BillingResult
    {
        internal BillingResult(BillingResponseCode responseCode, string debugMessage = "")
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }

        public BillingResponseCode ResponseCode { get; }

        public string DebugMessage { get; }
    }
}
