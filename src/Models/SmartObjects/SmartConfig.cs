/*
 * Store settings that add offer products, time settings and a list of store items that may be
 * multiplied. The multiplied items are kept as ids and resolved through DataManager into a new
 * array on each read. CanMultiplyStoreItem walks that array to match an item by id.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class SmartConfig : GameStoreBase
    {
        [JsonProperty("offerProducts")]
        public readonly IxvotraProduct[] OfferProducts;
        
        [JsonProperty("ixvotraIdMultipliedStoreItems")] 
        private string[] ixvotraIdMultipliedStoreItems;

        [JsonIgnore]
        public StoreItem[] MultipliedStoreItems
        {
            get
            {
                // With no ids configured the array is empty, so CanMultiplyStoreItem always
                // returns false.
                if(ixvotraIdMultipliedStoreItems == null) 
                    return new StoreItem[0];
                
                // A new array is built and every id resolved on each access, so read the property
                // once into a local rather than inside a loop.
                var result = new StoreItem[ixvotraIdMultipliedStoreItems.Length];
                for (var i = 0; i < ixvotraIdMultipliedStoreItems.Length; i++)
                    result[i] = DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdMultipliedStoreItems[i]);

                return result;
            }
        }

        [JsonProperty("time")]
        public readonly TimeConfig Time;

        /// <summary>
        /// Matches by IxvotraId; a null storeItem matches any null entry or entry with a null id.
        /// </summary>
        internal bool CanMultiplyStoreItem(BaseModel storeItem)
        {
            foreach (var item in MultipliedStoreItems)
            {
                if (string.Equals(item?.IxvotraId, storeItem?.IxvotraId))
                    return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Time settings read from the config's time object.
    /// </summary>
    public class TimeConfig : BaseModel
    {
        [JsonProperty("useLocalTime")]
        public readonly bool UseLocalTime;
        [JsonProperty("uTCTimeOffset")]
        public readonly int UTCTimeOffset;
    }
}
