/*
 * ItemWithAmount stores an item id and a count, and Reward holds an array of them. A negative
 * stored count means a full stack, which reads as the item's MaxStack, or 0 when the item cannot
 * be found. The scaling constructor of Reward builds new entries with scaled counts and copies
 * each source id, and both classes let SetField assign fields by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class ItemWithAmount : BaseModel
    {
        [JsonProperty]
        string ixvotraIdItem;
        
        [JsonProperty("count")]
        private int count;

        [JsonIgnore]
        public Item Item
        {
            get => DataManager.GetModelByIxvotraId<Item>(ixvotraIdItem);
            private set
            {
                // The id is rewritten only when the resolved item differs; assigning null clears
                // the id.
                if (Item == value)
                    return;

                ixvotraIdItem = value?.IxvotraId;
            }
        }

        [JsonIgnore]
        public int Count
        {
            // Stored 5 reads as 5; stored -1 with MaxStack 20 reads as 20; stored -1 with no item
            // found reads as 0.
            get => count >= 0 ? count : Item?.MaxStack ?? 0;
            private set => count = value;
        }

        public static ItemWithAmount Instantiate(ItemWithAmount itemWithAmount, float scale)
        {
            // Scales the count as read and truncates toward zero, so 3 × 0.5 gives 1, and a stored
            // -1 with MaxStack 99 scaled by 0.5 gives 49.
            var newCount = (int)(itemWithAmount.Count * scale);
            return Instantiate(itemWithAmount.Item, newCount);
        }
        
        public static ItemWithAmount Instantiate(Item item, int count)
        {
            // The object initializer runs the private setters, so the new instance has no
            // IxvotraId of its own.
            return new ItemWithAmount {Item = item, Count = count};
        }
        
        internal override void SetField(string name, object value)
        {
            base.SetField(name, value);
            switch (name)
            {
                case "ixvotraIdItem":
                    // The direct casts throw InvalidCastException when the boxed value is not
                    // exactly a string or an int.
                    ixvotraIdItem = (string)value;
                    break;
                case "count":
                    count = (int)value;
                    break;
            }
        }
    }

    public class Reward : BaseModel
    {
        [JsonProperty("items")] 
        public ItemWithAmount[] Items;
        
        internal Reward()
        {
            
        }

        internal Reward(Reward reward, float scale)
        {
            var len = reward.Items.Length;
            // An empty source gives the shared empty array instead of a new one.
            if (len == 0)
            {
                Items = Array.Empty<ItemWithAmount>();
                return;
            }

            Items = new ItemWithAmount[len];
            for (var i = 0; i < reward.Items.Length; i++)
            {
                Items[i] = ItemWithAmount.Instantiate(reward.Items[i], scale);
                // Copies the source entry's id, which the new instance would otherwise leave null,
                // so scaled entries keep the same identity.
                Items[i].IxvotraId = reward.Items[i].IxvotraId;
            }
        }

        /// <summary>
        /// Keeps the given array itself; no copy is made.
        /// </summary>
        public static Reward Instantiate(ItemWithAmount[] items)
        {
            return new Reward {Items = items};
        }
        
        internal override void SetField(string name, object value)
        {
            base.SetField(name, value);

            // Expects the key "Items", not the JSON name "items". A List<object> is cast element
            // by element, which throws if any element is not an ItemWithAmount. Any other generic
            // list leaves Items unchanged, and any non-generic value must be an ItemWithAmount
            // array.
            if (name == "Items")
            {
                var valueType = value.GetType();
                if (valueType.IsGenericType && typeof(IList).IsAssignableFrom(valueType))
                {
                    if (value is List<object> items)
                        Items = items.Cast<ItemWithAmount>().ToArray();
                }
                else
                    Items = (ItemWithAmount[])value;
            }
        }
    }
}
