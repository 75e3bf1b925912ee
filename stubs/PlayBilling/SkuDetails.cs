// Stand-in for Google Play Billing's SkuDetails, SkuDetailsParams and BillingFlowParams.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
    /// <summary>
    /// Plain details for an id that was asked for; no price is set for anything here.
    /// </summary>
    public sealed class SkuDetails
    {
        internal SkuDetails(string sku)
        {
            Sku = sku;
        }

        public string Sku { get; }

        public string Price => "$0.00";

        public string PriceCurrencyCode => "USD";

        public long PriceAmountMicros => 0;
    }

    public sealed class SkuDetailsParams
    {
        private SkuDetailsParams()
        {
        }

        internal IList<string> Skus { get; private set; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public sealed class Builder
        {
            private readonly SkuDetailsParams _params = new SkuDetailsParams();

            internal Builder()
            {
            }

            public Builder SetSkusList(IList<string> skus)
            {
                _params.Skus = new List<string>(skus);
                return this;
            }

            public Builder SetType(string type)
            {
                // The type is dropped here, while the library keeps it in the params it builds.
                return this;
            }

            public SkuDetailsParams Build()
            {
                return _params;
            }
        }
    }

    public sealed class BillingFlowParams
    {
        private BillingFlowParams(SkuDetails skuDetails)
        {
            SkuDetails = skuDetails;
        }

        internal SkuDetails SkuDetails { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public sealed class Builder
        {
            private SkuDetails _skuDetails;

            internal Builder()
            {
            }

            public Builder SetSkuDetails(SkuDetails skuDetails)
            {
                _skuDetails = skuDetails;
                return this;
            }

            public BillingFlowParams Build()
            {
                return new BillingFlowParams(_skuDetails);
            }
        }
    }
}
