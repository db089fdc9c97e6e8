/*
 * Holds the currency and item inventories and makes sure both exist after initialization, each
 * created with its own item type.
 */
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// The two inventories the InventoryManager registers: currencies and items.
    /// </summary>
    internal class Inventories : BaseData
    {
        [JsonProperty] private Inventory currencies;
        [JsonProperty] private Inventory items;

        [JsonIgnore] public Inventory Currencies
        {
            get => currencies;
            set
            {
                // Replacing a whole inventory is cached as the inventory object itself.
                if (!UpdateValue(ref currencies, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Currencies), currencies);
            }
        }

        [JsonIgnore] public Inventory Items
        {
            get => items;
            set
            {
                if (!UpdateValue(ref items, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Items), items);
            }
        }

        protected override void InitParams()
        {
            base.InitParams();
            // A missing inventory starts empty with its own item type.
            if (currencies == null)
                currencies = Inventory.Instantiate(ItemType.Currency);
            if (items == null)
                items = Inventory.Instantiate(ItemType.Item);
            ValidateData(ref currencies);
            ValidateData(ref items);
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            // Registered with no setter, so no value from the cache is ever assigned back to
            // either inventory.
            AddCachedItem(path + nameof(Currencies), currencies, null, cache);
            AddCachedItem(path + nameof(Items), items, null, cache);
        }
    }
}
