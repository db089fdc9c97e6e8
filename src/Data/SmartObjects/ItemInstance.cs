using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// An item and an amount of it. Only the item's id is kept; the model is looked up on every
    /// get.
    /// </summary>
    public class ItemInstance : BaseData
    {
        [JsonProperty] private string ixvotraIdItem;
        [JsonProperty] private int amount;

        [JsonIgnore] public Item Item
        {
            get => DataManager.GetModelByIxvotraId<Item>(ixvotraIdItem);
            private set
            {
                if (Item == value)
                    return;

                ixvotraIdItem = value?.IxvotraId;
                SetDirty(false);
            }
        }

        [JsonIgnore] public int Amount
        {
            get => amount;
            set
            {
                if (UpdateValue(ref amount, value, false))
                    _cache?.UpdateStorageValue(_path + nameof(Amount), amount);
            }
        }

        public static ItemInstance Instantiate(Item item, int amount)
        {
            var data = new ItemInstance {Item = item, Amount = amount};
            data.Init();
            return data;
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(Item), Item, newValue => Item = newValue as Item, cache);
            AddCachedItem(path + nameof(Amount), amount, newValue => Amount = Utils.ToInt(newValue), cache);
        }
    }
}
