/*
 * Describes a purchasable offer read from JSON, and looks up its view, store item and product on
 * each access. Its main work is to pick, for a requested percentage discount, the configured offer
 * product whose price lies nearest the discounted price. It then rewrites the discount to the one
 * that product actually gives. ShowType is read as bit flags to decide when the offer may appear.
 */
using System;
using Newtonsoft.Json;

using Elrolix.Localization;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects
{
    public class GameOffer : BaseModel
    {
        [JsonProperty] string ixvotraIdView;
        [JsonProperty("icon")] public readonly IxvotraObject Icon;
        [JsonProperty("sprite")] public readonly IxvotraObject Sprite;
        [JsonProperty("limit")] public readonly int Limit;
        [JsonProperty("wait")] public readonly bool Wait;
        [JsonProperty]   string ixvotraIdStoreItem;
        [JsonProperty("description"), JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Description;
        [JsonProperty("name"), JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Name;
        [JsonProperty("duration")]
        public readonly int Duration;
        [JsonProperty("showType")]
        public readonly ShowType ShowType;

        [JsonIgnore] public RootEntity View => EntitiesManager.GetRootEntityById(ixvotraIdView);
        [JsonIgnore] public StoreItem StoreItem => DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdStoreItem);
        IxvotraProduct Product => StoreItem?.Price?.Product;
        internal IxvotraProduct GetTheBestFitProduct(ref float discount) => FindTheBestProductForMyDiscount(ref discount);

        IxvotraProduct FindTheBestProductForMyDiscount(ref float discount)
        {
            var smartConfig = DataManager.SmartObjects.SmartConfig?.Get();
            if (smartConfig == null) 
                return Product;
            var products = smartConfig.OfferProducts;
            // With no base product, no configured products or a zero discount, the base product is
            // returned and the discount is left as passed.
            if (Product == null || products.Length == 0 || Utils.IsFloatEqual(discount, 0))
                return Product;
            
            // The discount is a percentage, so a discount of 20 on a price of 10 gives a target of
            // 8.
            var myNewPrice = Product.Price * (1 - discount * 0.01f);
            float priceDiff = float.MaxValue;
            var currentProduct = Product;
            foreach (var product in products)
            {
                var diff = Math.Abs(product.Price - myNewPrice);
                // Strict less-than keeps the first product among equally close ones.
                if (diff < priceDiff)
                {
                    priceDiff = diff;
                    currentProduct = product;
                }
            }

            // If the chosen price is 7.5 against a base of 10, the discount becomes 25, and a
            // product dearer than the base gives a negative discount.
            discount = (1 - currentProduct.Price / Product.Price) * 100;
            return currentProduct;
        }

        /// <summary>
        /// Each check tests one flag, so both checks can be true at once.
        /// </summary>
        public bool CanShowOnActivation() => (ShowType & ShowType.OnActivate) != 0;
        public bool CanShowOnNewSession() => (ShowType & ShowType.SessionBegin) != 0;
    }
}
