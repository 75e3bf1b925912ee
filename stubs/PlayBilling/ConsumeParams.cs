// Stand-in for Google Play Billing's ConsumeParams and AcknowledgePurchaseParams.
namespace Android.BillingClient.Api
{
    public sealed class ConsumeParams
    {
        private ConsumeParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        internal string PurchaseToken { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public sealed class Builder
        {
            private string _purchaseToken;

            internal Builder()
            {
            }

            public Builder SetPurchaseToken(string purchaseToken)
            {
                _purchaseToken = purchaseToken;
                return this;
            }

            public ConsumeParams Build()
            {
                // Neither Build here checks the token: the library's throws when none was set,
                // while these build with null.
                return new ConsumeParams(_purchaseToken);
            }
        }
    }

    public sealed class AcknowledgePurchaseParams
    {
        private AcknowledgePurchaseParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        internal string PurchaseToken { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public sealed class Builder
        {
            private string _purchaseToken;

            internal Builder()
            {
            }

            public Builder SetPurchaseToken(string purchaseToken)
            {
                _purchaseToken = purchaseToken;
                return this;
            }

            public AcknowledgePurchaseParams Build()
            {
                return new AcknowledgePurchaseParams(_purchaseToken);
            }
        }
    }
}
