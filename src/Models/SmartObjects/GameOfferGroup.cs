/*
 * Describes a group of store items with a type, icon, name, duration and wait flag, all read from
 * JSON. The item ids are turned into StoreItem models on demand.
 */
using System;

using Newtonsoft.Json;

using Elrolix.Localization;

namespace Elrolix.Models.SmartObjects
{
    public class GameOfferGroup : BaseModel
    {
        [JsonProperty] string[] ixvotraIdStoreItems;
        [JsonProperty("type")] public readonly OfferGroupType Type;
        [JsonProperty("icon")] public readonly IxvotraObject Icon;
        [JsonProperty("name"), JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Name;
        [JsonProperty("duration")]
        public readonly int Duration;
        [JsonProperty("wait")]
        public readonly bool Wait;

        /// <summary>
        /// A new array is built on every read, with one slot per id in order, so repeated reads
        /// repeat every lookup; a null id list yields an empty array.
        /// </summary>
        [JsonIgnore] public StoreItem[] StoreItems
        {
            get
            {
                if (ixvotraIdStoreItems == null) return Array.Empty<StoreItem>();
                var storeItems = new StoreItem[ixvotraIdStoreItems.Length];
                for (int i = 0; i < ixvotraIdStoreItems.Length; i++)
                    storeItems[i] = DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdStoreItems[i]);
                return storeItems;
            }
        }
    }
}
