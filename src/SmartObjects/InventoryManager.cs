/*
 * Treats all registered inventories as one pool. Totals are summed across them, while additions
 * and removals go through them in registration order. Each registration wraps the inventory in an
 * InventoryData, which hooks its add and remove events. Those events are forwarded through the
 * IInventory methods here to the three delegates, along with the owning user. Clear and
 * UnregisterInventory unhook the handlers before dropping entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Utils = Elrolix.Utils;

namespace Elrolix.SmartObjects
{
    internal class InventoryManager: IInventory
    {
        public delegate void OnItemsUpdated(UserData userData, Inventory inventory, Item item, int count, int slotIndex);

        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces every handler
        /// already attached.
        /// </summary>
        public OnItemsUpdated OnNewItemWasAdded;
        public OnItemsUpdated OnItemWasRemoved;
        public OnItemsUpdated OnItemWasUpdated;
        
        private readonly List<InventoryData> _allInventories;
        private readonly UserData _userData;

        public InventoryManager(UserData userData)
        {
            _userData = userData;
            _allInventories = new List<InventoryData>();
        }

        public void Clear()
        {
            for (var i = 0; i < _allInventories.Count; i++)
            {
                _allInventories[i].CleanUp();
            }
            
            _allInventories.Clear();
        }

        /// <summary>
        /// There is no duplicate check. Registering the same inventory twice counts its items twice
        /// and relays each of its events twice.
        /// </summary>
        public void RegisterInventory(Inventory inventory)
        {
            var inventoryData = new InventoryData(inventory, this);
            _allInventories.Add(inventoryData);
        }
        
        public void UnregisterInventory(Inventory inventory)
        {
            for (var i = 0; i < _allInventories.Count; i++)
            {
                var inventoryData = _allInventories[i];
                if (inventoryData.Inventory == inventory)
                {
                    inventoryData.CleanUp();
                    // The index steps back, so the entry that moves into slot i is checked too.
                    _allInventories.RemoveAt(i--);
                }
            }
        }
        
        public int GetTotalAmountOfItems(Item item)
        {
            var amount = 0;
            foreach (var inv in _allInventories)
            {
                amount += inv.Inventory.GetTotalAmountOfItems(item);
            }

            return amount;
        }

        /// <summary>
        /// Checks each entry Utils.CreateUniqueItemsPrice builds against the total across all
        /// inventories. The first entry that falls short returns false, and an empty list returns
        /// true.
        /// </summary>
        public bool HaveEnoughItems(Price price)
        {
            var uniqueItems = Utils.CreateUniqueItemsPrice(price.Items);
            foreach (var itemPrice in uniqueItems)
            {
                if (GetTotalAmountOfItems(itemPrice.Item) < itemPrice.Amount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 and removes nothing for a null price or one that IsSoft rejects. Because each
        /// item is removed with canGoNegative, the result is the summed amount no inventory would
        /// take as negative stock.
        /// </summary>
        public int RemoveItems(Price price)
        {
            if (price == null || !price.IsSoft())
                return 0;

            var remainingAmount = 0;
            foreach (var itemPrice in price.Items)
            {
                remainingAmount += RemoveItems(itemPrice.Item, itemPrice.Count, true);
            }

            return remainingAmount;
        }

        /// <summary>
        /// Returns what could not be removed. For example, removing 10 when the first inventory
        /// holds 6 leaves 4 for the next. If no inventory holds more and canGoNegative is set, -4
        /// is added to the first inventory that accepts the item and 0 is returned. A null item
        /// also returns 0.
        /// </summary>
        public int RemoveItems(Item item, int amount, bool canGoNegative = false)
        {
            if (item == null)
                return 0;
            
            for(var i = 0; i < _allInventories.Count; i++)
            {
                amount = _allInventories[i].Inventory.RemoveItem(item, amount);
                if (amount == 0)
                    return 0;
            }

            if (canGoNegative)
            {
                for (var i = 0; i < _allInventories.Count; i++)
                {
                    if(_allInventories[i].Inventory.CanAcceptItem(item))
                    {
                        _allInventories[i].Inventory.AddItems(item, -amount);
                        return 0;
                    }
                }
            }
            
            return amount;
        }

        /// <summary>
        /// Null entries are skipped; returns the summed amounts that did not fit.
        /// </summary>
        public int AddReward(Reward reward)
        {
            if (reward == null)
                return 0;
            
            var remainingAmount = 0;
            foreach (var itemPrice in reward.Items)
            {
                if (itemPrice != null)
                {
                    remainingAmount += AddItems(itemPrice.Item, itemPrice.Count);
                }
            }

            return remainingAmount;
        }

        /// <summary>
        /// Each inventory returns the amount it could not take, and that becomes the amount offered
        /// to the next. With no inventories, the whole amount comes back.
        /// </summary>
        public int AddItems(Item item, int amount)
        {
            for(var i = 0; i < _allInventories.Count; i++)
            {
                amount = _allInventories[i].Inventory.AddItems(item, amount);
                if (amount == 0)
                    break;
            }

            return amount;
        }

        /// <summary>
        /// Both this and ItemWasRemoved fire their specific delegate before OnItemWasUpdated.
        /// </summary>
        public void NewItemWasAdded(Inventory inventory, Item item, int amount, int slotIndex)
        {
            OnNewItemWasAdded?.Invoke(_userData, inventory, item, amount, slotIndex);
            OnItemWasUpdated?.Invoke(_userData, inventory, item, amount, slotIndex);
        }

        public void ItemWasRemoved(Inventory inventory, Item item, int amount, int slotIndex)
        {
            OnItemWasRemoved?.Invoke(_userData, inventory, item, amount, slotIndex);
            OnItemWasUpdated?.Invoke(_userData, inventory, item, amount, slotIndex);
        }

        /// <summary>
        /// Hooks one inventory's events from its constructor and relays them to the manager.
        /// </summary>
        private class InventoryData
        {
            public readonly Inventory Inventory;
            private IInventory _inventoryInterface;

            public InventoryData(Inventory inventory, IInventory inventoryInterface)
            {
                Inventory = inventory;
                _inventoryInterface = inventoryInterface;
                Init();
            }

            private void Init()
            {
                Inventory.OnNewItemWasAdded += NewItemWasAdded;
                Inventory.OnItemWasRemoved += ItemWasRemoved;
            }
            
            public void CleanUp()
            {
                Inventory.OnNewItemWasAdded -= NewItemWasAdded;
                Inventory.OnItemWasRemoved -= ItemWasRemoved;
                // Nulling this makes any event still delivered to these handlers do nothing.
                _inventoryInterface = null;
            }
            
            private void NewItemWasAdded(Item item, int amount, int slotIndex)
            {
                _inventoryInterface?.NewItemWasAdded(Inventory, item, amount, slotIndex);
            }
            
            private void ItemWasRemoved(Item item, int amount, int slotIndex)
            {
                _inventoryInterface?.ItemWasRemoved(Inventory, item, amount, slotIndex);
            }
        }
    }
}
