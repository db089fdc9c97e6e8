using System;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// One inventory holding stacks of the items of its type, one stack per slot. A stack holds
    /// up to the item's MaxStack (0 or less: no limit) and new slots are opened as needed, so an
    /// accepted item always fits. A stack may go negative when a removal is booked as debt.
    /// </summary>
    public class Inventory : BaseData
    {
        [JsonProperty] private ItemType type;

        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<InventorySlot>))]
        private SmartList<InventorySlot> slots;

        /// <summary>
        /// Item, amount added (or removed) and slot index.
        /// </summary>
        public event Action<Item, int, int> OnNewItemWasAdded;
        public event Action<Item, int, int> OnItemWasRemoved;

        internal static Inventory Instantiate(ItemType type)
        {
            var res = new Inventory {type = type};
            res.Init();
            return res;
        }

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref slots);
        }

        public bool CanAcceptItem(Item item)
        {
            return (item.Type & type) != 0;
        }

        public int GetTotalAmountOfItems(Item item)
        {
            var result = 0;
            foreach (var slot in slots)
                if (slot.ItemId == item.IxvotraId)
                    result += slot.Amount;
            return result;
        }

        /// <summary>
        /// Returns the amount left over, which is the whole amount for an item of another type
        /// and 0 otherwise. Existing stacks of the item are filled first. A negative amount is
        /// booked on the item's first stack.
        /// </summary>
        public int AddItems(Item item, int amount)
        {
            if (!CanAcceptItem(item))
                return amount;

            for (var i = 0; i < slots.Count && amount != 0; i++)
            {
                var slot = slots[i];
                if (slot.ItemId != item.IxvotraId)
                    continue;

                var added = amount < 0 || item.MaxStack <= 0 ? amount : Math.Min(amount, item.MaxStack - slot.Amount);
                if (added <= 0 && amount > 0)
                    continue;

                slot.Amount += added;
                amount -= added;
                SetDirty();
                OnNewItemWasAdded?.Invoke(item, added, i);
            }

            while (amount != 0)
            {
                var added = amount < 0 || item.MaxStack <= 0 ? amount : Math.Min(amount, item.MaxStack);
                slots.Add(new InventorySlot {ItemId = item.IxvotraId, Amount = added});
                amount -= added;
                OnNewItemWasAdded?.Invoke(item, added, slots.Count - 1);
            }

            return 0;
        }

        /// <summary>
        /// Takes from the item's stacks, last slot first, and returns the amount that could not be
        /// removed. Emptied slots are dropped.
        /// </summary>
        public int RemoveItem(Item item, int amount)
        {
            for (var i = slots.Count - 1; i >= 0 && amount > 0; i--)
            {
                var slot = slots[i];
                if (slot.ItemId != item.IxvotraId || slot.Amount <= 0)
                    continue;

                var removed = Math.Min(amount, slot.Amount);
                slot.Amount -= removed;
                amount -= removed;
                if (slot.Amount == 0)
                    slots.RemoveAt(i);
                else
                    SetDirty();
                OnItemWasRemoved?.Invoke(item, removed, i);
            }

            return amount;
        }

        private class InventorySlot
        {
            [JsonProperty("i")] public string ItemId;
            [JsonProperty("a")] public int Amount;
        }
    }
}
