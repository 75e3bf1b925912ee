/*
 * Defines the fixed catalogue of in-app products: three consumable hint packs and one durable
 * product that removes ads. The static constructor builds the four entries and indexes them by
 * product id in separate consumable and durable dictionaries. These supply the id lists for store
 * registration and the lookup used when a purchase arrives. Names and descriptions are kept as
 * untranslated keys and are localized each time they are read.
 */
using System.Collections.Generic;
using MatchWords.Localization;

namespace MatchWords.ViewModel
{
    public sealed class StoreProductInfo
    {
        public readonly string ProductId;
        readonly string _productName;
        readonly string _productDescription;
        public readonly int HintCount;
        public readonly bool DoRemoveAds;

        StoreProductInfo(string productId, string productName, string description, int hintCount = 0, bool removeAds = false)
        {
            ProductId = productId;
            _productName = productName;
            _productDescription = description;
            HintCount = hintCount;
            DoRemoveAds = removeAds;
        }

        /// <summary>
        /// The name and description are translated by different calls, GetTranslationOrDefault and
        /// Localize. A null key yields null.
        /// </summary>
        public string ProductName => _productName != null ? Translation.Current.GetTranslationOrDefault(_productName) : default;
        public string ProductDescription => _productDescription != null ? _productDescription.Localize() : default;

        static readonly Dictionary<string, StoreProductInfo> _Consumables;
        static readonly Dictionary<string, StoreProductInfo> _Durables;

        public static readonly StoreProductInfo HintPack1;
        public static readonly StoreProductInfo HintPack2;
        public static readonly StoreProductInfo HintPack3;
        public static readonly StoreProductInfo RemoveAds;

        static StoreProductInfo()
        {
            HintPack1 = new StoreProductInfo("matchwords_hints_1", LocalizableString.WillLocalize("SMALL PACK OF HINTS"), LocalizableString.WillLocalize("20 HINTS"), hintCount: 20);
            // Hint counts are written as base plus bonus: 125 here and 275 in the next pack.
            HintPack2 = new StoreProductInfo("matchwords_hints_2", LocalizableString.WillLocalize("LARGE PACK OF HINTS"), LocalizableString.WillLocalize("100 + 25 BONUS HINTS"), hintCount: 100 + 25);
            HintPack3 = new StoreProductInfo("matchwords_hints_3", LocalizableString.WillLocalize("HUGE PACK OF HINTS"), LocalizableString.WillLocalize("200 + 75 BONUS HINTS"), hintCount: 200 + 75);
            RemoveAds = new StoreProductInfo("matchwords_remove_ads", LocalizableString.WillLocalize("PREMIUM UPGRADE"), LocalizableString.WillLocalize("REMOVE ADVERTISING"), removeAds: true);

            // The products are created first because each dictionary entry is keyed by the
            // product's ProductId.
            _Consumables = new Dictionary<string, StoreProductInfo>
            {
                { HintPack1.ProductId, HintPack1 },
                { HintPack2.ProductId, HintPack2 },
                { HintPack3.ProductId, HintPack3 },
            };

            _Durables = new Dictionary<string, StoreProductInfo>
            {
                { RemoveAds.ProductId, RemoveAds },
            };
        }

        public static bool TryGetStoreItem(string productId, out StoreProductInfo item)
        {
            // Consumables are searched before durables. On a miss, item is left null, and a null
            // productId makes Dictionary.TryGetValue throw.
            if (!_Consumables.TryGetValue(productId, out item) && !_Durables.TryGetValue(productId, out item))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call returns a new array, so callers can change it without affecting the catalogue.
        /// </summary>
        public static string[] GetConsumableProductIds() => new List<string>(_Consumables.Keys).ToArray();
        public static string[] GetDurableProductIds() => new List<string>(_Durables.Keys).ToArray();
    }
}
