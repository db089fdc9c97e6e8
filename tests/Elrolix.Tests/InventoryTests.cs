/*
 * Tests the profile's inventory API on the default content: adding, counting and removing items,
 * and the separate inventories for currencies and items with stacks split by max stack. It also
 * checks that plain removals stop at zero while a price can leave a debt. Items 2001, 2002 and
 * 2003 are read from the loaded models on each access, so they exist only while a host runs.
 */
using System.Collections.Generic;
using Elrolix.Models.SmartObjects;
using Xunit;

namespace Elrolix.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Each property looks the model up when read, so it must be used after the host is up.
        /// </summary>
        private static Item Coins => DataManager.GetModelByIxvotraId<Item>("2001");
        private static Item Gems => DataManager.GetModelByIxvotraId<Item>("2002");
        private static Item Sword => DataManager.GetModelByIxvotraId<Item>("2003");

        [Fact]
        public void ItemsAreAddedCountedAndRemovedThroughTheInventoriesApi()
        {
            using var host = new SdkHost();
            Assert.Equal(0, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));

            // AddItems and the removals return what could not be done, so 0 means all 120 coins
            // went in.
            Assert.Equal(0, LiveOps.Profile.Inventories.AddItems(Coins, 120));
            // Store item 3003's reward holds 50 of item 2002 and 1 of item 2003, which the
            // following counts check.
            Assert.Equal(0, LiveOps.Profile.Inventories.AddReward(DataManager.GetModelByIxvotraId<StoreItem>("3003").Reward));
            Assert.Equal(120, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));
            Assert.Equal(50, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Gems));
            Assert.Equal(1, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Sword));

            var swordPrice = DataManager.GetModelByIxvotraId<StoreItem>("3001").Price; // 100 coins
            Assert.True(LiveOps.Profile.Inventories.HaveEnoughItems(swordPrice));
            Assert.Equal(0, LiveOps.Profile.Inventories.RemovePrice(swordPrice));
            // 120 − 100 leaves 20, fewer than the price, so the next check fails.
            Assert.Equal(20, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));
            Assert.False(LiveOps.Profile.Inventories.HaveEnoughItems(swordPrice));

            Assert.Equal(0, LiveOps.Profile.Inventories.RemoveItems(Gems, 30));
            // 50 − 30 leaves 20 gems.
            Assert.Equal(20, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Gems));
        }

        [Fact]
        public void CurrenciesAndItemsGoToTheirOwnInventoryAndStackUpToTheItemsMaxStack()
        {
            using var host = new SdkHost();
            var currencies = LiveOps.Profile.Inventories.Currencies;
            var items = LiveOps.Profile.Inventories.Items;
            var added = new List<(string, int, int)>();
            var removed = new List<(string, int, int)>();
            // Each event passes the item, the amount added or removed, and the slot index.
            currencies.OnNewItemWasAdded += (item, amount, slot) => added.Add(("currencies " + item.IxvotraId, amount, slot));
            items.OnNewItemWasAdded += (item, amount, slot) => added.Add(("items " + item.IxvotraId, amount, slot));
            items.OnItemWasRemoved += (item, amount, slot) => removed.Add(("items " + item.IxvotraId, amount, slot));

            // Coins have no stack limit: one slot. A sword stacks by one: a slot each.
            LiveOps.Profile.Inventories.AddItems(Coins, 50);
            LiveOps.Profile.Inventories.AddItems(Coins, 70);
            LiveOps.Profile.Inventories.AddItems(Sword, 3);
            Assert.Equal(new[]
            {
                ("currencies 2001", 50, 0), ("currencies 2001", 70, 0),
                ("items 2003", 1, 0), ("items 2003", 1, 1), ("items 2003", 1, 2)
            }, added);
            Assert.Equal(120, currencies.GetTotalAmountOfItems(Coins));
            // Coins are counted only in the currencies and swords only in the items, while
            // LiveOps.Profile.Inventories counts both kinds.
            Assert.Equal(0, items.GetTotalAmountOfItems(Coins));
            Assert.Equal(3, items.GetTotalAmountOfItems(Sword));
            Assert.Equal(0, currencies.GetTotalAmountOfItems(Sword));

            // Removal takes the last stack first and drops emptied slots, so the next sword opens slot 1 again.
            added.Clear();
            // Two of the three swords go: slot 2, then slot 1, leaving slot 0.
            LiveOps.Profile.Inventories.RemoveItems(Sword, 2);
            Assert.Equal(new[] {("items 2003", 1, 2), ("items 2003", 1, 1)}, removed);
            LiveOps.Profile.Inventories.AddItems(Sword, 1);
            // added was cleared, so only this one addition into slot 1 is compared.
            Assert.Equal(new[] {("items 2003", 1, 1)}, added);
            Assert.Equal(2, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Sword));
        }

        [Fact]
        public void ARemovalNeverGoesBelowZeroButAPriceIsBookedAsDebt()
        {
            using var host = new SdkHost();
            LiveOps.Profile.Inventories.AddItems(Coins, 30);

            // More than there is: what there is goes, and the rest is returned.
            Assert.Equal(50, LiveOps.Profile.Inventories.RemoveItems(Coins, 80));
            // With 30 coins and 80 asked, all 30 go and 80 − 30 = 50 comes back.
            Assert.Equal(0, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));

            // A price is taken in full; the shortfall stays as a negative amount.
            LiveOps.Profile.Inventories.AddItems(Coins, 30);
            var swordPrice = DataManager.GetModelByIxvotraId<StoreItem>("3001").Price;
            Assert.Equal(0, LiveOps.Profile.Inventories.RemovePrice(swordPrice));
            // 30 − 100 = −70; the 100 coins added next first pay off the debt, leaving 30.
            Assert.Equal(-70, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));
            LiveOps.Profile.Inventories.AddItems(Coins, 100);
            Assert.Equal(30, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));

            // Only soft prices are removed.
            var packPrice = DataManager.GetModelByIxvotraId<StoreItem>("3002").Price;
            Assert.Equal(0, LiveOps.Profile.Inventories.RemovePrice(packPrice));
            // The pack's price leaves the coins at 30.
            Assert.Equal(30, LiveOps.Profile.Inventories.GetTotalAmountOfItems(Coins));
        }
    }
}
