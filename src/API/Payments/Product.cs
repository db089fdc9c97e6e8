/*
 * Describes a store product as delivered in JSON. Private fields map to the server's snake-case
 * names and are exposed through read-only properties, while Meta and UnityProduct are set at
 * runtime and never serialized. ProductMetaData holds the store's localized price, title,
 * description and currency code. ProductId and PlatformProductId are two separate IDs, backed by
 * base_id and item_id.
 */
#region

using Elrolix.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#endregion

namespace Elrolix.API.Payments
{
    public class ProductMetaData
    {
	    public string LocalizedPriceString;
	    public string LocalizedTitle;
	    public string LocalizedDescription;
	    public string IsoCurrencyCode;
	    public decimal LocalizedPrice;
    }
    
    [System.Serializable]
    public class Product
    {
        [JsonProperty] private string base_id;
        [JsonProperty] private byte type;
        [JsonProperty] private string item_id;
        [JsonProperty] private string name;
        [JsonProperty] private string description;
        [JsonProperty] private string icon;
        [JsonProperty] private float price;
        [JsonProperty] private Constants.Platform platform;
        
        [JsonProperty("localizedName"), JsonConverter(typeof(LocalizedStringConverter))]
        private LocalizedString localizedName;
        [JsonProperty("localizedDescription"), JsonConverter(typeof(LocalizedStringConverter))]
        private LocalizedString localizedDescription;

        /// <summary>
        /// Must be set before PurchaseMeta.GetPurchaseMeta(Product) is called, since that method
        /// reads its currency and price.
        /// </summary>
        [JsonIgnore] public ProductMetaData Meta;
        
        [JsonIgnore] public object UnityProduct;
        
        [JsonIgnore]
        public string ProductId => base_id;

        [JsonIgnore]
        internal Constants.Platform Platform => platform;

        [JsonIgnore]
        public ProductType Type
        {
            // Maps 1, 2 and 3 to Consumable, NonConsumable and Subscription. Any other byte,
            // including 0 when the field is missing, falls back to Consumable.
            get
            {
                switch (type)
                {
                    case    1:
                        return ProductType.Consumable;
                    case    2:
                        return ProductType.NonConsumable;
                    case    3:
                        return ProductType.Subscription;
	     	     	    default:
	     	     		    return ProductType.Consumable;
                }
            }
        }

        [JsonIgnore]
        public string PlatformProductId => item_id;

        [JsonIgnore]
        public string Name => name;

        [JsonIgnore] public LocalizedString LocalizedName => localizedName;
        [JsonIgnore] public LocalizedString LocalizedDescription => localizedDescription;

        [JsonIgnore]
        public string Description => description;

        [JsonIgnore]
        public string Icon => icon;

        [JsonIgnore]
        public float Price => price;

        public T GetUnityProduct<T>() where T:class
        {
            // Uses as, so a wrong T or an unset UnityProduct yields null instead of throwing.
            return UnityProduct as T;
        }
    }
}
