/*
 * Price model whose type selects a store product (Hard), a list of items (Soft) or an ad count
 * (Ads). IsInApp needs a Hard price that is not marked virtual.
 */
using System;
using Elrolix.MiniJSON;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class Price : BaseModel
    {
        [JsonProperty("items")]
        public readonly ItemWithAmount[] Items;
        
        [JsonProperty("product")] 
        public readonly IxvotraProduct Product;

        [JsonProperty("isVirtual")]
        private readonly bool IsVirtual;
        
        [JsonProperty("type")]
        public readonly PriceType Type;
        
        [JsonProperty("ads")]
        public readonly int Ads;

        public bool IsSoft() => Type == PriceType.Soft;
        public bool IsInApp() => Type == PriceType.Hard && !IsVirtual;

        public bool IsFree()
        {
            // A hard price is free with no product and a soft price is free with no items; an ads
            // price is never free, and any other enum value throws.
            switch (Type)
            {
                case PriceType.Hard: return Product == null;
                case PriceType.Soft: return Items.Length == 0;
                case PriceType.Ads: return false;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsAdsWatching() => Type == PriceType.Ads;
    }
}
